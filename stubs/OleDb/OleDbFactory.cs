// Stand-in for the Access database engine OLE DB provider (Microsoft.ACE.OLEDB.12.0 / Microsoft.Jet.OLEDB.4.0),
// written for this project: Access databases are stored as SQLite files (Mono.Data.Sqlite).
// The factory DbProviderFactories hands out for "System.Data.OleDb" once Register has run.
using System.Data.Common;
using System.Linq;
using System.Reflection;

namespace System.Data.OleDb
{
    public sealed class OleDbFactory : DbProviderFactory
    {
        public static readonly OleDbFactory Instance = new OleDbFactory();

        private OleDbFactory() { }

        public override DbConnection CreateConnection() => new OleDbConnection();
        public override DbCommand CreateCommand() => new OleDbCommand();
        public override DbDataAdapter CreateDataAdapter() => new OleDbDataAdapter();
        public override DbParameter CreateParameter() => new OleDbParameter();

        /// <summary>
        /// Points the "System.Data.OleDb" entry of DbProviderFactories at this factory. Mono wires that
        /// name to its own unimplemented provider and a config file cannot replace it, so the entry of
        /// the provider table (the private static DataTable _providerTable) is rewritten. Call it first
        /// in Main and in test setup.
        /// </summary>
        public static void Register()
        {
            DbProviderFactories.GetFactoryClasses(); // builds the table
            FieldInfo field = typeof(DbProviderFactories).GetField("_providerTable", BindingFlags.Static | BindingFlags.NonPublic)
                ?? typeof(DbProviderFactories).GetFields(BindingFlags.Static | BindingFlags.NonPublic).First(f => f.FieldType == typeof(DataTable));
            var table = (DataTable)field.GetValue(null);
            DataRow row = table.Rows.Cast<DataRow>().First(r => (string)r["InvariantName"] == "System.Data.OleDb");
            DataColumn column = table.Columns["AssemblyQualifiedName"];
            bool readOnly = column.ReadOnly;
            column.ReadOnly = false;
            row[column] = typeof(OleDbFactory).AssemblyQualifiedName;
            column.ReadOnly = readOnly;
        }
    }
}
