// Stand-in for the Access database engine OLE DB provider (Microsoft.ACE.OLEDB.12.0 / Microsoft.Jet.OLEDB.4.0),
// written for this project: Access databases are stored as SQLite files (Mono.Data.Sqlite).
// This file is the store for an Excel 8.0 workbook (.xls), read and written through NPOI's HSSF. It runs what
// the program sends: SELECT * or [column], ... FROM a table, optionally WHERE [column] <> ''; UPDATE table SET
// column = ?, ...; INSERT INTO table VALUES (?, ...), appended below the sheet's last used row. A table is
// [Sheet$] (the used area), [Sheet$B2:H2] (a range) or a bare Sheet. HDR=Yes (the default) takes column names
// from the table's first row, a blank heading named F and its column number; HDR=NO names them F1...Fn. Every
// cell is read as text, as IMEX=1 reads it (the program reads only so); a blank cell reads as Null. Changes
// are written to the file at once, or at Commit within a transaction.
using System.Collections;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.SS.Util;

namespace System.Data.OleDb
{
    partial class OleDbConnection
    {
        static partial void OpenExcel(string path, string extendedProperties, ref IOleDbStore store)
        {
            store = new ExcelWorkbook(path, extendedProperties);
        }
    }

    internal sealed class ExcelWorkbook : IOleDbStore
    {
        private const RegexOptions Options = RegexOptions.IgnoreCase | RegexOptions.Singleline;
        private static readonly Regex Select = new Regex(@"^\s*SELECT\s+(?<columns>.+?)\s+FROM\s+(?<table>\[[^\]]+\]|\S+)(\s+WHERE\s+(?<where>\[[^\]]+\]|\S+)\s*<>\s*''\s*)?\s*;?\s*$", Options);
        private static readonly Regex Update = new Regex(@"^\s*UPDATE\s+(?<table>\[[^\]]+\]|\S+)\s+SET\s+(?<set>.+?)\s*;?\s*$", Options);
        private static readonly Regex Insert = new Regex(@"^\s*INSERT\s+INTO\s+(?<table>\[[^\]]+\]|\S+)\s+VALUES\s*\((?<values>.*)\)\s*;?\s*$", Options);
        private static readonly Regex Marker = new Regex(@"^\s*(\?|@\w+)\s*$");

        private readonly string _path;
        private readonly bool _header;
        private HSSFWorkbook _book;
        private bool _inTransaction;

        public ExcelWorkbook(string path, string extendedProperties)
        {
            if (!File.Exists(path))
                throw new OleDbException("Could not find file '" + path + "'.");
            _path = path;
            _header = !Regex.IsMatch(extendedProperties, @"(^|;)\s*HDR\s*=\s*NO\s*(;|$)", RegexOptions.IgnoreCase);
            Load();
        }

        /// <summary>
        /// Only the SELECT forms matched by Select run here, and args is never read. The ACE
        /// provider, unlike this stub, takes general Access SQL against a sheet and binds ? markers
        /// in any query. Any other query here throws the incomplete-clause error.
        /// </summary>
        public OleDbDataReader ExecuteReader(string sql, object[] args, CommandBehavior behavior)
        {
            Match match = Select.Match(sql);
            if (!match.Success)
                throw new OleDbException("Syntax error in query. Incomplete query clause.");
            Table table = Find(match.Groups["table"].Value);
            var result = new DataTable();
            string columns = match.Groups["columns"].Value.Trim();
            int[] picked = columns == "*" ? Enumerable.Range(0, table.Names.Length).ToArray()
                : columns.Split(',').Select(name => table.Column(name)).ToArray();
            foreach (int column in picked)
                result.Columns.Add(table.Names[column], typeof(string));
            int where = match.Groups["where"].Success ? table.Column(match.Groups["where"].Value) : -1;
            for (int row = table.Top; row <= table.Bottom && (behavior & CommandBehavior.SchemaOnly) == 0; row++)
            {
                if (where >= 0 && string.IsNullOrEmpty(table.Text(row, where) as string))
                    continue;
                result.Rows.Add(picked.Select(column => table.Text(row, column)).ToArray());
            }
            return new OleDbDataReader(result.CreateDataReader());
        }

        public int ExecuteNonQuery(string sql, object[] args)
        {
            // Only UPDATE ... SET and INSERT INTO ... VALUES with a bare value list are accepted,
            // and each value must be a ? or @name marker. The ACE provider also accepts a column
            // list after the table name and literal values; here those throw.
            Match update = Update.Match(sql), insert = Insert.Match(sql);
            int next = 0, changed;
            Func<string, object> bind = value =>
            {
                if (!Marker.IsMatch(value))
                    throw new OleDbException("Syntax error in query expression '" + value.Trim() + "'.");
                if (next >= args.Length)
                    throw new OleDbException("No value given for one or more required parameters.");
                return args[next++];
            };
            if (update.Success)
            {
                Table table = Find(update.Groups["table"].Value);
                var set = update.Groups["set"].Value.Split(',').Select(item => item.Split('='))
                    .Select(pair => new { Column = table.Column(pair[0]), Value = bind(pair.Length == 2 ? pair[1] : "") }).ToArray();
                for (int row = table.Top; row <= table.Bottom; row++)
                    foreach (var item in set)
                        Write(table.Sheet, row, table.Left + item.Column, item.Value);
                changed = table.Bottom - table.Top + 1;
            }
            else if (insert.Success)
            {
                Table table = Find(insert.Groups["table"].Value);
                object[] values = insert.Groups["values"].Value.Split(',').Select(bind).ToArray();
                if (values.Length != table.Names.Length)
                    throw new OleDbException("Number of query values and destination fields are not the same.");
                int row = table.Bottom + 1;
                for (int i = 0; i < values.Length; i++)
                    Write(table.Sheet, row, table.Left + i, values[i]);
                changed = 1;
            }
            else
                throw new OleDbException("Operation is not supported for this type of object.");
            if (!_inTransaction)
                Save();
            return changed;
        }

