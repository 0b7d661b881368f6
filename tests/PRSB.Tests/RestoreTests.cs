/*
 * Tests for PRSB510, which restores the working database from a .bz archive, an .arj archive or a
 * bare .mdb file. Every restore runs through the login screen, as a user would. Afterwards the
 * tests log in with the restored PASSWORD rows and read the employee list of PRSB201. Each test
 * builds its backups in its own temporary folder, either from the current schema file or from the
 * older table layout in OldTables. Checks cover the messages shown, the converted rows, the
 * widened and added columns, and that PRSB510 leaves no files behind in Tmp.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using PELDERIX.Library.ZipUtils;
using PRSB.Library;
using Xunit;

namespace PRSB.Tests
{
    /// <summary>PRSB510: the working database restored from a .bz, .arj or .mdb backup.</summary>
    public class RestoreTests : IDisposable
    {
        /// <summary>
        /// The program's Tmp folder, where PRSB510 extracts and copies files. LeftInTmp checks it.
        /// </summary>
        static readonly string Tmp = Path.Combine(ProgramRun.Folder, "Tmp");
        /// <summary>
        /// The current schema script. It is used whole, cut before its first INSERT, or patched
        /// with Replace to make backups of other layouts.
        /// </summary>
        static readonly string Schema = File.ReadAllText(Path.Combine(ProgramRun.Folder, "Data", "PRSB.sql"));
        /// <summary>
        /// A per-test folder for the backups, deleted in Dispose.
        /// </summary>
        readonly string dir = Path.Combine(Path.GetTempPath(), "prsb-restore-" + Guid.NewGuid().ToString("N"));

        // The ARJ-era format: Chinese COMPANY columns, short dates, plain-text passwords.
        const string OldTables =
            "CREATE TABLE COMPANY (公司名稱 TEXT(40), 公司負責人 TEXT(12), 主管 TEXT(12), 經辦 TEXT(12), 公司電話 TEXT(13), 傳真機號碼 TEXT(13), " +
            "受託局號 TEXT(7), 受託局名 TEXT(7), 劃撥帳號 TEXT(8), 媒體管制號碼 TEXT(10), 公司地址 TEXT(60));" +
            "CREATE TABLE EMPLOYEE (EMPNO TEXT(10), EMPNAME TEXT(12), IDNO TEXT(10), ACCTOFF TEXT(7), ACCTNO TEXT(7), SALARY LONG, " +
            "ADDRESS TEXT(60), TELNO TEXT(13), QUITDAY TEXT(6), TAX LONG, OTHERS LONG, NETPAY LONG);" +
            "CREATE TABLE MONTHPAY (PAYDAY TEXT(6), EMPNO TEXT(10), PAYMNTH TEXT(4), ACCTOFF TEXT(7), ACCTNO TEXT(7), NETPAY LONG, TAX LONG, OTHERS LONG, DELMARK YESNO);" +
            "CREATE TABLE [PASSWORD] (USERID TEXT(6), CODE TEXT(1), [PASSWORD] TEXT(8), ISUSE TEXT(1));" +
            "INSERT INTO COMPANY VALUES ('舊公司', '王老闆', '李主管', '陳經辦', '(02)2345-6789', '(02)2345-0000', '0001234', '0567890', '12345678', 'M0001', '台北市');" +
            "INSERT INTO EMPLOYEE VALUES ('E01', '王小明', 'A123456789', '0001111', '0002222', 42000, '台北', '', '950301', 100, 0, 41900);" +
            "INSERT INTO MONTHPAY VALUES ('950101', 'E01', '9512', '0001111', '0002222', 41900, 100, 0, 1);" +
            "INSERT INTO [PASSWORD] VALUES ('boss', 'N', ' 5678 ', NULL);";

        public RestoreTests()
        {
            ProgramRun.CloseScreens();
            ProgramRun.NewDatabase();
            // Before each test, Tmp gets a PRSBTMP.MDB of the current schema with no COMPANY or
            // PASSWORD rows.
            ProgramRun.MakeDatabase(Path.Combine(Tmp, "PRSBTMP.MDB"), Schema + "DELETE FROM COMPANY; DELETE FROM [PASSWORD];");
            Directory.CreateDirectory(dir);
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        /// <summary>
        /// Builds a database file in the test folder from the given SQL; by default that is the old
        /// layout and its one row per table.
        /// </summary>
        string Old(string name, string sql = OldTables)
        {
            string file = Path.Combine(dir, name);
            ProgramRun.MakeDatabase(file, sql);
            return file;
        }

        /// <summary>
        /// Set by each Restore call from the last login's PRSB201 employee list.
        /// </summary>
        static string[] Shown;

        /// <summary>PRSB510 opened from the login screen, the file typed in and 確定 clicked; then a login and the employees PRSB201 lists.</summary>
        static Dialogs Restore(string file, string user, string password)
        {
            // Messages stays readable after the using block, and callers read it once Restore
            // returns.
            var dialogs = new Dialogs();
            using (dialogs)
            using (var login = new PRSB001())
            {
                login.Show();
                ProgramRun.Click(login, "btnRollBack");
                PRSB510 restore = Application.OpenForms.OfType<PRSB510>().Single();
                ProgramRun.Control<TextBox>(restore, "txtFileName").Text = file;
                ProgramRun.Click(restore, "btnSave");
                restore.Close();
                // The login checks the PASSWORD table as restored. When a restore fails, the
                // untouched database still accepts admin/1234, so the same steps run.
                ProgramRun.Control<TextBox>(login, "txtEmpNo").Text = user;
                ProgramRun.Control<TextBox>(login, "txtPassword").Text = password;
                ProgramRun.Click(login, "btnSave");
                PRSB005 menu = Application.OpenForms.OfType<PRSB005>().Single();
                ProgramRun.Click(menu, "btnSingle");
                PRSB201 screen = Application.OpenForms.OfType<PRSB201>().Single();
                Shown = ProgramRun.Control<ComboBox>(screen, "cmbEmpNoStart").Items.Cast<string>().ToArray();
                screen.Close();
                menu.Close();
                return dialogs;
            }
        }

        /// <summary>The kept, extracted or copied files PRSB510 deletes when it is done.</summary>
        static bool LeftInTmp() => new[] { "PRSBBAK.MDB", "PRSBNOW.MDB", "OLD.ARJ", "BAD.ARJ" }.Any(f => File.Exists(Path.Combine(Tmp, f)));

        /// <summary>
        /// Single throws unless the query gives exactly one row.
        /// </summary>
        static object[] Row(string sql) => ProgramRun.Query(sql).Single();

        [Fact]
        public void BzBackupReplacesTheDatabaseAndGainsTheNewColumns()
        {
            // A backup from before CODING, WATERMARK, DETAIL, DETAIL_NAME and the wider TELNO.
            string tables = Schema.Substring(0, Schema.IndexOf("INSERT")).Replace("TELNO TEXT(21), FAXNO", "TELNO TEXT(13), FAXNO")
                .Replace(", CODING TEXT(8), WATERMARK TEXT(8)", "").Replace("DETAIL TEXT(6), DETAIL_NAME TEXT(20),", "");
            // The password is stored encrypted, the form the current layout keeps.
            string mdb = Old("backup.mdb", tables + "INSERT INTO COMPANY (COMPNAME, TELNO) VALUES ('新公司', '0223456789');" +
                "INSERT INTO EMPLOYEE (EMPNO, EMPNAME) VALUES ('E07', '林小華');" +
                "INSERT INTO [PASSWORD] VALUES ('boss', 'N', '" + PRSB_LIB.EncryptPassword("5678") + "', 'Y');");
            string bz = Path.Combine(dir, "PRSB.BZ");
            new ZipClass().CompressFile(bz, mdb);

            Dialogs dialogs = Restore(bz, "boss", "5678");
            Assert.Equal(new[] { MessageBySystem.RestoreSuccess }, dialogs.Messages);
            Assert.Equal("N", PRSB_LIB.LoginCode);
            // CODING and WATERMARK did not exist in the backup, so they come back as NULL.
            Assert.Equal(new object[] { "新公司", DBNull.Value, DBNull.Value }, Row("SELECT COMPNAME, CODING, WATERMARK FROM COMPANY"));
            Assert.Equal("E07", Row("SELECT EMPNO FROM EMPLOYEE")[0]);
            Assert.Empty(ProgramRun.Query("SELECT DETAIL, DETAIL_NAME FROM MONTHPAY"));
            Assert.Equal("TEXT(21)", Row("SELECT type FROM pragma_table_info('COMPANY') WHERE name = 'TELNO'")[0]);
            // The PASSWORD rows come only from the backup, so the admin row is gone.
            Assert.Empty(ProgramRun.Query("SELECT * FROM [PASSWORD] WHERE USERID = 'admin'"));
        }

        [Fact]
        public void ArjBackupOfTheOldFormatIsConvertedAndLogsIn()
        {
            Old("PRSBBAK.MDB");
            // The external arj tool packs PRSBBAK.MDB into OLD.ARJ in the test folder.
            Process.Start(new ProcessStartInfo("arj", "a OLD.ARJ PRSBBAK.MDB") { WorkingDirectory = dir, UseShellExecute = false }).WaitForExit();

            Dialogs dialogs = Restore(Path.Combine(dir, "OLD.ARJ"), "boss", "5678");
            Assert.Equal(new[] { MessageBySystem.RestoreSuccess }, dialogs.Messages);
            Assert.Equal(new[] { "E01 王小明" }, Shown);
            Assert.Equal(new object[] { "舊公司", "王老闆", "李主管", "陳經辦", "(02)2345-6789", "(02)2345-0000", "0001234", "0567890", "12345678", "M0001", "台北市" },
                Row("SELECT COMPNAME, OWNER, CHIEF, STAFF, TELNO, FAXNO, ACCTOFF, ACCTNO, GIRONO, MEDIANO, ADDRESS FROM COMPANY"));
            // The six-character ROC date 950301 gains a leading zero, giving 0950301.
            Assert.Equal(new object[] { "E01", "王小明", 42000L, "0950301", 41900L }, Row("SELECT EMPNO, EMPNAME, SALARY, QUITDAY, NETPAY FROM EMPLOYEE"));
            // PAYMNTH 9512 becomes 09512 the same way, and the YESNO value 1 reads back as true.
            Assert.Equal(new object[] { "0950101", "E01", "09512", 41900L, true }, Row("SELECT PAYDAY, EMPNO, PAYMNTH, NETPAY, DELMARK FROM MONTHPAY"));
            // The plain password ' 5678 ' is trimmed and stored encrypted, and the NULL ISUSE
            // becomes Y.
            Assert.Equal(new object[] { "boss", "N", PRSB_LIB.EncryptPassword("5678"), "Y" }, Row("SELECT * FROM [PASSWORD]"));
            Assert.False(LeftInTmp());
        }

        [Fact]
        public void MdbBackupReplacesACurrentFileAndConvertsAnOldOne()
        {
            // The schema's empty company name is replaced, so the restored row can be recognised.
            string current = Old("current.mdb", Schema.Replace("VALUES ('', ", "VALUES ('現行公司', ") + "INSERT INTO EMPLOYEE (EMPNO) VALUES ('E09')");
            Assert.Equal(new[] { MessageBySystem.RestoreSuccess }, Restore(current, "admin", "1234").Messages);
            Assert.Equal("現行公司", Row("SELECT COMPNAME FROM COMPANY")[0]);
            Assert.Equal("E09", Row("SELECT EMPNO FROM EMPLOYEE")[0]);

            Assert.Equal(new[] { MessageBySystem.RestoreSuccess }, Restore(Old("old.MDB"), "boss", "5678").Messages);
            // Each of the three tables holds one row, so the cross join is a single row.
            Assert.Equal(new object[] { "舊公司", "0950101", "boss" }, Row("SELECT COMPNAME, PAYDAY, USERID FROM COMPANY, MONTHPAY, [PASSWORD]"));
            Assert.False(LeftInTmp());
        }

        [Fact]
        public void EmptyPathUnreadableArchiveAndFailedTransfersLeaveTheDatabase()
        {
            // Neither file is a valid archive.
            File.WriteAllText(Path.Combine(dir, "BAD.ARJ"), "not an archive");
            File.WriteAllText(Path.Combine(dir, "BAD.bz"), "not an archive");
            // An old layout without 傳真機號碼: reading its COMPANY row throws, as an .mdb and in an archive.
            string nofax = Old("PRSBBAK.MDB", OldTables.Replace("傳真機號碼", "傳真"));
            // Packs the nofax database just written as PRSBBAK.MDB, so OLD.ARJ holds that broken
            // layout.
            Process.Start(new ProcessStartInfo("arj", "a OLD.ARJ PRSBBAK.MDB") { WorkingDirectory = dir, UseShellExecute = false }).WaitForExit();
            string[] files = { "", Path.Combine(dir, "BAD.ARJ"),
                Old("twice.mdb", OldTables + "INSERT INTO EMPLOYEE (EMPNO) VALUES ('E01')"),   // EMPNO is the key now
                Old("nopass.mdb", OldTables.Replace("[PASSWORD]", "[PASS]")), Path.Combine(dir, "none.mdb"), nofax, Path.Combine(dir, "OLD.ARJ"), Path.Combine(dir, "BAD.bz") };
            // Each restore shows exactly one message, and the admin login after it still works.
            string[] messages = files.Select(file => Restore(file, "admin", "1234").Messages.Single()).ToArray();
            Assert.Equal("檔案位置不可為空白", messages[0]);
            Assert.StartsWith("解壓縮失敗", messages[1]);
            // The second E01 breaks the EMPNO key of the current layout.
            Assert.Contains("EMPLOYEE.EMPNO", messages[2]);
            Assert.Contains("PASSWORD", messages[3]);
            Assert.StartsWith("Could not find file", messages[4]);
            Assert.Contains("傳真機號碼", messages[5]);
            // The same missing column gives the same message from the archive as from the bare
            // file.
            Assert.Equal(messages[5], messages[6]);
            Assert.NotEqual(MessageBySystem.RestoreSuccess, messages[7]);
            // After eight failures the database keeps its blank company and its admin row.
            Assert.Equal(new object[] { "", "admin" }, Row("SELECT COMPNAME, USERID FROM COMPANY, [PASSWORD]"));
            Assert.Empty(ProgramRun.Query("SELECT * FROM EMPLOYEE"));
            Assert.False(LeftInTmp());
        }
    }
}
