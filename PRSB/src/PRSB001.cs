/*
 * Login form that checks a user ID and password against the PASSWORD table and, on success, hides
 * itself and opens PRSB005. On load it first rewrites the configured connection strings when
 * PRSB_LIB.DbProvider names a provider other than ACE 12.0. It then checks that the Access engine
 * and the report runtime are installed, and builds two EncodedXML objects on the security file
 * path. The login button and the Enter key in either text box both run btnSaveClicking to reject
 * empty fields, then btnSaveClick to query and compare passwords. A successful login stores the
 * user ID and the CODE column in PRSB_LIB, and SetReturnValue clears both fields when called with
 * "PRSB005".
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Configuration;
using System.Text.RegularExpressions;
using PRSB.Library;
using PELDERIX.Library.ToolKit;
using PELDERIX.Library.DataAccess;
using PELDERIX.POST.Security;

//PRSB001：登入作業
//目的：驗證登入帳號，進入郵政薪資轉存系統。
namespace PRSB
{
    /// <summary>
    /// 要登入系統，必須先輸入一組使用者員工編號和密碼，
    /// 通過檢查後，才可進入後續的操作。
    /// </summary>
    public class PRSB001 : Form
    {
        private IContainer components;
        private Label label1;
        private Label label2;
        private TextBox txtEmpNo;
        private TextBox txtPassword;
        private Button btnSave;
        private Button btnExit;
        private Panel panel1;
        private PictureBox pictureBox1;
        private Label label4;
        private Panel panel2;
        private Button btnRollBack;

        public PRSB001()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Any exception from these steps, including those rethrown by CheckRunCondition and
        /// RewriteConnectionString, is shown to the user and logged under the startup path.
        /// </summary>
        private void PRSB001_Load(object sender, EventArgs e)
        {
            try
            {
                this.txtEmpNo.Focus();

                // This runs before the component check. When both components are present,
                // CheckRunCondition runs the rewrite a second time.
                this.RewriteConnectionString();

                this.CheckRunCondition();


                // The security path is updated before GetSecurityFilePath(false) is read for the
                // two EncodedXML objects. Construction errors fall into the catch below.
                PRSB.Library.PRSB_LIB.UpdateSecurityFilePath();

                //security.xml 如果有進行簽章(加簽)則進行驗證
                PELDERIX.POST.Security.EncodedXML enXML = new PELDERIX.POST.Security.EncodedXML(PRSB.Library.PRSB_LIB.GetSecurityFilePath(false));
                PELDERIX.Library.ToolKit.EncodedXML groupXML = new PELDERIX.Library.ToolKit.EncodedXML(PRSB.Library.PRSB_LIB.GetSecurityFilePath(false));
            }
            catch (Exception ex)
            {
                PRSB.Library.PRSB_LIB.ShowMessage(ex.Message);
                PRSB_LIB.WriteLog(ex, Application.StartupPath);
            }
        }

        /// <summary>
        /// A missing Access engine shows a message naming the installer or the executable of the
        /// other bitness, then calls Application.Exit. A missing report runtime only shows a
        /// message. When both are present, RewriteConnectionString is called.
        /// </summary>
        private void CheckRunCondition()
        {
            try
            {
                //檢查MADC元件
                bool bMDAC = PRSB.Library.PRSB_LIB.CheckMDAC();
                bool bCrystalReport = PRSB.Library.PRSB_LIB.CheckCrystalReport();

                if (!bMDAC || !bCrystalReport)
                {
                    StringBuilder sb = new StringBuilder();
                    if (!bMDAC)
                    {
                        // The advice depends on process bitness. A 32-bit process is pointed to
                        // the Access engine installer, plus the 64-bit executable on a 64-bit OS.
                        // A 64-bit process is pointed to the 32-bit executable.
                        if (!PRSB_LIB.Is64BitProcess)
                        {
                            sb.Append("本機未安裝 Access Database Engine，請由安裝程式目錄中 M2007 資料夾，執行 Microsoft Office Access database engine 2007 (CHT).exe 安裝");
                            if (PRSB_LIB.Is64BitOperatingSystem)
                            {
                                sb.AppendLine("，如果發生無法安裝 Access Database Engine 請改使用 郵政薪資轉存系統(64位元版)【PRSB_x64.exe】。");
                            }
                        }
                        else
                        {
                            sb.Append("本機未安裝 64位元 Access Database Engine，請改使用 郵政薪資轉存系統【PRSB.exe】。 ");
                        }

                        if (sb.Length > 0)
                        {
                            MessageBox.Show(sb.ToString());
                            // Execution continues after Application.Exit returns, back into the
                            // load handler.
                            Application.Exit();
                        }
                    }
                    else
                    {
                        // This is reached only when the Access engine is present. The installer
                        // file name is chosen to match the process bitness, and the program does
                        // not exit here.
                        if (!bCrystalReport)
                        {
                            sb.AppendFormat("本機未安裝報表元件，請由安裝程式目錄下 CrystalReports 資料夾，執行 {0} 安裝",
                                PRSB_LIB.Is64BitProcess ? "CRRedist2005_X64.msi" : "CRRedist2005_x86.msi");
                        }

                        if (sb.Length > 0)
                        {
                            MessageBox.Show(sb.ToString());
                        }
                    }
                }
                else
                {
                    RewriteConnectionString();
                }
            }
            catch (Exception ex)
            {
                // Rethrows to the load handler, which shows and logs the exception.
                throw;
            }
        }

        /// <summary>
        /// 重新修正連線字串
        /// </summary>
        private void RewriteConnectionString()
        {
            try
            {
                if (!string.IsNullOrEmpty(PRSB_LIB.DbProvider) && PRSB_LIB.DbProvider.ToUpper() != "MICROSOFT.ACE.OLEDB.12.0")
                {
                    //修改 ConnectionString 檔案
                    Configuration cm = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
                    UpdateConnectionStr(cm, "default");
                    UpdateConnectionStr(cm, "ConnectionTmp");
                    UpdateAppSettingStr(cm, "connExcel");
                    cm.Save();
                    ConfigurationManager.RefreshSection("connectionStrings");
                    ConfigurationManager.RefreshSection("appSettings");
                   
                }
            }
            catch (Exception ex)
            {
                throw;
            }
        }


        /// <summary>
        /// Rebuilds connection string connName from app setting "{connName}_org": decrypts it with
        /// SecurityV1, swaps the ACE 12.0 provider name (any case) for DbProvider, re-encrypts it
        /// and stores it. Example: "ConnectionTmp" reads "ConnectionTmp_org". Since the source is
        /// always the _org copy, repeated runs give the same result. Nothing changes when the _org
        /// setting is absent or empty.
        /// </summary>
        private void UpdateConnectionStr(Configuration cm, string connName)
        {
            string connKey = string.Format("{0}_org",connName);
            if (cm.AppSettings.Settings[connKey] != null && !string.IsNullOrEmpty(cm.AppSettings.Settings[connKey].Value))
            {
                string connStr = string.Empty;
                string decryptStr = string.Empty;
                connStr = cm.AppSettings.Settings[connKey].Value;
                decryptStr = SecurityV1.Decrypt(connStr);
                // The pattern is a regex, so each dot also matches any character.
                decryptStr = Regex.Replace(decryptStr, "Microsoft.ACE.OLEDB.12.0", PRSB_LIB.DbProvider, RegexOptions.IgnoreCase);
                // Falls back to the "default" entry when no connection string has this name.
                ConnectionStringSettings target = cm.ConnectionStrings.ConnectionStrings[connName] ?? cm.ConnectionStrings.ConnectionStrings["default"];
                target.ConnectionString = SecurityV1.Encrypt(decryptStr);
                
            }
        }

        /// <summary>
        /// Same rewrite for an app setting, except that "{appkey}_org" is used as stored, without
        /// decryption. The provider name is replaced and the encrypted result is written to appkey
        /// itself.
        /// </summary>
        private void UpdateAppSettingStr(Configuration cm, string appkey)
        {
            string connKey = string.Format("{0}_org", appkey);
            if (cm.AppSettings.Settings[connKey] != null && !string.IsNullOrEmpty(cm.AppSettings.Settings[connKey].Value))
            {
                string connStr = string.Empty;
                connStr = cm.AppSettings.Settings[connKey].Value;
                connStr = Regex.Replace(connStr, "Microsoft.ACE.OLEDB.12.0", PRSB_LIB.DbProvider, RegexOptions.IgnoreCase);
                cm.AppSettings.Settings[appkey].Value = SecurityV1.Encrypt(connStr);
            }
        }



        private void PRSB001_FormClosed(object sender, FormClosedEventArgs e)
        {

        }

        /// <summary>
        /// Shared click handler for all three buttons, dispatched by control Name. These names must
        /// match the ones set in InitializeComponent.
        /// </summary>
        private void Button_Click(object sender, EventArgs e)
        {
            switch (((Button)sender).Name)
            {
                case "btnSave":
                    if(btnSaveClicking())
                    {
                        // The wait cursor covers only the login lookup. The Enter-key path calls
                        // btnSaveClick without it.
                        this.Cursor = System.Windows.Forms.Cursors.WaitCursor;
                        btnSaveClick();
                        this.Cursor = System.Windows.Forms.Cursors.Default;
                    }
                    break;
                case "btnExit":
                    this.Close();
                    break;
                case "btnRollBack":
                        PRSB510 bc = new PRSB510();
                        bc.Show();
                    break;
            }
        }

        /// <summary>
        /// Returns false when either field is empty, showing all errors in one message and focusing
        /// the first empty field. Example: with both fields empty, the two messages are joined by
        /// "\n" and focus goes to txtEmpNo. sDone keeps the first message free of a leading
        /// newline.
        /// </summary>
        private bool btnSaveClicking()
        {
            string sMsg = "";
            string sDone = "";
            object oFocus = null;

            if (this.txtEmpNo.Text == "")
            {
                sMsg += sDone + "使用者代號不可為空白";
                sDone = "\n";
                if (oFocus == null) oFocus = this.txtEmpNo;
            }

            if (this.txtPassword.Text == "")
            {
                sMsg += sDone + "密碼不可為空白";
                sDone = "\n";
                if (oFocus == null) oFocus = this.txtPassword;
            }

            if (sMsg != "")
            {
                PRSB.Library.PRSB_LIB.ShowMessage(sMsg);
                PRSB.Library.PRSB_LIB.SetFocus(oFocus);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Looks up the user row, compares its PASSWORD with PRSB_LIB.EncryptPassword of the input,
        /// and then either opens PRSB005 or shows an error. Only the first returned row is used.
        /// </summary>
        private void btnSaveClick()
        {
            // Single quotes are doubled, so an input like O'Hara becomes 'O''Hara' inside the
            // literal.
            string strSQL = "SELECT * FROM [PASSWORD] WHERE USERID='" + this.txtEmpNo.Text.Replace("'", "''") + "' ";
            DataAccessBase db = new DataAccessBase();
            DataTable dt = db.RunSQL(strSQL, "Table1", "default");

            // A non-empty ErrorMsg means the query failed, and dt is not read in that case.
            if (db.ErrorMsg != "")
            {
                PRSB.Library.PRSB_LIB.ShowMessage(db.ErrorMsg);
                return;
            }

            if (dt.Rows.Count > 0)
            {
                //驗證密碼
                byte[] bytPassW = Encoding.ASCII.GetBytes(dt.Rows[0]["PASSWORD"].ToString());
                byte[] bytInPassW = Encoding.ASCII.GetBytes(PRSB.Library.PRSB_LIB.EncryptPassword(this.txtPassword.Text));

                bool bEqual = true;
                // Arrays of different lengths never match. Otherwise the loop stops at the first
                // differing byte.
                if (bytPassW.Length == bytInPassW.Length)
                {
                    for (int i = 0; i < bytPassW.Length; i++)
                    {
                        if (bytPassW[i] != bytInPassW[i])
                        {
                            bEqual = false;
                            break;
                        }
                    }
                }
                else
                {
                    bEqual = false;
                }

                // Clear out the password from memory
                Array.Clear(bytPassW, 0, bytPassW.Length);
                Array.Clear(bytInPassW, 0, bytInPassW.Length);

                if (bEqual)
                {
                    // PRSB005 receives this form. The login ID and CODE are stored in PRSB_LIB
                    // after PRSB005 is constructed and before it is shown.
                    this.Hide();
                    PRSB005 f = new PRSB005(this);
                    PRSB.Library.PRSB_LIB.LoginUserId = this.txtEmpNo.Text;
                    PRSB.Library.PRSB_LIB.LoginCode = PRSB_LIB.GetStringValue(dt.Rows[0]["CODE"]);
                    f.Show();
                }
                else
                {
                    PRSB.Library.PRSB_LIB.ShowMessage(PRSB.Library.MessageBySystem.PassWordErr);
                    PRSB.Library.PRSB_LIB.SetFocus(this.txtPassword);
                    // Only the password is cleared, so the user ID stays for another try.
                    this.txtPassword.Text = "";
                }
            }
            else
            {
                PRSB.Library.PRSB_LIB.ShowMessage(PRSB.Library.MessageBySystem.NoUserId);
                PRSB.Library.PRSB_LIB.SetFocus(this.txtEmpNo);
            }
        }

        /// <summary>
        /// Enter in the user ID box runs the same validation and login as the login button.
        /// </summary>
        private void txtEmpNo_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (e.KeyChar == '\r')
            {
                if (this.btnSaveClicking())
                {
                    //登入動作
                    this.btnSaveClick();
                }
            }
        }

        private void txtPassword_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (e.KeyChar == '\r')
            {
                if (this.btnSaveClicking())
                {
                    btnSaveClick();
                }
            }
        }

        /// <summary>
        /// 根據傳回參數設定本畫面欄位
        /// </summary>
        /// <param name="caller">呼叫傳回的畫面</param>
        /// <param name="argVal">傳回參數值陣列</param>
        public void SetReturnValue(string caller, string[] argVal)
        {
            // Only the "PRSB005" caller is handled: both fields are cleared and focus returns to
            // the user ID box. argVal is not read, and other callers do nothing.
            switch (caller)
            {
                case "PRSB005":
                    {
                        txtEmpNo.Text = "";
                        txtPassword.Text = "";
                        PRSB_LIB.SetFocus(txtEmpNo);
                        break;
                    }
            }
        }

        /// <summary>
        /// Releases the designer container, if present, before the base form's resources.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// User ID is limited to 6 characters, and the password to 4 characters masked with '*'.
        /// All three buttons share Button_Click, and both text boxes have KeyPress handlers for
        /// Enter.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(PRSB001));
            this.label4 = new Label();
            this.pictureBox1 = new PictureBox();
            this.panel1 = new Panel();
            this.btnRollBack = new Button();
            this.label1 = new Label();
            this.label2 = new Label();
            this.txtEmpNo = new TextBox();
            this.btnExit = new Button();
            this.txtPassword = new TextBox();
            this.btnSave = new Button();
            this.panel2 = new Panel();
            ((ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.panel1.SuspendLayout();
            this.panel2.SuspendLayout();
            this.SuspendLayout();
            // 
            // label4
            // 
            this.label4.BackColor = Color.Transparent;
            this.label4.Font = new Font("標楷體", 48F, FontStyle.Bold, GraphicsUnit.Point, 136);
            this.label4.ForeColor = Color.Teal;
            this.label4.Location = new Point(312, 134);
            this.label4.Name = "label4";
            this.label4.Size = new Size(550, 111);
            this.label4.TabIndex = 12;
            this.label4.Text = "郵政薪資轉存系統";
            this.label4.TextAlign = ContentAlignment.MiddleCenter;
            // 
            // pictureBox1
            // 
            this.pictureBox1.BackColor = Color.Transparent;
            this.pictureBox1.Image = ((Image)(resources.GetObject("pictureBox1.Image")));
            this.pictureBox1.Location = new Point(196, 134);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new Size(116, 111);
            this.pictureBox1.TabIndex = 11;
            this.pictureBox1.TabStop = false;
            // 
            // panel1
            // 
            this.panel1.BackColor = Color.Transparent;
            this.panel1.BackgroundImage = ((Image)(resources.GetObject("panel1.BackgroundImage")));
            this.panel1.Controls.Add(this.btnRollBack);
            this.panel1.Controls.Add(this.label1);
            this.panel1.Controls.Add(this.label2);
            this.panel1.Controls.Add(this.txtEmpNo);
            this.panel1.Controls.Add(this.btnExit);
            this.panel1.Controls.Add(this.txtPassword);
            this.panel1.Controls.Add(this.btnSave);
            this.panel1.Location = new Point(237, 320);
            this.panel1.Name = "panel1";
            this.panel1.Size = new Size(544, 254);
            this.panel1.TabIndex = 10;
            // 
            // btnRollBack
            // 
            this.btnRollBack.BackColor = Color.Transparent;
            this.btnRollBack.Image = ((Image)(resources.GetObject("btnRollBack.Image")));
            this.btnRollBack.Location = new Point(367, 176);
            this.btnRollBack.Name = "btnRollBack";
            this.btnRollBack.Size = new Size(83, 29);
            this.btnRollBack.TabIndex = 6;
            this.btnRollBack.UseVisualStyleBackColor = false;
            this.btnRollBack.Click += new EventHandler(this.Button_Click);
            // 
            // label1
            // 
            this.label1.BackColor = Color.Transparent;
            this.label1.Image = ((Image)(resources.GetObject("label1.Image")));
            this.label1.Location = new Point(93, 54);
            this.label1.Name = "label1";
            this.label1.Size = new Size(127, 20);
            this.label1.TabIndex = 0;
            // 
            // label2
            // 
            this.label2.BackColor = Color.Transparent;
            this.label2.Image = ((Image)(resources.GetObject("label2.Image")));
            this.label2.Location = new Point(93, 101);
            this.label2.Name = "label2";
            this.label2.Size = new Size(126, 20);
            this.label2.TabIndex = 1;
            // 
            // txtEmpNo
            // 
            this.txtEmpNo.Location = new Point(251, 54);
            this.txtEmpNo.MaxLength = 6;
            this.txtEmpNo.Name = "txtEmpNo";
            this.txtEmpNo.Size = new Size(199, 22);
            this.txtEmpNo.TabIndex = 2;
            this.txtEmpNo.KeyPress += new KeyPressEventHandler(this.txtEmpNo_KeyPress);
            // 
            // btnExit
            // 
            this.btnExit.BackColor = Color.Transparent;
            this.btnExit.Image = ((Image)(resources.GetObject("btnExit.Image")));
            this.btnExit.Location = new Point(264, 176);
            this.btnExit.Name = "btnExit";
            this.btnExit.Size = new Size(83, 29);
            this.btnExit.TabIndex = 5;
            this.btnExit.UseVisualStyleBackColor = false;
            this.btnExit.Click += new EventHandler(this.Button_Click);
            // 
            // txtPassword
            // 
            this.txtPassword.Location = new Point(251, 99);
            this.txtPassword.MaxLength = 4;
            this.txtPassword.Name = "txtPassword";
            this.txtPassword.PasswordChar = '*';
            this.txtPassword.Size = new Size(199, 22);
            this.txtPassword.TabIndex = 3;
            this.txtPassword.KeyPress += new KeyPressEventHandler(this.txtPassword_KeyPress);
            // 
            // btnSave
            // 
            this.btnSave.BackColor = Color.Transparent;
            this.btnSave.Image = ((Image)(resources.GetObject("btnSave.Image")));
            this.btnSave.Location = new Point(161, 176);
            this.btnSave.Name = "btnSave";
            this.btnSave.Size = new Size(83, 29);
            this.btnSave.TabIndex = 4;
            this.btnSave.UseVisualStyleBackColor = false;
            this.btnSave.Click += new EventHandler(this.Button_Click);
            // 
            // panel2
            // 
            this.panel2.BackgroundImage = ((Image)(resources.GetObject("panel2.BackgroundImage")));
            this.panel2.Controls.Add(this.panel1);
            this.panel2.Controls.Add(this.pictureBox1);
            this.panel2.Controls.Add(this.label4);
            this.panel2.Location = new Point(0, 0);
            this.panel2.Name = "panel2";
            this.panel2.Size = new Size(1024, 768);
            this.panel2.TabIndex = 13;
            // 
            // PRSB001
            // 
            this.AutoScaleDimensions = new SizeF(6F, 12F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = Color.FromArgb(251, 255, 255);
            this.ClientSize = new Size(1016, 734);
            this.Controls.Add(this.panel2);
            this.FormBorderStyle = FormBorderStyle.Fixed3D;
            this.Icon = ((Icon)(resources.GetObject("$this.Icon")));
            this.Name = "PRSB001";
            this.Text = "郵政薪資轉存系統登入畫面";
            this.Load += new EventHandler(this.PRSB001_Load);
            this.FormClosed += new FormClosedEventHandler(this.PRSB001_FormClosed);
            ((ISupportInitialize)(this.pictureBox1)).EndInit();
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.panel2.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
