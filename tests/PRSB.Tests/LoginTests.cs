/*
 * Drives the login screen PRSB001 and the menu PRSB005 as a user would, answering every box
 * through Dialogs and reading its texts. The tests cover empty-field and wrong-credential
 * messages, a missing database engine produced by editing the OleDb entry in DbProviderFactories'
 * private table, and the menu's one-window-per-screen rule. A separate mono run of PRSB.exe checks
 * that the program rewrites its config for another provider. The prsb alias names the assembly
 * whose System.Data.OleDb types are used to open the rewritten database.
 */
extern alias prsb;
using System;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using PELDERIX.POST.Security;
using PRSB.Library;
using Xunit;

namespace PRSB.Tests
{
    /// <summary>PRSB001 (start-up checks, login) and PRSB005 (the menu), as a user drives them.</summary>
    public class LoginTests
    {
        /// <summary>
        /// Each test starts with no windows open and a database holding only the schema's own rows.
        /// </summary>
        public LoginTests()
        {
            ProgramRun.CloseScreens();
            ProgramRun.NewDatabase();
        }

        /// <summary>
        /// Shown modelessly so the test keeps driving it; callers create Dialogs first, so boxes
        /// raised while Show runs the start-up checks are answered.
        /// </summary>
        static PRSB001 ShowLogin(Dialogs dialogs)
        {
            var login = new PRSB001();
            login.Show();
            return login;
        }

        /// <summary>
        /// Fills both fields and clicks 確定; any box the click raises is answered and recorded by
        /// the caller's Dialogs.
        /// </summary>
        static void Type(Form form, string empNo, string password)
        {
            ProgramRun.Control<TextBox>(form, "txtEmpNo").Text = empNo;
            ProgramRun.Control<TextBox>(form, "txtPassword").Text = password;
            ProgramRun.Click(form, "btnSave");
        }

        [Fact]
        public void StartUpChecksPassAndEmptyFieldsAreReported()
        {
            using (var dialogs = new Dialogs())
            using (PRSB001 login = ShowLogin(dialogs))
            {
                // No box at start means the start-up checks passed.
                Assert.Empty(dialogs.Messages);
                // The program's config must point the security library at security.xml in the test
                // folder.
                Assert.Equal(Path.Combine(ProgramRun.Folder, "security.xml"), System.Configuration.ConfigurationManager.AppSettings["PELDERIX_Library_Security"]);
                Type(login, "", "");
                // Both empty fields are reported in one box, one line each.
                Assert.Equal("使用者代號不可為空白\n密碼不可為空白", dialogs.Messages.Single());
                Type(login, "admin", "");
                Assert.Equal("密碼不可為空白", dialogs.Messages.Last());
            }
        }

        [Fact]
        public void MissingDatabaseEngineIsReported()
        {
            // The OleDb provider entry is pointed at the System.Data factory, which the asserts
            // below expect to be reported as a missing Access Database Engine; the registered name
            // is kept and put back in finally so later tests can still open the database.
            DataRow oleDb = DbProviderRow();
            // The provider table's column is read-only and must be unlocked before the row can be
            // edited.
            oleDb.Table.Columns["AssemblyQualifiedName"].ReadOnly = false;
            string standIn = (string)oleDb["AssemblyQualifiedName"];
            oleDb["AssemblyQualifiedName"] = "System.Data.OleDb.OleDbFactory, System.Data, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089";
            try
            {
                // PRSB001 then ends the program with Application.Exit: it runs here as Program.Main
                // runs it, in a message loop of its own thread.
                string message = null;
                var thread = new System.Threading.Thread(() =>
                {
                    using (var dialogs = new Dialogs())
                    {
                        // Dialogs lives on the same thread, so its Forms timer ticks in this
                        // message loop and answers the box before Exit ends it.
                        Application.Run(new PRSB001());
                        message = dialogs.Messages.Single();
                    }
                });
                thread.Start();
                // Fails rather than hangs if the program has not exited within 30 s.
                Assert.True(thread.Join(30000));
                Assert.StartsWith("本機未安裝 ", message);
                Assert.Contains("Access Database Engine", message);
            }
            finally
            {
                oleDb["AssemblyQualifiedName"] = standIn;
            }
        }

