// Stand-in for the Access database engine OLE DB provider (Microsoft.ACE.OLEDB.12.0 / Microsoft.Jet.OLEDB.4.0),
// written for this project: Access databases are stored as SQLite files (Mono.Data.Sqlite).
// The rows of a query: a store's reader with each column given the .NET type the store assigns it.
using System.Collections;
using System.Data.Common;
using System.Globalization;

namespace System.Data.OleDb
{
    public sealed class OleDbDataReader : DbDataReader
    {
        private readonly DbDataReader _source;
        private Type[] _fieldTypes;   // per column; null: the source's own types
        private int[] _columnSizes;   // per column, for FillSchema's MaxLength; 0: the source's own

        /// <summary>
        /// Wraps <paramref name="source"/>; values are converted to <paramref name="fieldTypes"/> and
        /// the schema reports <paramref name="columnSizes"/> (both optional).
        /// </summary>
        internal OleDbDataReader(DbDataReader source, Type[] fieldTypes = null, int[] columnSizes = null)
        {
            _source = source;
            _fieldTypes = fieldTypes;
            _columnSizes = columnSizes;
        }

        /// <summary>Closed with the reader (CommandBehavior.CloseConnection).</summary>
        internal OleDbConnection CloseConnection { get; set; }

        public override int Depth => 0;
        public override int FieldCount => _source.FieldCount;
        public override bool HasRows => _source.HasRows;
        public override bool IsClosed => _source.IsClosed;
        public override int RecordsAffected => _source.RecordsAffected;
        public override object this[int ordinal] => GetValue(ordinal);
        public override object this[string name] => GetValue(GetOrdinal(name));

        public override bool Read() => _source.Read();

        public override bool NextResult()
        {
            _fieldTypes = null;
            _columnSizes = null;
            return _source.NextResult();
        }

        public override void Close()
        {
            if (!_source.IsClosed)
                _source.Close();
            OleDbConnection connection = CloseConnection;
            CloseConnection = null;
            connection?.Close();
        }

        public override string GetName(int ordinal) => _source.GetName(ordinal);

        public override int GetOrdinal(string name)
        {
            int match = -1;
            for (int i = 0; i < FieldCount; i++)
            {
                string field = GetName(i);
                if (field == name)
                    return i;
                if (match < 0 && string.Equals(field, name, StringComparison.OrdinalIgnoreCase))
                    match = i;
            }
            if (match < 0)
                throw new IndexOutOfRangeException(name);
            return match;
        }

        public override Type GetFieldType(int ordinal) => _fieldTypes?[ordinal] ?? _source.GetFieldType(ordinal);

        /// <summary>
        /// Named from the .NET field type, not the column's stored type, so decimal, Int16, Guid,
        /// byte[] and any other unlisted type give DBTYPE_VARIANT, where the real reader names each
        /// column's own OLE DB type.
        /// </summary>
        public override string GetDataTypeName(int ordinal)
        {
            switch (Type.GetTypeCode(GetFieldType(ordinal)))
            {
                case TypeCode.String: return "DBTYPE_WVARCHAR";
                case TypeCode.Int32: return "DBTYPE_I4";
                case TypeCode.Int64: return "DBTYPE_I8";
                case TypeCode.Boolean: return "DBTYPE_BOOL";
                case TypeCode.DateTime: return "DBTYPE_DATE";
                case TypeCode.Double: return "DBTYPE_R8";
                default: return "DBTYPE_VARIANT";
            }
        }

        public override object GetValue(int ordinal)
        {
            object value = _source.GetValue(ordinal);
            Type type = GetFieldType(ordinal);
            if (value == null || value is DBNull || value.GetType() == type)
                return value ?? DBNull.Value;
            return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }

        public override int GetValues(object[] values)
        {
            int count = Math.Min(values.Length, FieldCount);
            for (int i = 0; i < count; i++)
                values[i] = GetValue(i);
            return count;
        }

        public override bool IsDBNull(int ordinal) => _source.IsDBNull(ordinal);
        public override bool GetBoolean(int ordinal) => (bool)GetValue(ordinal);
        public override byte GetByte(int ordinal) => (byte)GetValue(ordinal);
        public override char GetChar(int ordinal) => (char)GetValue(ordinal);
        public override DateTime GetDateTime(int ordinal) => (DateTime)GetValue(ordinal);
        public override decimal GetDecimal(int ordinal) => (decimal)GetValue(ordinal);
        public override double GetDouble(int ordinal) => (double)GetValue(ordinal);
        public override float GetFloat(int ordinal) => (float)GetValue(ordinal);
        public override Guid GetGuid(int ordinal) => (Guid)GetValue(ordinal);
        public override short GetInt16(int ordinal) => (short)GetValue(ordinal);
        public override int GetInt32(int ordinal) => (int)GetValue(ordinal);
        public override long GetInt64(int ordinal) => (long)GetValue(ordinal);
        public override string GetString(int ordinal) => (string)GetValue(ordinal);

        public override long GetBytes(int ordinal, long dataOffset, byte[] buffer, int bufferOffset, int length) =>
            _source.GetBytes(ordinal, dataOffset, buffer, bufferOffset, length);

        public override long GetChars(int ordinal, long dataOffset, char[] buffer, int bufferOffset, int length) =>
            _source.GetChars(ordinal, dataOffset, buffer, bufferOffset, length);

        public override IEnumerator GetEnumerator() => new DbEnumerator(this);

        public override DataTable GetSchemaTable()
        {
            DataTable schema = _source.GetSchemaTable();
            // The schema is the source's own, with only DataType and ColumnSize rewritten, so its
            // other columns follow Mono.Data.Sqlite rather than OLE DB.
            if (schema == null || _fieldTypes == null)
                return schema;
            for (int i = 0; i < schema.Rows.Count && i < _fieldTypes.Length; i++)
            {
                schema.Rows[i][SchemaTableColumn.DataType] = _fieldTypes[i];
                if (_columnSizes != null && _columnSizes[i] > 0)
                    schema.Rows[i][SchemaTableColumn.ColumnSize] = _columnSizes[i];
            }
            return schema;
        }
    }
}