        public void BeginTransaction() => _inTransaction = true;

        public void Commit()
        {
            _inTransaction = false;
            Save();
        }

        public void Rollback()
        {
            _inTransaction = false;
            Load();
        }

        public void Dispose() { }

        private void Load()
        {
            try
            {
                using (var file = new FileStream(_path, FileMode.Open, FileAccess.Read))
                    _book = new HSSFWorkbook(file);
            }
            catch (Exception e) when (!(e is IOException))
            {
                throw new OleDbException("External table is not in the expected format.", e);
            }
        }

        private void Save()
        {
            using (var file = new FileStream(_path, FileMode.Create, FileAccess.Write))
                _book.Write(file);
        }

        private static void Write(ISheet sheet, int row, int column, object value)
        {
            ICell cell = (sheet.GetRow(row) ?? sheet.CreateRow(row)).GetCell(column) ?? sheet.GetRow(row).CreateCell(column);
            if (value is string text)
                cell.SetCellValue(text);
            else if (value is bool flag)
                cell.SetCellValue(flag);
            else if (value is DBNull)
                cell.SetCellType(CellType.Blank);
            else
                cell.SetCellValue(Convert.ToDouble(value, CultureInfo.InvariantCulture));
        }

        // [Sheet$], [Sheet$B2:H2] or Sheet: the sheet's used area or the given range, with its column names.
        private Table Find(string name)
        {
            Match match = Regex.Match(name.Trim().TrimStart('[').TrimEnd(']'), @"^(?<sheet>[^$]+)(\$(?<range>[A-Z]+[0-9]+:[A-Z]+[0-9]+)?)?$", RegexOptions.IgnoreCase);
            ISheet sheet = match.Success ? _book.GetSheet(match.Groups["sheet"].Value) : null;
            if (sheet == null)
                throw new OleDbException("The Microsoft Access database engine could not find the object '" + name.Trim('[', ']') + "'.");
            var table = new Table { Sheet = sheet, Top = int.MaxValue, Bottom = -1, Left = int.MaxValue, Right = -1 };
            if (match.Groups["range"].Success)
            {
                CellRangeAddress range = CellRangeAddress.ValueOf(match.Groups["range"].Value.ToUpperInvariant());
                table.Top = range.FirstRow;
                table.Bottom = range.LastRow;
                table.Left = range.FirstColumn;
                table.Right = range.LastColumn;
            }
            else
            {
                for (IEnumerator rows = sheet.GetRowEnumerator(); rows.MoveNext();)
                {
                    var row = (IRow)rows.Current;
                    if (row.FirstCellNum < 0)
                        continue;
                    table.Top = Math.Min(table.Top, row.RowNum);
                    table.Bottom = Math.Max(table.Bottom, row.RowNum);
                    table.Left = Math.Min(table.Left, row.FirstCellNum);
                    table.Right = Math.Max(table.Right, row.LastCellNum - 1);
                }
                if (table.Bottom < 0)
                    table.Top = table.Bottom = table.Left = table.Right = 0; // an empty sheet: one column, F1
            }
            table.Names = Enumerable.Range(0, table.Right - table.Left + 1)
                .Select(i => (_header ? table.Text(table.Top, i) as string : null) is string heading && heading.Trim() != "" ? heading : "F" + (i + 1))
                .ToArray();
            if (_header)
                table.Top++;
            return table;
        }

        private sealed class Table
        {
            public ISheet Sheet;
            public int Top, Bottom, Left, Right;
            public string[] Names;

            public int Column(string name)
            {
                name = name.Trim().TrimStart('[').TrimEnd(']');
                int index = Array.FindIndex(Names, n => string.Equals(n, name, StringComparison.OrdinalIgnoreCase));
                if (index < 0)
                    throw new OleDbException("No value given for one or more required parameters.");
                return index;
            }

            // The cell's text, as IMEX=1 reads it; Null for a blank cell.
            public object Text(int row, int column)
            {
                ICell cell = Sheet.GetRow(row)?.GetCell(Left + column);
                CellType type = cell == null ? CellType.Blank : cell.CellType == CellType.Formula ? cell.CachedFormulaResultType : cell.CellType;
                switch (type)
                {
                    case CellType.String: return cell.StringCellValue;
                    case CellType.Numeric: return cell.NumericCellValue.ToString(CultureInfo.InvariantCulture);
                    case CellType.Boolean: return cell.BooleanCellValue ? "TRUE" : "FALSE";
                    default: return DBNull.Value;
                }
            }
        }
    }
}
