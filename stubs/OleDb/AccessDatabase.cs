// Stand-in for the Access database engine OLE DB provider (Microsoft.ACE.OLEDB.12.0 / Microsoft.Jet.OLEDB.4.0),
// written for this project: Access databases are stored as SQLite files (Mono.Data.Sqlite).
// This file is the store for one open Access database: it runs the translated SQL (AccessSql.cs) on the
// SQLite file and types the results by the Access types the tables declare.
using System.Collections.Generic;
using System.Data.Common;
using System.IO;
using System.Linq;
using Mono.Data.Sqlite;

namespace System.Data.OleDb
{
    internal sealed class AccessDatabase : IOleDbStore
    {
        private readonly SqliteConnection _db;

        public AccessDatabase(string path)
        {
            // As in Access, a missing file is an error: SQLite must not create an empty one.
            if (!File.Exists(path))
                throw new OleDbException("Could not find file '" + path + "'.");
            var settings = new DbConnectionStringBuilder { ["Data Source"] = path, ["FailIfMissing"] = "True" };
            _db = new SqliteConnection(settings.ConnectionString);
            try
            {
                _db.Open();
                Execute("SELECT COUNT(*) FROM sqlite_master"); // fails on a file that is no database
            }
            catch (SqliteException e)
            {
                _db.Dispose();
                throw new OleDbException("Unrecognized database format '" + path + "'.", e);
            }
        }

        public int ExecuteNonQuery(string sql, object[] args)
        {
            AccessStatement statement = AccessSql.Translate(sql);
            if (statement.AlterColumn != null)
            {
                AlterColumn(statement.AlterTable, statement.AlterColumn, statement.AlterType);
                return -1;
            }
            using (SqliteCommand command = Command(statement, args))
            {
                int rows = command.ExecuteNonQuery();
                return statement.ChangesRows ? rows : -1;
            }
        }

        public OleDbDataReader ExecuteReader(string sql, object[] args, CommandBehavior behavior)
        {
            AccessStatement statement = AccessSql.Translate(sql);
            if (statement.AlterColumn != null)
            {
                AlterColumn(statement.AlterTable, statement.AlterColumn, statement.AlterType);
                return new OleDbDataReader(new DataTable().CreateDataReader());
            }
            SqliteDataReader source;
            // Disposing the command while its reader is open hands it to the reader, which disposes it on Close.
            using (SqliteCommand command = Command(statement, args))
                source = command.ExecuteReader(behavior & (CommandBehavior.SchemaOnly | CommandBehavior.SingleRow | CommandBehavior.SingleResult));
            var types = new Type[source.FieldCount];
            var sizes = new int[source.FieldCount];
            for (int i = 0; i < types.Length; i++)
                types[i] = AccessType(source.GetDataTypeName(i), source.GetFieldType(i), out sizes[i]);
            return new OleDbDataReader(source, types, sizes);
        }

        public void BeginTransaction() => Execute("BEGIN IMMEDIATE");
        public void Commit() => Execute("COMMIT");
        public void Rollback() => Execute("ROLLBACK");

        public void Dispose() => _db.Dispose();

        /// <summary>
        /// The .NET type of a result column: by the Access type its table declares (TEXT(n) and VARCHAR
        /// string, sized n, 255 without a size; LONG and INTEGER Int32; YESNO and BIT Boolean; DATETIME);
        /// for an expression, by what SQLite holds (an integer is an Access Long).
        /// </summary>
        private static Type AccessType(string declared, Type stored, out int size)
        {
            size = 0;
            string name = declared.Trim().ToUpperInvariant();
            int open = name.IndexOf('(');
            int length = 0;
            if (open >= 0)
            {
                int.TryParse(name.Substring(open + 1).TrimEnd(')', ' ').Split(',')[0], out length);
                name = name.Substring(0, open).Trim();
            }
            switch (name)
            {
                case "TEXT":
                case "VARCHAR":
                    size = length > 0 ? length : 255;
                    return typeof(string);
                case "LONG":
                case "INTEGER":
                    return typeof(int);
                case "YESNO":
                case "BIT":
                    return typeof(bool);
                case "DATETIME":
                    return typeof(DateTime);
            }
            if (stored == typeof(long))
                return typeof(int);
            if (stored == typeof(object))
                return typeof(string); // no row to judge by, or a Null: taken as text
            return stored;
        }

        private SqliteCommand Command(AccessStatement statement, object[] args)
        {
            if (args.Length < statement.ParameterCount)
                throw new OleDbException("No value given for one or more required parameters.");
            // Values past the markers are left unbound, as OLE DB leaves them.
            return Command(statement.Sql, args.Take(statement.ParameterCount).ToArray());
        }

        // The command for sql whose markers are @p0, @p1, ...; Yes/No values are stored as 1 and 0.
        private SqliteCommand Command(string sql, params object[] args)
        {
            SqliteCommand command = _db.CreateCommand();
            command.CommandText = sql;
            for (int i = 0; i < args.Length; i++)
            {
                object value = args[i] is bool flag ? (flag ? 1L : 0L) : args[i] ?? DBNull.Value;
                command.Parameters.Add(new SqliteParameter("@p" + i, value));
            }
            return command;
        }

        // ALTER TABLE t ALTER COLUMN c type, which SQLite lacks: the table is rebuilt with the column
        // declared anew (rows, indexes and triggers kept), all or nothing.
        private void AlterColumn(string table, string column, string type)
        {
            string name = null, rebuilt = null;
            var dependents = new List<string>();
            using (SqliteCommand command = Command("SELECT name, sql FROM sqlite_master WHERE type = 'table' AND name = @p0 COLLATE NOCASE", table))
            using (SqliteDataReader reader = command.ExecuteReader())
            {
                if (reader.Read())
                {
                    name = reader.GetString(0);
                    rebuilt = AccessSql.ChangeColumnType(reader.GetString(1), name + "_oledb_alter", column, type);
                }
            }
            if (name == null)
                throw new OleDbException("The Microsoft Access database engine cannot find the input table or query '" + table + "'.");
            if (rebuilt == null)
                throw new OleDbException("Field '" + column + "' not found in table '" + table + "'.");
            using (SqliteCommand command = Command("SELECT sql FROM sqlite_master WHERE type IN ('index', 'trigger') AND sql IS NOT NULL AND tbl_name = @p0", name))
            using (SqliteDataReader reader = command.ExecuteReader())
                while (reader.Read())
                    dependents.Add(reader.GetString(0));

            // Legacy renaming leaves views and triggers that name the table as they are.
            Execute("PRAGMA legacy_alter_table = ON");
            Execute("SAVEPOINT oledb_alter_column");
            try
            {
                Execute(rebuilt);
                Execute("INSERT INTO [" + name + "_oledb_alter] SELECT * FROM [" + name + "]");
                Execute("DROP TABLE [" + name + "]");
                Execute("ALTER TABLE [" + name + "_oledb_alter] RENAME TO [" + name + "]");
                foreach (string sql in dependents)
                    Execute(sql);
                Execute("RELEASE oledb_alter_column");
            }
            catch
            {
                Execute("ROLLBACK TO oledb_alter_column");
                Execute("RELEASE oledb_alter_column");
                throw;
            }
            finally
            {
                Execute("PRAGMA legacy_alter_table = OFF");
            }
        }

        private void Execute(string sql)
        {
            using (SqliteCommand command = Command(sql))
                command.ExecuteNonQuery();
        }
    }
}
