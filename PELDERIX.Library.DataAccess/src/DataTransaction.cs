/*
 * Runs SQL statements inside one database transaction on a connection built from a provider name
 * and connection string. The connection settings come from a named configuration key (its string
 * decrypted through DataAccessBase), from explicit arguments, or from the "Default" key.
 * AddTransaction opens the connection and begins a transaction whenever the connection is not
 * open, then runs one non-query command in it. A call with Commit true commits and closes, so the
 * next call starts a fresh transaction. A failure rolls back, closes and returns false.
 */
namespace PELDERIX.Library.DataAccess
{
	using System;
	using System.Data;
	using System.Data.Common;
	using System.Configuration;

	/// <summary>
    ///     DataAccess ©Ò¨K¥ÎªºTransaction¸ê®Æ­¶¥Î
	/// </summary>
	public class DataTransaction : IDisposable
	{
        private DbConnection Conn;
        private DbTransaction Trans;

        private string strDbProviderName="";
        private string strDbConnectString="";

		/// <summary>
		/// «Ø¥ßConnection
		/// </summary>
		/// <param name="key">¸ê®Æ®w°Ñ¼Æ¾ð</param>
		/// <returns>Connection</returns>
        private DbConnection CreateConnection(string key)
        {

            // An empty key skips the configuration lookup, so the provider and string fields keep
            // whatever the two-argument constructor assigned.
            if (key.Length > 0)
            {
                this.strDbProviderName = ConfigurationManager.ConnectionStrings[key].ProviderName;
                this.strDbConnectString = DataAccessBase.GetDecryptString(key);
            }
            System.Data.Common.DbProviderFactory db = DbProviderFactories.GetFactory(strDbProviderName);
            System.Data.Common.DbConnection dbconn = db.CreateConnection();
            dbconn.ConnectionString = strDbConnectString;
            return dbconn;
        }

        /// <summary>
        /// «Ø¥ßCommand¡A»P¬°®É´X¹²¶­¥Î
        /// </summary>
        /// <param name="strSQL">SQL string</param>
        /// <param name="dbc">Connection</param>
        /// <param name="dbt">Transaction</param>
        /// <returns>DbCommand</returns>
        private DbCommand CreateCommand(string strSQL, DbConnection dbc, DbTransaction dbt)
        {
            DbCommand tmpSc = dbc.CreateCommand();
            tmpSc.CommandText = strSQL;
            tmpSc.Transaction = dbt;

            return tmpSc;
        }

    
        /// <summary>
        /// ³]©wµL transaction¡A
        /// </summary>
        /// <param name="Key">¸ê®Æ®w°Ñ¼Æ¾ð[web.config key]</param>
        public DataTransaction(string Key)
        {
            Conn = CreateConnection(Key);
        }

        /// <summary>
        /// ³]©wtransaction¡A
        /// </summary>
        /// <param name="DbConnectionString">¸ê®Æ®w³s½u¦r¦ê</param>
        /// <param name="DbProviderName">¸ê®Æ®w³s½u</param>
        public DataTransaction(string DbConnectionString, string DbProviderName)
        {
            strDbConnectString = DbConnectionString;
            strDbProviderName = DbProviderName;
            // The empty key makes CreateConnection use the two fields just set.
            Conn = CreateConnection("");
        }

		/// <summary>
		/// Create DataTransaction
		/// </summary>
		public DataTransaction()
		{
            Conn = CreateConnection("Default");
		}


		/// <summary>
		/// ¥[¤JAddTransaction
		/// </summary>
		/// <param name="strSQL">SQL string</param>
		/// <param name="Commit">¬°True®É Commit</param>
		public bool AddTransaction(string strSQL,bool Commit)
		{
			
			// A connection that is not open means no transaction is active, so both are started
			// here before the command runs.
			if (Conn.State != System.Data.ConnectionState.Open)
			{
				this.Conn.Close();
				this.Conn.Open();
				this.Trans = this.Conn.BeginTransaction();
			}

			try
			{
				using (DbCommand command=this.CreateCommand(strSQL,Conn,Trans))
				{
					command.ExecuteNonQuery();
				}
				// With Commit false the transaction stays open, and later calls add their
				// statements to it.
				if (Commit)
				{
					this.Trans.Commit();
					this.Conn.Close();
				}
				return true;
			}
			catch(Exception e)
			{
				this.Trans.Rollback();
				// Closed, so the next AddTransaction opens the connection and begins a new transaction.
				this.Conn.Close();
				Console.WriteLine(e);
				return false;
			}		
		}

		#region IDisposable Members

		public void Dispose()
		{
			if (Conn!=null)
			{
				Conn.Close();
				// Setting the field to null makes a second Dispose call do nothing.
				Conn=null;
			}
		}

		#endregion
	}
}
