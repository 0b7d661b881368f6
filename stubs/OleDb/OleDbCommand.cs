// Stand-in for the Access database engine OLE DB provider (Microsoft.ACE.OLEDB.12.0 / Microsoft.Jet.OLEDB.4.0),
// written for this project: Access databases are stored as SQLite files (Mono.Data.Sqlite).
//
// How a store plugs in (Excel workbooks):
// An open OleDbConnection talks to one IOleDbStore, chosen in OleDbConnection.Open from the connection string:
// an Access database (AccessDatabase.cs) unless Extended Properties name Excel. For Excel, Open calls the
// partial method OleDbConnection.OpenExcel(path, extendedProperties, ref store); while nothing implements it,
// Open throws NotSupportedException("Excel"). The Excel part goes in its own file, ExcelWorkbook.cs:
//
//     partial class OleDbConnection
//     {
//         static partial void OpenExcel(string path, string extendedProperties, ref IOleDbStore store)
//         {
//             store = new ExcelWorkbook(path, extendedProperties);
//         }
//     }
//     internal sealed class ExcelWorkbook : IOleDbStore { ... }
//
// path is the Data Source with '\' turned into '/' on Linux; extendedProperties is e.g. "Excel 8.0;HDR=NO".
// The store gets the command text as written and the parameter values in collection order (ReturnValue and
// Output parameters left out, null passed as DBNull.Value); it binds them by position. Commands, adapters
// and transactions need nothing else.
using System.Data.Common;
using System.Linq;

namespace System.Data.OleDb
{
    /// <summary>The database behind an open OleDbConnection.</summary>
    internal interface IOleDbStore : IDisposable
    {
        /// <summary>Runs a statement that returns no rows; returns the rows it changed (-1 when that does not apply).</summary>
        int ExecuteNonQuery(string sql, object[] args);

        /// <summary>
        /// Runs a query. <paramref name="behavior"/> may hold SchemaOnly (columns, no rows: FillSchema) and
        /// KeyInfo; CloseConnection is handled by OleDbCommand. Wrap the rows as
        /// <c>new OleDbDataReader(source, fieldTypes, columnSizes)</c>, e.g. over a DataTable's CreateDataReader().
        /// </summary>
        OleDbDataReader ExecuteReader(string sql, object[] args, CommandBehavior behavior);

        void BeginTransaction();
        void Commit();
        void Rollback();
    }

    public sealed class OleDbCommand : DbCommand
    {
        private readonly OleDbParameterCollection _parameters = new OleDbParameterCollection();
        private OleDbConnection _connection;

        public override string CommandText { get; set; } = "";
        public override int CommandTimeout { get; set; } = 30;
        public override CommandType CommandType { get; set; } = CommandType.Text;
        public override bool DesignTimeVisible { get; set; } = true;
        public override UpdateRowSource UpdatedRowSource { get; set; } = UpdateRowSource.Both;

        protected override DbConnection DbConnection
        {
            get => _connection;
            set => _connection = (OleDbConnection)value;
        }

        protected override DbParameterCollection DbParameterCollection => _parameters;

        // The connection's store has a single transaction; the command needs no link to it.
        protected override DbTransaction DbTransaction { get; set; }

        public override void Cancel() { }

        public override void Prepare() { }

        protected override DbParameter CreateDbParameter() => new OleDbParameter();

        public override int ExecuteNonQuery() => Store().ExecuteNonQuery(CommandText, Arguments());

        public override object ExecuteScalar()
        {
            using (DbDataReader reader = ExecuteDbDataReader(CommandBehavior.Default))
                return reader.Read() && reader.FieldCount > 0 ? reader.GetValue(0) : null;
        }

        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
        {
            OleDbDataReader reader = Store().ExecuteReader(CommandText, Arguments(), behavior);
            if ((behavior & CommandBehavior.CloseConnection) != 0)
                reader.CloseConnection = _connection;
            return reader;
        }

        private IOleDbStore Store()
        {
            if (_connection == null || _connection.State != ConnectionState.Open)
                throw new InvalidOperationException("The command requires an open and available Connection. The connection's current state is closed.");
            if (string.IsNullOrEmpty(CommandText))
                throw new InvalidOperationException("The command's CommandText property has not been initialized.");
            if (CommandType != CommandType.Text)
                throw new NotSupportedException("CommandType " + CommandType + " is not supported by this provider.");
            return _connection.Store;
        }

        // OLE DB binds by position; the ReturnValue parameter DataAccessBase adds is not bound.
        private object[] Arguments() => _parameters.Cast<OleDbParameter>()
            .Where(p => p.Direction == ParameterDirection.Input || p.Direction == ParameterDirection.InputOutput)
            .Select(p => p.Value ?? DBNull.Value)
            .ToArray();
    }
}
