/*
 * Exercises the salary screen PRSB205 and the employee screen PRSB501 end to end. Each test seeds
 * a fresh database, drives a real form by setting its controls and clicking 確定, then checks both
 * the message boxes it showed and the rows left in the database. Exports are read back with NPOI
 * (.xls) or as text lines (.csv) and compared cell by cell. Imports are fed those files or
 * hand-written ones, with a queue of answers for the confirmation and input boxes. Run polls the
 * form's private timer1 until the work ends, so each step is finished before the asserts that
 * follow it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using PRSB.Library;
using Xunit;

namespace PRSB.Tests
{
    /// <summary>PRSB205 (salary) and PRSB501 (employees): export to .xls/.csv from the templates and import back.</summary>
    public class ImportExportTests : IDisposable
    {
        /// <summary>
        /// Pay date the library reports for today; exports name their files with it and imports
        /// store their rows under it, so results are compared against it rather than a fixed date.
        /// </summary>
        static readonly string Today = PRSB_LIB.GetSystemDateTime(SystemDateTimeType.ChineseDate);
        /// <summary>
        /// Prefix only: callers append a quoted PAYDAY and an ORDER BY, e.g. Pay + "'1130315' ORDER
        /// BY EMPNO".
        /// </summary>
        const string Pay = "SELECT EMPNO, PAYMNTH, ACCTOFF, ACCTNO, NETPAY, TAX, OTHERS, DELMARK FROM MONTHPAY WHERE PAYDAY = ";
        const string Employees = "SELECT EMPNO, EMPNAME, IDNO, TELNO, ACCTOFF, ACCTNO, ADDRESS, QUITDAY FROM EMPLOYEE ORDER BY EMPNO";
        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets its own empty folder,
        /// which Dispose deletes.
        /// </summary>
        readonly string dir = Path.Combine(Path.GetTempPath(), "prsb-io-" + Guid.NewGuid().ToString("N"));

        public ImportExportTests()
        {
            // Windows an earlier test left open are closed before the database is replaced under
            // them.
            ProgramRun.CloseScreens();
            Directory.CreateDirectory(dir);
            // As under a debugger: a control or dialog used off the form's thread throws (PRSB501's import runs on a worker).
            Control.CheckForIllegalCrossThreadCalls = true;
            // Seed: E02 has quit and its pay row has DELMARK 1, while E03 has a blank phone and
            // address and no pay row, so exports show one flagged, one unflagged and one absent
            // employee.
            ProgramRun.NewDatabase("INSERT INTO EMPLOYEE (EMPNO, EMPNAME, IDNO, TELNO, ACCTOFF, ACCTNO, ADDRESS, QUITDAY) VALUES "
                + "('E01', '王小明', 'A123456789', '0223456789', '0001234', '1234567', '台北市中正區', ''), "
                + "('E02', '李小華', 'B223456789', '0287654321', '0005678', '7654321', '新北市板橋區', '1130101'), "
                + "('E03', '陳大同', 'C123456789', '', '0000012', '0000034', '', '')",
                "INSERT INTO MONTHPAY (PAYDAY, EMPNO, PAYMNTH, ACCTOFF, ACCTNO, NETPAY, TAX, OTHERS, DELMARK) VALUES "
                + "('1130315', 'E01', '11302', '0001234', '1234567', 42000, 1200, 300, 0), ('1130315', 'E02', '11302', '0005678', '7654321', 38000, 0, 0, 1)");
        }

        public void Dispose()
        {
            // Turns the static cross-thread check off again once this test ends.
            Control.CheckForIllegalCrossThreadCalls = false;
            Directory.Delete(dir, true);
        }

        /// <summary>
        /// Flattens each row into one string joined by "|"; the DELMARK column prints as False or
        /// True, as the asserts expect.
        /// </summary>
        static string[] Rows(string sql) => ProgramRun.Query(sql).Select(r => string.Join("|", r)).ToArray();

        /// <summary>
        /// Reads the first sheet of an .xls file as a grid of rows 0..LastRowNum by columns 0..7,
        /// with an absent row or cell read as "", so indexes match the sheet's layout.
        /// </summary>
        static string[][] Sheet(string file)
        {
            using (var stream = File.OpenRead(file))
            {
                ISheet sheet = new HSSFWorkbook(stream).GetSheetAt(0);
                return Enumerable.Range(0, sheet.LastRowNum + 1).Select(r => Enumerable.Range(0, 8)
                    .Select(c => sheet.GetRow(r)?.GetCell(c)?.ToString() ?? "").ToArray()).ToArray();
            }
        }

        /// <summary>
        /// Cleared at the start of each Run and filled by the label hook, so after Run returns it
        /// holds only that run's counter texts.
        /// </summary>
        static readonly List<string> Progress = new List<string>();

        // Drives a screen: sets its controls, clicks 確定, waits for an import's thread (PRSB501) and
        // returns what the message boxes said; Progress gets the counter's texts.
        static List<string> Run<T>(Action<T> set, params object[] answers) where T : Form, new()
        {
            // Dialogs is created before the form, so boxes raised while the form loads are
            // answered too; the nested usings dispose the form first.
            using (var dialogs = new Dialogs(answers))
            using (var form = new T())
            {
                form.Show();
                set(form);
                Progress.Clear();
                // Hooked after set and before the click, so only counter changes caused by this
                // run are recorded.
                ProgramRun.Control<Label>(form, "lbHoldOn2").TextChanged += (sender, e) => Progress.Add(((Label)sender).Text);
                ProgramRun.Click(form, "btnSave");
                // The private timer1 is read by reflection; while it is enabled the screen is
                // still working, which is how Run tells that an import on a worker thread has
                // finished.
                var timer = (Timer)typeof(T).GetField("timer1", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form);
                var watch = Stopwatch.StartNew();
                // Pumping messages lets the worker's updates, the Dialogs timer and timer1 run;
                // after 60 s the loop gives up and the assert below fails the test rather than
                // hanging.
                while (timer.Enabled && watch.Elapsed.TotalSeconds < 60)
                {
                    Application.DoEvents();
                    System.Threading.Thread.Sleep(10);
                }
                Assert.False(timer.Enabled);
                return dialogs.Messages;
            }
        }

        string Export<T>(int format, string payDay = "") where T : Form, new()
        {
            // An export must show exactly one box, the completion message, so any warning or error
            // fails here.
            Assert.Equal(new[] { "檔案匯出完成" }, Run<T>(form =>
            {
                ProgramRun.Control<RadioButton>(form, "rbOutput").Checked = true;
                // Only PRSB205 has a pay-day box; an empty payDay exports the blank template.
                if (form is PRSB205)
                    ProgramRun.Control<ComboBox>(form, "cmbPayDay").Text = payDay;
                // Index 0 selects .xls and 1 selects .csv, matching the extension chosen below.
                ProgramRun.Control<ComboBox>(form, "cmbExpFormat").SelectedIndex = format;
                ProgramRun.Control<TextBox>(form, "txtFileNameO").Text = dir;
            }));
            // Expected output name, e.g. PRSB205 with format 1 gives dir/SALARY_<Today>.csv; if
            // the screen wrote elsewhere, Sheet or ReadAllLines fails on it.
            return Path.Combine(dir, (typeof(T) == typeof(PRSB205) ? "SALARY_" : "EMPLOYEE_") + Today + (format == 0 ? ".xls" : ".csv"));
        }

        /// <summary>
        /// answers are consumed in the order the boxes appear: the confirmation questions first,
        /// then PRSB205's income-month input.
        /// </summary>
        static List<string> Import<T>(string file, params object[] answers) where T : Form, new() =>
            Run<T>(form => ProgramRun.Control<TextBox>(form, "txtFileNameI").Text = file, answers);

        [Fact]
        public void SalaryExportsToXlsAndCsvAndImportsBack()
        {
            // Rows of the seeded pay day, the reference every re-import must reproduce under
            // Today's date.
            string[] paid = Rows(Pay + "'1130315' ORDER BY EMPNO");
            string[][] sheet = Sheet(Export<PRSB205>(0, "1130315"));
            // Stored dates appear with slashes: pay day 1130315 as 113/03/15 and income month
            // 11302 as 113/02.
            Assert.Equal(new[] { "每月薪資資料", "轉存日期", "113/03/15", "所得年月", "113/02", "本次不發薪(Y/N)", "其他扣項" },
                new[] { sheet[0][0], sheet[1][0], sheet[1][1], sheet[1][6], sheet[1][7], sheet[2][0], sheet[2][7] });
            // Data starts at row 3; DELMARK 0 exports an empty first column and 1 exports Y, and
            // E03, having no pay row that day, is absent.
            Assert.Equal(new[] { "|E01|王小明|0001234|1234567|42000|1200|300", "Y|E02|李小華|0005678|7654321|38000|0|0" },
                sheet.Skip(3).Select(r => string.Join("|", r)));

            // Imported for today's pay date, with the income month asked for.
            Assert.Equal("本次匯入成功 2 筆", Import<PRSB205>(Path.Combine(dir, "SALARY_" + Today + ".xls"), DialogResult.Yes, "11302").Last());
            Assert.Equal(paid, Rows(Pay + "'" + Today + "' ORDER BY EMPNO"));

            // The CSV form carries the same three header rows as the sheet, each padded to eight
            // columns with commas.
            string csv = Export<PRSB205>(1, "1130315");
            Assert.Equal(new[] { "每月薪資資料,,,,,,,", "轉存日期,113/03/15,,,,,所得年月,113/02",
                "本次不發薪(Y/N),員工編號,員工姓名,立帳局號,存簿帳號,轉存金額,所得稅額,其他扣項",
                ",E01,王小明,0001234,1234567,42000,1200,300", "Y,E02,李小華,0005678,7654321,38000,0,0" }, File.ReadAllLines(csv));
            // Today's date now has pay data: the import asks before replacing it.
            List<string> messages = Import<PRSB205>(csv, DialogResult.Yes, DialogResult.Yes, "11302");
            // messages[0] is the first confirmation; the second box is the replace question,
            // answered by the second Yes.
            Assert.Equal("該轉存日期已有員工薪資資料，是否刪除原資料?", messages[1]);
            Assert.Equal("本次匯入成功 2 筆", messages.Last());
            Assert.Equal(paid, Rows(Pay + "'" + Today + "' ORDER BY EMPNO"));
            // A cancelled income month or an unreadable file imports nothing and keeps the date's data.
            Assert.Equal(2, Import<PRSB205>(csv, DialogResult.Yes, DialogResult.Yes, null).Count);
            // The exception text for the missing file becomes the last box.
            Assert.StartsWith("Could not find file", Import<PRSB205>(Path.Combine(dir, "none.csv"), DialogResult.Yes, DialogResult.Yes, "11302").Last());
            Assert.Equal(paid, Rows(Pay + "'" + Today + "' ORDER BY EMPNO"));
            // Same content under an upper-case .CSV extension, which must still be read as CSV.
            File.Copy(csv, Path.Combine(dir, "PAY.CSV"));
            Assert.Equal("本次匯入成功 2 筆", Import<PRSB205>(Path.Combine(dir, "PAY.CSV"), DialogResult.Yes, DialogResult.Yes, "11302").Last());
        }

        [Fact]
        public void EmployeesExportToXlsAndCsvAndImportBack()
        {
            // Reference rows; each import below must restore exactly these.
            string[] employees = Rows(Employees);
            string[][] sheet = Sheet(Export<PRSB501>(0));
            // The title row is a single cell, row 1 holds the headers, and employee rows start at
            // row 2 in EMPNO order, including E02's quit date.
            Assert.Equal(new[] { "員工基本資料", "", "員工編號|姓名|身分證字號|連絡電話|立帳局號|存簿帳號|戶籍地址|離職日期" },
                new[] { sheet[0][0], sheet[0][1], string.Join("|", sheet[1]) });
            Assert.Equal(employees, sheet.Skip(2).Select(r => string.Join("|", r)));

            // Yes: every employee is deleted and the file's imported; the counter runs to 3 / 3.
            Assert.Equal(new[] { "是否全數刪除現有員工資料，重新匯入?\n\n注意：全數刪除員工資料前，請先執行檔案備份。", "本次成功 3 筆" },
                Import<PRSB501>(Path.Combine(dir, "EMPLOYEE_" + Today + ".xls"), DialogResult.Yes));
            // The counter's last text is done / total.
            Assert.Equal("3 / 3", Progress.Last());
            Assert.Equal(employees, Rows(Employees));

            string csv = Export<PRSB501>(1);
            Assert.Equal(new[] { "員工基本資料,,,,,,,", "員工編號,姓名,身分證字號,連絡電話,立帳局號,存簿帳號,戶籍地址,離職日期" }
                .Concat(employees.Select(e => e.Replace("|", ","))), File.ReadAllLines(csv));
            // No keeps the register and replaces each employee from the file; identical data
            // leaves the rows unchanged.
            Assert.Equal("本次成功 3 筆", Import<PRSB501>(csv, DialogResult.No).Last());
            Assert.Equal(employees, Rows(Employees));
            // A comma in an address is exported inside quotes and read back as one field.
            ProgramRun.Query("UPDATE EMPLOYEE SET ADDRESS = '台北市,中正區' WHERE EMPNO = 'E01'");
            employees = Rows(Employees);
            File.Delete(csv);
            // Export and import in one step: the quoted address must come back as '台北市,中正區', not
            // split across two columns.
            Assert.Equal("本次成功 3 筆", Import<PRSB501>(Export<PRSB501>(1), DialogResult.No).Last());
            Assert.Equal(employees, Rows(Employees));
        }

        [Fact]
        public void SalaryTemplateListsEveryEmployeeAndImportsBlankAmountsAsZero()
        {
            // Without a pay day the export is a template: date and income month blank, every
            // employee listed with amounts 0, with E02 on row 4 between E01 and E03.
            string[][] sheet = Sheet(Export<PRSB205>(0));
            Assert.Equal(new[] { "", "", "|E01|王小明|0001234|1234567|0|0|0", "|E03|陳大同|0000012|0000034|0|0|0" },
                new[] { sheet[1][1], sheet[1][7], string.Join("|", sheet[3]), string.Join("|", sheet[5]) });
            // A comma in a name is exported inside quotes and read back as one field.
            ProgramRun.Query("UPDATE EMPLOYEE SET EMPNAME = '陳,大同' WHERE EMPNO = 'E03'");
            string csv = Export<PRSB205>(1);
            // Only the date row and the first employee row are checked; in the CSV template the
            // amounts are empty rather than 0.
            Assert.Equal(new[] { "轉存日期,,,,,,所得年月,", ",E01,王小明,0001234,1234567,,," }, File.ReadAllLines(csv).Where((line, i) => i == 1 || i == 3));

            // The template's blank amounts are stored as 0.
            Assert.Equal("本次匯入成功 3 筆", Import<PRSB205>(csv, DialogResult.Yes, "11302").Last());
            // All three employees, the quit E02 included, get rows with zero amounts and DELMARK
            // False.
            Assert.Equal(new[] { "E01|11302|0001234|1234567|0|0|0|False", "E02|11302|0005678|7654321|0|0|0|False", "E03|11302|0000012|0000034|0|0|0|False" },
                Rows(Pay + "'" + Today + "' ORDER BY EMPNO"));
        }

        [Fact]
        public void SalaryImportReportsUnknownMismatchedAndOverlongRows()
        {
            string file = Path.Combine(dir, "pay.csv");
            // Each data row trips one check: E01's pay and E03's other deductions have nine
            // digits, E02's account differs by one digit from its register row, and E99 is not in
            // the register.
            File.WriteAllLines(file, new[] { "每月薪資資料,,,,,,,", "轉存日期,,,,,,所得年月,", "本次不發薪(Y/N),員工編號,員工姓名,立帳局號,存簿帳號,轉存金額,所得稅額,其他扣項",
                ",E01,王小明,0001234,1234567,123456789,0,0", ",E02,李小華,0005678,7654320,100,0,0", ",E99,無名氏,0001234,1234567,100,0,0",
                "Y,E03,陳大同,0000012,0000034,500,12,123456789" }, Encoding.UTF8);
            // E01 and E03 count as imported despite their over-long amounts; only E02 and E99
            // count as failures.
            Assert.Equal("本次匯入成功 2 筆，失敗 2 筆。\n\n員工姓名或立帳局號或存簿帳號與員工基本資料不同的員工編號：E02\n\n無此員工編號：E99"
                + "\n\n以下的員工其「轉存金額」超過8位數，無法匯入：E01\n\n以下的員工之「其他扣項」超過8位數，無法匯入：E03",
                Import<PRSB205>(file, DialogResult.Yes, "11303").Last());
            // An over-long amount is stored as 0.
            Assert.Equal(new[] { "E01|11303|0001234|1234567|0|0|0|False", "E03|11303|0000012|0000034|500|12|0|True" }, Rows(Pay + "'" + Today + "' ORDER BY EMPNO"));
        }

        [Fact]
        public void EmployeeImportDeletesAllReplacesEachOrCancelsAndChecksAccounts()
        {
            string[] before = Rows(Employees);
            string file = Path.Combine(dir, "staff.csv");
            // E01's branch and account carry dashes, E02's account has eight digits, and E04 is
            // new with a quit date.
            File.WriteAllLines(file, new[] { "員工基本資料,,,,,,,", "員工編號,姓名,身分證字號,連絡電話,立帳局號,存簿帳號,戶籍地址,離職日期",
                "E01,王大明,A123456789,0223456789,000-1234,123456-7,台中市,", "E02,李小華,B223456789,,0005678,76543210,,", "E04,林新人,D123456789,,0000099,0000088,,1130201" }, Encoding.UTF8);
            const string summary = "本次成功 2 筆，失敗 1 筆。\n\n立帳局號或存簿帳號檢核錯誤的員工編號：E02";
            // E01's dashes are removed on import (000-1234 becomes 0001234), and E04's blank
            // fields stay empty.
            string[] imported = { "E01|王大明|A123456789|0223456789|0001234|1234567|台中市|", "E04|林新人|D123456789||0000099|0000088||1130201" };

            // Cancel at the first question stops the import, so that question is the only box.
            Assert.Single(Import<PRSB501>(file, DialogResult.Cancel));
            Assert.Equal(before, Rows(Employees));
            // No: the file's employees replace theirs one by one; E02 fails the account check and is kept.
            Assert.Equal(summary, Import<PRSB501>(file, DialogResult.No).Last());
            // E01 is replaced in place, E02 and E03 are untouched and E04 is added, all in EMPNO
            // order.
            Assert.Equal(new[] { imported[0], before[1], before[2], imported[1] }, Rows(Employees));
            // Yes: the register is emptied first, so E02 and E03 are gone.
            Assert.Equal(summary, Import<PRSB501>(file, DialogResult.Yes).Last());
            Assert.Equal(imported, Rows(Employees));
            // An empty register is imported into without asking.
            ProgramRun.Query("DELETE FROM EMPLOYEE");
            // No answers are queued, and the summary is the only box shown.
            Assert.Equal(new[] { summary }, Import<PRSB501>(file));
            Assert.Equal(imported, Rows(Employees));
            // A second row for E04 cannot be inserted, and the summary says so.
            ProgramRun.Query("DELETE FROM EMPLOYEE");
            // E04 now appears twice in the file, so its second insert fails.
            File.AppendAllLines(file, new[] { "E04,林新人,D123456789,,0000099,0000088,,1130201" });
            Assert.Equal(new[] { "本次成功 2 筆，失敗 2 筆。\n\n立帳局號或存簿帳號檢核錯誤的員工編號：E02\n\n新增失敗的員工編號：E04" }, Import<PRSB501>(file));
            Assert.Equal(imported, Rows(Employees));
        }
    }
}
