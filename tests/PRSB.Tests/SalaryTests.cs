/*
 * Tests of the salary screens, driven as a user would through the menu: PRSB201 adds a pay date's
 * MONTHPAY rows in batch, for an employee range, or one employee at a time, and PRSB215 writes the
 * bank media file and stores its check code. The Dialogs constructor queues the answers to the
 * prompts in order, and Messages collects the texts shown. Each test starts from a fresh database
 * with four employees and last amounts for two of them. Outcomes are read back as compact row
 * strings from MONTHPAY and from the written file.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using PRSB.Library;
using Xunit;
using static System.Windows.Forms.DialogResult;

namespace PRSB.Tests
{
    /// <summary>PRSB201 (a date's salary rows three ways) and PRSB215 (the media file), as a user drives them.</summary>
    public class SalaryTests
    {
        /// <summary>
        /// The pay date whose amounts batch and range adds copy; the tests' own dates, taken from
        /// today, come after it.
        /// </summary>
        const string Last = "1140105";   // the last pay date before the tests' dates

        public SalaryTests()
        {
            ProgramRun.CloseScreens();
            // E02 and E03 share an ID number, for the single-add prompt. E04 has a quit day,
            // 1000101. Only E01 and E02 have amounts on Last.
            ProgramRun.NewDatabase("UPDATE COMPANY SET ACCTOFF = '1234', GIRONO = '5678901'",
                "INSERT INTO EMPLOYEE (EMPNO, EMPNAME, IDNO, ACCTOFF, ACCTNO, QUITDAY) VALUES ('E01', '王一', 'A100000001', '1111', '2222', ''), " +
                "('E02', '陳二', 'B200000002', '3333', '4444', ''), ('E03', '林三', 'B200000002', '5555', '6666', ''), ('E04', '張四', 'C300000003', '7777', '8888', '1000101')",
                "INSERT INTO MONTHPAY (PAYDAY, EMPNO, PAYMNTH, NETPAY, TAX, OTHERS, DELMARK) VALUES ('" + Last + "', 'E01', '11312', 42000, 1200, 0, 0), ('" + Last + "', 'E02', '11312', 30000, 0, 100, 0)");
        }

        /// <summary>
        /// Returns today shifted by days as a seven-digit ROC date, matching the pay-date strings
        /// in MONTHPAY.
        /// </summary>
        static string Day(int days)
        {
            return PRSB_LIB.GetDateString(DateTime.Today.AddDays(days), SystemDateTimeType.ChineseDate);
        }

        static PRSB005 Menu(PRSB001 login)
        {
            var menu = new PRSB005(login);
            menu.Show();
            return menu;
        }

        static Form Open(PRSB005 menu, string button)
        {
            ProgramRun.Click(menu, button);
            // Clicking the menu may open PRSB201 or PRSB215, and the newest open one is taken.
            return Application.OpenForms.Cast<Form>().Last(f => f is PRSB201 || f is PRSB215);
        }

        static void Type(Form form, string control, string text)
        {
            ProgramRun.Control<Control>(form, control).Text = text;
        }

        static void Pick(Form form, string calendar, int days)
        {
            ProgramRun.Control<MonthCalendar>(form, calendar).SelectionStart = DateTime.Today.AddDays(days);
        }

        /// <summary>
        /// One "EMPNO … " string per row, ordered by EMPNO and joined by semicolons. NULL shows as
        /// "-", and an empty date gives "".
        /// </summary>
        static string Rows(string payDay, string columns = "EMPNO, PAYMNTH, NETPAY, TAX, OTHERS")
        {
            return string.Join(";", ProgramRun.Query("SELECT " + columns + " FROM MONTHPAY WHERE PAYDAY = '" + payDay + "' ORDER BY EMPNO")
                .Select(r => string.Join(" ", r.Select(v => v is DBNull ? "-" : v.ToString()))));
        }

        [Fact]
        public void BatchCreatesTheDateFromCurrentEmployeesWithTheLastAmounts()
        {
            // The answers, in order: OK for the past-date refusal, Yes to the date, 11413 refused
            // as month 13, then 11412, and No to going on.
            using (var dialogs = new Dialogs(OK, Yes, "11413", "11412", No))
            using (var login = new PRSB001())
            using (PRSB005 menu = Menu(login))
            using (Form form = Open(menu, "btnBatch"))
            {
                Pick(form, "monthCalendarByBatch", -1);
                ProgramRun.Click(form, "btnSave");
                Assert.Equal(MessageBySystem.CanNotLessThanSystemDate, dialogs.Messages.Last());
                Pick(form, "monthCalendarByBatch", 1);
                // The amounts come from the Last rows, and PAYMNTH comes from the typed month.
                ProgramRun.Click(form, "btnSave");
                // E04 quit before the income month; E03 has no last amounts.
                Assert.Equal("E01 11412 42000 1200 0;E02 11412 30000 0 100;E03 11412 0 0 0", Rows(Day(1)));
                // Answering No leaves the screen open for another entry.
                Assert.True(form.Visible);
            }
        }

        [Fact]
        public void BatchKeepsAnExistingDateUnlessReplacingAndCancelWritesNothing()
        {
            // Sets up existing rows on Day(2), so the batch asks whether to delete them first.
            ProgramRun.Query("INSERT INTO MONTHPAY (PAYDAY, EMPNO, PAYMNTH, NETPAY, TAX, OTHERS, DELMARK) VALUES ('" + Day(2) + "', 'E01', '11401', 999, 9, 9, 0)");
            using (var dialogs = new Dialogs(Yes, No, Yes, Yes, null, Yes, Yes, "11412", Yes))
            using (var login = new PRSB001())
            using (PRSB005 menu = Menu(login))
            {
                Form form = Open(menu, "btnBatch");
                Pick(form, "monthCalendarByBatch", 2);
                ProgramRun.Click(form, "btnSave");     // keep the date's rows
                Assert.Equal("該轉存日期已有員工薪資資料，是否刪除原資料?", dialogs.Messages.Last());
                // Because the month prompt was cancelled, the old row is still there, so nothing
                // was deleted.
                ProgramRun.Click(form, "btnSave");     // replace them, then cancel the income month
                Assert.Equal("E01 11401 999 9 9", Rows(Day(2)));
                ProgramRun.Click(form, "btnSave");     // replace them, and go on to the correction
                Assert.Equal("E01 11412 42000 1200 0;E02 11412 30000 0 100;E03 11412 0 0 0", Rows(Day(2)));
                // Going on to the correction disposes the batch form and clears PRSB005.Win201.
                Assert.True(form.IsDisposed && !PRSB005.Win201);
            }
        }

        [Fact]
        public void BatchAndMultiWriteNothingWhenTheEmployeesCannotBeRead()
        {
            ProgramRun.Query("INSERT INTO MONTHPAY (PAYDAY, EMPNO, PAYMNTH, NETPAY, TAX, OTHERS, DELMARK, ENCODE) VALUES ('" + Day(2) + "', 'E01', '11401', 999, 9, 9, 0, '12345678')");
            // With the QUITDAY column renamed, the employee query of batch and range adds fails.
            ProgramRun.Query("ALTER TABLE EMPLOYEE RENAME COLUMN QUITDAY TO QUIT");   // their query fails
            using (var dialogs = new Dialogs(Yes, Yes, "11412", Yes, "11412"))
            using (var login = new PRSB001())
            using (PRSB005 menu = Menu(login))
            {
                Form form = Open(menu, "btnBatch");
                Pick(form, "monthCalendarByBatch", 2);
                ProgramRun.Click(form, "btnSave");     // replacing the date's rows
                form.Close();
                form = Open(menu, "btnMulti");
                Pick(form, "monthCalendarByMulti", 2);
                Type(form, "cmbEmpNoStart", "E01 王一"); Type(form, "cmbEmpNoEnd", "E04 張四");
                ProgramRun.Click(form, "btnSave");
                // The old row and its ENCODE survive, so nothing was deleted before the query
                // failed.
                Assert.Equal("E01 11401 999 9 9 12345678", Rows(Day(2), "EMPNO, PAYMNTH, NETPAY, TAX, OTHERS, ENCODE"));
                Assert.StartsWith("請確定您輸入的轉存日期為", dialogs.Messages.Last());   // and no word of success
                form.Close();
            }
        }

        [Fact]
        public void MultiAddsAnEmployeeRangeAndClearsTheDatesCode()
        {
            using (var dialogs = new Dialogs(OK, Yes, "11412", No, Yes, "11412", No, No))
            using (var login = new PRSB001())
            using (PRSB005 menu = Menu(login))
            using (Form form = Open(menu, "btnMulti"))
            {
                Pick(form, "monthCalendarByMulti", 3);
                // E02 sorts after E01, so this range is refused.
                Type(form, "cmbEmpNoStart", "E02 陳二"); Type(form, "cmbEmpNoEnd", "E01 王一");
                ProgramRun.Click(form, "btnSave");
                Assert.Equal("起始員工編號不可大於終止員工編號", dialogs.Messages.Last());
                Type(form, "cmbEmpNoEnd", "E04 張四");
                ProgramRun.Click(form, "btnSave");
                // E04 has quit and is left out. E03 has no Last amounts and gets zeros.
                Assert.Equal("E02 11412 30000 0 100;E03 11412 0 0 0", Rows(Day(3)));

                // Gives every row, on every date, a code, to show which dates an add clears.
                ProgramRun.Query("UPDATE MONTHPAY SET ENCODE = '12345678'");
                Type(form, "cmbEmpNoStart", "E01 王一"); Type(form, "cmbEmpNoEnd", "E01 王一");
                ProgramRun.Click(form, "btnSave");
                // Adding E01 clears the code of all Day(3) rows, the earlier ones included, while
                // the Last rows keep theirs.
                Assert.Equal("E01 -;E02 -;E03 -", Rows(Day(3), "EMPNO, NULLIF(ENCODE, '')"));
                Assert.Equal("E01 12345678;E02 12345678", Rows(Last, "EMPNO, ENCODE"));

                Pick(form, "monthCalendarByMulti", 2);   // before the newest date: asked first
                // Answered No, so nothing is written for Day(2).
                ProgramRun.Click(form, "btnSave");
                Assert.StartsWith("最近轉存日期為" + PRSB_LIB.SetDateFormat(Day(3)), dialogs.Messages.Last());
                Assert.Equal("", Rows(Day(2)));
            }
        }

        [Fact]
        public void SingleAddsByNumberByIdNumberAndByNameCopyingTheDatesDetail()
        {
            // Existing rows on Day(1) and Day(2) carry the DETAIL and DETAIL_NAME that added rows
            // copy. The ENCODE on Day(1) is there to be cleared.
            ProgramRun.Query("INSERT INTO MONTHPAY (PAYDAY, EMPNO, NETPAY, DELMARK, ENCODE, DETAIL, DETAIL_NAME) VALUES ('" + Day(1) + "', 'E04', 1, 0, '12345678', 'ABC', NULL), " +
                "('" + Day(2) + "', 'E04', 1, 0, '', NULL, '年終獎金')");
            using (var dialogs = new Dialogs(Yes, "11412", Yes, Yes, "11412", Yes, OK, OK, Yes, "11412", No))
            using (var login = new PRSB001())
            using (PRSB005 menu = Menu(login))
            {
                Form form = Open(menu, "btnSingle");
                Pick(form, "monthCalendarBySingle", 1);
                Type(form, "cmbEmpId", "E01 王一");
                Type(form, "txtNetPay", "50000"); Type(form, "txtTax", "2000"); Type(form, "txtOthers", "10");
                ProgramRun.Click(form, "btnSave");
                // E01 takes DETAIL ABC and a NULL name from the date's row, and the add empties
                // E04's code.
                Assert.Equal("E01 11412 50000 2000 10 ABC - -;E04 - 1 - - ABC - -", Rows(Day(1), "EMPNO, PAYMNTH, NETPAY, TAX, OTHERS, DETAIL, DETAIL_NAME, NULLIF(ENCODE, '')"));
                // Continuing clears the employee only.
                Assert.Equal(new[] { "", "50000" }, new[] { "cmbEmpId", "txtNetPay" }.Select(c => ProgramRun.Control<Control>(form, c).Text));

                Pick(form, "monthCalendarBySingle", 2);
                ProgramRun.Control<RadioButton>(form, "rbEmpIdNo").Checked = true;
                Type(form, "cmbEmpIdNo", "A100000001");
                // A unique ID number, A100000001, finds E01.
                ProgramRun.Click(form, "btnSave");
                ProgramRun.Control<RadioButton>(form, "rbEmpIdNo").Checked = true;   // continuing went back to numbers
                Type(form, "cmbEmpIdNo", "B200000002");   // E02 and E03 share it
                // A shared ID number raises this prompt before saving; it is then asked to pick a
                // name.
                Assert.StartsWith("身分證統一編號【B200000002】", dialogs.Messages.Last());
                ProgramRun.Click(form, "btnSave");
                Assert.Equal("欲增加之員工之姓名不能空白", dialogs.Messages.Last());
                Type(form, "cmbEmpName", "E03 林三");
                ProgramRun.Click(form, "btnSave");
                // This time the detail name comes from Day(2)'s row. The final No closes the form.
                Assert.Equal("E01 50000 - 年終獎金;E03 50000 - 年終獎金;E04 1 - 年終獎金", Rows(Day(2), "EMPNO, NETPAY, DETAIL, DETAIL_NAME"));
                Assert.True(form.IsDisposed);
            }
        }

        static void MediaRows()
        {
            // E03's zero pay and E04's deleted row are on the date so that the file can leave them
            // out.
            ProgramRun.Query("INSERT INTO MONTHPAY (PAYDAY, EMPNO, ACCTOFF, ACCTNO, NETPAY, DELMARK, DETAIL) VALUES ('1150110', 'E01', '1111', '2222', 42000, 0, 'ABC'), " +
                "('1150110', 'E02', '3333', '4444', 30500, 0, NULL), ('1150110', 'E03', '1', '1', 0, 0, NULL), ('1150110', 'E04', '1', '1', 100, 1, NULL)");
        }

        static Form Open215(PRSB005 menu, string folder, string payDay)
        {
            Form form = Open(menu, "btn215");
            // rbB is checked before saving in every media test.
            ProgramRun.Control<RadioButton>(form, "rbB").Checked = true;
            Type(form, "txtFileName", folder);
            Type(form, "cmbPayDay", payDay);
            return form;
        }

        [Fact]
        public void MediaFileHoldsARecordPerPaidRowAndItsCodeIsStored()
        {
            MediaRows();
            string folder = Directory.CreateDirectory(Path.GetTempPath() + Guid.NewGuid()).FullName;
            using (var dialogs = new Dialogs(Yes, No))
            using (var login = new PRSB001())
            using (PRSB005 menu = Menu(login))
            {
                Form form = Open215(menu, folder, "1150110");
                ProgramRun.Click(form, "btnSave");
                Assert.True(form.IsDisposed);
                Application.DoEvents();
                // After the media file is written, the totals slip opens and is closed here.
                Application.OpenForms.OfType<PRSB310>().Single().Close();   // the totals slip comes next
            }
            string[] records = File.ReadAllLines(Path.Combine(folder, "PSBP-PAY-NEW"));
            // The head is "033", ACCTOFF 1234 padded to seven digits, six spaces, GIRONO 5678901
            // padded to eight, and the pay date.
            string head = "033" + "0001234" + "      " + "05678901" + "1150110";
            // The zero-pay (E03) and deleted (E04) rows are left out.
            Assert.Equal(new[] {
                head + "0001111" + "0002222" + "A100000001" + "0004200000" + "ABC" + new string(' ', 12),
                head + "0003333" + "0004444" + "B200000002" + "0003050000" + "   " + new string(' ', 12) }, records);
            // 31 head characters + 7 + 7 + 10 + 10 net pay + 3 DETAIL + 12 spaces = 80.
            Assert.All(records, r => Assert.Equal(80, r.Length));

            // The check code of the records as written (GetEncode reads each record's fields in order).
            var file = new DataTable();
            file.Columns.Add("RECORD");
            Array.ForEach(records, r => file.Rows.Add(r));
            string code = PRSB_LIB.GetEncode(file);
            // All four rows of the date store the file's code, the zero-pay and deleted ones
            // included.
            Assert.Equal(new[] { code, code, code, code }, ProgramRun.Query("SELECT ENCODE FROM MONTHPAY WHERE PAYDAY = '1150110'").Select(r => r[0]));
            Directory.Delete(folder, true);
        }

        [Fact]
        public void MediaFileAsksBeforeOverwritingOrAnOlderDateAndRefusesOverLimits()
        {
            MediaRows();
            // Access LONG amounts: 47 of the largest make over 100 billion.
            ProgramRun.Query("WITH RECURSIVE n(i) AS (SELECT 1 UNION ALL SELECT i + 1 FROM n WHERE i < 47) " +
                "INSERT INTO MONTHPAY (PAYDAY, EMPNO, NETPAY, DELMARK) SELECT '1141231', 'X' || i, 2147483647, 0 FROM n");
            // Gives those rows EMPLOYEE entries with an ID number.
            ProgramRun.Query("INSERT INTO EMPLOYEE (EMPNO, IDNO) SELECT EMPNO, 'X' FROM MONTHPAY WHERE PAYDAY = '1141231'");
            string folder = Directory.CreateDirectory(Path.GetTempPath() + Guid.NewGuid()).FullName;
            string file = Path.Combine(folder, "PSBP-PAY-NEW");
            // The existing file whose overwrite prompt is answered.
            File.WriteAllText(file, "old\n");
            using (var dialogs = new Dialogs(OK, No, Yes, No, No, Yes, OK))
            using (var login = new PRSB001())
            using (PRSB005 menu = Menu(login))
            using (Form form = Open215(menu, "", "1150110"))
            {
                ProgramRun.Click(form, "btnSave");
                Assert.Equal("檔案位置不可為空白", dialogs.Messages.Last());
                Type(form, "txtFileName", folder);
                ProgramRun.Click(form, "btnSave");     // keep the old file
                Assert.Equal(MessageBySystem.FileExist, dialogs.Messages.Last());
                Assert.Equal("old\n", File.ReadAllText(file));
                ProgramRun.Click(form, "btnSave");     // overwrite it: replaced, not appended to
                // The two records, E01 and E02, replace the old line.
                Assert.Equal(2, File.ReadAllLines(file).Length);

                File.Delete(file);
                Type(form, "cmbPayDay", Last);
                ProgramRun.Click(form, "btnSave");
                // Last is an older date than 1150110, which now has a code, so the screen asks
                // first.
                Assert.Equal(MessageBySystem.IsPayDateDuplicate, dialogs.Messages.Last());
                Type(form, "cmbPayDay", "1141231");
                ProgramRun.Click(form, "btnSave");
                Assert.StartsWith("您的資料已超過系統可支援的上限", dialogs.Messages.Last());
                // When the total is over the limit, no file is written and no code is stored.
                Assert.False(File.Exists(file));
                Assert.Empty(ProgramRun.Query("SELECT ENCODE FROM MONTHPAY WHERE ENCODE <> '' AND PAYDAY <> '1150110'"));
            }
            Directory.Delete(folder, true);
        }
    }
}
