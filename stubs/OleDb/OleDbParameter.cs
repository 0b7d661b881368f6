// Stand-in for the Access database engine OLE DB provider (Microsoft.ACE.OLEDB.12.0 / Microsoft.Jet.OLEDB.4.0),
// written for this project: Access databases are stored as SQLite files (Mono.Data.Sqlite).
// A parameter value; OLE DB binds it by its position in the collection, never by its name.
using System.Data.Common;

namespace System.Data.OleDb
{
    public sealed class OleDbParameter : DbParameter
    {
        private string _name = "";
        private string _sourceColumn = "";

        public OleDbParameter() { }

        public OleDbParameter(string name, object value)
        {
            ParameterName = name;
            Value = value;
        }

        public override DbType DbType { get; set; } = DbType.Object;
        public override ParameterDirection Direction { get; set; } = ParameterDirection.Input;
        public override bool IsNullable { get; set; }
        public override int Size { get; set; }
        public override bool SourceColumnNullMapping { get; set; }
        public override object Value { get; set; }

        public override string ParameterName
        {
            get => _name;
            set => _name = value ?? "";
        }

        public override string SourceColumn
        {
            get => _sourceColumn;
            set => _sourceColumn = value ?? "";
        }

        public override void ResetDbType() => DbType = DbType.Object;
    }
}
