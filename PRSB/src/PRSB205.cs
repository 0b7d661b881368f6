/*
 * A Windows form that moves monthly salary records between the database and an Excel or CSV
 * workbook in both directions. For an import, Button_Click runs three steps in order. The two
 * validation methods check the input, getImportFile reads the file into MainTable and the employee
 * list into EmployeeTable, and btnSaveClickByInput passes both to RestoreData. RestoreData
 * replaces every MONTHPAY row for the chosen transfer date. For an export, a template from the Tmp
 * folder under the startup path is copied and filled with either the rows for an existing pay day
 * or a blank row per employee. The two radio buttons decide which set of controls is enabled.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Data;
using System.Data.OleDb;
using System.Drawing;
using System.IO;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using PELDERIX.Library.DataAccess;
using PRSB.Library;

namespace PRSB
{
    /// <summary>
    /// The form keeps per-import state in fields, so getImportFile must run before
    /// btnSaveClickByInput within the same click.
    /// </summary>
    public class PRSB205 : Form
    {
        /// <summary>
        /// Set by getImportFile from the import text box, and read only there to pick the reader by
        /// extension.
        /// </summary>
        private string ImportFilePath = "";
        /// <summary>
        /// The income year-month entered at the prompt, in the form the prompt's default uses
        /// (three-digit year plus two-digit month). It is written into every inserted MONTHPAY row
        /// as PAYMNTH.
        /// </summary>
        private string LastMonth = "";

        private IContainer components;
        private Label label3;
        private Label label2;
        private RadioButton rbOutput;
        private RadioButton rbInput;
        private Button btnExit;
        private Button btnSave;
        private Button btnBrowseO;
        private Button btnBrowseI;
        private TextBox txtFileNameO;
        private TextBox txtFileNameI;
        private Label label1;
        private FolderBrowserDialog folderBrowserDialog1;
        private OpenFileDialog openFileDialog1;
        private MonthCalendar monthCalendar;
        private Label label4;
        private ComboBox cmbPayDay;
        private Label label5;
        private Label label6;
        private Label label7;
        private Label label8;
        private Label lbHoldOn2;
        private Label lbHoldOn1;
        private System.Windows.Forms.Timer timer1;
        private Label label9;
        private ComboBox cmbExpFormat;
        /// <summary>
        /// COUNTER, TOTAL_COUNT and ISRUNNING are read by timer1_Tick to draw the progress text and
        /// to decide when to re-enable the controls.
        /// </summary>
        private int COUNTER;
        private int TOTAL_COUNT;
        private bool ISRUNNING;
        /// <summary>
        /// Rows read from the import file, with columns renamed to DELMARK, EMPNO, EMPNAME,
        /// ACCTOFF, ACCTNO, NETPAY, TAX and OTHERS. It is null when nothing was read.
        /// </summary>
        private DataTable MainTable;
        /// <summary>
        /// Every employee with blank salary columns, from GetSampleInfo. The import checks each
        /// file row against it.
        /// </summary>
        private DataTable EmployeeTable;
        /// <summary>
        /// Worker thread started by btnSaveClickByThread. It is aborted on close and when the timer
        /// sees the work has ended.
        /// </summary>
        private Thread thread;

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds and places the controls and wires their events. The Leave and KeyPress handlers
        /// on cmbPayDay restrict it to digits and a known pay day.
        /// </summary>
        private void InitializeComponent()
        {
            components = new Container();
            ComponentResourceManager resources = new ComponentResourceManager(typeof(PRSB205));
            label3 = new Label();
            label2 = new Label();
            rbOutput = new RadioButton();
            rbInput = new RadioButton();
            btnExit = new Button();
            btnSave = new Button();
            btnBrowseO = new Button();
            btnBrowseI = new Button();
            txtFileNameO = new TextBox();
            txtFileNameI = new TextBox();
            label1 = new Label();
            folderBrowserDialog1 = new FolderBrowserDialog();
            openFileDialog1 = new OpenFileDialog();
            monthCalendar = new MonthCalendar();
            label4 = new Label();
            cmbPayDay = new ComboBox();
            label5 = new Label();
            label6 = new Label();
            label7 = new Label();
            label8 = new Label();
            lbHoldOn2 = new Label();
            lbHoldOn1 = new Label();
            timer1 = new System.Windows.Forms.Timer(components);
            label9 = new Label();
            cmbExpFormat = new ComboBox();
            SuspendLayout();
            label3.Anchor = AnchorStyles.Top;
            label3.AutoSize = true;
            label3.ForeColor = Color.Navy;
            label3.Location = new Point(43, 485);
            label3.Name = "label3";
            label3.Size = new Size(65, 12);
            label3.TabIndex = 36;
            label3.Text = "檔案位置：";
            label2.Anchor = AnchorStyles.Top;
            label2.AutoSize = true;
            label2.ForeColor = Color.Navy;
            label2.Location = new Point(43, 283);
            label2.Name = "label2";
            label2.Size = new Size(65, 12);
            label2.TabIndex = 35;
            label2.Text = "檔案位置：";
            rbOutput.Anchor = AnchorStyles.Top;
            rbOutput.AutoSize = true;
            rbOutput.ForeColor = Color.Navy;
            rbOutput.Location = new Point(27, 420);
            rbOutput.Name = "rbOutput";
            rbOutput.Size = new Size(59, 16);
            rbOutput.TabIndex = 34;
            rbOutput.TabStop = true;
            rbOutput.Text = "匯出：";
            rbOutput.UseVisualStyleBackColor = true;
            rbOutput.CheckedChanged += new EventHandler(rbOutput_CheckedChanged);
            rbInput.Anchor = AnchorStyles.Top;
            rbInput.AutoSize = true;
            rbInput.ForeColor = Color.Navy;
            rbInput.Location = new Point(27, 90);
            rbInput.Name = "rbInput";
            rbInput.Size = new Size(59, 16);
            rbInput.TabIndex = 33;
            rbInput.TabStop = true;
            rbInput.Text = "匯入：";
            rbInput.UseVisualStyleBackColor = true;
            rbInput.CheckedChanged += new EventHandler(rbInput_CheckedChanged);
            btnExit.Anchor = AnchorStyles.Top;
            btnExit.BackColor = Color.FromArgb(235, 255, 255);
            btnExit.Location = new Point(279, 529);
            btnExit.Name = "btnExit";
            btnExit.Size = new Size(75, 23);
            btnExit.TabIndex = 32;
            btnExit.Text = "離開";
            btnExit.UseVisualStyleBackColor = false;
            btnExit.Click += new EventHandler(Button_Click);
            btnSave.Anchor = AnchorStyles.Top;
            btnSave.BackColor = Color.FromArgb(235, 255, 255);
            btnSave.Location = new Point(198, 529);
            btnSave.Name = "btnSave";
            btnSave.Size = new Size(75, 23);
            btnSave.TabIndex = 31;
            btnSave.Text = "確定";
            btnSave.UseVisualStyleBackColor = false;
            btnSave.Click += new EventHandler(Button_Click);
            btnBrowseO.Anchor = AnchorStyles.Top;
            btnBrowseO.BackColor = Color.FromArgb(235, 255, 255);
            btnBrowseO.Location = new Point(481, 480);
            btnBrowseO.Name = "btnBrowseO";
            btnBrowseO.Size = new Size(40, 23);
            btnBrowseO.TabIndex = 30;
            btnBrowseO.Text = "瀏覽";
            btnBrowseO.UseVisualStyleBackColor = false;
            btnBrowseO.Click += new EventHandler(Button_Click);
            btnBrowseI.Anchor = AnchorStyles.Top;
            btnBrowseI.BackColor = Color.FromArgb(235, 255, 255);
            btnBrowseI.Location = new Point(481, 279);
            btnBrowseI.Name = "btnBrowseI";
            btnBrowseI.Size = new Size(40, 23);
            btnBrowseI.TabIndex = 29;
            btnBrowseI.Text = "瀏覽";
            btnBrowseI.UseVisualStyleBackColor = false;
            btnBrowseI.Click += new EventHandler(Button_Click);
            txtFileNameO.Anchor = AnchorStyles.Top;
            txtFileNameO.ForeColor = Color.Navy;
            txtFileNameO.Location = new Point(113, 482);
            txtFileNameO.Name = "txtFileNameO";
            txtFileNameO.Size = new Size(367, 22);
            txtFileNameO.TabIndex = 28;
            txtFileNameI.Anchor = AnchorStyles.Top;
            txtFileNameI.ForeColor = Color.Navy;
            txtFileNameI.Location = new Point(114, 280);
            txtFileNameI.Name = "txtFileNameI";
            txtFileNameI.Size = new Size(367, 22);
            txtFileNameI.TabIndex = 27;
            label1.Anchor = AnchorStyles.Top;
            label1.Font = new Font("新細明體", 16f, FontStyle.Bold, GraphicsUnit.Point, 136);
            label1.ForeColor = Color.Navy;
            label1.Location = new Point(0, 27);
            label1.Name = "label1";
            label1.Size = new Size(552, 22);
            label1.TabIndex = 26;
            label1.Text = "每月薪資資料匯入匯出";
            label1.TextAlign = ContentAlignment.MiddleCenter;
            folderBrowserDialog1.Description = "請選擇檔案匯出存放資料夾";
            openFileDialog1.FileName = "openFileDialog1";
            openFileDialog1.Title = "請選擇欲匯入的檔案";
            monthCalendar.Anchor = AnchorStyles.Top;
            monthCalendar.Location = new Point(136, 90);
            monthCalendar.Name = "monthCalendar";
            monthCalendar.TabIndex = 37;
            label4.Anchor = AnchorStyles.Top;
            label4.AutoSize = true;
            label4.ForeColor = Color.Navy;
            label4.Location = new Point(43, 455);
            label4.Name = "label4";
            label4.Size = new Size(65, 12);
            label4.TabIndex = 38;
            label4.Text = "轉存日期：";
            cmbPayDay.Anchor = AnchorStyles.Top;
            cmbPayDay.ForeColor = Color.Navy;
            cmbPayDay.FormattingEnabled = true;
            cmbPayDay.ImeMode = ImeMode.Disable;
            cmbPayDay.Location = new Point(114, 452);
            cmbPayDay.MaxLength = 7;
            cmbPayDay.Name = "cmbPayDay";
            cmbPayDay.Size = new Size(90, 20);
            cmbPayDay.TabIndex = 39;
            cmbPayDay.Leave += new EventHandler(cmbPayDay_Leave);
            cmbPayDay.KeyPress += new KeyPressEventHandler(cmbPayDay_KeyPress);
            label5.Anchor = AnchorStyles.Top;
            label5.AutoSize = true;
            label5.ForeColor = Color.Navy;
            label5.Location = new Point(43, 330);
            label5.Name = "label5";
            label5.Size = new Size(65, 12);
            label5.TabIndex = 40;
            label5.Text = "匯入說明：";
            label6.Anchor = AnchorStyles.Top;
            label6.AutoSize = true;
            label6.ForeColor = Color.Navy;
            label6.Location = new Point(43, 350);
            label6.Name = "label6";
            label6.Size = new Size(245, 12);
            label6.TabIndex = 41;
            label6.Text = "匯入檔案的格式錯誤，會導致資料無法匯入。";
            label7.Anchor = AnchorStyles.Top;
            label7.AutoSize = true;
            label7.ForeColor = Color.Navy;
            label7.Location = new Point(43, 370);
            label7.Name = "label7";
            label7.Size = new Size(173, 12);
            label7.TabIndex = 42;
            label7.Text = "建議您先行使用『匯出』功能；";
            label8.Anchor = AnchorStyles.Top;
            label8.AutoSize = true;
            label8.ForeColor = Color.Navy;
            label8.Location = new Point(43, 390);
            label8.Name = "label8";
            label8.Size = new Size(413, 12);
            label8.TabIndex = 43;
            label8.Text = "轉存日期空白、選擇檔案位置後，按確定匯出範本檔案，再進行編輯薪資資料";
            lbHoldOn2.Anchor = AnchorStyles.Top;
            lbHoldOn2.AutoSize = true;
            lbHoldOn2.Font = new Font("新細明體", 12f, FontStyle.Regular, GraphicsUnit.Point, 136);
            lbHoldOn2.ForeColor = Color.Red;
            lbHoldOn2.Location = new Point(294, 250);
            lbHoldOn2.Name = "lbHoldOn2";
            lbHoldOn2.Size = new Size(88, 16);
            lbHoldOn2.TabIndex = 69;
            lbHoldOn2.Text = "[lbHoldOn2]";
            lbHoldOn2.Visible = false;
            lbHoldOn1.Anchor = AnchorStyles.Top;
            lbHoldOn1.AutoSize = true;
            lbHoldOn1.Font = new Font("新細明體", 12f, FontStyle.Regular, GraphicsUnit.Point, 136);
            lbHoldOn1.ForeColor = Color.Red;
            lbHoldOn1.Location = new Point(169, 250);
            lbHoldOn1.Name = "lbHoldOn1";
            lbHoldOn1.Size = new Size(128, 16);
            lbHoldOn1.TabIndex = 68;
            lbHoldOn1.Text = "檔案匯入中..........";
            lbHoldOn1.Visible = false;
            timer1.Tick += new EventHandler(timer1_Tick);
            label9.Anchor = AnchorStyles.Top;
            label9.AutoSize = true;
            label9.ForeColor = Color.Navy;
            label9.Location = new Point(295, 455);
            label9.Name = "label9";
            label9.Size = new Size(65, 12);
            label9.TabIndex = 70;
            label9.Text = "匯出格式：";
            cmbExpFormat.Anchor = AnchorStyles.Top;
            cmbExpFormat.DropDownStyle = ComboBoxStyle.DropDownList;
            cmbExpFormat.ForeColor = Color.Navy;
            cmbExpFormat.FormattingEnabled = true;
            cmbExpFormat.Location = new Point(366, 452);
            cmbExpFormat.Name = "cmbExpFormat";
            cmbExpFormat.Size = new Size(114, 20);
            cmbExpFormat.TabIndex = 71;
            AutoScaleDimensions = new SizeF(6f, 12f);
            AutoScaleMode = AutoScaleMode.Font;
            BackColor = Color.FromArgb(251, 255, 255);
            ClientSize = new Size(550, 575);
            Controls.Add(cmbExpFormat);
            Controls.Add(label9);
            Controls.Add(lbHoldOn2);
            Controls.Add(lbHoldOn1);
            Controls.Add(label8);
            Controls.Add(label7);
            Controls.Add(label6);
            Controls.Add(label5);
            Controls.Add(cmbPayDay);
            Controls.Add(label4);
            Controls.Add(monthCalendar);
            Controls.Add(label3);
            Controls.Add(label2);
            Controls.Add(rbOutput);
            Controls.Add(rbInput);
            Controls.Add(btnExit);
            Controls.Add(btnSave);
            Controls.Add(btnBrowseO);
            Controls.Add(btnBrowseI);
            Controls.Add(txtFileNameO);
            Controls.Add(txtFileNameI);
            Controls.Add(label1);
            FormBorderStyle = FormBorderStyle.Fixed3D;
            Icon = (Icon)resources.GetObject("$this.Icon");
            Name = "PRSB205";
            Text = "每月薪資資料匯入匯出作業_P205";
            WindowState = FormWindowState.Maximized;
            Load += new EventHandler(PRSB205_Load);
            FormClosed += new FormClosedEventHandler(PRSB205_FormClosed);
            ResumeLayout(false);
            PerformLayout();
        }

        public PRSB205()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Setting rbInput.Checked raises rbInput_CheckedChanged, so the form opens with only the
        /// import controls enabled.
        /// </summary>
        private void PRSB205_Load(object sender, EventArgs e)
        {
            rbInput.Checked = true;
            // Fills cmbPayDay with the existing pay days. btnSaveClickingByInput2 also uses this
            // list to detect a transfer date that already has data.
            PRSB_LIB.GetAllNetPay(cmbPayDay);
            // Button_Click picks the writer by looking for ".xls" or ".csv" in this item text, so
            // a new entry must contain one of them.
            cmbExpFormat.Items.Add("EXCEL檔案(.xls)");
            cmbExpFormat.Items.Add("CSV檔案(.csv)");
            cmbExpFormat.SelectedIndex = 0;
        }

        /// <summary>
        /// Clears the static open-window flag on PRSB005 and stops any import thread still running.
        /// </summary>
        private void PRSB205_FormClosed(object sender, FormClosedEventArgs e)
        {
            PRSB005.Win205 = false;
            if (thread != null)
            {
                thread.Abort();
            }
        }

        /// <summary>
        /// Dispatches all four buttons by control name, so a renamed button would fall through to
        /// the empty default case.
        /// </summary>
        private void Button_Click(object sender, EventArgs e)
        {
            switch (((Button)sender).Name)
            {
                case "btnSave":
                    // The wait cursor covers validation, prompts and file work. It is reset only
                    // after the chosen branch returns without throwing.
                    Cursor = Cursors.WaitCursor;
                    if (rbInput.Checked)
                    {
                        // Short-circuiting matters here: getImportFile prompts for the income
                        // month and reads the file only after both validation steps pass.
                        if (btnSaveClickingByInput() && getImportFile())
                        {
                            btnSaveClickByInput();
                        }
                    }
                    else if (rbOutput.Checked && btnSaveClickingByOutput())
                    {
                        // The two checks are independent rather than else-if, but with the two
                        // items added at load only one can match.
                        if (cmbExpFormat.SelectedItem.ToString().IndexOf(".xls") > -1)
                            btnSaveClickByOutput();
                        if (cmbExpFormat.SelectedItem.ToString().IndexOf(".csv") > -1)
                            btnSaveClickByOutput_CSV();
                    }
                    Cursor = Cursors.Default;
                    return;
                case "btnExit":
                    PRSB005.Win205 = false;
                    Close();
                    return;
                case "btnBrowseI":
                    // Clearing FileName first stops the dialog from showing the last choice or the
                    // designer's placeholder name.
                    openFileDialog1.FileName = "";
                    openFileDialog1.Filter = "來源檔案(*.xls)|*.xls|csv檔案(*.csv)|*.csv";
                    if (openFileDialog1.ShowDialog() == DialogResult.OK)
                    {
                        txtFileNameI.Text = openFileDialog1.FileName;
                    }
                    return;
                case "btnBrowseO":
                    if (folderBrowserDialog1.ShowDialog() == DialogResult.OK)
                    {
                        txtFileNameO.Text = folderBrowserDialog1.SelectedPath;
                    }
                    return;
                default:
                    return;
            }
        }

        /// <summary>
        /// Runs the path check before the date check, so an empty path is reported without any date
        /// prompts.
        /// </summary>
        private bool btnSaveClickingByInput()
        {
            return btnSaveClickingByInput1() && btnSaveClickingByInput2();
        }

        /// <summary>
        /// Builds a newline-separated message and remembers the first control to focus. With only
        /// one rule, at most one line is ever added.
        /// </summary>
        private bool btnSaveClickingByInput1()
        {
            string message = "";
            string separator = "";
            object focusTarget = null;
            if (txtFileNameI.Text == "")
            {
                message = message + separator + "檔案位置不可為空白";
                separator = "\n";
                if (focusTarget == null)
                {
                    focusTarget = txtFileNameI;
                }
            }
            if (message != "")
            {
                PRSB_LIB.ShowMessage(message);
                PRSB_LIB.SetFocus(focusTarget);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Rejects a transfer date before today, then asks for confirmation. If the date is already
        /// listed in cmbPayDay, it also asks before RestoreData deletes that date's rows.
        /// Cancelling any prompt returns false.
        /// </summary>
        private bool btnSaveClickingByInput2()
        {
            DateTime selectionStart = monthCalendar.SelectionStart;
            // Only the date parts are compared, so today's date passes whatever the clock time.
            if (selectionStart.Date < DateTime.Now.Date)
            {
                PRSB_LIB.ShowMessage("您所輸入之日期不可小於系統日。");
                return false;
            }
            // The same ChineseDate string is what RestoreData uses as PAYDAY, so this lookup and
            // the later delete refer to the same key.
            string dateString = PRSB_LIB.GetDateString(monthCalendar.SelectionStart, SystemDateTimeType.ChineseDate);
            if (!PRSB_LIB.ConfirmMessage("請確定您輸入的轉存日期為" + PRSB_LIB.SetDateFormat(dateString) + " ?"))
            {
                return false;
            }
            if (cmbPayDay.Items.Contains(dateString) && !PRSB_LIB.ConfirmMessage("該轉存日期已有員工薪資資料，是否刪除原資料?"))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Same pattern as the import path check, applied to the output folder box.
        /// </summary>
        private bool btnSaveClickingByOutput()
        {
            string message = "";
            string separator = "";
            object focusTarget = null;
            if (txtFileNameO.Text == "")
            {
                message = message + separator + "檔案位置不可為空白";
                separator = "\n";
                if (focusTarget == null)
                {
                    focusTarget = txtFileNameO;
                }
            }
            if (message != "")
            {
                PRSB_LIB.ShowMessage(message);
                PRSB_LIB.SetFocus(focusTarget);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns false, and the import does not run, when the income-month prompt is cancelled or
        /// no table was read from the file.
        /// </summary>
        private bool getImportFile()
        {
            // The default income month is the month before the transfer date. A January selection
            // therefore gives December of the previous year.
            DateTime dateTime = monthCalendar.SelectionStart.AddMonths(-1);
            // The Gregorian year minus 1911, padded to three digits, then the month padded to two.
            // For example, year 2000 and month 2 give "089" and "02", so "08902".
            string defaultVal = ((dateTime.Year - 1911).ToString().PadLeft(3, '0') + dateTime.Month.ToString().PadLeft(2, '0'));
            LastMonth = GetPayMonth(defaultVal);
            ImportFilePath = txtFileNameI.Text;
            // Loaded before the file is read. A failed query leaves it null, and the import then
            // fails with a message in btnSaveClickByInput's catch.
            EmployeeTable = GetSampleInfo();
            MainTable = null;
            Cursor = Cursors.WaitCursor;
            // An empty LastMonth means the prompt was cancelled, so the file is never opened. Any
            // extension other than .xls or .csv leaves MainTable null and returns false without a
            // message.
            if (LastMonth == "")
            {
                return false;
            }
            // The extension is compared in lower case, so ".XLS" and ".CSV" are read too.
            if (Path.GetExtension(ImportFilePath).ToLowerInvariant() == ".xls")
            {
                MainTable = ReadFile(ImportFilePath);
            }
            if (Path.GetExtension(ImportFilePath).ToLowerInvariant() == ".csv")
            {
                // A file that cannot be opened is reported here, as ReadFile reports its own.
                try
                {
                    MainTable = ReadFile_CSV(ImportFilePath);
                }
                catch (Exception ex)
                {
                    PRSB_LIB.ShowMessage(ex.Message);
                }
            }
            return MainTable != null;
        }

        /// <summary>
        /// Builds an EMPNO lookup from EmployeeTable and runs RestoreData. It then reports the
        /// success count and each list of rejected employee numbers in one message. Any exception,
        /// including a duplicate EMPNO in the lookup, is shown as a message.
        /// </summary>
        private void btnSaveClickByInput()
        {
            try
            {
                ListDictionary EmployeeList = new ListDictionary();
                int j;
                for (j = 0; j < EmployeeTable.Rows.Count; j++)
                {
                    string empNo = PRSB_LIB.GetStringValue(EmployeeTable.Rows[j]["EMPNO"]);
                    string empName = PRSB_LIB.GetStringValue(EmployeeTable.Rows[j]["EMPNAME"]);
                    string acctOff = PRSB_LIB.GetStringValue(EmployeeTable.Rows[j]["ACCTOFF"]);
                    string acctNo = PRSB_LIB.GetStringValue(EmployeeTable.Rows[j]["ACCTNO"]);
                    // The value packs office, account number and name separated by colons, in the
                    // order AcctErr splits it. ListDictionary.Add throws on a repeated EMPNO.
                    EmployeeList.Add(empNo, acctOff + ":" + acctNo + ":" + empName);
                }
                ArrayList errFormatList = new ArrayList();
                ArrayList unExistList = new ArrayList();
                ArrayList errNetPayList = new ArrayList();
                ArrayList errTaxList = new ArrayList();
                ArrayList errOthersList = new ArrayList();
                // j is reused as the success counter that RestoreData adds to by reference.
                j = 0;
                // RestoreData returns true even when rows were rejected, so this summary is always
                // shown once it completes without an exception.
                if (RestoreData(MainTable, LastMonth, EmployeeList, errFormatList, unExistList, errNetPayList, errTaxList, errOthersList, ref j))
                {
                    string message = "本次匯入成功 " + j + " 筆";
                    string separator = "";
                    // Only unknown and mismatched employees count as failures. Rows with oversized
                    // amounts are still inserted, with 0 in place of the amount, and are listed
                    // separately below.
                    if (errFormatList.Count + unExistList.Count != 0)
                    {
                        message = message + "，失敗 " + (errFormatList.Count + unExistList.Count) + " 筆。";
                    }
                    if (errFormatList.Count != 0)
                    {
                        message += "\n\n員工姓名或立帳局號或存簿帳號與員工基本資料不同的員工編號：";
                        for (int i = 0; i < errFormatList.Count; i++)
                        {
                            message = message + separator + errFormatList[i];
                            separator = "、";
                        }
                    }
                    if (unExistList.Count != 0)
                    {
                        message += "\n\n無此員工編號：";
                        separator = "";
                        int i = 0;
                        while (i < unExistList.Count)
                        {
                            message = message + separator + unExistList[i];
                            separator = "、";
                            i++;
                        }
                    }
                    if (errNetPayList.Count != 0)
                    {
                        message += "\n\n以下的員工其「轉存金額」超過8位數，無法匯入：";
                        separator = "";
                        int i = 0;
                        while (i < errNetPayList.Count)
                        {
                            message = message + separator + errNetPayList[i];
                            separator = "、";
                            i++;
                        }
                    }
                    if (errTaxList.Count != 0)
                    {
                        message += "\n\n以下的員工其「所得稅額」超過8位數，無法匯入：";
                        separator = "";
                        int i = 0;
                        while (i < errTaxList.Count)
                        {
                            message = message + separator + errTaxList[i];
                            separator = "、";
                            i++;
                        }
                    }
                    if (errOthersList.Count != 0)
                    {
                        message += "\n\n以下的員工之「其他扣項」超過8位數，無法匯入：";
                        separator = "";
                        for (int i = 0; i < errOthersList.Count; i++)
                        {
                            message = message + separator + errOthersList[i];
                            separator = "、";
                        }
                    }
                    PRSB_LIB.ShowMessage(message);
                }
            }
            catch (Exception ex)
            {
                PRSB_LIB.ShowMessage(ex.Message);
            }
        }

        /// <summary>
        /// Exports to Excel. The file name comes from today's date in ChineseDate form; if the file
        /// exists, the user must confirm the overwrite. The Excel template is copied into place and
        /// then filled by WriteFile.
        /// </summary>
        private void btnSaveClickByOutput()
        {
            try
            {
                string systemDateTime = PRSB_LIB.GetSystemDateTime(SystemDateTimeType.ChineseDate);
                // AddSlash joins the chosen folder and the file name, so a path with or without a
                // trailing separator gives the same file.
                string filePath = PRSB_LIB.AddSlash(txtFileNameO.Text) + "SALARY_" + systemDateTime + ".xls";
                if (File.Exists(filePath) && !PRSB_LIB.ConfirmMessage(MessageBySystem.FileExist))
                {
                    return;
                }
                // The existing file is deleted and the template copied over it, so each export
                // starts from the blank workbook rather than appending to an old one.
                File.Delete(filePath);
                File.Copy(Application.StartupPath + "\\Tmp\\SALARY_Tmp.xls", filePath, true);
                DataTable data;
                // A blank pay day exports one row per employee with empty amounts. This is the
                // template the on-screen note tells users to fill in before importing.
                if (cmbPayDay.Text != "")
                {
                    data = GetSalaryInfo(cmbPayDay.Text.Replace("//", ""));
                }
                else
                {
                    data = GetSampleInfo();
                }
                if (WriteFile(data, filePath))
                {
                    btnSaveClickedByOutput();
                }
            }
            catch (Exception ex)
            {
                PRSB_LIB.ShowMessage(ex.Message);
            }
        }

        /// <summary>
        /// Same flow as the Excel export, but the header values are computed here because the CSV
        /// writer edits text lines instead of cells.
        /// </summary>
        private void btnSaveClickByOutput_CSV()
        {
            try
            {
                string systemDateTime = PRSB_LIB.GetSystemDateTime(SystemDateTimeType.ChineseDate);
                string FilePath = PRSB_LIB.AddSlash(txtFileNameO.Text) + "SALARY_" + systemDateTime + ".csv";
                if (File.Exists(FilePath) && !PRSB_LIB.ConfirmMessage(MessageBySystem.FileExist))
                {
                    return;
                }
                File.Delete(FilePath);
                File.Copy(Application.StartupPath + "\\Tmp\\SALARY_Tmp.csv", FilePath, true);

                DataTable tmpData;
                if (cmbPayDay.Text != "")
                {
                    tmpData = GetSalaryInfo(cmbPayDay.Text.Replace("//", ""));
                }
                else
                {
                    tmpData = GetSampleInfo();
                }
                // "//" is removed from the pay-day text before formatting, as in the Excel export
                // and GetSalaryInfo.
                string exportDay = PRSB_LIB.SetDateFormat(PRSB_LIB.GetStringValue(cmbPayDay.Text.Replace("//", "")));
                // The income month comes from the first row only. For a blank template it is the
                // empty PAYMNTH from GetSampleInfo.
                string payMonth = tmpData.Rows.Count == 0 ? "" : PRSB_LIB.SetDateFormat(PRSB_LIB.GetStringValue(tmpData.Rows[0]["PAYMNTH"]));

                if (WriteFile_CSV(tmpData, FilePath, exportDay, payMonth)) //匯出成功、失敗提示訊息
                {
                    btnSaveClickedByOutput();
                }
            }
            catch (Exception e)
            {
                PRSB_LIB.ShowMessage(e.Message);
            }
        }

        private void btnSaveClickedByOutput()
        {
            PRSB_LIB.ShowMessage("檔案匯出完成");
        }

        /// <summary>
        /// Both radio handlers set all seven related controls without reading Checked. Switching
        /// modes raises both handlers, since one button unchecks as the other checks.
        /// </summary>
        private void rbInput_CheckedChanged(object sender, EventArgs e)
        {
            txtFileNameI.Enabled = true;
            btnBrowseI.Enabled = true;
            monthCalendar.Enabled = true;
            txtFileNameO.Enabled = false;
            btnBrowseO.Enabled = false;
            cmbPayDay.Enabled = false;
            cmbExpFormat.Enabled = false;
        }

        private void rbOutput_CheckedChanged(object sender, EventArgs e)
        {
            txtFileNameI.Enabled = false;
            btnBrowseI.Enabled = false;
            monthCalendar.Enabled = false;
            txtFileNameO.Enabled = true;
            btnBrowseO.Enabled = true;
            cmbPayDay.Enabled = true;
            cmbExpFormat.Enabled = true;
        }

        private void cmbPayDay_KeyPress(object sender, KeyPressEventArgs e)
        {
            PRSB_LIB.InputNumberOnly(sender, e);
        }

        private void cmbPayDay_Leave(object sender, EventArgs e)
        {
            PRSB_LIB.CheckDateContains(cmbPayDay);
        }

        /// <summary>
        /// Returns "" when the first prompt comes back empty. Otherwise it re-prompts with the same
        /// default until CheckMonth accepts the text or an empty answer breaks out, which also
        /// returns "".
        /// </summary>
        private string GetPayMonth(string defaultVal)
        {
            string text = PRSB_LIB.InputMessage("請輸入所得年月", defaultVal, this);
            if (text == "")
            {
                return "";
            }
            while (!PRSB_LIB.CheckMonth(text))
            {
                text = PRSB_LIB.InputMessage("輸入所得年月有誤，請重新輸入", defaultVal, this);
                if (text == "")
                {
                    break;
                }
            }
            return text;
        }

        /// <summary>
        /// Joins MONTHPAY to EMPLOYEE for one pay day, ordered by EMPNO. Its column order matches
        /// GetSampleInfo, so both exporters can read either table.
        /// </summary>
        private DataTable GetSalaryInfo(string strPayDay)
        {
            string sqlCmd = "SELECT A.PAYMNTH, A.EMPNO, B.EMPNAME, B.ACCTOFF, B.ACCTNO, A.NETPAY, A.TAX, A.OTHERS, A.DELMARK FROM [MONTHPAY] AS A INNER JOIN [EMPLOYEE] AS B ON A.EMPNO=B.EMPNO WHERE A.PAYDAY=@PAYDAY ORDER BY A.EMPNO";
            DataAccessBase dataAccessBase = new DataAccessBase();
            OleDbParameter[] sqlParams = new OleDbParameter[]
			{
				new OleDbParameter("@PAYDAY", strPayDay)
			};
            return dataAccessBase.RunSQL(sqlCmd, "Table1", sqlParams);
        }

        /// <summary>
        /// Returns one row per employee with PAYMNTH, NETPAY, TAX, OTHERS and DELMARK as empty
        /// strings. Any query error is written to the console and gives null.
        /// </summary>
        private DataTable GetSampleInfo()
        {
            DataTable result;
            try
            {
                string sqlCmd = "SELECT '' AS PAYMNTH, EMPNO, EMPNAME, ACCTOFF, ACCTNO, '' AS NETPAY, '' AS TAX, '' AS OTHERS, '' AS DELMARK FROM [EMPLOYEE] ORDER BY EMPNO";
                DataAccessBase dataAccessBase = new DataAccessBase();
                result = dataAccessBase.RunSQL(sqlCmd, "Table1", "default");
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                result = null;
            }
            return result;
        }

        /// <summary>
        /// Turns a stored flag into the export text. Only a value whose trimmed text is "True"
        /// becomes "Y"; null, blank and everything else become "".
        /// </summary>
        private string GetBooleanStr(object obj)
        {
            if (obj == null)
            {
                return "";
            }
            if (obj.ToString().Trim() == "")
            {
                return "";
            }
            if (obj.ToString().Trim() == "True")
            {
                return "Y";
            }
            return "";
        }

        /// <summary>
        /// Fills the copied Excel template through an OLE DB connection to the workbook. An empty
        /// table returns true without touching it, and the caller still reports success.
        /// </summary>
        private bool WriteFile(DataTable MainTable, string strFileName)
        {
            if (MainTable.Rows.Count == 0)
            {
                return true;
            }
            // HDR=NO makes the provider name the columns F1, F2 and so on, which the UPDATE and
            // INSERT below depend on.
            string connectionString = string.Format(PRSB_LIB.GetConnExcel(), strFileName, "HDR=NO");
            DataAccessBase dataAccessBase = new DataAccessBase("System.Data.OleDb", connectionString);
            // Within the range B2:H2, F1 is column B and F7 is column H. These receive the
            // transfer date and the first row's income month.
            string sqlCmd = "UPDATE [SalaryData$B2:H2] SET F1 = @F1, F7 = @F7";
            OleDbParameter[] sqlParams = new OleDbParameter[]
			{
				new OleDbParameter("@F1", PRSB_LIB.SetDateFormat(cmbPayDay.Text.Replace("//", ""))),
				new OleDbParameter("@F7", PRSB_LIB.SetDateFormat(PRSB_LIB.GetStringValue(MainTable.Rows[0]["PAYMNTH"])))
			};
            dataAccessBase.Transaction(sqlCmd, sqlParams, false, "");
            // The INSERT lists eight values with no column names, so their order must match the
            // template's sheet columns from DELMARK to OTHERS.
            sqlCmd = "INSERT INTO SalaryData VALUES (@DELMARK, @EMPNO, @EMPNAME, @ACCTOFF, @ACCTNO, @NETPAY, @TAX, @OTHERS)";
            for (int i = 0; i < MainTable.Rows.Count; i++)
            {
                sqlParams = new OleDbParameter[]
				{
					new OleDbParameter("@DELMARK", GetBooleanStr(MainTable.Rows[i]["DELMARK"])),
					new OleDbParameter("@EMPNO", PRSB_LIB.GetStringValue(MainTable.Rows[i]["EMPNO"])),
					new OleDbParameter("@EMPNAME", PRSB_LIB.GetStringValue(MainTable.Rows[i]["EMPNAME"])),
					new OleDbParameter("@ACCTOFF", PRSB_LIB.GetStringValue(MainTable.Rows[i]["ACCTOFF"])),
					new OleDbParameter("@ACCTNO", PRSB_LIB.GetStringValue(MainTable.Rows[i]["ACCTNO"])),
					new OleDbParameter("@NETPAY", PRSB_LIB.GetIntegerValue(MainTable.Rows[i]["NETPAY"])),
					new OleDbParameter("@TAX", PRSB_LIB.GetIntegerValue(MainTable.Rows[i]["TAX"])),
					new OleDbParameter("@OTHERS", PRSB_LIB.GetIntegerValue(MainTable.Rows[i]["OTHERS"]))
				};
                dataAccessBase.Transaction(sqlCmd, sqlParams, false, "");
            }
            // The null-command call with the flag set ends the batch. Any error from the earlier
            // statements then shows up in ErrorMsg, which decides the return value.
            dataAccessBase.Transaction(null, null, true, "");
            if (dataAccessBase.ErrorMsg != "")
            {
                PRSB_LIB.ShowMessage(dataAccessBase.ErrorMsg);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Reads the copied CSV template and writes the export day and income month beside their
        /// labels. It keeps lines up to the caption row containing "本次不發薪(Y/N)" and appends one
        /// line per data row. An empty table returns true and leaves the template as copied.
        /// </summary>
        private bool WriteFile_CSV(DataTable MainTable, string strFileName, string strExportDay, string strPayMonth)
        {
            if (MainTable.Rows.Count == 0)
            {
                return true;
            }
            // The template is read with the system default encoding but rewritten in UTF-8 below.
            string[] streams = File.ReadAllLines(strFileName, Encoding.Default);
            for (int i = 0; i < streams.Length; i++)
            {
                // Only lines holding one of the two labels are rebuilt. The field after each label
                // receives its value.
                if (streams[i].IndexOf("轉存日期") > -1 || streams[i].IndexOf("所得年月") > -1)
                {
                    string strStream = streams[i].ToString();
                    string[] items = strStream.Split(',');
                    for (int l = 0; l < items.Length; l++)
                    {
                        string strValue = items[l].ToString();
                        if (strValue.Equals("轉存日期"))
                        {
                            // After filling the field after a label, the loop index jumps two
                            // places, so the filled value itself is never checked as a label.
                            int index = l + 1;
                            items[index] = strExportDay;
                            l = l + 2;
                        }
                        if (strValue.Equals("所得年月"))
                        {
                            int index = l + 1;
                            items[index] = strPayMonth;
                            l = l + 2;
                        }
                    }
                    string strAdd = string.Empty;
                    for (int k = 0; k < items.Length; k++)
                    {
                        strAdd += items[k].ToString();
                        if(k < (items.Length - 1))
                        strAdd += ",";
                    }

                    streams[i] = strAdd;
                }
            }


            // Leaves nNum one past the caption row. If that row is missing, nNum ends at
            // streams.Length and every template line is kept.
            int nNum = 0;
            for (nNum = 0; nNum < streams.Length; nNum++)
            {
                if (streams[nNum].IndexOf("本次不發薪(Y/N)") > -1)
                {
                    nNum = nNum + 1;
                    break;
                }
            }

            // Copies the header lines and drops anything after the caption row, such as sample
            // data in the template.
            List<string> items2 = new List<string>();
            for (int j = 0; j < streams.Length; j++)
            {
                if (j == nNum)
                {
                    break;
                }
                items2.Add(streams[j].ToString());
            }


            string strFile = string.Empty;
            for (int i = 0; i < MainTable.Rows.Count; i++)
            {
                // The source table has nine columns including PAYMNTH. The array has eight,
                // because the income month is written only in the header.
                string[] strs = new string[MainTable.Columns.Count - 1];
                strs[0]= GetBooleanStr(MainTable.Rows[i]["DELMARK"]);
                strs[1]= PRSB_LIB.GetStringValue(MainTable.Rows[i]["EMPNO"]);
                strs[2]= PRSB_LIB.GetStringValue(MainTable.Rows[i]["EMPNAME"]);
                strs[3]= PRSB_LIB.GetStringValue(MainTable.Rows[i]["ACCTOFF"]);
                strs[4] = PRSB_LIB.GetStringValue(MainTable.Rows[i]["ACCTNO"]);
                strs[5]= PRSB_LIB.GetStringValue(MainTable.Rows[i]["NETPAY"]);
                strs[6]= PRSB_LIB.GetStringValue(MainTable.Rows[i]["TAX"]);
                strs[7]= PRSB_LIB.GetStringValue(MainTable.Rows[i]["OTHERS"]);
                // A value holding a comma or a quote, such as a name, stays one field.
                strFile = string.Join(",", Array.ConvertAll(strs, PRSB_LIB.SetCsvValue));
                items2.Add(strFile);
            }
            // Overwrites the copied template with the edited header plus the data lines.
            File.WriteAllLines(strFileName, items2.ToArray(), Encoding.UTF8);
            return true;
        }

        /// <summary>
        /// Reads the SalaryData sheet with the first row as headers. IMEX=1 makes the provider read
        /// mixed-type columns as text. An error message from the provider is shown, and null is
        /// returned.
        /// </summary>
        private DataTable ReadFile(string strFileName)
        {
            string connectionString = string.Format(PRSB_LIB.GetConnExcel(), strFileName, "HDR=Yes;IMEX=1");
            DataAccessBase dataAccessBase = new DataAccessBase("System.Data.OleDb", connectionString);
            string sqlCmd = "SELECT * FROM [SalaryData$]";
            DataTable dataTable = dataAccessBase.RunSQL(sqlCmd, "Table1", "");
            if (dataAccessBase.ErrorMsg != "")
            {
                PRSB_LIB.ShowMessage(dataAccessBase.ErrorMsg);
                return null;
            }
            // A first column named with the template's title marks a template-shaped sheet. The
            // next two rows, the dates row and the caption row, are removed and the columns
            // renamed. Any other sheet is returned with its own column names.
            if (dataTable.Columns[0].ColumnName == "每月薪資資料")
            {
                dataTable.Rows.RemoveAt(0);
                dataTable.Rows.RemoveAt(0);
                dataTable.Columns[0].ColumnName = "DELMARK";
                dataTable.Columns[1].ColumnName = "EMPNO";
                dataTable.Columns[2].ColumnName = "EMPNAME";
                dataTable.Columns[3].ColumnName = "ACCTOFF";
                dataTable.Columns[4].ColumnName = "ACCTNO";
                dataTable.Columns[5].ColumnName = "NETPAY";
                dataTable.Columns[6].ColumnName = "TAX";
                dataTable.Columns[7].ColumnName = "OTHERS";
            }
            return dataTable;
        }

        /// <summary>
        /// Reads the CSV line by line, splits each line, and loads it into a table with columns
        /// named "0", "1" and so on. It then renames the first eight to the import field names.
        /// </summary>
        private DataTable ReadFile_CSV(string strFileName)
        {
            DataTable dt = new DataTable();
            using (StreamReader reader = new StreamReader(strFileName, Encoding.Default))
            {
                string line = string.Empty;
                while ((line = reader.ReadLine()) != null)
                {
                    // Split on the commas outside double quotes, so a quoted value keeps its commas.
                    string[] items = PRSB_LIB.GetCsvValues(line);
                    // Title and date lines are skipped by their first field, so they never fix the
                    // column count.
                    if (items[0].Trim().Equals("每月薪資資料") || items[0].Trim().Equals("轉存日期"))
                        continue;
                    // The first line that is kept sets how many columns the table has.
                    if (dt.Rows.Count == 0)
                    {
                        for (int j = 0; j < items.Length; j++)
                        {
                            //增加欄位
                            string strValue = j.ToString();
                            DataColumn column = new DataColumn(strValue);
                            dt.Columns.Add(column);
                        }
                    }
                    DataRow dr = dt.NewRow();
                    for (int j = 0; j < items.Length; j++)
                    {
                        dr[j] = items[j].ToString();
                    }
                    dt.Rows.Add(dr);
                }
            }
            // The first kept line is removed as the caption row, leaving only employee rows.
            if (dt != null)
            {
                dt.Rows.RemoveAt(0);
                dt.Columns[0].ColumnName = "DELMARK";
                dt.Columns[1].ColumnName = "EMPNO";
                dt.Columns[2].ColumnName = "EMPNAME";
                dt.Columns[3].ColumnName = "ACCTOFF";
                dt.Columns[4].ColumnName = "ACCTNO";
                dt.Columns[5].ColumnName = "NETPAY";
                dt.Columns[6].ColumnName = "TAX";
                dt.Columns[7].ColumnName = "OTHERS";
            }
            return dt;
        }

        /// <summary>
        /// Deletes every MONTHPAY row for the selected transfer date, then inserts each file row
        /// whose EMPNO exists and whose office and account number match the employee record.
        /// Rejected employee numbers are collected in the caller's lists, and iSuccess accumulates
        /// the Transaction results of the inserts.
        /// </summary>
        private bool RestoreData(DataTable MainTable, string strPayMnth, ListDictionary EmployeeList, ArrayList ErrFormatList, ArrayList UnExistList, ArrayList ErrNetPayList, ArrayList ErrTaxList, ArrayList ErrOthersList, ref int iSuccess)
        {
            string dateString = PRSB_LIB.GetDateString(monthCalendar.SelectionStart, SystemDateTimeType.ChineseDate);
            DataAccessBase dataAccessBase = new DataAccessBase();
            // The delete runs first, so a re-import for the same date replaces earlier data. It
            // runs even if every row is then rejected.
            string sqlCmd = "DELETE FROM [MONTHPAY] WHERE PAYDAY=@PAYDAY";
            OleDbParameter[] sqlParams = new OleDbParameter[]
			{
				new OleDbParameter("@PAYDAY", dateString)
			};
            dataAccessBase.Transaction(sqlCmd, sqlParams, true, "default");
            for (int i = 0; i < MainTable.Rows.Count; i++)
            {
                string empNo = PRSB_LIB.GetStringValue(MainTable.Rows[i]["EMPNO"]);
                string acctOff = PRSB_LIB.GetStringValue(MainTable.Rows[i]["ACCTOFF"]);
                string acctNo = PRSB_LIB.GetStringValue(MainTable.Rows[i]["ACCTNO"]);
                // An EMPNO missing from the employee table goes to UnExistList and is not
                // inserted.
                if (!EmployeeList.Contains(empNo))
                {
                    UnExistList.Add(empNo);
                }
                else
                {
                    // A mismatch in office or account number sends the row to ErrFormatList. The
                    // name stored in the lookup value is not compared by AcctErr.
                    if (!AcctErr(EmployeeList[empNo].ToString(), acctOff, acctNo))
                    {
                        // A blank amount cell, as in the exported template, is stored as 0.
                        string netPay = Convert.ToString(MainTable.Rows[i]["NETPAY"]).Trim();
                        string tax = Convert.ToString(MainTable.Rows[i]["TAX"]).Trim();
                        string others = Convert.ToString(MainTable.Rows[i]["OTHERS"]).Trim();
                        // The limit is on trimmed text length, so "12345678" passes and
                        // "123456789" is listed. A minus sign or separators also count toward the
                        // eight characters.
                        if (netPay.Length > 8)
                        {
                            ErrNetPayList.Add(empNo);
                            // GetIntegerValue of null returns 0, so a rejected amount is stored as
                            // 0 rather than skipping the row.
                            netPay = null;
                        }
                        if (tax.Length > 8)
                        {
                            ErrTaxList.Add(empNo);
                            tax = null;
                        }
                        if (others.Length > 8)
                        {
                            ErrOthersList.Add(empNo);
                            others = null;
                        }
                        sqlCmd = "INSERT INTO [MONTHPAY] (PAYDAY, EMPNO, PAYMNTH, ACCTOFF, ACCTNO, NETPAY, TAX, OTHERS, DELMARK) VALUES (@PAYDAY, @EMPNO, @PAYMNTH, @ACCTOFF, @ACCTNO, @NETPAY, @TAX, @OTHERS, @DELMARK)";
                        sqlParams = new OleDbParameter[]
						{
							new OleDbParameter("@PAYDAY", dateString),
							new OleDbParameter("@EMPNO", empNo),
							new OleDbParameter("@PAYMNTH", strPayMnth),
							new OleDbParameter("@ACCTOFF", acctOff),
							new OleDbParameter("@ACCTNO", acctNo),
							new OleDbParameter("@NETPAY", PRSB_LIB.GetIntegerValue(netPay)),
							new OleDbParameter("@TAX", PRSB_LIB.GetIntegerValue(tax)),
							new OleDbParameter("@OTHERS", PRSB_LIB.GetIntegerValue(others)),
							new OleDbParameter("@DELMARK", PRSB_LIB.GetBooleanValue(MainTable.Rows[i]["DELMARK"]))
						};
                        // PAYDAY comes from the calendar and PAYMNTH from the prompt, not from the
                        // file, so every row of one import shares both.
                        iSuccess += dataAccessBase.Transaction(sqlCmd, sqlParams, true, "default");
                    }
                    else
                    {
                        ErrFormatList.Add(empNo);
                    }
                }
            }
            // The closing null-command call ends the batch after all inserts.
            dataAccessBase.Transaction(null, null, true, "default");
            return true;
        }

        /// <summary>
        /// Returns true (an error) when the lookup value is empty, or when its first or second
        /// colon-separated part differs from the file's office or account number. A value with no
        /// colon would have no second part.
        /// </summary>
        private bool AcctErr(string val, string off, string no)
        {
            if (val == "")
            {
                return true;
            }
            string[] values = val.Split(':');
            if (values[0] != off)
            {
                return true;
            }
            if (values[1] != no)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Runs the import on a worker thread and starts timer1, which polls the shared counters
        /// and restores the controls when ISRUNNING is false.
        /// </summary>
        private void btnSaveClickByThread()
        {
            thread = new Thread(new ThreadStart(btnSaveClickByInput));
            Cursor = Cursors.WaitCursor;
            thread.Start();
            timer1.Enabled = true;
            Cursor = Cursors.Default;
        }

        /// <summary>
        /// While ISRUNNING is true, each tick disables save, export mode and browse, and shows
        /// "COUNTER / TOTAL_COUNT" once COUNTER is above zero.
        /// </summary>
        private void timer1_Tick(object sender, EventArgs e)
        {
            lbHoldOn1.Visible = true;
            if (COUNTER > 0)
            {
                lbHoldOn2.Visible = true;
            }
            lbHoldOn2.Text = COUNTER + " / " + TOTAL_COUNT;
            // Once the work is no longer running, the timer hides the progress labels, resets both
            // counters, stops itself and aborts the thread.
            if (!ISRUNNING)
            {
                btnSave.Enabled = true;
                rbOutput.Enabled = true;
                btnBrowseI.Enabled = true;
                timer1.Enabled = false;
                lbHoldOn1.Visible = false;
                lbHoldOn2.Visible = false;
                COUNTER = 0;
                TOTAL_COUNT = 0;
                thread.Abort();
                Cursor = Cursors.Default;
                return;
            }
            btnSave.Enabled = false;
            rbOutput.Enabled = false;
            btnBrowseI.Enabled = false;
            Cursor = Cursors.WaitCursor;
        }
    }
}
