// Stand-in for the Access database engine OLE DB provider (Microsoft.ACE.OLEDB.12.0 / Microsoft.Jet.OLEDB.4.0),
// written for this project: Access databases are stored as SQLite files (Mono.Data.Sqlite).
// The connection reads the OLE DB connection string and opens the store it names (see OleDbCommand.cs).
using System.Data.Common;
using System.IO;

namespace System.Data.OleDb
{
    public sealed partial class OleDbConnection : DbConnection
    {
        private string _connectionString = "";
        private string _dataSource = "";
        private IOleDbStore _store;

        public override string ConnectionString
        {
            get => _connectionString;
            set
            {
                if (_store != null)
                    throw new InvalidOperationException("Not allowed to change the 'ConnectionString' property. The connection's current state is open.");
                _connectionString = value ?? "";
            }
        }

        public override string Database => "";
        public override string DataSource => _dataSource;
        /// <summary>
        /// The version is fixed and is given even while the connection is closed, where the real
        /// OleDbConnection reports the engine's version and throws when closed.
        /// </summary>
        public override string ServerVersion => "12.00.0000";
        public override ConnectionState State => _store == null ? ConnectionState.Closed : ConnectionState.Open;

        internal IOleDbStore Store => _store;

        /// <summary>Implemented in ExcelWorkbook.cs by the Excel part: sets <paramref name="store"/> to the workbook.</summary>
        static partial void OpenExcel(string path, string extendedProperties, ref IOleDbStore store);

        public override void Open()
        {
            if (_store != null)
                throw new InvalidOperationException("The connection was not closed. The connection's current state is open.");
            var settings = new DbConnectionStringBuilder { ConnectionString = _connectionString };
            string provider = Setting(settings, "Provider");
            if (provider.Length == 0)
                throw new ArgumentException("An OLE DB Provider was not specified in the ConnectionString.  An example would be, 'Provider=SQLOLEDB;'.");
            if (!provider.StartsWith("Microsoft.ACE.OLEDB.", StringComparison.OrdinalIgnoreCase)
                && !provider.StartsWith("Microsoft.Jet.OLEDB.", StringComparison.OrdinalIgnoreCase))
                throw new InvalidOperationException("The '" + provider + "' provider is not registered on the local machine.");
            string path = Setting(settings, "Data Source");
            if (Path.DirectorySeparatorChar == '/')
                path = path.Replace('\\', '/');
            string extendedProperties = Setting(settings, "Extended Properties");

            IOleDbStore store = null;
            if (extendedProperties.IndexOf("Excel", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                OpenExcel(path, extendedProperties, ref store);
                // Excel sources open only if OpenExcel is implemented; otherwise this throws,
                // where the real ACE provider opens the workbook itself.
                if (store == null)
                    throw new NotSupportedException("Excel");
            }
            else
            {
                store = new AccessDatabase(path);
            }
            _dataSource = path;
            _store = store;
        }

        public override void Close()
        {
            IOleDbStore store = _store;
            _store = null;
            store?.Dispose();
        }

        public override void ChangeDatabase(string databaseName) => throw new NotSupportedException();

        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel)
        {
            if (_store == null)
                throw new InvalidOperationException("BeginTransaction requires an open and available Connection. The connection's current state is closed.");
            // The isolation level is only stored on the transaction and never reaches the store,
            // unlike the real provider, which hands it to the engine.
            _store.BeginTransaction();
            return new OleDbTransaction(this, isolationLevel);
        }

        protected override DbCommand CreateDbCommand() => new OleDbCommand { Connection = this };

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                Close();
            base.Dispose(disposing);
        }

        private static string Setting(DbConnectionStringBuilder settings, string key) =>
            settings.TryGetValue(key, out object value) ? Convert.ToString(value).Trim() : "";
    }

    internal sealed class OleDbTransaction : DbTransaction
    {
        private OleDbConnection _connection; // null once committed or rolled back
        private readonly IsolationLevel _isolationLevel;

        public OleDbTransaction(OleDbConnection connection, IsolationLevel isolationLevel)
        {
            _connection = connection;
            _isolationLevel = isolationLevel;
        }

        public override IsolationLevel IsolationLevel => _isolationLevel;
        protected override DbConnection DbConnection => _connection;

        public override void Commit()
        {
            Store().Commit();
            _connection = null;
        }

        public override void Rollback()
        {
            Store().Rollback();
            _connection = null;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && _connection != null && _connection.State == ConnectionState.Open)
                Rollback();
            base.Dispose(disposing);
        }

        private IOleDbStore Store()
        {
            if (_connection == null || _connection.Store == null)
                throw new InvalidOperationException("This OleDbTransaction has completed; it is no longer usable.");
            return _connection.Store;
        }
    }

    /// <summary>An error reported by the database engine, as OLE DB reports it.</summary>
    internal sealed class OleDbException : DbException
    {
        /// <summary>
        /// Holds only a message and an inner exception; the real OleDbException also exposes the
        /// provider's Errors collection.
        /// </summary>
        public OleDbException(string message, Exception inner = null) : base(message, inner) { }
    }
}
