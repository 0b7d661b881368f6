// Stand-in for the Crystal Reports runtime, written for the PRSB project: the renderer behind
// ReportDocument and CrystalReportViewer. It lists a data set (each table's name, columns and
// rows) as a PDF made with iTextSharp.LGPLv2.Core and as plain text; it does not lay out the
// designed report. The PDF font is the first CJK TrueType font of FontCandidates that is
// installed, embedded as a subset with Identity-H; Helvetica when there is none.
namespace CrystalDecisions.CrystalReports.Engine
{
    using iTextSharp.text;
    using iTextSharp.text.pdf;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Globalization;
    using System.IO;
    using System.Text;

    /// <summary>
    /// RenderPdf and RenderText share one path: Tables turns the data set into a list (null gives
    /// none), and each table is shown under its name and row count, with a note for a set without
    /// tables, a table without columns or a table without rows. FormatValue gives the text of each
    /// value cell for both outputs. For each table, the PDF chooses between a grid and a row-by-row
    /// listing by comparing the sum of NaturalWidths with the page width inside the margins; the
    /// text output pads its columns using DisplayWidth. The font is looked up once under FontLock
    /// and kept in the static fields for later calls.
    /// </summary>
    internal static class ReportRenderer
    {
        /// <summary>
        /// CJK fonts tried in turn; ",0" picks the first face of a TrueType collection. Debian
        /// packages: fonts-arphic-bkai00mp, fonts-arphic-bsmi00lp, fonts-arphic-ukai,
        /// fonts-arphic-uming, fonts-droid-fallback, fonts-wqy-zenhei, fonts-wqy-microhei; then
        /// /Fonts/kaiu.ttf (the setup's link, where PRSB310's watermark looks under Mono) and the
        /// Windows fonts.
        /// </summary>
        private static readonly string[] FontCandidates = new string[]
        {
            "/usr/share/fonts/truetype/arphic-bkai00mp/bkai00mp.ttf",
            "/usr/share/fonts/truetype/arphic-bsmi00lp/bsmi00lp.ttf",
            "/usr/share/fonts/truetype/arphic/ukai.ttc,0",
            "/usr/share/fonts/truetype/arphic/uming.ttc,0",
            "/usr/share/fonts/truetype/droid/DroidSansFallbackFull.ttf",
            "/usr/share/fonts/truetype/wqy/wqy-zenhei.ttc,0",
            "/usr/share/fonts/truetype/wqy/wqy-microhei.ttc,0",
            "/Fonts/kaiu.ttf",
            "%FONTS%kaiu.ttf",
            "%FONTS%mingliu.ttc,0",
        };

        private const float TitleSize = 14f;
        private const float TableNameSize = 11f;
        private const float CellSize = 7.5f;
        private const float CellPadding = 2f;
        private const float MaxColumnWidth = 150f;

        private static readonly object FontLock = new object();
        private static bool fontResolved;
        private static string fontSpec;   // null: Helvetica
        private static bool fontEmbedded;

        /// <summary>The font the PDF uses: a path (",n" for a collection face), or null for Helvetica.</summary>
        internal static string FontSpec
        {
            get { ResolveFont(); return fontSpec; }
        }

        internal static BaseFont CreateBaseFont()
        {
            ResolveFont();
            if (fontSpec == null)
            {
                return BaseFont.CreateFont(BaseFont.HELVETICA, BaseFont.CP1252, BaseFont.NOT_EMBEDDED);
            }
            return BaseFont.CreateFont(fontSpec, BaseFont.IDENTITY_H, fontEmbedded ? BaseFont.EMBEDDED : BaseFont.NOT_EMBEDDED);
        }

