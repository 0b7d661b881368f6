/*
 * Tests for the PRSB310 deposit slip. It builds the report data for a pay day, shows the preview,
 * prints, and exports a watermarked PDF. Each test starts from a fresh database seeded by the
 * constructor. The form is either built directly, opened through Slip with a pay day typed in, or
 * opened from the menu. Message boxes and file dialogs are answered from the Dialogs queue, and
 * what they show is read back from it. Results are checked against the returned DataSet, the
 * MONTHPAY rows, the printed files and the exported PDF's page content.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using iTextSharp.text.pdf;
using Xunit;

namespace PRSB.Tests
{
    /// <summary>PRSB310, the deposit slip: its report data, preview, print and watermarked PDF.</summary>
    public class ReportTests
    {
        /// <summary>
        /// The company row gives the header fields that GetRptData formats and the WATERMARK text
        /// that the PDF test reads back. The 80 employees E00–E79 make the 1150301 groups; X99 has
        /// no EMPLOYEE row.
        /// </summary>
        public ReportTests()
        {
            ProgramRun.CloseScreens();
            // 1150105 mixes codes A1/A2/Null and holds a zero-pay and a deleted row; 1150201 has one code;
            // 1150301 has eighty DETAIL groups, a report of several pages.
            ProgramRun.NewDatabase(
                "UPDATE COMPANY SET COMPNAME='測試公司', TELNO='0223456789', ACCTOFF='12345', ACCTNO='1234567', GIRONO='12345678', WATERMARK='機密文件'",
                "INSERT INTO EMPLOYEE (EMPNO) VALUES " + string.Join(",", Enumerable.Range(0, 80).Select(i => $"('E{i:00}')")),
                "INSERT INTO MONTHPAY (PAYDAY, EMPNO, NETPAY, DELMARK, ENCODE, DETAIL, DETAIL_NAME) VALUES " +
                "('1150105','E01',100,0,'A1','001','薪資'),('1150105','E02',200,0,'A2','001','薪資'),('1150105','E03',0,0,'A1','001','薪資')," +
                "('1150105','E04',400,1,'A1','001','薪資'),('1150105','E05',50,0,NULL,'002','獎金'),('1150105','X99',9,0,'A1','001','薪資')," +
                "('1150201','E01',70,0,'B1','001','薪資'),('1150201','E02',30,0,'B1','001','薪資'),"
                + string.Join(",", Enumerable.Range(0, 80).Select(i => $"('1150301','E{i:00}',10,0,'C','{i:000}','明細')")));
        }

        /// <summary>
        /// Opens the slip on screen and types the pay day into cmbPayDay, which the preview, print
        /// and watermark buttons read. The caller owns the form and disposes it.
        /// </summary>
        static PRSB310 Slip(string payDay)
        {
            var slip = new PRSB310();
            slip.Show();
            ProgramRun.Control<ComboBox>(slip, "cmbPayDay").Text = payDay;
            return slip;
        }

        [Fact]
        public void ReportDataTotalsEachDetailAfterClearingMixedCodes()
        {
            using (var slip = new PRSB310())
            {
                // GetRptData returns RptTable1, a single company header row, and RptTable2, one
                // row per DETAIL group of the pay day.
                DataSet set = slip.GetRptData("1150105");
                // Worked formats: TELNO 0223456789 becomes (02)2345-6789. ACCTOFF 12345 is padded
                // to 0012345 and shown as 001234-5 and *0012345*. ACCTNO 1234567 becomes 123456-7,
                // and GIRONO 12345678 becomes 1234567-8 and *12345678*.
                Assert.Equal(new object[] { "測試公司", "", "", "(02)2345-6789", "", "001234-5", "*0012345*", "123456-7", "1234567-8", "*12345678*", "" },
                    set.Tables["RptTable1"].Rows.Cast<DataRow>().Single().ItemArray);
                // Deleted, zero-pay and unknown employees' rows are left out; A1, A2 and Null become one code.
                Assert.Equal(new[] {
                    "115/01/05||1|50|002|獎金|*1150105*|*1*|*50*|*002*",
                    "115/01/05||2|300|001|薪資|*1150105*|*2*|*300*|*001*" },
                    set.Tables["RptTable2"].Rows.Cast<DataRow>().Select(r => string.Join("|", r.ItemArray)).OrderBy(r => r));
                // All six 1150105 rows, the deleted and unknown ones included, now hold an empty
                // ENCODE, while 1150201 keeps B1. So building the data writes to MONTHPAY, and
                // only for a day whose codes differ. Traced totals for 1150105: group 001 is E01
                // 100 + E02 200 = 300 over 2 rows, and group 002 is E05's 50 over 1 row.
                Assert.Equal(new[] { "", "", "", "", "", "", "B1", "B1" },
                    ProgramRun.Query("SELECT ENCODE FROM MONTHPAY WHERE PAYDAY <> '1150301' ORDER BY PAYDAY, EMPNO").Select(r => r[0].ToString()));

                // One code is kept, and its rows stay one group.
                DataRow one = slip.GetRptData("1150201").Tables["RptTable2"].Rows.Cast<DataRow>().Single();
                // The first four columns are the formatted date, the code, the row count and the
                // sum, 70 + 30 = 100.
                Assert.Equal("115/02/01|B1|2|100", string.Join("|", one.ItemArray.Take(4)));
                Assert.Equal("B1", ProgramRun.Query("SELECT DISTINCT ENCODE FROM MONTHPAY WHERE PAYDAY = '1150201'").Single()[0]);
            }
        }

        [Fact]
        public void PreviewShowsTheReportOfThePayDay()
        {
            // Read inside the timer callback, and checked only after the slip is disposed.
            string shown = null;
            using (var slip = Slip("1150105"))
            using (var timer = new Timer { Interval = 20 })
            {
                // Every 20 ms the tick reads the text of any open preview and closes it with OK.
                // This lets the preview click return while the test runs on the same UI thread.
                timer.Tick += delegate
                {
                    foreach (PRSB31000 preview in Application.OpenForms.OfType<PRSB31000>().ToArray())
                    {
                        shown = ProgramRun.Control<TextBox>(preview, "textBox").Text;
                        preview.DialogResult = DialogResult.OK;
                    }
                };
                timer.Start();
                ProgramRun.Click(slip, "btnPreview");
            }
            // The preview takes its pay day from the static PRSB31000.PayDay, which the click sets
            // from cmbPayDay.
            Assert.Equal("1150105", PRSB31000.PayDay);
            Assert.Contains("測試公司", shown);
            // The spaces are the fixed column widths of the preview's text layout.
            Assert.Contains("115/01/05 |        | 2         | 300     | 001    | 薪資", shown);
        }

        [Fact]
        public void EmptyPayDayIsRefusedAndClosingOnYesOpensTheSlipAgain()
        {
            // The Dialogs answers are used in order: OK for each of the three blank-date refusals,
            // then Yes for the exit prompt.
            using (var dialogs = new Dialogs(DialogResult.OK, DialogResult.OK, DialogResult.OK, DialogResult.Yes))
            using (var login = new PRSB001())
            using (var menu = new PRSB005(login))
            {
                menu.Show();
                ProgramRun.Click(menu, "btn310");
                PRSB310 slip = Application.OpenForms.OfType<PRSB310>().Single();
                // The menu opens the slip with no pay day, so each of the three buttons is refused
                // with the same message.
                foreach (string button in new[] { "btnPreview", "btnPrint", "btnWatermark" })
                {
                    ProgramRun.Click(slip, button);
                }
                Assert.Equal(Enumerable.Repeat("轉存日期不可為空白", 3), dialogs.Messages);

                ProgramRun.Click(slip, "btnExit");
                Assert.Equal("是否繼續『列印薪存團體戶存款單』作業?", dialogs.Messages.Last());
                // DoEvents runs the pending messages, so the reopened slip is in
                // Application.OpenForms when the forms are read.
                Application.DoEvents();
                PRSB310 again = Application.OpenForms.OfType<PRSB310>().Single();
                Assert.NotSame(slip, again);
                Assert.True(PRSB005.Win310);
                again.Close();   // answered OK, not Yes: nothing reopens
                Application.DoEvents();
                Assert.Empty(Application.OpenForms.OfType<PRSB310>());
            }
        }

        [Fact]
        public void PrintPresetsTwoCopiesAndPrintsOnOkOnly()
        {
            // A fixed folder that keeps files from earlier runs, so only files added after the
            // before snapshot count as printed.
            string folder = Path.Combine(Path.GetTempPath(), "PRSB-print");
            Directory.CreateDirectory(folder);
            Func<string[]> printed = () => Directory.GetFiles(folder, "*.pdf", SearchOption.AllDirectories);
            string[] before = printed();
            // The null answers the first print dialog and OK answers the second.
            using (var dialogs = new Dialogs(null, DialogResult.OK))
            using (PRSB310 slip = Slip("1150105"))
            {
                ProgramRun.Click(slip, "btnPrint");   // cancelled
                Assert.Equal(before, printed());
                ProgramRun.Click(slip, "btnPrint");
                // The dialog's OK reads the printer and its copies box back: the preset shown there.
                var dialog = (PrintDialog)typeof(PRSB310).GetField("printDialog1", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(slip);
                Assert.Equal(2, dialog.PrinterSettings.Copies);
                // Ordered by name, so the -copy2 file comes last.
                string[] copies = printed().Except(before).OrderBy(f => f).ToArray();
                Assert.Equal(2, copies.Length);
                Assert.EndsWith("-copy2.pdf", copies[1]);
                Assert.Empty(dialogs.Messages);
            }
        }

        [Fact]
        public void WatermarkPdfHoldsEveryPageOverTheCompanyText()
        {
            // A unique name for the saved PDF; the Dialogs argument gives this path to the save
            // dialog.
            string pdf = Path.Combine(Path.GetTempPath(), "prsb310-" + Guid.NewGuid().ToString("N") + ".pdf");
            using (var dialogs = new Dialogs(pdf))
            using (PRSB310 slip = Slip("1150301"))
            {
                ProgramRun.Click(slip, "btnWatermark");
                var report = new PRSB310R01();
                report.SetDataSource(slip.GetRptData("1150301"));
                // The page count of the same report exported without a watermark, used as the
                // expected count of the watermarked file.
                int pages = new PdfReader(report.ExportToStream(CrystalDecisions.Shared.ExportFormatType.PortableDocFormat)).NumberOfPages;

                // Each page: the text twice in the Kai font (its glyphs read back through the font's
                // ToUnicode map), then the report's page drawn over it.
                string kai = BaseFont.CreateFont("/Fonts/kaiu.ttf", BaseFont.IDENTITY_H, false).PostscriptFontName;
                // The 80 groups of 1150301 make a report of more than one page, so every page is
                // checked.
                var reader = new PdfReader(pdf);
                Assert.True(pages > 1);
                Assert.Equal(pages, reader.NumberOfPages);
                for (int i = 1; i <= pages; i++)
                {
                    // Each page's resources must hold exactly one font, which Single enforces.
                    PdfDictionary fonts = reader.GetPageN(i).GetAsDict(PdfName.Resources).GetAsDict(PdfName.Font);
                    PdfDictionary font = fonts.GetAsDict(fonts.Keys.Single());
                    Assert.EndsWith(kai, font.GetAsName(PdfName.Basefont).ToString());
                    // The ToUnicode stream is a CMap. The regex takes its <from><to><dest> ranges
                    // and maps each starting glyph code to its character.
                    string cmap = Encoding.ASCII.GetString(PdfReader.GetStreamBytes(font.GetAsStream(PdfName.Tounicode) as PrStream));
                    var unicode = Regex.Matches(cmap, "<(\\w{4})><\\w{4}><(\\w{4})>").Cast<Match>()
                        .ToDictionary(m => Convert.ToInt32(m.Groups[1].Value, 16), m => (char)Convert.ToInt32(m.Groups[2].Value, 16));
                    byte[] content = reader.GetPageContent(i);
                    var tokens = new PrTokeniser(content);
                    var text = new StringBuilder();
                    while (tokens.NextToken())
                    {
                        // Under Identity-H each glyph is two bytes, so the first two bytes of each
                        // string operand form one glyph code.
                        if (tokens.TokenType == PrTokeniser.TK_STRING) text.Append(unicode[tokens.StringValue[0] * 256 + tokens.StringValue[1]]);
                    }
                    Assert.Equal("機密文件機密文件", text.ToString());
                    string ops = Encoding.ASCII.GetString(content);
                    // The XObject draw (" Do") comes after the text block ends ("ET"), so the
                    // report page is painted over the watermark text.
                    Assert.True(ops.IndexOf(" Do") > ops.IndexOf("ET"));
                }
                reader.Close();
                File.Delete(pdf);

                // A fresh database without this WATERMARK text makes GetWatermark return its
                // fallback title.
                ProgramRun.NewDatabase();
                Assert.Equal("郵政薪資轉存系統", ProgramRun.Call(slip, "GetWatermark"));
                Assert.Empty(dialogs.Messages);
            }
        }
    }
}
