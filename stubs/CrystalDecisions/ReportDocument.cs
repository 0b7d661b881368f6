// Stand-in for the Crystal Reports runtime (CrystalDecisions.CrystalReports.Engine), written for
// the PRSB project. Crystal Reports is a renderer this project does not rebuild: the stand-in
// keeps the members the program calls and renders a report as a plain listing of its data set
// (for each table: its name, its columns and its rows), not the designed .rpt layout.
//
// - ExportToStream(PortableDocFormat): a PDF (A4 portrait) made with iTextSharp.LGPLv2.Core;
//   long tables run over several pages, the column headings repeated on each.
// - PrintToPrinter: these machines have no printer, so each copy is written as a PDF file to
//       <temp>/PRSB-print/<printer>/<yyyyMMdd-HHmmss-fff>-copy<N>.pdf
//   where <temp> is Path.GetTempPath() (/tmp/ on Debian), <printer> is PrintOptions.PrinterName
//   with characters that cannot be in a file name (and / \ :) replaced by '_', or "default"
//   when the name is empty, and N counts the copies from 1. A second job started in the same
//   millisecond gets "-2", "-3", ... after the time stamp.
// - Chinese text: the first CJK TrueType font found is embedded (subset, Identity-H), in the
//   order listed in ReportRenderer.FontCandidates; Debian's fonts-arphic-bkai00mp
//   (/usr/share/fonts/truetype/arphic-bkai00mp/bkai00mp.ttf) comes first. With none installed
//   the report falls back to Helvetica, and Chinese characters are then left out.
namespace CrystalDecisions.CrystalReports.Engine
{
    using CrystalDecisions.Shared;
    using iTextSharp.text.pdf;
    using System;
    using System.Data;
    using System.Globalization;
    using System.IO;

    /// <summary>The printer settings of a report; only the printer name is kept.</summary>
    public class PrintOptions
    {
        private string printerName = "";

        /// <summary>
        /// The printer the report goes to; empty means the default printer. The stand-in uses it
        /// only to name the print folder.
        /// </summary>
        public string PrinterName
        {
            get { return this.printerName; }
            set { this.printerName = value ?? ""; }
        }
    }

    /// <summary>A loaded report: its data set, exported or printed as a listing of the tables.</summary>
    public class ReportDocument
    {
        /// <summary>The folder under the temp path that stands in for the printers.</summary>
        internal const string PrintFolderName = "PRSB-print";

        private readonly PrintOptions printOptions = new PrintOptions();
        private DataSet dataSource;

        /// <summary>The printer settings.</summary>
        public PrintOptions PrintOptions
        {
            get { return this.printOptions; }
        }

        /// <summary>Gives the report its data: every table of the set is listed.</summary>
        public virtual void SetDataSource(DataSet dataSet)
        {
            this.dataSource = dataSet;
        }

        /// <summary>
        /// Renders the report in the given format and returns it in a stream positioned at its
        /// start. Only PortableDocFormat is supported.
        /// </summary>
        public virtual Stream ExportToStream(ExportFormatType formatType)
        {
            if (formatType != ExportFormatType.PortableDocFormat)
            {
                throw new NotSupportedException("The Crystal Reports stand-in exports PDF only, not " + formatType + ".");
            }
            return new MemoryStream(this.RenderPdf(), false);
        }

        /// <summary>
        /// Prints the report: each copy becomes a PDF file in the print folder of
        /// PrintOptions.PrinterName (see the top of this file). startPageN and endPageN of 0 print
        /// every page; otherwise pages from startPageN (1 when 0) to endPageN (the last when 0 or
        /// beyond it). Collation makes no difference to separate files.
        /// </summary>
        public virtual void PrintToPrinter(int nCopies, bool collated, int startPageN, int endPageN)
        {
            byte[] pdf = this.RenderPdf();
            int pageCount;
            using (PdfReader reader = new PdfReader(pdf))
            {
                pageCount = reader.NumberOfPages;
            }
            int first = (startPageN <= 0) ? 1 : startPageN;
            int last = (endPageN <= 0 || endPageN > pageCount) ? pageCount : endPageN;
            if (first > last)
            {
                return; // no page in the range: nothing is printed
            }
            if (first != 1 || last != pageCount)
            {
                pdf = SelectPages(pdf, first, last);
            }

            string folder = GetPrintFolder(this.printOptions.PrinterName);
            Directory.CreateDirectory(folder);
            string stamp = DateTime.Now.ToString("yyyyMMdd-HHmmss-fff", CultureInfo.InvariantCulture);
            int copies = Math.Max(1, nCopies);
            string prefix = stamp;
            for (int n = 2; File.Exists(Path.Combine(folder, prefix + "-copy1.pdf")); n++)
            {
                prefix = stamp + "-" + n.ToString(CultureInfo.InvariantCulture);
            }
            for (int copy = 1; copy <= copies; copy++)
            {
                string file = Path.Combine(folder, prefix + "-copy" + copy.ToString(CultureInfo.InvariantCulture) + ".pdf");
                File.WriteAllBytes(file, pdf);
            }
        }

        /// <summary>The report as plain text, as the viewer shows it.</summary>
        internal string RenderText()
        {
            return ReportRenderer.RenderText(this.ReportTitle, this.dataSource);
        }

        internal byte[] RenderPdf()
        {
            return ReportRenderer.RenderPdf(this.ReportTitle, this.dataSource);
        }

        private string ReportTitle
        {
            get { return this.GetType().Name; }
        }

        /// <summary>The print folder of a printer: &lt;temp&gt;/PRSB-print/&lt;printer or "default"&gt;.</summary>
        internal static string GetPrintFolder(string printerName)
        {
            string name = (printerName ?? "").Trim();
            char[] invalid = Path.GetInvalidFileNameChars();
            char[] chars = name.ToCharArray();
            for (int i = 0; i < chars.Length; i++)
            {
                char c = chars[i];
                if (Array.IndexOf(invalid, c) >= 0 || c == '/' || c == '\\' || c == ':' || c == '*'
                    || c == '?' || c == '"' || c == '<' || c == '>' || c == '|' || char.IsControl(c))
                {
                    chars[i] = '_';
                }
            }
            name = new string(chars);
            if (name.Length == 0 || name == "." || name == "..")
            {
                name = "default";
            }
            return Path.Combine(Path.Combine(Path.GetTempPath(), PrintFolderName), name);
        }

        private static byte[] SelectPages(byte[] pdf, int first, int last)
        {
            using (PdfReader reader = new PdfReader(pdf))
            using (MemoryStream output = new MemoryStream())
            {
                reader.SelectPages(first.ToString(CultureInfo.InvariantCulture) + "-" + last.ToString(CultureInfo.InvariantCulture));
                PdfStamper stamper = new PdfStamper(reader, output);
                stamper.Close();
                return output.ToArray();
            }
        }
    }

    /// <summary>The base of the report classes generated from .rpt files (PRSB310R01).</summary>
    public class ReportClass : ReportDocument
    {
    }
}