        private static void ResolveFont()
        {
            lock (FontLock)
            {
                if (fontResolved)
                {
                    return;
                }
                string fontsFolder = "";
                try
                {
                    fontsFolder = Environment.GetFolderPath(Environment.SpecialFolder.Fonts);
                }
                catch (Exception)
                {
                }
                foreach (string candidate in FontCandidates)
                {
                    string spec = candidate;
                    if (spec.StartsWith("%FONTS%", StringComparison.Ordinal))
                    {
                        if (string.IsNullOrEmpty(fontsFolder))
                        {
                            continue;
                        }
                        spec = Path.Combine(fontsFolder, spec.Substring("%FONTS%".Length));
                    }
                    // "file.ttc,n": the file is the part before the comma.
                    int comma = spec.LastIndexOf(',');
                    string file = (comma > 0 && spec.EndsWith(".ttc,0", StringComparison.OrdinalIgnoreCase)) ? spec.Substring(0, comma) : spec;
                    if (!File.Exists(file))
                    {
                        continue;
                    }
                    // A font whose licence forbids embedding is used without embedding it.
                    foreach (bool embedded in new bool[] { true, false })
                    {
                        try
                        {
                            BaseFont font = BaseFont.CreateFont(spec, BaseFont.IDENTITY_H, embedded ? BaseFont.EMBEDDED : BaseFont.NOT_EMBEDDED);
                            if (font.CharExists('中'))
                            {
                                fontSpec = spec;
                                fontEmbedded = embedded;
                                fontResolved = true;
                                return;
                            }
                            break;
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
                fontSpec = null;
                fontResolved = true;
            }
        }

        /// <summary>
        /// The report as a PDF: a title line, then each table under its name. A table whose
        /// columns fit the page width is a grid (headings repeated on each page); a wider one is
        /// listed row by row, one line per column. Colours are set explicitly (black text and
        /// lines), since PRSB310 draws its watermark in colour under the imported pages.
        /// </summary>
        internal static byte[] RenderPdf(string title, DataSet data)
        {
            BaseFont baseFont = CreateBaseFont();
            Font titleFont = new Font(baseFont, TitleSize, Font.NORMAL, BaseColor.Black);
            Font tableNameFont = new Font(baseFont, TableNameSize, Font.NORMAL, BaseColor.Black);
            Font cellFont = new Font(baseFont, CellSize, Font.NORMAL, BaseColor.Black);
            Font noteFont = new Font(baseFont, CellSize + 1f, Font.NORMAL, BaseColor.Black);

            using (MemoryStream output = new MemoryStream())
            {
                Document document = new Document(PageSize.A4, 36f, 36f, 36f, 36f);
                PdfWriter writer = PdfWriter.GetInstance(document, output);
                writer.CloseStream = false;
                document.AddTitle(title);
                document.AddCreator("Crystal Reports stand-in (PRSB)");
                document.Open();
                float available = document.PageSize.Width - document.LeftMargin - document.RightMargin;

                document.Add(new Paragraph(title, titleFont));
                List<DataTable> tables = Tables(data);
                if (tables.Count == 0)
                {
                    document.Add(new Paragraph("（無資料）", noteFont));
                }
                foreach (DataTable table in tables)
                {
                    Paragraph name = new Paragraph(table.TableName + "　（" + table.Rows.Count.ToString(CultureInfo.InvariantCulture) + " 筆）", tableNameFont);
                    name.SpacingBefore = 10f;
                    name.SpacingAfter = 4f;
                    document.Add(name);
                    int columns = table.Columns.Count;
                    if (columns == 0)
                    {
                        document.Add(new Paragraph("（無欄位）", noteFont));
                        continue;
                    }
                    float[] widths = NaturalWidths(table, baseFont);
                    float total = 0f;
                    foreach (float width in widths)
                    {
                        total += width;
                    }
                    // Crystal Reports places each field where the report design puts it, but here
                    // the layout comes from the data. On A4 with 36-point margins, 523 points are
                    // available. Three columns at the 156-point cap (150 plus padding) total 468
                    // and become a grid, while four total 624 and are listed row by row.
                    document.Add(total <= available ? Grid(table, widths, cellFont) : RowByRow(table, baseFont, cellFont));
                }
                document.Close();
                return output.ToArray();
            }
        }

        /// <summary>One column per data column, a heading row repeated on every page.</summary>
        private static PdfPTable Grid(DataTable table, float[] widths, Font font)
        {
            int columns = table.Columns.Count;
            PdfPTable grid = new PdfPTable(columns);
            grid.WidthPercentage = 100f;
            grid.HeaderRows = 1;
            grid.SetWidths(widths);
            foreach (DataColumn column in table.Columns)
            {
                grid.AddCell(Cell(column.ColumnName, font, true));
            }
            foreach (DataRow row in table.Rows)
            {
                for (int i = 0; i < columns; i++)
                {
                    grid.AddCell(Cell(FormatValue(row, i), font, false));
                }
            }
            if (table.Rows.Count == 0)
            {
                PdfPCell empty = Cell("（無資料）", font, false);
                empty.Colspan = columns;
                grid.AddCell(empty);
            }
            return grid;
        }

        /// <summary>For tables too wide for the page: each row as a block of column | value lines.</summary>
        private static PdfPTable RowByRow(DataTable table, BaseFont baseFont, Font font)
        {
            float nameWidth = 0f;
            foreach (DataColumn column in table.Columns)
            {
                nameWidth = Math.Max(nameWidth, baseFont.GetWidthPoint(column.ColumnName, CellSize));
            }
            PdfPTable grid = new PdfPTable(2);
            grid.WidthPercentage = 100f;
            grid.SetWidths(new float[] { nameWidth + 2 * CellPadding + 2f, 400f });
            for (int r = 0; r < table.Rows.Count; r++)
            {
                PdfPCell head = Cell("第 " + (r + 1).ToString(CultureInfo.InvariantCulture) + " 筆", font, true);
                head.Colspan = 2;
                grid.AddCell(head);
                for (int i = 0; i < table.Columns.Count; i++)
                {
                    grid.AddCell(Cell(table.Columns[i].ColumnName, font, false));
                    grid.AddCell(Cell(FormatValue(table.Rows[r], i), font, false));
                }
            }
            if (table.Rows.Count == 0)
            {
                foreach (DataColumn column in table.Columns)
                {
                    grid.AddCell(Cell(column.ColumnName, font, true));
                    grid.AddCell(Cell("", font, false));
                }
                PdfPCell empty = Cell("（無資料）", font, false);
                empty.Colspan = 2;
                grid.AddCell(empty);
            }
            return grid;
        }

        private static PdfPCell Cell(string text, Font font, bool heading)
        {
            PdfPCell cell = new PdfPCell(new Phrase(text, font));
            cell.Padding = CellPadding;
            cell.BorderColor = BaseColor.Black;
            if (heading)
            {
                cell.BackgroundColor = new BaseColor(0xdd, 0xdd, 0xdd);
            }
            return cell;
        }

        /// <summary>
        /// Each column's width in points: its longest text (heading or value) on one line, at
        /// most MaxColumnWidth (longer text wraps), plus the cell padding.
        /// </summary>
        private static float[] NaturalWidths(DataTable table, BaseFont baseFont)
        {
            float[] widths = new float[table.Columns.Count];
            for (int i = 0; i < widths.Length; i++)
            {
                float width = baseFont.GetWidthPoint(table.Columns[i].ColumnName, CellSize);
                foreach (DataRow row in table.Rows)
                {
                    width = Math.Max(width, baseFont.GetWidthPoint(FormatValue(row, i), CellSize));
                }
                widths[i] = Math.Min(MaxColumnWidth, width) + 2 * CellPadding + 2f;
            }
            return widths;
        }

        /// <summary>The report as text: the title, then each table as an aligned grid.</summary>
        internal static string RenderText(string title, DataSet data)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(title).Append("\r\n");
            List<DataTable> tables = Tables(data);
            if (tables.Count == 0)
            {
                sb.Append("\r\n（無資料）\r\n");
            }
            foreach (DataTable table in tables)
            {
                sb.Append("\r\n[").Append(table.TableName).Append("]　（")
                  .Append(table.Rows.Count.ToString(CultureInfo.InvariantCulture)).Append(" 筆）\r\n");
                int columns = table.Columns.Count;
                if (columns == 0)
                {
                    sb.Append("（無欄位）\r\n");
                    continue;
                }
                string[][] cells = new string[table.Rows.Count + 1][];
                cells[0] = new string[columns];
                for (int i = 0; i < columns; i++)
                {
                    cells[0][i] = table.Columns[i].ColumnName;
                }
                for (int r = 0; r < table.Rows.Count; r++)
                {
                    cells[r + 1] = new string[columns];
                    for (int i = 0; i < columns; i++)
                    {
                        cells[r + 1][i] = OneLine(FormatValue(table.Rows[r], i));
                    }
                }
                int[] widths = new int[columns];
                foreach (string[] line in cells)
                {
                    for (int i = 0; i < columns; i++)
                    {
                        widths[i] = Math.Max(widths[i], DisplayWidth(line[i]));
                    }
                }
                for (int r = 0; r < cells.Length; r++)
                {
                    AppendLine(sb, cells[r], widths);
                    if (r == 0)
                    {
                        for (int i = 0; i < columns; i++)
                        {
                            sb.Append(i == 0 ? "" : "-+-").Append('-', widths[i]);
                        }
                        sb.Append("\r\n");
                    }
                }
                if (table.Rows.Count == 0)
                {
                    sb.Append("（無資料）\r\n");
                }
            }
            return sb.ToString();
        }

        private static List<DataTable> Tables(DataSet data)
        {
            List<DataTable> tables = new List<DataTable>();
            if (data != null)
            {
                foreach (DataTable table in data.Tables)
                {
                    tables.Add(table);
                }
            }
            return tables;
        }

        private static void AppendLine(StringBuilder sb, string[] line, int[] widths)
        {
            for (int i = 0; i < line.Length; i++)
            {
                if (i > 0)
                {
                    sb.Append(" | ");
                }
                sb.Append(line[i]);
                if (i < line.Length - 1)
                {
                    sb.Append(' ', widths[i] - DisplayWidth(line[i]));
                }
            }
            sb.Append("\r\n");
        }

        /// <summary>
        /// Crystal Reports formats each field by the format set for it in the report, but this stub
        /// applies one rule to every column. A Null or a deleted row gives blank text and binary
        /// data gives its byte count. Dates are yyyy/MM/dd, with HH:mm:ss added when there is a
        /// time part. Anything else uses the current culture's text.
        /// </summary>
        private static string FormatValue(DataRow row, int column)
        {
            if (row.RowState == DataRowState.Deleted)
            {
                return "";
            }
            object value = row[column];
            if (value == null || value == DBNull.Value)
            {
                return "";
            }
            byte[] bytes = value as byte[];
            if (bytes != null)
            {
                return "(" + bytes.Length.ToString(CultureInfo.InvariantCulture) + " bytes)";
            }
            if (value is DateTime)
            {
                DateTime date = (DateTime) value;
                return date.TimeOfDay == TimeSpan.Zero
                    ? date.ToString("yyyy/MM/dd", CultureInfo.InvariantCulture)
                    : date.ToString("yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture);
            }
            return Convert.ToString(value, CultureInfo.CurrentCulture);
        }

        private static string OneLine(string text)
        {
            return text.Replace("\r\n", " ").Replace('\r', ' ').Replace('\n', ' ').Replace('\t', ' ');
        }

        /// <summary>Columns the text takes in a fixed-pitch font: East Asian wide characters count two.</summary>
        private static int DisplayWidth(string text)
        {
            int width = 0;
            foreach (char c in text)
            {
                bool wide = (c >= 0x1100 && c <= 0x115F) || (c >= 0x2E80 && c <= 0xA4CF)
                    || (c >= 0xAC00 && c <= 0xD7A3) || (c >= 0xF900 && c <= 0xFAFF)
                    || (c >= 0xFE30 && c <= 0xFE4F) || (c >= 0xFF00 && c <= 0xFF60)
                    || (c >= 0xFFE0 && c <= 0xFFE6);
                width += wide ? 2 : 1;
            }
            return width;
        }
    }
}
