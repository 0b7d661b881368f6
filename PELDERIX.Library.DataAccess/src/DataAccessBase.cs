/*
 * Provider-neutral data access over ADO.NET: each public call opens a connection through a
 * DbProviderFactory, runs a stored procedure, SQL text, a schema read or a transaction, and closes
 * it again. Open picks the connection from a named configuration entry, the "Default" entry or a
 * string given to the constructor, and stores both the connection and the provider name in
 * instance fields. Every other helper reads those fields. The CreateCommand, CreateDataAdapter and
 * BuildQueryCommand helpers build the command or adapter. Failures never propagate: they are
 * caught, passed to SetExLog, and reported through the return value and ErrorMsg. Statements given
 * to Transaction without a commit are queued in TransSQL until a committing call runs them all in
 * one DbTransaction.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.Common;
using System.Configuration;
using System.IO;
using System.Text;
using PELDERIX.POST.Security;

namespace PELDERIX.Library.DataAccess
{
    /// <summary>
    /// 資料存取基礎
    /// </summary>
    public class DataAccessBase : IDisposable
    {
        #region "屬性"
        /// <summary>
        /// 資料庫連線設定
        /// </summary>
        private DbConnection DbCon;

        /// <summary>
        /// 錯誤訊息
        /// </summary>
        public string ErrorMsg
        {
            get
            {
                // Err is assigned only in SetExLog and never cleared, so this returns the message
                // of the latest failure, or an empty string if none has happened, even after later
                // calls succeed.
                return this.Err;
            }
        }
        #endregion "屬性"

        #region "變數"
        /// <summary>
        /// Dataprovider name
        /// </summary>
        private string strDbProviderName = "";
        /// <summary>
        /// strDbConnectionString
        /// </summary>
        private string strDbConnectionString = "";
        /// <summary>
        /// SQLlist
        /// </summary>
        private ArrayList TransSQL = new ArrayList();
        /// <summary>
        /// Err
        /// </summary>
        private string Err = "";
        #endregion "變數"

        #region "建構式"
        /// <summary>
        /// DataAccessBase
        /// </summary>
        public DataAccessBase()
        { }
        /// <summary>
        /// 自定義 key 初始化連線
        /// <param name="strKey">connectionString 的 name 屬性值</param>
        /// </summary>
        public DataAccessBase(string strKey)
        {
            // Reads the provider and connection string now, so a missing key fails here in the
            // constructor rather than inside Open's try block. Open("") later reuses the stored
            // string because strDbConnectionString is no longer empty.
            this.strDbProviderName = ConfigurationManager.ConnectionStrings[strKey].ProviderName;
            this.strDbConnectionString = GetDecryptString(strKey);
        }
        /// <summary>
        /// 自定義連線字串與 Provider 初始化連線
        /// </summary>
        /// <param name="strProviderName">連線 Provider Name ex Microsoft.Data.SqlClient </param>
        /// <param name="strConnectString">連線 ConnectionString </param>
        public DataAccessBase(string strProviderName, string strConnectString)
        {
            // With a non-empty string stored here, Open("") takes the third branch and connects
            // with this provider and string instead of the "Default" entry.
            this.strDbConnectionString = strConnectString;
            this.strDbProviderName = strProviderName;
        }
        /// <summary>
        /// Dispose with no argument
        /// </summary>
        public void Dispose()
        {
            // Dispose and the finalizer both pass false to the virtual Dispose(bool), whose base
            // body is empty, so any cleanup has to come from an override.
            this.Dispose(false);
        }

        /// <summary>
        /// Dispose with argument
        /// </summary>
        /// <param name="disposing">If Disposing of there are any settings</param>
        protected virtual void Dispose(bool disposing)
        {
        }

        /// <summary>
        /// Destructor
        /// </summary>
        ~DataAccessBase()
        {
            Dispose(false);
        }
        #endregion "建構式"

        #region "連結與連線"
        /// <summary>
        /// 開啟連線
        /// </summary>
        /// <param name="strKey">connectionString 的 name 屬性值</param>
        /// <returns>Boolean</returns>
        private bool Open(string strKey)
        {
            // Precedence: a non-empty key wins, then the "Default" entry when no string was
            // stored, then the stored string. For example, Open("") on an instance built with the
            // parameterless constructor reads "Default". Any exception is logged and turns into
            // false, including a null key or a key that is missing from configuration.
            string strConn = "";
            bool bolResult = false;
            try
            {
                // Both must be empty to fall back to "Default". A non-empty stored string keeps
                // the instance off the default entry.
                if (strKey.Length == 0 && strDbConnectionString.Length == 0)
                {
                    //沒設定的話 就連 Default 這個 Key
                    this.strDbProviderName = ConfigurationManager.ConnectionStrings["Default"].ProviderName;
                    this.DbCon = CreateConnect();
                    strConn = GetDecryptString("Default");
                }
                //先依連線Key取連線
                else
                {
                    // The key's provider name overwrites the field, and later helpers that create
                    // adapters or parameters use that provider until another key replaces it.
                    if (strKey.Length > 0)
                    {
                        this.strDbProviderName = ConfigurationManager.ConnectionStrings[strKey].ProviderName;
                        this.DbCon = CreateConnect();
                        strConn = GetDecryptString(strKey);
                    }
                    //再假設 有連線字串的話
                    else
                    {
                        // This branch uses strDbProviderName as already set, normally by the
                        // two-string constructor.
                        this.DbCon = CreateConnect();
                        strConn = this.strDbConnectionString;
                    }
                }
                //判斷給予資料存放的實際路徑
                if (strConn.IndexOf("|AppPath|") >= 0)
                {
                    // For example, "Data Source=|AppPath|data.db" becomes the application base
                    // directory followed by "data.db", so file-based databases resolve relative to
                    // the running application.
                    strConn = strConn.Replace("|AppPath|", System.AppDomain.CurrentDomain.BaseDirectory);
                }

                // The connection string is assigned only after any decryption and path
                // substitution, just before opening.
                this.DbCon.ConnectionString = strConn;
                this.DbCon.Open();
                bolResult = true;
            }
            catch (DbException dbEx)
            {
                // The key is appended to the log text so a failed connection shows which
                // configuration entry was tried.
                this.SetExLog(dbEx, "資料庫連線失敗 " + strKey, null, false);
            }
            catch (Exception ex)
            {
                this.SetExLog(ex, strKey, null, false);
            }
            return bolResult;
        }
        /// <summary>
        /// 關閉連線
        /// </summary>
        private void CloseDB()
        {
            // Every public method calls this in its finally block or its error path, so each call
            // works on a fresh connection. Nulling DbCon means nothing reuses a closed connection.
            this.DbCon.Close();
            this.DbCon = null;
            GC.Collect();
        }
        /// <summary>
        /// 解密連線資訊
        /// </summary>
        /// <param name="strKey">connectionString 的 name 屬性值</param>
        /// <returns>解密字串</returns>
        internal static string GetDecryptString(string strKey)
        {
            // The raw configured value is returned unchanged unless the entry is flagged as shown
            // below.
            string strResult = "";
            strResult = ConfigurationManager.ConnectionStrings[strKey].ConnectionString;
            //連線屬性 加密為 true，其 LockItem 為 true
            if (ConfigurationManager.ConnectionStrings[strKey].LockItem == true)
            {
                // The LockItem flag on the connection-string entry marks the value as stored
                // encrypted, and only then is it passed through SecurityV1.Decrypt.
                strResult = SecurityV1.Decrypt(strResult);
            }
            return strResult;
        }
        /// <summary>
        /// 創建Connection
        /// </summary>
        /// <returns>Connection</returns>
        private DbConnection CreateConnect()
        {
            // Gets IDataAdapter instance
            DbProviderFactory pFactory = DbProviderFactories.GetFactory(strDbProviderName);
            // Creates Connection
            this.DbCon = pFactory.CreateConnection();
            // The new connection is stored in DbCon as well as returned, so the callers'
            // assignment and this field always hold the same object.
            return this.DbCon;
        }
        #endregion "連結與連線"

        #region "Command與DataAdapter"
        /// <summary>
        /// 建立SQLCommand
        /// </summary>
        /// <param name="strSQL">SQL指令</param>
        /// <param name="dbc">DbConnection</param>
        /// <param name="dbt">DbTransaction</param>
        /// <returns>DbCommand</returns>
        private DbCommand CreateCommand(string strSQL, System.Data.Common.DbConnection dbc, DbTransaction dbt)
        {
            // Used only by the transaction loops: each statement must carry the open DbTransaction
            // or the provider will reject it on a connection with a pending transaction.
            DbCommand dbcom = dbc.CreateCommand();
            dbcom.CommandText = strSQL;

            dbcom.Transaction = dbt;
            return dbcom;
        }
        /// <summary>
        /// 建立 SQL DbCommand
        /// </summary>
        /// <param name="strSQL">SQL指令</param>
        /// <param name="dbc">DbConnection</param>
        /// <returns>DbCommand</returns>
        private DbCommand CreateCommand(string strSQL, System.Data.Common.DbConnection dbc)
        {
            // The command comes from the current DbCon and is then pointed at dbc. Every caller
            // passes DbCon, so both refer to the same connection.
            DbCommand dbcom = this.DbCon.CreateCommand();
            dbcom.CommandText = strSQL;

            dbcom.Connection = dbc;
            return dbcom;
        }
        /// <summary>
        /// 創建DbDataAdapter
        /// </summary>
        /// <returns>DbDataAdapter</returns>
        private DbDataAdapter CreateDataAdapter()
        {
            DbDataAdapter adapter;
            // The adapter comes without a SelectCommand, and callers assign one from
            // BuildQueryCommand before filling.
            DbProviderFactory pFactory = DbProviderFactories.GetFactory(strDbProviderName);
            adapter = pFactory.CreateDataAdapter();
            return adapter;
        }
        /// <summary>
        /// 創建SQL DbDataAdapter
        /// </summary>
        /// <param name="strSQL">SQL指令</param>
        /// <param name="dbc">DbConnection</param>
        /// <returns>DbDataAdapter</returns>
        private DbDataAdapter CreateDataAdapter(string strSQL, System.Data.Common.DbConnection dbc)
        {
            DbDataAdapter adapter;
            // Gets IDataAdapter instance
            DbProviderFactory pFactory = DbProviderFactories.GetFactory(strDbProviderName);
            adapter = pFactory.CreateDataAdapter();
            // The select command is created from the given connection and keeps the default
            // CommandType, so strSQL runs as plain text.
            adapter.SelectCommand = dbc.CreateCommand();
            adapter.SelectCommand.CommandText = strSQL;
            return adapter;
        }
        /// <summary>
        /// 創建DbParameter
        /// </summary>
        /// <returns>DbParameter</returns>
        private DbParameter CreateDbParameter()
        {
            System.Data.Common.DbParameter pm;
            // Uses the current provider, so the parameter type matches the connection that Open
            // created.
            DbProviderFactory pFactory = DbProviderFactories.GetFactory(strDbProviderName);
            pm = pFactory.CreateParameter();
            return pm;
        }
        /// <summary>
        /// 建立自訂SQLCommand
        /// </summary>
        /// <param name="StoredProcName">SQL指令</param>
        /// <param name="Parameters">command參數</param>
        /// <returns>DbCommand</returns>
        private DbCommand BuildIntCommand(string StoredProcName, IDataParameter[] Parameters)
        {
            // Adds a parameter named "ReturnValue" with ParameterDirection.ReturnValue. After
            // execution it holds the procedure's RETURN code, and the first RunProcedure overload
            // reads it by this name.
            DbCommand command = BuildQueryCommand(StoredProcName, Parameters);
            System.Data.Common.DbParameter returnParameter = CreateDbParameter();
            returnParameter.ParameterName = "ReturnValue";
            returnParameter.DbType = DbType.Int32;
            returnParameter.Size = 4;
            returnParameter.Direction = ParameterDirection.ReturnValue;
            returnParameter.SourceColumn = string.Empty;
            returnParameter.SourceVersion = DataRowVersion.Default;
            returnParameter.Value = null;
            command.Parameters.Add(returnParameter);
            return command;
        }
        /// <summary>
        /// 建立自訂SQLCommand
        /// </summary>
        /// <param name="StoredProcName">SQL指令</param>
        /// <param name="Parameters">command參數</param>
        /// <returns>DbCommand</returns>
        private DbCommand BuildQueryCommand(string StoredProcName, IDataParameter[] Parameters)
        {
            // The procedure name becomes CommandText and the type is set to StoredProcedure.
            // Callers that run plain SQL switch CommandType back to Text afterwards.
            DbCommand command = CreateCommand(StoredProcName, this.DbCon);
            command.CommandType = CommandType.StoredProcedure;
            if (Parameters != null)
            {
                // Each element is cast to DbParameter, so an IDataParameter of another kind throws
                // InvalidCastException, which the calling method catches and logs.
                foreach (DbParameter parameter in Parameters)
                {
                    command.Parameters.Add(parameter);
                }
            }
            return command;
        }
        #endregion "Command與DataAdapter"

        #region "SQL執行函式"
        #region "執行預存程序"
        /// <summary>
        ///  執行預存程序
        /// </summary>
        /// <param name="StoredProcName">預存程序名</param>
        /// <param name="Parameters">預存程序參數</param>
        /// <param name="rowsAffected">受影響的行項目</param>
        public void RunProcedure(string StoredProcName, IDataParameter[] Parameters, string Connection,  out int rowsAffected)
        {
            // -1 is what the caller sees when the connection fails to open or execution throws.
            rowsAffected = -1;
            if (Open(Connection))
            {
                DbCommand command = null;
                try
                {
                    command = BuildIntCommand(StoredProcName, Parameters);
                    command.ExecuteNonQuery();
                    // The out value is the procedure's RETURN code, not a row count. If the value
                    // is null or DBNull the cast throws, and rowsAffected stays -1.
                    rowsAffected = (int)command.Parameters["ReturnValue"].Value;
                }
                catch (Exception ex)
                {
                    // The parameter values are passed along, so the log lists each name and value
                    // before the procedure name.
                    SetExLog(ex, StoredProcName, Parameters, true);
                }
                finally
                {
                    // command is still null when BuildIntCommand throws.
                    if (command != null) command.Dispose();
                    CloseDB();
                }
            }
        }
        /// <summary>
        /// Returns an open reader. The connection stays open until the caller closes the reader,
        /// which CommandBehavior.CloseConnection ties to closing the connection. The result is null
        /// if opening or executing fails.
        /// </summary>
        public IDataReader RunProcedure(string StoredProcName, IDataParameter[] Parameters, string Connection)
        {
            IDataReader result = null;
            DbCommand command = null;
            if (Open(Connection))
            {
                try
                {
                    command = BuildIntCommand(StoredProcName, Parameters);
                    command.CommandType = CommandType.StoredProcedure;
                    // On success nothing is closed here, so the caller owns the reader and must
                    // dispose it to release the connection.
                    result = command.ExecuteReader(CommandBehavior.CloseConnection);
                }
                catch (Exception ex)
                {
                    // Only on failure is the connection closed here, because no reader exists to
                    // close it.
                    if (command != null) command.Dispose();
                    CloseDB();
                    SetExLog(ex, StoredProcName, Parameters, true);
                }
            }
            return result;
        }
        /// <summary>
        /// 執行預存程序填入DataTable
        /// </summary>
        /// <param name="StoredProcName">預存程序名</param>
        /// <param name="Parameters">預存程序參數</param>
        /// <param name="TableName">DataTable名稱</param>
        /// <param name="Connection">連線Key</param>
        public DataTable RunProcedure(string StoredProcName, System.Data.IDataParameter[] Parameters, string TableName, string Connection)
        {
            // Returns a DataTable named TableName holding the procedure's first result set, or
            // null on any failure.
            DataTable result = null;
            if (Open(Connection))
            {
                DbDataAdapter Da = CreateDataAdapter();
                try
                {
                    // The adapter is disposed in finally, and CloseDB then closes the connection
                    // it used.
                    Da.SelectCommand = this.BuildQueryCommand(StoredProcName, Parameters);
                    result = new DataTable(TableName);
                    Da.Fill(result);
                }
                catch (Exception ex)
                {
                    // A table that was partly filled before the error is discarded, so callers
                    // only ever see null or a complete table.
                    result = null;
                    SetExLog(ex, StoredProcName, Parameters, true);
                }
                finally
                {
                    Da.Dispose();
                    CloseDB();
                }
            }
            return result;
        }
        /// <summary>
        /// 執行預存程序填入DataSet
        /// </summary>
        /// <param name="StoredProcName">預存程序名</param>
        /// <param name="Parameters">預存程序參數</param>
        /// <param name="Ds">DataSet名稱</param>
        /// <param name="TableName">DataTable名稱</param>
        /// <param name="Connection">連線Key</param>
        public void RunProcedure(string StoredProcName, IDataParameter[] Parameters, ref DataSet Ds, string TableName, string Connection)
        {
            // Fills into the caller's DataSet under TableName. On failure the caller's reference
            // is set to null through ref.
            if (Open(Connection))
            {
                DbDataAdapter Da = CreateDataAdapter();
                try
                {
                    Da.SelectCommand = this.BuildQueryCommand(StoredProcName, Parameters);
                    // Fill creates the table named TableName in Ds if it is absent and otherwise
                    // adds rows to the existing one.
                    Da.Fill(Ds, TableName);
                }
                catch (Exception ex)
                {
                    // Assigning null through ref replaces the caller's DataSet variable, so
                    // callers must check it for null after the call.
                    Ds = null;
                    SetExLog(ex, StoredProcName, Parameters, true);
                }
                finally
                {
                    Da.Dispose();
                    CloseDB();
                }
            }
        }
        #endregion "執行預存程序"
        #region "執行SQL指令"

        /// <summary>
        /// 執行SQL查詢指令-ExecuteScalar 用於得到純量
        /// </summary>
        /// <param name="strSQL">SQL指令</param>
        /// <param name="Connection">連線</param>
        /// <param name="Returnobj">回傳物件</param>
        public void RunSQL(string strSQL, string Connection, out object Returnobj)
        {
            // Returnobj stays null when the connection fails or the query throws, which looks the
            // same as a query that returned no rows.
            Returnobj = null;
            if (this.Open(Connection))
            {
                DbCommand command = this.CreateCommand(strSQL, DbCon);
                try
                {
                    // ExecuteScalar gives the first column of the first row, or null when there
                    // are no rows.
                    Returnobj = command.ExecuteScalar();
                }
                catch (Exception ex)
                {
                    SetExLog(ex, strSQL, null, false);
                }
                finally
                {
                    command.Dispose();
                    CloseDB();
                }
            }
        }
        /// <summary>
        /// 執行SQL查詢指令-ExecuteScalar 用於得到純量
        /// </summary>
        /// <param name="strSQL">SQL指令</param>
        /// <param name="Connection">連線</param>
        /// <param name="Parameters">Command參數</param>
        /// <param name="Returnobj"></param>
        public void RunSQL(string strSQL, string Connection, System.Data.IDataParameter[] Parameters, out object Returnobj)
        {
            // Same as the overload above, but the parameters are attached first. They are also
            // listed in the log on failure.
            Returnobj = null;
            if (this.Open(Connection))
            {
                DbCommand command = this.CreateCommand(strSQL, DbCon);
                try
                {
                    // AddRange attaches the caller's parameter objects to this command as they
                    // are.
                    command.Parameters.AddRange(Parameters);
                  
                    Returnobj = command.ExecuteScalar();
                }
                catch (Exception ex)
                {
                    SetExLog(ex, strSQL, Parameters, false);
                }
                finally
                {
                    command.Dispose();
                    CloseDB();
                }

            }
        }
        /// <summary>
        /// 執行SQL查詢指令-DataTable
        /// </summary>
        /// <param name="strSQL">SQL指令</param>
        /// <param name="TableName">DataTable名稱</param>
        /// <param name="Connection">連線</param>
        /// <returns>資料集</returns>
        public DataTable RunSQL(string strSQL, string TableName, string Connection)
        {
            // Plain SQL text into a new DataTable named TableName, or null on failure.
            DataTable result = null;
            DbDataAdapter Da = null;
            if (Open(Connection))
            {
                
                try
                {
                    // The adapter's select command is built on the connection Open just created,
                    // so Fill runs on an already open connection and leaves it open for CloseDB.
                    Da = this.CreateDataAdapter(strSQL, DbCon);
                    result = new DataTable(TableName);
                    Da.Fill(result);
                }
                catch (Exception ex)
                {
                    result = null;
                    SetExLog(ex, Da.SelectCommand.CommandText, null, false);
                }
                finally
                {
                    Da.Dispose();
                    CloseDB();
                }
            }
            return result;
        }
        /// <summary>
        /// 執行SQL查詢指令-SchemaTable
        /// </summary>
        /// <param name="TableName">DataTable名稱</param>
        /// <returns>DataTable</returns>
        public DataTable GetSchemaTable(string TableName)
        {
            return this.GetSchemaTable(TableName, "");
        }
        /// <summary>
        ///  執行SQL查詢指令-SchemaTable
        /// </summary>
        /// <param name="TableName">DataTable名稱</param>
        /// <param name="Connection">連線</param>
        /// <returns>DataTable</returns>
        public DataTable GetSchemaTable(string TableName, string Connection)
        {
            // The table name is concatenated into the SQL text unchanged. For example, "Orders"
            // becomes "select * from Orders".
            string strSQL = "select * from " + TableName;
          return  this.GetSchemaSQL(strSQL, Connection);
        }
        /// <summary>
        /// 執行SQL查詢指令-ExecuteSchemaReader
        /// </summary>
        /// <param name="SQL">SQL指令</param>
        /// <param name="Connection">連線</param>
        /// <returns>DataTable</returns>
        public DataTable GetSchemaSQL(string SQL, string Connection)
        {
            DataTable result = null;
            DbDataAdapter Da = null;
            if (Open(Connection))
            {
                try
                {
                    Da = this.CreateDataAdapter(SQL, DbCon);
                    result = new DataTable();
                    // SchemaType.Source loads the column structure (names, types, keys) as the
                    // data source reports it, without reading any rows.
                    Da.FillSchema(result, SchemaType.Source);
                    Da.Dispose();
                }
                catch (Exception ex)
                {
                    result = null;
                    SetExLog(ex, SQL, null, false);
                }
                finally
                {
                    Da.Dispose();
                    CloseDB();
                }
            }
            return result;
        }
        /// <summary>
        /// 執行SQL查詢指令-DataTable
        /// </summary>
        /// <param name="strSQL">SQL指令</param>
        /// <param name="TableName">DataTable名稱</param>
        /// <param name="Parameters">Command參數</param>
        /// <param name="Connection">連線</param>
        /// <returns>資料集</returns>
        public DataTable RunSQL(string strSQL, string TableName, System.Data.IDataParameter[] Parameters, string Connection)
        {
            // Routes SQL text through BuildQueryCommand to get parameter handling, then overrides
            // its StoredProcedure type.
            DataTable result = null;
            if (Open(Connection))
            {
                DbDataAdapter Da = this.CreateDataAdapter();
                try
                {
                    Da.SelectCommand = this.BuildQueryCommand(strSQL, Parameters);
                    // Without this reset the provider would treat strSQL as a procedure name.
                    Da.SelectCommand.CommandType = CommandType.Text;


                    result = new DataTable(TableName);
                    Da.Fill(result);
                }
                catch (Exception ex)
                {
                    result = null;
                    SetExLog(ex, strSQL, Parameters, false);
                }
                finally
                {
                    Da.Dispose();
                    CloseDB();
                }
            }
            return result;
        }
        /// <summary>
        /// 執行SQL查詢指令-DataTable
        /// </summary>
        /// <param name="strSQL">SQL指令</param>
        /// <param name="TableName">DataTable名稱</param>
        /// <param name="Parameters">Command參數</param>
        /// <returns>資料集</returns>
        public DataTable RunSQL(string strSQL, string TableName, System.Data.IDataParameter[] Parameters)
        {
            // The empty key makes Open use the stored connection string or the "Default" entry.
            DataTable result = RunSQL(strSQL, TableName, Parameters, "");
            return result;
        }

        /// <summary>
        ///  執行SQL查詢指令-Dataset
        /// </summary>
        /// <param name="strSQL">SQL指令</param>
        /// <param name="Ds">DataSet名稱</param>
        /// <param name="TableName">DataTable名稱</param>
        /// <param name="Connection">連線</param>
        public void RunSQL(string strSQL, ref DataSet Ds, string TableName, string Connection)
        {
            // Plain SQL text filled into the caller's DataSet. On failure Ds becomes null through
            // ref, as in the stored procedure version.
            if (Open(Connection))
            {
                DbDataAdapter Da = null;
                try
                {
                    Da = this.CreateDataAdapter(strSQL, this.DbCon);
                    // Rows go into the table named TableName inside Ds, which is created if it
                    // does not exist.
                    Da.Fill(Ds, TableName);
                }
                catch (Exception ex)
                {
                    Ds = null;
                    SetExLog(ex, strSQL, null, false);
                }
                finally
                {

                    Da.Dispose();
                    CloseDB();
                }

            }
        }
        /// <summary>
        /// 執行SQL命令
        /// </summary>
        /// <param name="strSQL">SQL指令</param>
        /// <param name="RowsAffected">執行成功筆數</param>
        /// <param name="Connection">連線</param>
        /// <param name="Parameters">Command參數</param>
        public void RunSQL(string strSQL, out int RowsAffected, string Connection, System.Data.IDataParameter[] Parameters)
        {
            // RowsAffected is -1 when opening or execution fails, and otherwise the count that
            // ExecuteNonQuery reports.
            RowsAffected = -1;
            if (Open(Connection))
            {
                DbCommand command = CreateCommand(strSQL, DbCon);
                try
                {
                    command.Parameters.AddRange(Parameters);
                    // For statements other than INSERT, UPDATE or DELETE, providers commonly
                    // report -1 here as well, so -1 alone does not prove a failure.
                    RowsAffected = command.ExecuteNonQuery();
                }
                catch (Exception ex)
                {
                    SetExLog(ex, command.CommandText, Parameters, false);
                }
                finally
                {
                    command.Dispose();
                    CloseDB();
                }
            }
        }
        /// <summary>
        /// 執行SQL命令
        /// </summary>
        /// <param name="strSQL">sql指令</param>
        /// <param name="RowsAffected"></param>
        /// <param name="Connection"></param>
        public void RunSQL(string strSQL, out int RowsAffected, string Connection)
        {
            // Same as the parameterized version above, but without parameters.
            RowsAffected = -1;
            DbCommand command = null;
            if (Open(Connection))
            {
                try
                {
                    command = CreateCommand(strSQL, DbCon);
                    RowsAffected = command.ExecuteNonQuery();
                }
                catch (Exception ex)
                {
                    SetExLog(ex, strSQL, null, false);
                }
                finally
                {
                    command.Dispose();
                    CloseDB();
                }
            }
        }

        /// <summary>
        /// 執行SQL查詢指令-DataReader
        /// </summary>
        /// <param name="strSQL">SQL指令</param>
        /// <param name="Parameters">Command參數</param>
        /// <param name="Connection">連線</param>
        public DbDataReader RunSQL(string strSQL, IDataParameter[] Parameters, string Connection)
        {
            // The command comes from BuildIntCommand, so it also carries the ReturnValue parameter
            // before being switched to Text. The reader is returned open and the caller must close
            // it, which also closes the connection.
            DbDataReader result = null;
            DbCommand command = null;
            if (Open(Connection))
            {
                 try
                {
                    // BuildIntCommand attaches the caller's parameters along with the ReturnValue
                    // parameter.
                    command = BuildIntCommand(strSQL, Parameters);
                    command.CommandType = CommandType.Text;
                    result = command.ExecuteReader(CommandBehavior.CloseConnection);
                }
                 catch (Exception ex)
                 {
                     if (command != null) command.Dispose();
                     CloseDB();
                     SetExLog(ex, strSQL, Parameters, false);
                 }
            }
            return result;
        }
        /// <summary>
        /// 執行SQL查詢指令-DataReader
        /// </summary>
        /// <param name="strSQL">SQL指令</param>
        /// <param name="Connection">連線字串Key</param>
        public DbDataReader RunSQL(string strSQL, string Connection)
        {
            // Returns an open reader over strSQL, or null on failure. Closing the reader closes
            // the connection.
            DbDataReader result = null;
            DbCommand command = null;
            if (Open(Connection))
            { 
                 try
                {
                    command = CreateCommand(strSQL, DbCon);
                    command.CommandType = CommandType.Text;
                    // The connection stays open past this method's return and is released only
                    // when the caller closes the reader.
                    result = command.ExecuteReader(CommandBehavior.CloseConnection);
                }
                catch (Exception ex)
                {
                    command.Dispose();
                    CloseDB();
                    SetExLog(ex, strSQL, null, false);
                }
            }
            return result;
        }

        /// <summary>
        /// 執行SQL命令
        /// </summary>
        /// <param name="strSQL">sql指令</param>
        /// <returns></returns>
        public bool RunSQL(string strSQL)
        {
            // True only when at least one row was affected. A statement affecting zero rows and a
            // failed statement (-1) both give false.
            int result = 0;
            this.RunSQL(strSQL, out result, "");
            // For example, an UPDATE matching 3 rows returns true, while one matching none returns
            // false with ErrorMsg unchanged.
            return result > 0;
        }

        /// <summary>
        /// 執行SQL命令
        /// </summary>
        /// <param name="strSQL">sql指令</param>
        /// <param name="strConnectionKey">連線Key</param>
        /// <returns></returns>
        public bool ExecuteSQL(string strSQL, string strConnectionKey)
        {
            // Same as RunSQL(string) but connects with the named configuration entry.
            int result = 0;
            this.RunSQL(strSQL, out result, strConnectionKey);
            return result > 0;
        }
        #endregion "執行SQL指令"
        #region "執行交易"
        /// <summary>
        ///  執行交易:可儲存SQL指令
        ///  參數:byval IsCommit as Boolean,沒參數表自行呼叫CAC的Didcommit，才真正執行交易,
        ///  要注意的是，如果你的Connection Key 值有變，本函數只有在至Commit時 才以有異動的前一Key為主作為Commit連線！
        /// </summary>
        /// <param name="strSQLS">SQL指令陣列</param>
        /// <returns></returns>
        public int Transaction(string[] strSQLS)
        {
            // The empty key sends Open to the stored connection string or the "Default" entry.
            return this.Transaction("", strSQLS);
        }
        public int Transaction(string strSQL, bool IsCommit, string ConnectionKey)
        {
            // Queues strSQL with no parameters. When IsCommit is true, the whole queue is executed
            // on ConnectionKey.
            return this.Transaction(strSQL, null, IsCommit, ConnectionKey);
        }
        public void Transaction(string strSQL)
        {
            // Only queues the statement. Nothing reaches the database until a later call passes
            // IsCommit as true.
            Transaction(strSQL, null, false, "");
        }

        public void Transaction(string strSQL, System.Data.IDataParameter[] Parameters)
        {
            Transaction(strSQL, Parameters, false, "");
        }
        public int Transaction(string strSQL, System.Data.IDataParameter[] Parameters, bool IsCommit)
        {
            return Transaction(strSQL, Parameters, IsCommit, "");
        }
        /// <summary>
        ///  執行交易
        /// </summary>
        /// <param name="strSQL">SQL指令</param>
        /// <param name="Parameters">Command參數</param>
        /// <param name="IsCommit">是否Commit</param>
        /// <param name="ConnectionKey">連線</param>
        /// <returns></returns>
        public int Transaction(string strSQL, System.Data.IDataParameter[] Parameters, bool IsCommit, string ConnectionKey)
        {
            // Returns the summed rows-affected count on commit, -1 after a rollback, and 0 when it
            // only queued a statement or the queue was empty.
            int Result = 0;
            int intLoc = 0;

            // A null or empty strSQL adds nothing, so Transaction(null, null, true, key) simply
            // commits what is already queued.
            if (!string.IsNullOrEmpty(strSQL))
            {
                RunSQLList C = new RunSQLList(strSQL, Parameters);
                TransSQL.Add(C);
            }
            // The queue is kept in TransSQL across calls on the same instance, and the key passed
            // here alone decides which connection runs every queued statement.
            if (IsCommit && TransSQL.Count > 0)
            {
                if (Open(ConnectionKey))
                {
                    string tempsql = "";
                    // All queued statements share this one transaction, so either all of them
                    // commit or all are rolled back.
                    DbTransaction t = DbCon.BeginTransaction();
                    try
                    {
                        // Each entry keeps its SQL and parameters, which are attached only when
                        // IsUseParameters is set.
                        foreach (RunSQLList SQ in TransSQL)
                        {
                            DbCommand command = CreateCommand(SQ.SQL, DbCon, t);
                            if (SQ.IsUseParameters)
                            {
                                command.Parameters.AddRange(SQ.Parameters);
                            }
                            Result += command.ExecuteNonQuery();
                            command.Dispose();
                            // intLoc counts only completed statements, so in the catch block it
                            // indexes the statement that failed.
                            intLoc++;
                        }
                        t.Commit();
                    }
                    catch (Exception ex)
                    {
                        // For example, with queued statements A, B and C, a failure in B leaves
                        // intLoc at 1. A is rolled back, TransSQL[1] (B) is logged, and -1 is
                        // returned.
                        Result = -1;
                        t.Rollback();
                        // The failing statement and its parameters are logged, not the whole
                        // batch.
                        RunSQLList LOC = (RunSQLList)TransSQL[intLoc];
                        SetExLog(ex, LOC.SQL, LOC.Parameters, false);
                    }
                    finally
                    {
                        t.Dispose();
                        // The queue is cleared after a commit and after a rollback alike. If Open
                        // fails, this block is never reached and the queue keeps its statements
                        // for a later commit.
                        this.TransSQL.Clear();
                        CloseDB();
                    }
                }
            }
            return Result;
        }
        /// <summary>
        /// 執行交易:使用者自行準備SQL陣列
        /// </summary>
        /// <param name="ConnectionKey">連線字串名字 Key</param>
        /// <param name="strSQLS">SQL指令陣列</param>
        /// <returns></returns>
        public int Transaction(string ConnectionKey, string[] strSQLS)
        {
            // Runs the given array in one transaction, independently of the TransSQL queue. It
            // returns the sum of rows affected, -1 after a rollback, or 0 if the connection fails
            // to open.
            int Result = 0;
            int intLoc = 0;
            string tempsql;
            if (Open(ConnectionKey))
            {
                System.Data.Common.DbTransaction t = DbCon.BeginTransaction();
                try
                {
                    // For example, statements affecting 2, 0 and 5 rows commit with a result of 7.
                    foreach(string SQ in strSQLS)
                    {
                        tempsql = SQ; //儲存Get 交易 SQL
                        // Incremented before execution, so intLoc - 1 is always the index of the
                        // statement currently running.
                        intLoc++;
                        DbCommand command = CreateCommand(tempsql, DbCon, t);
                        Result += command.ExecuteNonQuery();
                        command.Dispose();
                    }
                    t.Commit();
                }
                catch (Exception ex)
                {
                    // Any failure rolls back every statement already executed in this batch.
                    Result = -1;
                    t.Rollback();
                    // With three statements where the second throws, intLoc is 2, so strSQLS[1] is
                    // logged.
                    SetExLog(ex, strSQLS[intLoc - 1], null, false);
 
                }
                finally
                {
                    t.Dispose();
                    CloseDB();
                }
            }
            return Result;
        }

        #endregion
        #endregion

        #region 記錄錯誤Log
        /// <summary>
        /// 設定錯誤記錄檔
        /// </summary>
        /// <param name="Ex"></param>
        /// <param name="strSQL"></param>
        /// <param name="Parameters"></param>
        /// <param name="IsStoreProcedure"></param>
        private void SetExLog(Exception Ex, string strSQL, System.Data.IDataParameter[] Parameters, bool IsStoreProcedure)
        {
            // Writes the full exception and the SQL to standard output before the file log, which
            // depends on configuration.
            Console.WriteLine("DbException :" + Ex.ToString());
            Console.WriteLine("DbException SQL Code :" + strSQL);
            // This stores the message that ErrorMsg returns to callers.
            this.Err = Ex.Message;

            //帶入參數
            if (Parameters != null && Parameters.Length > 0)
            {
                // One slot per parameter plus a last slot for the SQL. For example, @id=5 and
                // @name=x give "@id = 5", "@name = x", and then "SQL Code = ...".
                string[] ErrMsg = new string[Parameters.Length + 1];
                for (int i = 0; i < Parameters.Length; i++)
                {
                    ErrMsg[i] = string.Format("{0} = {1}", Parameters[i].ParameterName, Convert.ToString(Parameters[i].Value));
                }
                // The SQL line always comes after the parameter lines, at index Parameters.Length.
                ErrMsg[Parameters.Length] = "SQL Code = " + strSQL;
                SetLogData(Ex, ErrMsg);
            }
            else
            {
                // Without parameters, the SQL alone becomes a one-line block in the log entry.
                SetLogData(Ex, strSQL);
            }
        }
        /// <summary>
        /// 設定錯誤記錄檔
        /// </summary>
        /// <param name="Ex"></param>
        private void SetExLog(Exception Ex)
        {
            // Logs the exception with an empty message line and no SQL.
            Console.WriteLine(Ex.ToString());
            this.Err = Ex.Message;
            SetLogData(Ex, "");
        }

        private void SetLogData(Exception Ex, string[] ErrMsg)
        {

            // Each entry is a timestamp, an optional dashed block of message lines, the exception
            // text and a closing separator line.
            StringBuilder sb = new StringBuilder();
            sb.AppendLine(DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss"));

            //帶入使用者自訂參數
            if (ErrMsg != null && ErrMsg.Length > 0)
            {
                // Because the string overload always wraps its text in a one-element array, this
                // block appears even when the text is empty.
                sb.AppendLine("   ------------------------------------------------------------------------------------");
                for (int i = 0; i < ErrMsg.Length; i++)
                {
                    sb.AppendLine("   " + ErrMsg[i]);
                }
                sb.AppendLine("   ------------------------------------------------------------------------------------");
            }
            sb.AppendLine("   " + Ex.ToString());
            sb.AppendLine("=======================================================================================");

            //----------取出網站寫入Log的權限設定值--------------
            //是否儲存Log檔
            try
            {
                // Nothing is written unless the "DBLog" app setting exists and parses as a boolean
                // true. For example, "True" enables logging, while "yes" fails TryParse and writes
                // nothing.
                if (ConfigurationManager.AppSettings["DBLog"] != null)
                {
                    bool LogStatus = false;
                    // The file sits in the application base directory under the fixed name
                    // DBErrLog.txt.
                    if (bool.TryParse(ConfigurationManager.AppSettings["DBLog"].ToString(), out LogStatus))
                    {
                        if (LogStatus)
                        {
                            //取得Log檔路徑
                            string LogFilePath = "";
                            //檔案是在GSS.Library.DataAccess裡面 所以無法使用Siteconfig (Web.config)
                            //改成 使用專案本身所在位置
                            LogFilePath = System.AppDomain.CurrentDomain.BaseDirectory + "\\DBErrLog.txt";
                            //存放記錄檔
                            if (File.Exists(LogFilePath))
                            {
                                // Checks the size of the existing file before writing the new
                                // entry.
                                FileInfo info1 = new FileInfo(LogFilePath);
                                //如果檔案大小>1M就行清理
                                if (info1.Length > 1000000)
                                {
                                    // Once the file exceeds 1,000,000 bytes it is overwritten with
                                    // only the current entry, so the log restarts rather than
                                    // growing without limit.
                                    File.WriteAllText(LogFilePath, sb.ToString());
                                    return;
                                }
                            }
                            //內容附加至Log檔
                            File.AppendAllText(LogFilePath, sb.ToString());
                        }
                    }
                }
                //----------取出網站寫入Log的權限設定值--------------
            }
            catch (Exception) { }
        }
        /// <summary>
        /// Wraps the single message in a one-element array so that every entry goes through the
        /// same formatting path. The empty catch above means a logging failure never reaches the
        /// caller.
        /// </summary>
        private void SetLogData(Exception Ex, string ErrMsg)
        {
            this.SetLogData(Ex, new string[] { ErrMsg });
        }

        #endregion


    }
}
