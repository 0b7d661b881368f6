/*
 * Builds a fixed-width ASCII salary transfer file for the chosen pay date and writes it either to
 * floppy drive A:, split across as many disks as needed, or to a folder the user picks. A save
 * runs through Button_Click, btnSaveClicking (date checks), btnSaveClick (volume limits) and then
 * SaveDisk or SaveHardDisk. Each of those two calls GetEmployeeInfo again to build the record
 * table, writes it, and stores an encode value on MONTHPAY through UpdateEncode. btnSaveClicked
 * then reports back to the parent PRSB005 form. The static PRSB005.Win215 flag is cleared on every
 * close path.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using System.Text;
using PELDERIX.Library.DataAccess;
using PRSB.Library;

//main button : btnSave,btnExit,btnBrowse

namespace PRSB
{
    public class PRSB215 : Form
    {
        private System.ComponentModel.IContainer components;
        private RadioButton rbB;
        private RadioButton rbA;
        private TextBox txtFileName;
        private Button btnBrowse;
        private Label label2;
        private Button btnExit;
        private Button btnSave;
        private ComboBox cmbPayDay;
        private Label label1;
        private FolderBrowserDialog folderBrowserDialog1;

        /// <summary>
        /// 清除任何使用中的資源
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if(disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// 此為 Windows Form 設計工具所需的方法
        /// 請勿使用程式碼編輯器修改這個方法的內容
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PRSB215));
            this.rbB = new System.Windows.Forms.RadioButton();
            this.rbA = new System.Windows.Forms.RadioButton();
            this.txtFileName = new System.Windows.Forms.TextBox();
            this.btnBrowse = new System.Windows.Forms.Button();
            this.label2 = new System.Windows.Forms.Label();
            this.btnExit = new System.Windows.Forms.Button();
            this.btnSave = new System.Windows.Forms.Button();
            this.cmbPayDay = new System.Windows.Forms.ComboBox();
            this.label1 = new System.Windows.Forms.Label();
            this.folderBrowserDialog1 = new System.Windows.Forms.FolderBrowserDialog();
            this.SuspendLayout();
            // 
            // rbB
            //             
            this.rbB.Anchor = System.Windows.Forms.AnchorStyles.Top;
            this.rbB.AutoSize = true;
            this.rbB.Font = new System.Drawing.Font("新細明體", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 136);
            this.rbB.ForeColor = System.Drawing.Color.Navy;
            this.rbB.Location = new System.Drawing.Point(29, 182);
            this.rbB.Name = "rbB";
            this.rbB.Size = new System.Drawing.Size(83, 16);
            this.rbB.TabIndex = 18;
            this.rbB.TabStop = true;
            this.rbB.Text = "檔案位置：";
            this.rbB.UseVisualStyleBackColor = true;
            this.rbB.CheckedChanged += new System.EventHandler(this.rbB_CheckedChanged);
            // 
            // rbA
            // 
            this.rbA.Anchor = System.Windows.Forms.AnchorStyles.Top;
            this.rbA.AutoSize = true;
            this.rbA.Font = new System.Drawing.Font("新細明體", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 136);
            this.rbA.ForeColor = System.Drawing.Color.Navy;
            this.rbA.Location = new System.Drawing.Point(29, 132);
            this.rbA.Name = "rbA";
            this.rbA.Size = new System.Drawing.Size(79, 16);
            this.rbA.TabIndex = 17;
            this.rbA.TabStop = true;
            this.rbA.Text = "A：磁碟機";
            this.rbA.UseVisualStyleBackColor = true;
            this.rbA.CheckedChanged += new System.EventHandler(this.rbA_CheckedChanged);
            // 
            // txtFileName
            // 
            this.txtFileName.Anchor = System.Windows.Forms.AnchorStyles.Top;
            this.txtFileName.ForeColor = System.Drawing.Color.Navy;
            this.txtFileName.Location = new System.Drawing.Point(116, 179);
            this.txtFileName.Name = "txtFileName";
            this.txtFileName.Size = new System.Drawing.Size(367, 22);
            this.txtFileName.TabIndex = 16;
            // 
            // btnBrowse
            // 
            this.btnBrowse.Anchor = System.Windows.Forms.AnchorStyles.Top;
            this.btnBrowse.BackColor = System.Drawing.Color.FromArgb(235, 255, 255);
            this.btnBrowse.Location = new System.Drawing.Point(483, 178);
            this.btnBrowse.Name = "btnBrowse";
            this.btnBrowse.Size = new System.Drawing.Size(40, 23);
            this.btnBrowse.TabIndex = 15;
            this.btnBrowse.Text = "瀏覽";
            this.btnBrowse.UseVisualStyleBackColor = false;
            this.btnBrowse.Click += new System.EventHandler(this.Button_Click);
            // 
            // label2
            // 
            this.label2.Anchor = System.Windows.Forms.AnchorStyles.Top;
            this.label2.Font = new System.Drawing.Font("新細明體", 16F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 136);
            this.label2.ForeColor = System.Drawing.Color.Navy;
            this.label2.Location = new System.Drawing.Point(0, 27);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(555, 23);
            this.label2.TabIndex = 14;
            this.label2.Text = "郵局媒體檔案製作";
            this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // btnExit
            // 
            this.btnExit.Anchor = System.Windows.Forms.AnchorStyles.Top;
            this.btnExit.BackColor = System.Drawing.Color.FromArgb(235, 255, 255);
            this.btnExit.Location = new System.Drawing.Point(287, 245);
            this.btnExit.Name = "btnExit";
            this.btnExit.Size = new System.Drawing.Size(75, 23);
            this.btnExit.TabIndex = 13;
            this.btnExit.Text = "離開";
            this.btnExit.UseVisualStyleBackColor = false;
            this.btnExit.Click += new System.EventHandler(this.Button_Click);
            // 
            // btnSave
            // 
            this.btnSave.Anchor = System.Windows.Forms.AnchorStyles.Top;
            this.btnSave.BackColor = System.Drawing.Color.FromArgb(235, 255, 255);
            this.btnSave.Location = new System.Drawing.Point(206, 245);
            this.btnSave.Name = "btnSave";
            this.btnSave.Size = new System.Drawing.Size(75, 23);
            this.btnSave.TabIndex = 12;
            this.btnSave.Text = "確定";
            this.btnSave.UseVisualStyleBackColor = false;
            this.btnSave.Click += new System.EventHandler(this.Button_Click);
            // 
            // cmbPayDay
            // 
            this.cmbPayDay.Anchor = System.Windows.Forms.AnchorStyles.Top;
            this.cmbPayDay.ForeColor = System.Drawing.Color.Navy;
            this.cmbPayDay.FormattingEnabled = true;
            this.cmbPayDay.ImeMode = System.Windows.Forms.ImeMode.Disable;
            this.cmbPayDay.Location = new System.Drawing.Point(199, 85);
            this.cmbPayDay.MaxLength = 7;
            this.cmbPayDay.Name = "cmbPayDay";
            this.cmbPayDay.Size = new System.Drawing.Size(90, 20);
            this.cmbPayDay.TabIndex = 11;
            this.cmbPayDay.Leave += new System.EventHandler(this.cmbPayDay_Leave);
            this.cmbPayDay.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.cmbPayDay_KeyPress);
            // 
            // label1
            // 
            this.label1.Anchor = System.Windows.Forms.AnchorStyles.Top;
            this.label1.AutoSize = true;
            this.label1.Font = new System.Drawing.Font("新細明體", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 136);
            this.label1.ForeColor = System.Drawing.Color.Navy;
            this.label1.Location = new System.Drawing.Point(27, 90);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(174, 12);
            this.label1.TabIndex = 10;
            this.label1.Text = "請輸入更正資料之轉存日期：";
            this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // folderBrowserDialog1
            // 
            this.folderBrowserDialog1.Description = "請選擇檔案輸出存放資料夾";
            // 
            // PRSB215
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.FromArgb(251, 255, 255);
            this.ClientSize = new System.Drawing.Size(550, 292);
            this.Controls.Add(this.rbB);
            this.Controls.Add(this.rbA);
            this.Controls.Add(this.txtFileName);
            this.Controls.Add(this.btnBrowse);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.btnExit);
            this.Controls.Add(this.btnSave);
            this.Controls.Add(this.cmbPayDay);
            this.Controls.Add(this.label1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "PRSB215";
            this.Text = "郵局媒體檔案製作_P215";
            this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
            this.Load += new System.EventHandler(this.PRSB215_Load);
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.PRSB215_FormClosed);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
        /// <summary>
        /// Caller form; btnSaveClicked passes it the "PRSB215" return value once the file has been
        /// written.
        /// </summary>
        PRSB005 parent;
        #region 自動建構
        public PRSB215()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Constructor that keeps a back-reference to the caller so the finished result can be
        /// reported.
        /// </summary>
        public PRSB215(PRSB005 caller)
        {
            parent = caller;
            InitializeComponent();
        }
        #endregion
        /// <summary>
        /// PageLoad事件
        /// </summary>
        private void PRSB215_Load(object sender, EventArgs e)
        {
            // Checking rbA raises rbA_CheckedChanged, which disables the folder box and Browse
            // button, so the form opens in floppy mode.
            rbA.Checked = true;
            // Fills the date list from the library; btnSaveClicking treats Items[0] as the
            // reference date.
            PRSB_LIB.GetAllNetPay(cmbPayDay);
        }

        private void PRSB215_FormClosed(object sender, FormClosedEventArgs e)
        {
            // Runs for every close, including the window's close box, so the caller's flag never
            // stays set.
            PRSB005.Win215 = false;
        }

        private void Button_Click(Object sender, EventArgs e)
        {
            // Dispatches on the control's Name string, so renaming a button in the designer
            // silently stops its case from matching.
            switch (((Button)sender).Name)
            {
                case "btnSave":
                    // The wait cursor stays on through validation, every disk prompt and the
                    // database update, and is restored afterwards.
                    this.Cursor = Cursors.WaitCursor;
                    if (btnSaveClicking())
                    {
                        btnSaveClick();
                    }
                    this.Cursor = Cursors.Default;
                    break;
                case "btnBrowse":
                    if (folderBrowserDialog1.ShowDialog() == DialogResult.OK)
                    {
                        txtFileName.Text = folderBrowserDialog1.SelectedPath;
                    }
                    break;
                case "btnExit":
                    // Close also raises FormClosed, which clears the same flag.
                    PRSB005.Win215 = false;
                    this.Close();
                    break;
            }
        }

        #region 轉存薪資磁片
        /// <summary>
        /// 點下【轉存媒體媒體】時的動作
        /// </summary>
        private bool btnSaveClicking()
        {
            // Messages build up in strError with strTemp as the separator, and errObj keeps the
            // first failing control so focus goes there.
            string strError = "";
            string strTemp = "";
            object errObj = null;
            if (cmbPayDay.Text == "")
            {
                strError += strTemp + "轉存日期不可為空白";
                strTemp = "\n";
                if (errObj == null)
                {
                    errObj = cmbPayDay;
                }
            }


            if (strError != "")
            {
                PRSB_LIB.ShowMessage(strError);
                PRSB_LIB.SetFocus(errObj);
                return false;
            }

            // When the library check passes and the entered date, with backslashes removed,
            // differs from the first list item, the user must confirm; e.g. Items[0] "1130105" and
            // input "1121205" brings up the prompt.
            if (PRSB_LIB.CheckDateContainsExtra(cmbPayDay))
            {
                string strCurrDate = cmbPayDay.Text.Replace("\\", "");
                string strLastDate = cmbPayDay.Items[0].ToString().Replace("\\", "");
                if (strCurrDate != strLastDate)
                {
                    if (PRSB_LIB.ConfirmMessage(MessageBySystem.IsPayDateDuplicate) == false)
                    {
                        return false;
                    }
                }
            }
            return true;
        }
        /// <summary>
        /// 點下【轉存媒體媒體】時的動作
        /// </summary>
        private void btnSaveClick()
        {
            // Totals come from a full query here, and the chosen save path queries the same data
            // again to build the records.
            if (!ChkTotalCountAndMoney())
            {
                return;
            }
            if (rbA.Checked)
            {//A:
                if (SavingDisk())
                    SaveDisk();
            }
            else
            {//B:
                if (SavingHardDisk())
                    SaveHardDisk();
            }
        }

        /// <summary>
        /// Rejects a count of 100,000 or more or a sum of 100,000,000,000 or more; 99,999 records
        /// pass, 100,000 are refused.
        /// </summary>
        private bool ChkTotalCountAndMoney()
        {
            long lngTotCount = 0L;
            long lngTotMoney = 0L;
            GetEmployeeInfo(out lngTotCount, out lngTotMoney);
            //郵政系統支援：每月薪存團體戶可處理最大數量為[總筆數小於10萬]、[總金額小於1千億]。
            if (lngTotCount >= 100000L || lngTotMoney >= 100000000000L)
            {
                PRSB_LIB.ShowMessage("您的資料已超過系統可支援的上限，請自行拆解後再重新製作媒體檔！\r\n\r\n                系統支援：\r\n                    [※] 每月薪存團體戶總筆數不得超過10萬筆\r\n                    [※] 每月薪存團體戶總金額不得超過1千億");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Only tells the user to prepare a blank disk; it always returns true.
        /// </summary>
        private bool SavingDisk()
        {
            PRSB_LIB.ShowMessage("請準備空白磁片進行作業");
            return true;
        }

        /// <summary>
        /// Floppy mode needs no path; this checks that a folder was given for folder mode.
        /// </summary>
        private bool SavingHardDisk()
        {
            string strError = "";
            string strTemp = "";
            object errObj = null;

            if (txtFileName.Text == "")
            {
                strError += strTemp + "檔案位置不可為空白";
                strTemp = "\n";
                if (errObj == null)
                {
                    errObj = txtFileName;
                }
            }

            if (strError != "")
            {
                PRSB_LIB.ShowMessage(strError);
                PRSB_LIB.SetFocus(errObj);
                return false;
            }

            return true;
        }

        private void SaveDisk()
        {
            try
            {
                string strFileName = @"A:\" + "PSBP-PAY-NEW";
                long lngTotCount = 0L;
                long lngTotMoney = 0L;
                DataTable MainTable = GetEmployeeInfo(out lngTotCount, out lngTotMoney);

                // Because of the short-circuit &&, the encode is not stored and no completion
                // message appears if writing fails or the user cancels. FileCount is the number of
                // records per disk.
                if (WriteFileToDisk(MainTable, strFileName, PRSB_LIB.FileCount) && UpdateEncode(MainTable))
                    btnSaveClicked();
            }
            catch (Exception ex)
            {
                PRSB_LIB.ShowMessage(ex.Message);
            }

        }

        private void SaveHardDisk()
        {
            try
            {
                // Uses the same fixed file name as the floppy path, placed in the chosen folder.
                string strFileName = PRSB_LIB.AddSlash(txtFileName.Text) + "PSBP-PAY-NEW";
                if (File.Exists(strFileName))
                {
                    if (!PRSB_LIB.ConfirmMessage(MessageBySystem.FileExist))
                    {
                        return;
                    }
                }

                // Needed because WriteFile opens in append mode; without it a rerun would add the
                // records a second time. File.Delete does not throw when the file is absent.
                File.Delete(strFileName);
                long lngTotCount = 0L;
                long lngTotMoney = 0L;
                DataTable MainTable = GetEmployeeInfo(out lngTotCount, out lngTotMoney);

                // The whole table goes into one file (range 0 to Count-1); with no rows an empty
                // file is created.
                WriteFile(MainTable, strFileName, 0, MainTable.Rows.Count - 1);
                if (UpdateEncode(MainTable))
                    btnSaveClicked();
            }
            catch (Exception ex)
            {
                PRSB_LIB.ShowMessage(ex.Message);
            }

        }
        private void btnSaveClicked()
        {
            // The parent is notified and the form closes only when the user confirms; otherwise
            // the form stays open.
            if (PRSB_LIB.ConfirmMessage("薪資轉存媒體檔案已製作完成！請繼續媒體檔案總數核定作業。"))
            {
                parent.SetReturnValue("PRSB215", null);
                this.Close();
            }
        }
        /// <summary>
        /// 更新EncodeMark系統檔案代碼
        /// </summary>
        private bool UpdateEncode(DataTable MainTable)
        {
            // The encode is computed by the library from the exported table and stored on every
            // MONTHPAY row with this PAYDAY. OleDb binds parameters by position, so the array
            // order must match the order of the placeholders.
            string strEncode = PRSB_LIB.GetEncode(MainTable);
            string strSql = "UPDATE [MONTHPAY] SET ENCODE=@ENCODE WHERE PAYDAY=@PAYDAY ";
            OleDbParameter[] myParams ={
										   new OleDbParameter("@ENCODE", strEncode),
										   new OleDbParameter("@PAYDAY", cmbPayDay.Text.Replace("\\",""))
									   };
            DataAccessBase ObjDb = new DataAccessBase();
            // Failures are reported through ErrorMsg rather than an exception, so the caller
            // checks the string.
            ObjDb.Transaction(strSql, myParams, true);
            if (ObjDb.ErrorMsg != "")
            {
                PRSB_LIB.ShowMessage(ObjDb.ErrorMsg);
                return false;
            }
            return true;
        }
        /// <summary>
        /// Floppy mode: the folder path and Browse button are not used.
        /// </summary>
        private void rbA_CheckedChanged(object sender, EventArgs e)
        {
            txtFileName.Enabled = false;
            btnBrowse.Enabled = false;
        }

        /// <summary>
        /// Folder mode: enables the path box and Browse.
        /// </summary>
        private void rbB_CheckedChanged(object sender, EventArgs e)
        {
            txtFileName.Enabled = true;
            btnBrowse.Enabled = true;
        }

        private void cmbPayDay_KeyPress(object sender, KeyPressEventArgs e)
        {
            PRSB_LIB.InputNumberOnly(sender, e);
        }

        /// <summary>
        /// Passes the combo to the library date check whenever focus leaves it.
        /// </summary>
        private void cmbPayDay_Leave(object sender, EventArgs e)
        {
            PRSB_LIB.CheckDateContains(cmbPayDay);
        }

        /// <summary>
        /// 讀取轉存日期之薪資資料，整理成固定格式後存入DataTable，
        /// 並計算總筆數與總金額
        /// </summary>
        private DataTable GetEmployeeInfo(out long TotCount, out long TotMoney)
        {
            // Zeroed first so that an empty result gives totals of 0.
            TotCount = 0L;
            TotMoney = 0L;
            //get 公司匯出帳號
            string strSql = "SELECT ACCTOFF, GIRONO FROM COMPANY ";
            DataAccessBase ObjDb = new DataAccessBase();
            DataTable dt1 = ObjDb.RunSQL(strSql, "Table1", "default");
            // Reads the first COMPANY row; its office and giro numbers are repeated on every
            // record.
            string AcctOff = PRSB_LIB.GetStringValue(dt1.Rows[0]["ACCTOFF"]);
            string GiroNo = PRSB_LIB.GetStringValue(dt1.Rows[0]["GIRONO"]);
            //get 薪資資料
            strSql = "SELECT B.PAYDAY, B.ACCTOFF, B.ACCTNO, A.IDNO, B.NETPAY, B.DETAIL ";
            strSql += "FROM EMPLOYEE AS A ";
            strSql += "INNER JOIN MONTHPAY AS B ON A.EMPNO=B.EMPNO ";
            strSql += "WHERE B.PAYDAY=@PAYDAY ";
            // Pay rows with zero net pay or a delete mark are left out, and employee number sets
            // the order of the records in the file.
            strSql += "AND B.NETPAY <> 0 AND B.DELMARK=FALSE ";
            strSql += "ORDER BY A.EMPNO ";
            OleDbParameter[] myParams ={
										    new OleDbParameter("@PAYDAY", cmbPayDay.Text.Replace("\\",""))
									   };

            DataTable dt = ObjDb.RunSQL(strSql, "Table1", myParams);

            DataTable ExportTable = PRSB_LIB.InitialPayTable();
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                // Builds one fixed-width record: CARDNO 3, OFFNO 7, SPACE1 6, GIRONO 8, PAYDAY as
                // stored, ACCTOFF 7, ACCTNO 7, IDNO 10, NETPAY as formatted by the library,
                // DETAIL, SPACE2 12. PadLeft and PadRight never truncate, so longer values widen
                // the record; e.g. AcctOff "12345" becomes "0012345".
                DataRow DetailRow = ExportTable.NewRow();
                DetailRow["CARDNO"] = "033";
                DetailRow["OFFNO"] = AcctOff.PadLeft(7, '0');
                DetailRow["SPACE1"] = "".PadLeft(6, ' ');
                DetailRow["GIRONO"] = GiroNo.PadLeft(8, '0');
                DetailRow["PAYDAY"] = PRSB_LIB.GetStringValue(dt.Rows[i]["PAYDAY"]);
                DetailRow["ACCTOFF"] = PRSB_LIB.GetStringValue(dt.Rows[i]["ACCTOFF"]).PadLeft(7, '0');
                DetailRow["ACCTNO"] = PRSB_LIB.GetStringValue(dt.Rows[i]["ACCTNO"]).PadLeft(7, '0');
                DetailRow["IDNO"] = PRSB_LIB.GetStringValue(dt.Rows[i]["IDNO"]).PadRight(10, ' ');
                DetailRow["NETPAY"] = PRSB_LIB.GetNetPayString(dt.Rows[i]["NETPAY"].ToString());
                // An empty DETAIL becomes three spaces to keep the column width; a non-empty value
                // is copied unpadded.
                if (dt.Rows[i]["DETAIL"].ToString().Length == 0)
                {
                    DetailRow["DETAIL"] = "".PadLeft(3, ' ');
                }
                else
                {
                    DetailRow["DETAIL"] = PRSB_LIB.GetStringValue(dt.Rows[i]["DETAIL"]);
                }
                DetailRow["SPACE2"] = "".PadLeft(12, ' ');
                ExportTable.Rows.Add(DetailRow);
                TotCount = TotCount + 1L;
                // The money total sums the raw NETPAY values, not the formatted strings.
                TotMoney = TotMoney + Convert.ToInt64(dt.Rows[i]["NETPAY"]);
            }
            return ExportTable;
        }
        /// <summary>
        /// 將DataTable的資料寫到檔案中
        /// </summary>
        private bool WriteFileToDisk(DataTable MainTable, string strFileName, int splitCount)
        {
            // Ceiling division: 250 rows at 100 per disk gives 249/100+1 = 3 disks. Zero rows
            // gives -1/100+1 = 1, because integer division truncates toward zero.
            int iFileCount = (MainTable.Rows.Count - 1) / splitCount + 1;
            PRSB_LIB.ShowMessage("資料處理完畢！本次抄錄媒體轉存資料，共需 " + iFileCount.ToString() + " 張磁片。");

            bool blLastPage = false;
            for (int iFile = 0; iFile < iFileCount; iFile++)
            {
                if (!CheckSpaceDisk(iFile))
                    return false;

                //數出要被寫入檔案的第一筆index.
                int startIndex = iFile * (splitCount);
                int endIndex = 0;
                if (((iFile + 1) * splitCount) >= MainTable.Rows.Count)
                {
                    endIndex = MainTable.Rows.Count - 1;
                    blLastPage = true;
                }
                else
                {
                    endIndex = (iFile + 1) * splitCount - 1;
                    blLastPage = false;
                }
                // Every disk gets the same file name; CheckSpaceDisk has already emptied the disk,
                // so the append starts from an empty file.
                WriteFile(MainTable, strFileName, startIndex, endIndex);

                if (!blLastPage)
                {
                    // iFile is zero-based and its disk has just been written, so the next disk
                    // number shown is iFile+2.
                    if (!PRSB_LIB.ConfirmMessageOKCancel("請將第 " + (iFile + 2).ToString() + " 張磁片放入A：磁碟機後按[Enter]鍵。"))
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        private void WriteFile(DataTable MainTable, string strFileName, int startIndex, int endIndex)
        {
            // Opens in append mode with ASCII encoding, which writes any non-ASCII character as
            // '?'.
            using (System.IO.StreamWriter SW = new System.IO.StreamWriter(strFileName, true, System.Text.Encoding.ASCII))
            {
                //每次的迴圈若滿足條件，則作業放入檔案内
                for (int i = startIndex; i <= endIndex; i++)
                {
                    // Fields are written in fixed order with no separators, and WriteLine ends
                    // each record after SPACE2.
                    SW.Write(MainTable.Rows[i]["CARDNO"]);
                    SW.Write(MainTable.Rows[i]["OFFNO"]);
                    SW.Write(MainTable.Rows[i]["SPACE1"]);
                    SW.Write(MainTable.Rows[i]["GIRONO"]);
                    SW.Write(MainTable.Rows[i]["PAYDAY"]);
                    SW.Write(MainTable.Rows[i]["ACCTOFF"]);
                    SW.Write(MainTable.Rows[i]["ACCTNO"]);
                    SW.Write(MainTable.Rows[i]["IDNO"]);
                    SW.Write(MainTable.Rows[i]["NETPAY"]);
                    SW.Write(MainTable.Rows[i]["DETAIL"]);
                    SW.WriteLine(MainTable.Rows[i]["SPACE2"]);
                }
                SW.Close();
            }
        }

        /// <summary>
        /// 檢查A磁碟機是否存在空間
        /// </summary>
        private bool CheckSpaceDisk(int iFile)
        {
            // Polls the drive root until it exists. The first pass asks for disk iFile+1 and later
            // passes offer a retry; a cancel returns false and stops the whole write.
            bool blFirst = true;

            while (!System.IO.Directory.Exists(@"A:\"))
            {
                if (blFirst)
                {
                    blFirst = false;
                    if (!PRSB_LIB.ConfirmMessageOKCancel("請將第 " + (iFile + 1).ToString() +
                        " 張磁片放入A：磁碟機後按[Enter]鍵。"))
                    {
                        return false;
                    }
                }
                else
                {
                    if (!PRSB_LIB.RetryMessage("磁片未放妥或磁片毀損。"))
                    {
                        return false;
                    }
                }
            }

            string[] myFile = System.IO.Directory.GetFiles(@"A:\");

            // Existing files on the disk are deleted only with the user's consent, and a refusal
            // stops the job. GetFiles lists only root-level files, so subfolders are left in
            // place.
            if (myFile.Length > 0)
            {
                if (PRSB_LIB.ConfirmMessage("磁片中有其他檔案，是否刪除?" +
                    "\n\n說明：本作業務必使用空白磁片，若您按〔否〕，將停止備份。"))
                {
                    for (int i = 0; i < myFile.Length; i++)
                    {
                        System.IO.File.Delete(myFile[i]);
                    }
                }
                else
                {
                    return false;
                }

            }
            return true;
        }
        #endregion
    }
}
