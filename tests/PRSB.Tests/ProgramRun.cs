extern alias prsb;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Mono.Data.Sqlite;

namespace PRSB.Tests
{
    /// <summary>
    /// Runs the program's forms in the test process as PRSB.exe runs them: Application.StartupPath
    /// is the test output folder (where PRSB.exe, security.xml and Tmp/ are copied), the OLE DB
    /// stand-in is registered as Program.Main does, and PRSB.mdb is made anew from the schema.
    /// </summary>
    static class ProgramRun
    {
        public static readonly string Folder = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/');
        public static readonly string Database = Path.Combine(Folder, "PRSB.mdb");

        [DllImport("__Internal")]
        static extern int mono_runtime_set_main_args(int argc, string[] argv);

        static ProgramRun()
        {
            // Application.StartupPath is the folder of the process's first argument, the test host here.
            mono_runtime_set_main_args(1, new[] { Path.Combine(Folder, "PRSB.exe") });
            prsb::System.Data.OleDb.OleDbFactory.Register();
        }

        /// <summary>
        /// Each test starts on a clean screen: windows an earlier test left open or pending (a
        /// BeginInvoke'd PRSB310) are closed, their closing questions answered with OK (not Yes).
        /// </summary>
        public static void CloseScreens()
        {
            using (new Dialogs())
            {
                Application.DoEvents();
                foreach (Form form in Application.OpenForms.Cast<Form>().ToArray())
                {
                    form.Close();
                }
            }
            PRSB005.Win201 = PRSB005.Win205 = PRSB005.Win215 = PRSB005.Win310 = PRSB005.Win501 = PRSB005.Win510 = false;
        }

        /// <summary>A new working database: the schema with its blank COMPANY row and the administrator, plus the given SQL.</summary>
        public static void NewDatabase(params string[] sql)
        {
            MakeDatabase(Database, File.ReadAllText(Path.Combine(Folder, "Data", "PRSB.sql")) + string.Join(";\n", sql));
        }

        public static void MakeDatabase(string file, string sql)
        {
            File.Delete(file);
            using (var connection = new SqliteConnection("Data Source=" + file))
            {
                connection.Open();
                using (var command = connection.CreateCommand())
                {
                    command.CommandText = sql;
                    command.ExecuteNonQuery();
                }
            }
        }

        /// <summary>Rows of the working database, read directly with SQLite.</summary>
        public static List<object[]> Query(string sql, string file = null)
        {
            var rows = new List<object[]>();
            using (var connection = new SqliteConnection("Data Source=" + (file ?? Database)))
            {
                connection.Open();
                using (var command = connection.CreateCommand())
                {
                    command.CommandText = sql;
                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            var row = new object[reader.FieldCount];
                            reader.GetValues(row);
                            rows.Add(row);
                        }
                    }
                }
            }
            return rows;
        }

        public static T Control<T>(Form form, string name) where T : Control
        {
            return (T)form.Controls.Find(name, true).Single();
        }

        public static void Click(Form form, string button)
        {
            Control<Button>(form, button).PerformClick();
        }

        /// <summary>Calls a form's own private method, as its button handler does.</summary>
        public static object Call(object target, string method, params object[] args)
        {
            try
            {
                return target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public).Invoke(target, args);
            }
            catch (TargetInvocationException e)
            {
                throw e.InnerException;
            }
        }
    }

    /// <summary>
    /// Answers the program's modal dialogs from the message loop they run: message boxes get the
    /// queued DialogResult (OK when none is queued), the input box gets the queued text (null
    /// cancels), Mono's print and file dialogs get their OK/Save button pressed (a queued string is
    /// first typed as the file name; null cancels). What each message box said is kept in Messages.
    /// </summary>
    sealed class Dialogs : IDisposable
    {
        public readonly List<string> Messages = new List<string>();
        readonly Queue<object> answers;
        readonly Timer timer = new Timer { Interval = 30 };

        public Dialogs(params object[] answers)
        {
            this.answers = new Queue<object>(answers);
            timer.Tick += delegate { Answer(); };
            timer.Start();
        }

        void Answer()
        {
            foreach (Form form in Application.OpenForms.Cast<Form>().Where(f => f.Modal && f.Visible).ToArray())
            {
                object answer = answers.Count > 0 ? answers.Dequeue() : (object)DialogResult.OK;
                FieldInfo text = form.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic);
                if (text != null)
                {
                    Messages.Add((string)text.GetValue(form));
                    form.DialogResult = answer is DialogResult ? (DialogResult)answer : DialogResult.OK;
                }
                else if (form.GetType().DeclaringType == typeof(CommonDialog))
                {
                    object dialog = form.GetType().GetField("owner", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form);
                    if (answer is string) ((ComboBox)typeof(FileDialog).GetField("fileNameComboBox", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(dialog)).Text = (string)answer;
                    if (answer == null) form.DialogResult = DialogResult.Cancel; else form.AcceptButton.PerformClick();
                }
                else
                {
                    TextBox box = form.Controls.OfType<TextBox>().FirstOrDefault();
                    if (box != null && answer is string) box.Text = (string)answer;
                    form.DialogResult = answer == null ? DialogResult.Cancel : answer is DialogResult ? (DialogResult)answer : DialogResult.OK;
                }
            }
        }

        public void Dispose()
        {
            timer.Dispose();
        }
    }
}
