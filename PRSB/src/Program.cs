/*
 * Registers the OleDb factory, sets up visual styles and text rendering, then runs the login form
 * PRSB001 until it closes.
 */
using System;
using System.Windows.Forms;

namespace PRSB
{
    static class Program
    {
        /// <summary>
        /// 應用程式的主要進入點：開啟登入畫面，關閉登入畫面即結束程式。
        /// </summary>
        [STAThread]
        static void Main()
        {
            System.Data.OleDb.OleDbFactory.Register();
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new PRSB001());
        }
    }
}