        static DataRow DbProviderRow()
        {
            // DbProviderFactories keeps its providers in a private static DataTable, reached here
            // by reflection so one row can be edited.
            var table = (DataTable)typeof(System.Data.Common.DbProviderFactories).GetField("_providerTable", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
            return table.Select("InvariantName = 'System.Data.OleDb'").Single();
        }

        [Fact]
        public void LoginOpensTheMenuAndRefusesWrongOrUnknownIds()
        {
            using (var dialogs = new Dialogs())
            using (PRSB001 login = ShowLogin(dialogs))
            {
                // A wrong password clears only the password box and keeps the ID.
                Type(login, "admin", "9999");
                Assert.Equal(MessageBySystem.PassWordErr, dialogs.Messages.Last());
                Assert.Equal("", ProgramRun.Control<TextBox>(login, "txtPassword").Text);
                Assert.Equal("admin", ProgramRun.Control<TextBox>(login, "txtEmpNo").Text);

                // An unknown ID and one made of quoted SQL text both report NoUserId, so the
                // quotes do not widen the lookup to match a user.
                Type(login, "nobody", "1234");
                Assert.Equal(MessageBySystem.NoUserId, dialogs.Messages.Last());
                Type(login, "x' OR '1'='1", "1234");
                Assert.Equal(MessageBySystem.NoUserId, dialogs.Messages.Last());
                // Three boxes so far; the successful login below must add none.
                Assert.Equal(3, dialogs.Messages.Count);

                Type(login, "admin", "1234");
                // A successful login opens exactly one menu, hides the login form and sets the
                // library's logged-in user.
                PRSB005 menu = Application.OpenForms.OfType<PRSB005>().Single();
                Assert.False(login.Visible);
                Assert.Equal("admin", PRSB_LIB.LoginUserId);
                Assert.Equal("Y", PRSB_LIB.LoginCode);

                // Closing the menu brings the login back with the ID cleared and no new box.
                menu.Close();
                Assert.True(login.Visible);
                Assert.Equal("", ProgramRun.Control<TextBox>(login, "txtEmpNo").Text);
                Assert.Equal(3, dialogs.Messages.Count);
            }
        }

        [Fact]
        public void MenuOpensEachScreenOnceAndLoadsItsLists()
        {
            // One employee and one pay day, so the screens' lists have a known first item.
            ProgramRun.NewDatabase("INSERT INTO EMPLOYEE (EMPNO, EMPNAME, IDNO) VALUES ('E01', '王小明', 'A123456789')",
                "INSERT INTO MONTHPAY (PAYDAY, EMPNO, NETPAY, DELMARK) VALUES ('1150105', 'E01', 100, 0)");
            // The menu is built on a login form that is never shown.
            using (var dialogs = new Dialogs(DialogResult.No))
            using (var login = new PRSB001())
            using (var menu = new PRSB005(login))
            {
                menu.Show();
                // Three buttons open PRSB201, each on its own tab, so the tab counter expects 0,
                // 1, 2 in this order.
                var screens = new[] {
                    Tuple.Create("btnBatch", typeof(PRSB201)), Tuple.Create("btnMulti", typeof(PRSB201)), Tuple.Create("btnSingle", typeof(PRSB201)),
                    Tuple.Create("btn205", typeof(PRSB205)), Tuple.Create("btn215", typeof(PRSB215)), Tuple.Create("btn310", typeof(PRSB310)),
                    Tuple.Create("btn501", typeof(PRSB501)), Tuple.Create("btn510", typeof(PRSB510)) };
                int tab = 0;
                foreach (var screen in screens)
                {
                    // The first click opens the screen, and Single also proves only one instance
                    // exists.
                    ProgramRun.Click(menu, screen.Item1);
                    Form opened = Application.OpenForms.Cast<Form>().Single(f => f.GetType() == screen.Item2);
                    // A second click must not open another copy, only show the already-open
                    // message.
                    ProgramRun.Click(menu, screen.Item1);
                    Assert.Equal("此作業視窗已開啟", dialogs.Messages.Last());
                    Assert.Single(Application.OpenForms.Cast<Form>(), f => f.GetType() == screen.Item2);
                    if (opened is PRSB201)
                    {
                        Assert.Equal(tab++, ProgramRun.Control<TabControl>(opened, "tabControl1").SelectedIndex);
                        Assert.Equal("E01 王小明", ProgramRun.Control<ComboBox>(opened, "cmbEmpNoStart").Items[0]);
                    }
                    if (opened is PRSB215)
                    {
                        Assert.Equal("1150105", ProgramRun.Control<ComboBox>(opened, "cmbPayDay").Items[0]);
                    }
                    // Closed so the next button finds no open window of its type; the three
                    // PRSB201 buttons share one type.
                    opened.Close();
                }
                // One already-open message per button.
                Assert.Equal(screens.Length, dialogs.Messages.Count(m => m == "此作業視窗已開啟"));
                Assert.Single(dialogs.Messages, m => m.StartsWith("是否繼續"));   // PRSB310 asks on closing; No
                Assert.Empty(Application.OpenForms.OfType<PRSB310>());

                // The media file and the slip lead on to PRSB310.
                menu.SetReturnValue("PRSB215", null);
                Application.DoEvents();
                PRSB310 slip = Application.OpenForms.OfType<PRSB310>().Single();
                // Win310 is set while the slip screen is open and cleared when it closes.
                Assert.True(PRSB005.Win310);
                slip.Close();
                Assert.False(PRSB005.Win310);
            }
        }

        [Fact]
        public void AnotherProviderRewritesTheConfigAndTheDatabaseStillOpens()
        {
            // A copy of the whole output folder, so the rewritten config and database never touch
            // the files other tests use.
            string dir = Path.Combine(Path.GetTempPath(), "prsb-config-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            foreach (string file in Directory.GetFiles(ProgramRun.Folder))
            {
                File.Copy(file, Path.Combine(dir, Path.GetFileName(file)));
            }
            string config = Path.Combine(dir, "PRSB.exe.config");
            // Switches the configured provider from ACE to Jet; the search text must match the
            // config exactly, or nothing changes and the wait below runs out.
            File.WriteAllText(config, File.ReadAllText(config).Replace("<add key=\"DbProvider\" value=\"Microsoft.ACE.OLEDB.12.0\" />", "<add key=\"DbProvider\" value=\"Microsoft.Jet.OLEDB.4.0\" />"));
            string before = File.ReadAllText(config);

            // A separate process, because what is checked is the program's rewrite of its own
            // config on start.
            var run = Process.Start(new ProcessStartInfo("mono", "PRSB.exe") { WorkingDirectory = dir, UseShellExecute = false });
            var watch = Stopwatch.StartNew();
            // Polls every 200 ms until the config text changes, for at most 60 s; the extra second
            // gives the write time to finish before the process is killed.
            while (File.ReadAllText(config) == before && watch.Elapsed.TotalSeconds < 60)
            {
                System.Threading.Thread.Sleep(200);
            }
            System.Threading.Thread.Sleep(1000);
            run.Kill();

            string rewritten = File.ReadAllText(config);
            string connection = Regex.Match(rewritten, "name=\"default\"[^>]* connectionString=\"([^\"]*)\"").Groups[1].Value;
            // The stored connection string is encrypted; decrypted, it must name the Jet provider
            // with the |AppPath| placeholder left in.
            Assert.Equal("Provider=Microsoft.Jet.OLEDB.4.0;Data Source=|AppPath|PRSB.mdb", SecurityV1.Decrypt(connection));
            string excel = Regex.Match(rewritten, "key=\"connExcel\" value=\"([^\"]*)\"").Groups[1].Value;
            // The Excel connection is switched to Jet as well.
            Assert.StartsWith("Provider=Microsoft.Jet.OLEDB.4.0;", SecurityV1.Decrypt(excel));

            using (var db = new prsb::System.Data.OleDb.OleDbConnection())
            {
                // |AppPath| becomes the copy's folder with a trailing slash, giving
                // <dir>/PRSB.mdb, and the open must succeed.
                db.ConnectionString = SecurityV1.Decrypt(connection).Replace("|AppPath|", dir + "/");
                db.Open();
            }
            Directory.Delete(dir, true);
        }
    }
}
