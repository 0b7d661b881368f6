/*
 * Imports employee records from an .xls or .csv file into the EMPLOYEE table, or exports that
 * table to a dated file built from a template copy. An import runs on a worker thread:
 * btnSaveClickByThread copies the path into IMPORTFILE and starts btnSaveClickByInput, which reads
 * the file, then RestoreData validates and inserts each row. The worker never touches controls; it
 * shows its dialogs through Invoke, and it publishes progress in COUNTER, TOTAL_COUNT and
 * ISRUNNING, which timer1_Tick polls on the form's thread to show progress and re-enable the
 * controls. Export runs on the form's thread: the folder is checked, the template copied,
 * GetEmployeeInfo queried, and WriteFile or WriteFile_CSV fills the copy.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Text;
using System.Windows.Forms;

using PELDERIX.Library.DataAccess; 
using PRSB.Library;

using System.Threading;

namespace PRSB 
{

    /// <summary>
    /// 員工基本資料匯入匯出作業(P501)
    /// </summary>
    public class PRSB501 : Form 
    {
        #region Private Members
        private System.ComponentModel.IContainer components;
        private Label label3;
        private Label label2;
        private Button btnExit;
        private Button btnSave;
        private Button btnBrowseO;
        private Button btnBrowseI;
        private TextBox txtFileNameO;
        private TextBox txtFileNameI;
        private RadioButton rbOutput;
        private RadioButton rbInput;
        private Label label1;
        private OpenFileDialog openFileDialog1;
        private FolderBrowserDialog folderBrowserDialog1;
        private Label label8;
        private Label label7;
        private Label label6;
        private Label label5;
        private Label lbHoldOn2;
        private Label lbHoldOn1;
        private System.Windows.Forms.Timer timer1;
        private Label label4;
        private ComboBox cmbExpFormat;
        /// <summary>
        /// Number of the row RestoreData is handling, counted from 1; timer1_Tick reads it and
        /// resets it to 0 when the import ends.
        /// </summary>
        int COUNTER = 0;
        /// <summary>
        /// Row count of the imported table, set by RestoreData; shown beside COUNTER as "3 / 10".
        /// </summary>
        int TOTAL_COUNT = 0;
        /// <summary>
        /// True while an import worker is active; timer1_Tick restores the controls once it turns
        /// false.
        /// </summary>
        bool ISRUNNING = false;
        // The import file's name, read on the form's thread for the worker.
        string IMPORTFILE = "";
        /// <summary>
        /// Import worker; null until the first import, and aborted when the form closes.
        /// </summary>
        System.Threading.Thread thread;
        #endregion
       
        #region Dispose
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            // components owns timer1, so disposing it also stops and releases the timer.
            if( disposing && components != null )
                components.Dispose();
            base.Dispose( disposing );
        }
        #endregion

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PRSB501));
            this.label3 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.btnExit = new System.Windows.Forms.Button();
            this.btnSave = new System.Windows.Forms.Button();
            this.btnBrowseO = new System.Windows.Forms.Button();
            this.btnBrowseI = new System.Windows.Forms.Button();
            this.txtFileNameO = new System.Windows.Forms.TextBox();
            this.txtFileNameI = new System.Windows.Forms.TextBox();
            this.rbOutput = new System.Windows.Forms.RadioButton();
            this.rbInput = new System.Windows.Forms.RadioButton();
            this.label1 = new System.Windows.Forms.Label();
            this.openFileDialog1 = new System.Windows.Forms.OpenFileDialog();
            this.folderBrowserDialog1 = new System.Windows.Forms.FolderBrowserDialog();
            this.label8 = new System.Windows.Forms.Label();
            this.label7 = new System.Windows.Forms.Label();
            this.label6 = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.lbHoldOn2 = new System.Windows.Forms.Label();
            this.lbHoldOn1 = new System.Windows.Forms.Label();
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            this.label4 = new System.Windows.Forms.Label();
            this.cmbExpFormat = new System.Windows.Forms.ComboBox();
            this.SuspendLayout();
            // 
            // label3
            // 
            this.label3.Anchor = System.Windows.Forms.AnchorStyles.Top;
            this.label3.AutoSize = true;
            this.label3.ForeColor = System.Drawing.Color.Navy;
            this.label3.Location = new System.Drawing.Point(43, 352);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(65, 12);
            this.label3.TabIndex = 37;
            this.label3.Text = "檔案位置：";
            // 
            // label2
            // 
            this.label2.Anchor = System.Windows.Forms.AnchorStyles.Top;
            this.label2.AutoSize = true;
            this.label2.ForeColor = System.Drawing.Color.Navy;
            this.label2.Location = new System.Drawing.Point(43, 123);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(65, 12);
            this.label2.TabIndex = 36;
            this.label2.Text = "檔案位置：";
            // 
            // btnExit
            // 
            this.btnExit.Anchor = System.Windows.Forms.AnchorStyles.Top;
            this.btnExit.BackColor = System.Drawing.Color.FromArgb(235, 255, 255);
            this.btnExit.Location = new System.Drawing.Point(279, 396);
            this.btnExit.Name = "btnExit";
            this.btnExit.Size = new System.Drawing.Size(75, 23);
            this.btnExit.TabIndex = 35;
            this.btnExit.Text = "離開";
            this.btnExit.UseVisualStyleBackColor = false;
            this.btnExit.Click += new System.EventHandler(this.Button_Click);
            // 
            // btnSave
            // 
            this.btnSave.Anchor = System.Windows.Forms.AnchorStyles.Top;
            this.btnSave.BackColor = System.Drawing.Color.FromArgb(235, 255, 255);
            this.btnSave.Location = new System.Drawing.Point(198, 396);
            this.btnSave.Name = "btnSave";
            this.btnSave.Size = new System.Drawing.Size(75, 23);
            this.btnSave.TabIndex = 34;
            this.btnSave.Text = "確定";
            this.btnSave.UseVisualStyleBackColor = false;
            this.btnSave.Click += new System.EventHandler(this.Button_Click);
            // 
            // btnBrowseO
            // 
            this.btnBrowseO.Anchor = System.Windows.Forms.AnchorStyles.Top;
            this.btnBrowseO.BackColor = System.Drawing.Color.FromArgb(235, 255, 255);
            this.btnBrowseO.Location = new System.Drawing.Point(481, 348);
            this.btnBrowseO.Name = "btnBrowseO";
            this.btnBrowseO.Size = new System.Drawing.Size(40, 23);
            this.btnBrowseO.TabIndex = 33;
            this.btnBrowseO.Text = "瀏覽";
            this.btnBrowseO.UseVisualStyleBackColor = false;
            this.btnBrowseO.Click += new System.EventHandler(this.Button_Click);
            // 
            // btnBrowseI
            // 
            this.btnBrowseI.Anchor = System.Windows.Forms.AnchorStyles.Top;
            this.btnBrowseI.BackColor = System.Drawing.Color.FromArgb(235, 255, 255);
            this.btnBrowseI.Location = new System.Drawing.Point(481, 119);
            this.btnBrowseI.Name = "btnBrowseI";
            this.btnBrowseI.Size = new System.Drawing.Size(40, 23);
            this.btnBrowseI.TabIndex = 32;
            this.btnBrowseI.Text = "瀏覽";
            this.btnBrowseI.UseVisualStyleBackColor = false;
            this.btnBrowseI.Click += new System.EventHandler(this.Button_Click);
            // 
            // txtFileNameO
            // 
            this.txtFileNameO.Anchor = System.Windows.Forms.AnchorStyles.Top;
            this.txtFileNameO.ForeColor = System.Drawing.Color.Navy;
            this.txtFileNameO.Location = new System.Drawing.Point(114, 349);
            this.txtFileNameO.Name = "txtFileNameO";
            this.txtFileNameO.Size = new System.Drawing.Size(367, 22);
            this.txtFileNameO.TabIndex = 31;
            // 
            // txtFileNameI
            // 
            this.txtFileNameI.Anchor = System.Windows.Forms.AnchorStyles.Top;
            this.txtFileNameI.ForeColor = System.Drawing.Color.Navy;
            this.txtFileNameI.Location = new System.Drawing.Point(114, 120);
            this.txtFileNameI.Name = "txtFileNameI";
            this.txtFileNameI.Size = new System.Drawing.Size(367, 22);
            this.txtFileNameI.TabIndex = 30;
            // 
            // rbOutput
            // 
            this.rbOutput.Anchor = System.Windows.Forms.AnchorStyles.Top;
            this.rbOutput.AutoSize = true;
            this.rbOutput.ForeColor = System.Drawing.Color.Navy;
            this.rbOutput.Location = new System.Drawing.Point(27, 321);
            this.rbOutput.Name = "rbOutput";
            this.rbOutput.Size = new System.Drawing.Size(59, 16);
            this.rbOutput.TabIndex = 29;
            this.rbOutput.TabStop = true;
            this.rbOutput.Text = "匯出：";
            this.rbOutput.UseVisualStyleBackColor = true;
            this.rbOutput.CheckedChanged += new System.EventHandler(this.rbOutput_CheckedChanged);
            // 
            // rbInput
            // 
            this.rbInput.Anchor = System.Windows.Forms.AnchorStyles.Top;
            this.rbInput.AutoSize = true;
            this.rbInput.ForeColor = System.Drawing.Color.Navy;
            this.rbInput.Location = new System.Drawing.Point(27, 90);
            this.rbInput.Name = "rbInput";
            this.rbInput.Size = new System.Drawing.Size(59, 16);
            this.rbInput.TabIndex = 28;
            this.rbInput.TabStop = true;
            this.rbInput.Text = "匯入：";
            this.rbInput.UseVisualStyleBackColor = true;
            this.rbInput.CheckedChanged += new System.EventHandler(this.rbInput_CheckedChanged);
            // 
            // label1
            // 
            this.label1.Anchor = System.Windows.Forms.AnchorStyles.Top;
            this.label1.Font = new System.Drawing.Font("新細明體", 16F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 136);
            this.label1.ForeColor = System.Drawing.Color.Navy;
            this.label1.Location = new System.Drawing.Point(0, 27);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(554, 22);
            this.label1.TabIndex = 27;
            this.label1.Text = "員工基本資料匯入匯出";
            this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // openFileDialog1
            // 
            this.openFileDialog1.FileName = "openFileDialog1";
            this.openFileDialog1.Title = "請選擇欲匯入的檔案";
            // 
            // folderBrowserDialog1
            // 
            this.folderBrowserDialog1.Description = "請選擇檔案匯出存放資料夾";
            // 
            // label8
            // 
            this.label8.Anchor = System.Windows.Forms.AnchorStyles.Top;
            this.label8.AutoSize = true;
            this.label8.ForeColor = System.Drawing.Color.Navy;
            this.label8.Location = new System.Drawing.Point(43, 240);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(293, 12);
            this.label8.TabIndex = 47;
            this.label8.Text = "選擇檔案位置後，按確定匯出範本檔案，再進行編輯。";
            // 
            // label7
            // 
            this.label7.Anchor = System.Windows.Forms.AnchorStyles.Top;
            this.label7.AutoSize = true;
            this.label7.ForeColor = System.Drawing.Color.Navy;
            this.label7.Location = new System.Drawing.Point(43, 220);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(173, 12);
            this.label7.TabIndex = 46;
            this.label7.Text = "建議您先行使用『匯出』功能；";
            // 
            // label6
            // 
            this.label6.Anchor = System.Windows.Forms.AnchorStyles.Top;
            this.label6.AutoSize = true;
            this.label6.ForeColor = System.Drawing.Color.Navy;
            this.label6.Location = new System.Drawing.Point(43, 200);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(245, 12);
            this.label6.TabIndex = 45;
            this.label6.Text = "匯入檔案的格式錯誤，會導致資料無法匯入。";
            // 
            // label5
            // 
            this.label5.Anchor = System.Windows.Forms.AnchorStyles.Top;
            this.label5.AutoSize = true;
            this.label5.ForeColor = System.Drawing.Color.Navy;
            this.label5.Location = new System.Drawing.Point(43, 180);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(65, 12);
            this.label5.TabIndex = 44;
            this.label5.Text = "匯入說明：";
            // 
            // lbHoldOn2
            // 
            this.lbHoldOn2.Anchor = System.Windows.Forms.AnchorStyles.Top;
            this.lbHoldOn2.AutoSize = true;
            this.lbHoldOn2.Font = new System.Drawing.Font("新細明體", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 136);
            this.lbHoldOn2.ForeColor = System.Drawing.Color.Red;
            this.lbHoldOn2.Location = new System.Drawing.Point(286, 280);
            this.lbHoldOn2.Name = "lbHoldOn2";
            this.lbHoldOn2.Size = new System.Drawing.Size(88, 16);
            this.lbHoldOn2.TabIndex = 67;
            this.lbHoldOn2.Text = "[lbHoldOn2]";
            this.lbHoldOn2.Visible = false;
            // 
            // lbHoldOn1
            // 
            this.lbHoldOn1.Anchor = System.Windows.Forms.AnchorStyles.Top;
            this.lbHoldOn1.AutoSize = true;
            this.lbHoldOn1.Font = new System.Drawing.Font("新細明體", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 136);
            this.lbHoldOn1.ForeColor = System.Drawing.Color.Red;
            this.lbHoldOn1.Location = new System.Drawing.Point(161, 280);
            this.lbHoldOn1.Name = "lbHoldOn1";
            this.lbHoldOn1.Size = new System.Drawing.Size(128, 16);
            this.lbHoldOn1.TabIndex = 66;
            this.lbHoldOn1.Text = "檔案匯入中..........";
            this.lbHoldOn1.Visible = false;
            // 
            // timer1
            // 
            this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
            // 
            // label4
            // 
            this.label4.Anchor = System.Windows.Forms.AnchorStyles.Top;
            this.label4.AutoSize = true;
            this.label4.ForeColor = System.Drawing.Color.Navy;
            this.label4.Location = new System.Drawing.Point(289, 323);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(65, 12);
            this.label4.TabIndex = 68;
            this.label4.Text = "匯出格式：";
            // 
            // cmbExpFormat
            // 
            this.cmbExpFormat.Anchor = System.Windows.Forms.AnchorStyles.Top;
            this.cmbExpFormat.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbExpFormat.ForeColor = System.Drawing.Color.Navy;
            this.cmbExpFormat.FormattingEnabled = true;
            this.cmbExpFormat.Location = new System.Drawing.Point(360, 321);
            this.cmbExpFormat.Name = "cmbExpFormat";
            this.cmbExpFormat.Size = new System.Drawing.Size(121, 20);
            this.cmbExpFormat.TabIndex = 69;
            // 
            // PRSB501
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.FromArgb(251, 255, 255);
            this.ClientSize = new System.Drawing.Size(550, 471);
            this.Controls.Add(this.cmbExpFormat);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.lbHoldOn2);
            this.Controls.Add(this.lbHoldOn1);
            this.Controls.Add(this.label8);
            this.Controls.Add(this.label7);
            this.Controls.Add(this.label6);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.btnExit);
            this.Controls.Add(this.btnSave);
            this.Controls.Add(this.btnBrowseO);
            this.Controls.Add(this.btnBrowseI);
            this.Controls.Add(this.txtFileNameO);
            this.Controls.Add(this.txtFileNameI);
            this.Controls.Add(this.rbOutput);
            this.Controls.Add(this.rbInput);
            this.Controls.Add(this.label1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "PRSB501";
            this.Text = "員工基本資料匯入匯出作業_P501";
            this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
            this.Load += new System.EventHandler(this.PRSB501_Load);
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.PRSB501_FormClosed);
            this.Resize += new System.EventHandler(this.PRSB501_Resize);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
       

        /// <summary>
        /// PRSB501建構子
        /// </summary>
        public PRSB501()
        {
            InitializeComponent();
        }
       
        #region 事件程序

        #region PRSB501_Load
        /// <summary>
        /// PRSB501_Load
        /// </summary>
        private void PRSB501_Load(object sender, System.EventArgs e)
        {
            // Checking rbInput raises rbInput_CheckedChanged, which disables the export controls,
            // so the form opens in import mode.
            rbInput.Checked = true;
            // Button_Click picks the export writer by looking for ".xls" or ".csv" in the selected
            // text, so these item texts must keep those extensions.
            cmbExpFormat.Items.Add("EXCEL檔案(.xls)");
            cmbExpFormat.Items.Add("CSV檔案(.csv)");
            cmbExpFormat.SelectedIndex = 0;
        }
        #endregion

        #region PRSB501_FormClosed
        /// <summary>
        /// PRSB501_FormClosed 
        /// </summary>
        private void PRSB501_FormClosed(object sender, System.Windows.Forms.FormClosedEventArgs e)
        {
            // Clearing the flag lets the menu open this window again; an import still running is
            // stopped by aborting its thread.
            PRSB005.Win501 = false;
            if (thread != null)
            {
                thread.Abort();
            }
        }
        #endregion
       
        #region PRSB501_Resize
        /// <summary>
        /// PRSB501_Resize
        /// </summary>
        private void PRSB501_Resize(object sender, System.EventArgs e)
        {
        }
        #endregion
        
        #region Button_Click
        /// <summary>
        /// Button_Click
        /// </summary>
        private void Button_Click(object sender, System.EventArgs e)
        {
            switch (((System.Windows.Forms.Button)sender).Name)
            {
                case "btnSave":
                    // For an import this returns quickly because the work is on a thread;
                    // timer1_Tick sets the wait cursor again while the worker runs.
                    this.Cursor = Cursors.WaitCursor;
                    if (this.rbInput.Checked)
                    {
                        if (this.btnSaveClickingByInput())
                        {
                            this.btnSaveClickByThread();
                           
                        }
                    }
                    else if (this.rbOutput.Checked)
                    {
                        if (this.btnSaveClickingByOutput())
                        {
                            // Both tests are made; of the two items added in PRSB501_Load, each
                            // one matches exactly one test.
                            if (this.cmbExpFormat.SelectedItem.ToString().IndexOf(".xls") > -1)
                            {
                                this.btnSaveClickByOutput();
                            }
                            if (this.cmbExpFormat.SelectedItem.ToString().IndexOf(".csv") > -1)
                            {
                                this.btnSaveClickByOutput_CSV();
                            }
                        }
                    }
                    this.Cursor = Cursors.Default;
                    break;
                case "btnExit":
                    // Close raises FormClosed, which clears the same flag again and aborts any
                    // import thread.
                    PRSB005.Win501 = false;
                    this.Close();
                    break;
                case "btnBrowseI":
                    openFileDialog1.FileName = "";
                    // Both file types are offered; btnSaveClickByInput chooses the reader from the
                    // extension text in the chosen path.
                    openFileDialog1.Filter = "來源檔案(*.xls)|*.xls|csv檔案(*.csv)|*.csv";
                    if (openFileDialog1.ShowDialog() == DialogResult.OK)
                        this.txtFileNameI.Text = openFileDialog1.FileName;
                    break;
                case "btnBrowseO":
                    if (folderBrowserDialog1.ShowDialog() == DialogResult.OK)
                        this.txtFileNameO.Text = folderBrowserDialog1.SelectedPath;
                    break;
            }
        }
        #endregion
        
        #region btnSaveClickByThread
        /// <summary>
        /// btnSaveClickByThread
        /// </summary>
        private void btnSaveClickByThread()
        {
            // The text box is read here, on the form's thread, into IMPORTFILE, because the worker
            // must not read controls.
            thread = new System.Threading.Thread(new ThreadStart(btnSaveClickByInput));
            this.Cursor = Cursors.WaitCursor;
            IMPORTFILE = this.txtFileNameI.Text;
            // Set before the start, so that a tick before the worker runs does not find the
            // import finished.
            ISRUNNING = true;
            thread.Start();
            // The timer starts after the worker; the Save, export and browse controls stay enabled
            // until its first tick disables them, about 100 ms later at the Windows Forms default
            // interval.
            timer1.Enabled = true;
            this.Cursor = Cursors.Default;
        }
        #endregion
    
        #region btnSaveClickingByInput
        /// <summary>
        /// btnSaveClickingByInput
        /// </summary>
        private bool btnSaveClickingByInput()
        {
            string alert = "" ;
            string separator = "";
            object ctrlFirst = null;
            // separator goes between messages, empty before the first one. ctrlFirst keeps
            // the first failing control so it gets the focus.
            if (this.txtFileNameI.Text == "") { alert += separator + "檔案位置不可為空白"; separator = "\n"; if(ctrlFirst==null){ctrlFirst=this.txtFileNameI;} }
            
            // The only check is an empty path; on failure the message is shown, the text box gets
            // the focus, and false stops btnSave from starting the worker.
            if (alert != "") { 
                PRSB_LIB.ShowMessage(alert); 
                PRSB_LIB.SetFocus(ctrlFirst); 
                return false; 
            }
            
            return true;
        }
        #endregion
      
        #region btnSaveClickingByOutput
        /// <summary>
        /// btnSaveClickingByOutput
        /// </summary>
        private bool btnSaveClickingByOutput()
        {
            string alert = "";
            string separator = "";
            object ctrlFirst = null;
            // Same pattern as the import check with a single test, so the alert holds at most one
            // message.
            if (this.txtFileNameO.Text == "") { alert += separator + "檔案位置不可為空白"; separator = "\n"; if(ctrlFirst==null){ctrlFirst=this.txtFileNameO;} }
            
            if (alert != "")
            {
                PRSB_LIB.ShowMessage(alert);
                PRSB_LIB.SetFocus(ctrlFirst);
                return false;
            }
            
            return true;
        }
        #endregion
       
        #region btnSaveClickByInput
        /// <summary>
        /// btnSaveClickByInput
        /// </summary>
        private void btnSaveClickByInput()
        {
            try
            {
                // Runs on the worker thread started by btnSaveClickByThread and touches no
                // control: it reads IMPORTFILE and shows its dialogs on the form's thread through
                // Invoke. timer1_Tick polls ISRUNNING to know when to restore the controls, and the
                // finally block clears it even after an early return or an exception.
                ISRUNNING = true;
                DataTable MainTable = new DataTable();
                // The reader is chosen by substring: "a.xls" goes to ReadFile and "a.csv" to
                // ReadFile_CSV; a path matching neither keeps the empty table.
                if (IMPORTFILE.IndexOf(".xls") > -1)
                {
                    MainTable = ReadFile(IMPORTFILE);
                }
                if (IMPORTFILE.IndexOf(".csv") > -1)
                {
                    MainTable = ReadFile_CSV(IMPORTFILE);
                }
                // ReadFile returns null after showing its own error; the import then ends without
                // a summary, and finally still clears ISRUNNING.
                if (MainTable == null) { return; }
                ArrayList ErrFormatList = new ArrayList();
                ArrayList ErrInsertList = new ArrayList();
                int iSuccess = 0;
                
                // RestoreData returns false only when the user cancels the delete prompt, in which
                // case no summary is shown.
                if (RestoreData(MainTable, ErrFormatList, ErrInsertList, ref iSuccess))
                {
                    string message = "本次成功 " + iSuccess.ToString() + " 筆";

                    // Example: 10 rows, 2 failing the account check and 1 failing its insert, give
                    // "本次成功 7 筆，失敗 3 筆。" followed by both lists of employee numbers.
                    if (ErrFormatList.Count + ErrInsertList.Count != 0)
                    {
                        // This count covers account-check failures and failed inserts, whose
                        // numbers are listed below.
                        message += "，失敗 " + (ErrFormatList.Count + ErrInsertList.Count).ToString() + " 筆。";
                    }
                    
                    if (ErrFormatList.Count != 0)
                    {
                        message += "\n\n立帳局號或存簿帳號檢核錯誤的員工編號：";
                        string values = "";
                        // values starts empty and becomes "、" after the first number, so numbers
                        // are joined the same way as the insert list below.
                        for (int i = 0; i < ErrFormatList.Count; i++)
                        {
                            message += values + ErrFormatList[i];
                            values = "、";
                        }
                    }
                    if (ErrInsertList.Count != 0)
                    {
                        message += "\n\n新增失敗的員工編號：" + String.Join("、", ErrInsertList.ToArray());
                    }
                    // Invoke blocks the worker until the message box is dismissed.
                    this.Invoke(new MethodInvoker(delegate { PRSB_LIB.ShowMessage(message); }));
                }
               
            }
            catch (System.Threading.ThreadAbortException)
            {
            }
            catch (Exception err)
            {
                // A ThreadAbortException from closing the form is caught above with no message;
                // any other error is shown on the form's thread.
                this.Invoke(new MethodInvoker(delegate { PRSB_LIB.ShowMessage(err.Message); }));
            }
            finally{ ISRUNNING = false; }
        }
        #endregion
     
        #region btnSaveClickByOutput
        /// <summary>
        /// btnSaveClickByOutput
        /// </summary>
        private void btnSaveClickByOutput()
        {
            try
            {
                string filedate = PRSB_LIB.GetSystemDateTime(SystemDateTimeType.ChineseDate);
                // The file name carries the current date, so a second export on the same day
                // targets the same file and asks before replacing it.
                string strFileName = PRSB_LIB.AddSlash(this.txtFileNameO.Text) + "EMPLOYEE_" + filedate + ".xls";
                
                if (System.IO.File.Exists(strFileName))
                {
                    // Declining leaves the existing file untouched.
                    if(!PRSB_LIB.ConfirmMessage(MessageBySystem.FileExist)){return;}
                }
                // The old file is removed and the .xls template under the startup folder's Tmp
                // directory is copied in its place; WriteFile then fills this copy.
                System.IO.File.Delete(strFileName);
                System.IO.File.Copy(Application.StartupPath + @"\Tmp\EMPLOYEE_Tmp.xls", strFileName, true);
                DataTable MainTable = GetEmployeeInfo();
                
                // The completion message appears only when WriteFile returns true; on failure
                // WriteFile has already shown the error.
                if (WriteFile(MainTable, strFileName))
                {
                    this.btnSaveClickedByOutput();
                }
            }
            catch (Exception err)
            {
                PRSB_LIB.ShowMessage(err.Message);
            }
        }
        #endregion

        #region btnSaveClickByOutput_CSV
        /// <summary>
        /// btnSaveClickByOutput_CSV
        /// </summary>
        private void btnSaveClickByOutput_CSV()
        {
            try
            {
                string filedate = PRSB_LIB.GetSystemDateTime(SystemDateTimeType.ChineseDate);
                // Same flow as the .xls export, but with the .csv template and the text writer.
                string strFileName = PRSB_LIB.AddSlash(this.txtFileNameO.Text) + "EMPLOYEE_" + filedate + ".csv";

                if (System.IO.File.Exists(strFileName))
                {
                    if (!PRSB_LIB.ConfirmMessage(MessageBySystem.FileExist)) { return; }
                }
                System.IO.File.Delete(strFileName);
                System.IO.File.Copy(Application.StartupPath + @"\Tmp\EMPLOYEE_Tmp.csv", strFileName, true);

                DataTable MainTable = GetEmployeeInfo();

                // WriteFile_CSV returns true for every table it writes, so any failure reaches the
                // catch below as an exception.
                if (WriteFile_CSV(MainTable, strFileName))
                {
                    this.btnSaveClickedByOutput();
                }
            }
            catch (Exception err)
            {
                PRSB_LIB.ShowMessage(err.Message);
            }
        }
        #endregion

        #region btnSaveClickedByOutput
        /// <summary>
        /// 按下儲存按鈕（輸出）
        /// </summary>
        private void btnSaveClickedByOutput()
        {
            PRSB_LIB.ShowMessage("檔案匯出完成");
        }
        #endregion
       
        #region rbOutput_CheckedChanged
        /// <summary>
        /// rbOutput_CheckedChanged
        /// </summary>
        private void rbOutput_CheckedChanged(object sender, System.EventArgs e)
        {
            this.txtFileNameI.Enabled = false;
            this.btnBrowseI.Enabled = false;

            this.txtFileNameO.Enabled = true;
            this.btnBrowseO.Enabled = true;
            this.cmbExpFormat.Enabled = true;
          }
        #endregion
       
        #region rbInput_CheckedChanged
        private void rbInput_CheckedChanged(object sender, System.EventArgs e)
        {
            this.txtFileNameI.Enabled = true;
            this.btnBrowseI.Enabled = true;

            this.txtFileNameO.Enabled = false;
            this.btnBrowseO.Enabled = false;
            this.cmbExpFormat.Enabled = false;
        }
        #endregion

        #endregion
    
        #region Custom Method

        #region GetEmployeeInfo
        /// <summary>
        /// GetEmployeeInfo
        /// </summary>
        private DataTable GetEmployeeInfo()
        {
            // Column order matters: WriteFile reads these columns by name, while WriteFile_CSV
            // writes them by position.
            string sqlStr = "SELECT EMPNO, EMPNAME, IDNO, TELNO, ACCTOFF, ACCTNO, ADDRESS, QUITDAY FROM [EMPLOYEE] ORDER BY EMPNO";
            
            DataTable ReturnValue = new DataTable();
            PELDERIX.Library.DataAccess.DataAccessBase objDataAccessBase = new PELDERIX.Library.DataAccess.DataAccessBase();
            ReturnValue = objDataAccessBase.RunSQL(sqlStr, "Table1", "default");
            return ReturnValue;
        }
        #endregion

        #region WriteFile
        /// <summary>
        /// WriteFile
        /// </summary>
        private bool WriteFile(DataTable MainTable, string strFileName)
        {
            string strConn = "System.Data.OleDb";
            // HDR=NO makes the provider treat the sheet's first row as data rather than column
            // names.
            string strCommdText = String.Format(PRSB_LIB.GetConnExcel(), strFileName, "HDR=NO");
            DataAccessBase da = new DataAccessBase(strConn, strCommdText);
            string SQLStr;
            System.Data.OleDb.OleDbParameter[] argu;
            // Each row is passed with false; the closing call below passes true with no statement,
            // and ErrorMsg is checked only after it.
            for (int i = 0; i < MainTable.Rows.Count; i++)
            {
 
                SQLStr = "INSERT INTO EmployeeData VALUES (@EMPNO, @EMPNAME, @IDNO, @TELNO, @ACCTOFF, @ACCTNO, @ADDRESS, @QUITDAY)";
               
                argu = new System.Data.OleDb.OleDbParameter[] {new System.Data.OleDb.OleDbParameter("@EMPNO", PRSB_LIB.GetStringValue(MainTable.Rows[i]["EMPNO"]))
                                                                ,new System.Data.OleDb.OleDbParameter("@EMPNAME", PRSB_LIB.GetStringValue(MainTable.Rows[i]["EMPNAME"]))
                                                                ,new System.Data.OleDb.OleDbParameter("@IDNO", PRSB_LIB.GetStringValue(MainTable.Rows[i]["IDNO"]))
                                                                ,new System.Data.OleDb.OleDbParameter("@TELNO", PRSB_LIB.ReplacePhoneFormat(PRSB_LIB.GetStringValue(MainTable.Rows[i]["TELNO"])))
                                                                ,new System.Data.OleDb.OleDbParameter("@ACCTOFF", PRSB_LIB.GetStringValue(MainTable.Rows[i]["ACCTOFF"]))
                                                                ,new System.Data.OleDb.OleDbParameter("@ACCTNO", PRSB_LIB.GetStringValue(MainTable.Rows[i]["ACCTNO"]))
                                                                ,new System.Data.OleDb.OleDbParameter("@ADDRESS", PRSB_LIB.GetStringValue(MainTable.Rows[i]["ADDRESS"]))
                                                                ,new System.Data.OleDb.OleDbParameter("@QUITDAY", PRSB_LIB.GetStringValue(MainTable.Rows[i]["QUITDAY"]))
                                                              };
                da.Transaction(SQLStr, argu, false, "");
            }
            da.Transaction(null, null, true, "");

            if (da.ErrorMsg != "")
            {
                PRSB_LIB.ShowMessage(da.ErrorMsg);
                return false;
            }
            return true;
        }
        #endregion

        #region WriteFile_CSV
        /// <summary>
        /// WriteFile_CSV
        /// </summary>
        private bool WriteFile_CSV(DataTable MainTable, string strFileName)
        {
            // With no employees, the template copy is left exactly as it was copied.
            if (MainTable.Rows.Count == 0) { return true; }
            string[] csvlines = System.IO.File.ReadAllLines(strFileName, Encoding.Default);
            int idxLine = 0;
            // Finds the first line containing the heading "員工編號" and sets idxLine to the line
            // after it; if no line has it, idxLine ends at the line count and the whole template
            // is kept.
            for (idxLine = 0; idxLine < csvlines.Length; idxLine++)
            {
                if (csvlines[idxLine].IndexOf("員工編號") > -1)
                {
                    idxLine++;
                    break;
                }                
            }
            List<string> lstCSVLines = new List<string>();
            // Keeps the template lines up to the heading, e.g. template lines [title, heading,
            // sample] give idxLine = 2, so title and heading stay and the sample line is dropped.
            for (int i = 0; i < csvlines.Length; i++)
            {
                if(i == idxLine )
                {
                    break;
                }
                lstCSVLines.Add(csvlines[i].ToString());
            }

            foreach (DataRow dr in MainTable.Rows)
            {
                // One field per selected column, in the order of the SELECT.
                string[] arrValues = new string[MainTable.Columns.Count];
                for (int j = 0; j < MainTable.Columns.Count; j++)
                {
                    arrValues[j] = PRSB_LIB.GetStringValue(dr[j]);
                    // A value holding a comma or a quote stays one field.
                    arrValues[j] = PRSB_LIB.SetCsvValue(arrValues[j]);
                }
                // Values are joined with commas. Their order follows the SELECT in
                // GetEmployeeInfo, which matches the column order ReadFile_CSV assigns on import.
                string addline = string.Join(",",arrValues);
                lstCSVLines.Add(addline);
            }
            // The whole file is rewritten as UTF-8, replacing the template copy.
            System.IO.File.WriteAllLines(strFileName, lstCSVLines.ToArray(),Encoding.UTF8);

            return true;
        }
        #endregion

        #region ReadFile
        /// <summary>
        /// ReadFile
        /// </summary>
        private DataTable ReadFile(string strFileName)
        {
            string strProvider = "System.Data.OleDb";
            // HDR=Yes takes the sheet's first row as column names, and IMEX=1 reads mixed-type
            // columns as text; unnamed heading cells get the provider's names F2 to F8.
            string strConnectString = String.Format(PRSB_LIB.GetConnExcel(), strFileName, "HDR=Yes;IMEX=1");
            DataAccessBase da = new DataAccessBase(strProvider, strConnectString);
           
            // The WHERE clause drops rows whose first cell is empty.
            string SQLStr = "SELECT [員工基本資料],[F2],[F3],[F4],[F5],[F6],[F7],[F8] FROM [EmployeeData$] where [員工基本資料] <> ''";

            DataTable ReturnValue = da.RunSQL(SQLStr, "Table1", "");
            if (da.ErrorMsg != "")
            {
                // ReadFile runs on the import's worker thread.
                this.Invoke(new MethodInvoker(delegate { PRSB_LIB.ShowMessage(da.ErrorMsg); }));
                return null;
            }
            // The first remaining row holds the field labels and is removed; the columns are
            // renamed to the names RestoreData reads.
            if (ReturnValue.Columns[0].ColumnName == "員工基本資料")
            {
                ReturnValue.Rows.RemoveAt(0);
                ReturnValue.Columns[0].ColumnName = "員工編號";
                ReturnValue.Columns[1].ColumnName = "姓名";
                ReturnValue.Columns[2].ColumnName = "身分證字號";
                ReturnValue.Columns[3].ColumnName = "連絡電話";
                ReturnValue.Columns[4].ColumnName = "立帳局號";
                ReturnValue.Columns[5].ColumnName = "存簿帳號";
                ReturnValue.Columns[6].ColumnName = "戶籍地址";
                ReturnValue.Columns[7].ColumnName = "離職日期";

            }

            return ReturnValue;
        }
        #endregion

        #region ReadFile_CSV
        /// <summary>
        /// ReadFile_CSV
        /// </summary>
        private DataTable ReadFile_CSV(string strFileName)
        {
            DataTable dt = new DataTable();
            // Read with the system default code page.
            using (System.IO.StreamReader sr = new System.IO.StreamReader(strFileName, System.Text.Encoding.Default))
            {
                string line = string.Empty;
                while ((line = sr.ReadLine()) != null)
                {
                    // Split on the commas outside double quotes, so a quoted value keeps its
                    // commas. A line must not have more fields than the heading line.
                    string[] arr = PRSB_LIB.GetCsvValues(line);
                    
                    // Skips the title line, whose first field is the sheet title.
                    if (arr[0].Trim().Equals("員工基本資料"))
                    {
                        continue;
                    }
                    
                    // The first kept line, the heading, creates one column per field, named "0",
                    // "1" and so on, and is itself added as row 0.
                    if ((dt.Rows.Count ==0 ))
                    {
                        for (int i = 0; i < arr.Length; i++)
                        {
                            string strColumn = i.ToString();
                            DataColumn dc = new DataColumn(strColumn);
                            dt.Columns.Add(dc);
                        }
                    }

                    DataRow dr = dt.NewRow();
                    for (int i = 0; i < arr.Length; i++)
                    {
                        // A line with fewer fields than columns leaves the remaining cells DBNull.
                        dr[i] = arr[i].ToString();
                    }
                    dt.Rows.Add(dr);  
                }
                if (dt != null)
                {
                    // Example: lines [title, heading, E001 row] end as one row, E001, after the
                    // title is skipped and the heading row is removed here; renaming needs at
                    // least 8 columns, and the names match ReadFile so both formats reach
                    // RestoreData alike.
                    dt.Rows.RemoveAt(0);
                    dt.Columns[0].ColumnName = "員工編號";
                    dt.Columns[1].ColumnName = "姓名";
                    dt.Columns[2].ColumnName = "身分證字號";
                    dt.Columns[3].ColumnName = "連絡電話";
                    dt.Columns[4].ColumnName = "立帳局號";
                    dt.Columns[5].ColumnName = "存簿帳號";
                    dt.Columns[6].ColumnName = "戶籍地址";
                    dt.Columns[7].ColumnName = "離職日期";
                }
            }
            return dt;
        }
        #endregion

        #region RestoreData
        /// <summary>
        /// RestoreData
        /// </summary>
        /// <param name="MainTable">資料來源</param>
        private bool RestoreData(DataTable MainTable, ArrayList ErrFormatList, ArrayList ErrInsertList, ref int iSuccess)
        {
            // Set for timer1_Tick's progress display.
            TOTAL_COUNT = MainTable.Rows.Count;
            PELDERIX.Library.DataAccess.DataAccessBase objDAL = new PELDERIX.Library.DataAccess.DataAccessBase();
            string sqlStr;
            object Employee_Exist;
            sqlStr = @"SELECT COUNT(EMPNO) FROM [EMPLOYEE]";
            objDAL.RunSQL(sqlStr, "default", out Employee_Exist);

            bool bDeleteOld = false;
            // A count of 0 converts to false, so an empty table skips the prompt.
            if (Convert.ToBoolean(Employee_Exist))
            {
                // The prompt runs on the form's thread through Invoke while the worker waits. Yes
                // deletes every employee first; No keeps the table and replaces each imported
                // employee one by one; Cancel returns false with nothing changed.
                DialogResult msgResult = (DialogResult)this.Invoke(new Func<DialogResult>(delegate { return PRSB_LIB.ConfirmMessageYesNoCancel("是否全數刪除現有員工資料，重新匯入?\n\n注意：全數刪除員工資料前，請先執行檔案備份。"); }));

                if (msgResult == DialogResult.Yes)
                {
                    objDAL.RunSQL("DELETE FROM [EMPLOYEE]");
                }
                else if (msgResult == DialogResult.No)
                {
                    bDeleteOld = true;
                }
                else
                {
                    return false;
                }
            }

            
            
            for (int i = 0; i < MainTable.Rows.Count; i++)
            {
                COUNTER = i + 1;
                // A new data access object per row, so ErrorMsg below reflects only this row.
                PELDERIX.Library.DataAccess.DataAccessBase objDataAccessBase = new PELDERIX.Library.DataAccess.DataAccessBase();
                // Employee number is cut to 10 characters before it serves as the key for the
                // delete, the insert and the error lists.
                string EMPNO = this.SubstringLen(PRSB_LIB.GetStringValue(MainTable.Rows[i]["員工編號"]), 10);
                // Dashes are removed before the check, e.g. "0001-234" becomes "0001234"; a row
                // failing either check is skipped before any delete, so under No an existing
                // employee with that number stays.
                string ACCTOFF = PRSB_LIB.GetStringValue(MainTable.Rows[i]["立帳局號"]).Replace("-", "");
                string ACCTNO = PRSB_LIB.GetStringValue(MainTable.Rows[i]["存簿帳號"]).Replace("-", "");
                if (!PRSB_LIB.CheckAcctNo(ACCTOFF))
                {
                    ErrFormatList.Add(EMPNO);
                    continue;
                }
                if (!PRSB_LIB.CheckAcctNo(ACCTNO))
                {
                    ErrFormatList.Add(EMPNO);
                    continue;
                }

                //未全數刪除時 先清空該員工
                if (bDeleteOld)
                {
                    sqlStr = "DELETE FROM [EMPLOYEE] WHERE EMPNO=@EMPNO";
                    System.Data.OleDb.OleDbParameter[] Argument2 = { new System.Data.OleDb.OleDbParameter("@EMPNO", EMPNO) };
                    // The delete is passed with false and the insert below with true on the same
                    // object, pairing them for this employee.
                    objDataAccessBase.Transaction(sqlStr, Argument2, false, "");
                }

                //新增
                sqlStr = "INSERT INTO [EMPLOYEE] (EMPNO, EMPNAME, IDNO, ACCTOFF, ACCTNO, SALARY, ADDRESS, TELNO, QUITDAY, TAX, OTHERS, NETPAY) VALUES (@EMPNO, @EMPNAME, @IDNO, @ACCTOFF, @ACCTNO, @SALARY, @ADDRESS, @TELNO, @QUITDAY, @TAX, @OTHERS, @NETPAY)";

               
                // Salary, tax, other deductions and net pay start at "0" for every imported
                // employee; text fields are cut to the lengths shown.
                System.Data.OleDb.OleDbParameter[] Argument = { new System.Data.OleDb.OleDbParameter("@EMPNO", EMPNO)
                                    , new System.Data.OleDb.OleDbParameter("@EMPNAME", SubstringLen(PRSB_LIB.GetStringValue(MainTable.Rows[i]["姓名"]), 12))
                                    , new System.Data.OleDb.OleDbParameter("@IDNO", SubstringLen(PRSB_LIB.GetStringValue(MainTable.Rows[i]["身分證字號"]), 10))
                                    , new System.Data.OleDb.OleDbParameter("@ACCTOFF", ACCTOFF)
                                    , new System.Data.OleDb.OleDbParameter("@ACCTNO", ACCTNO)
                                    , new System.Data.OleDb.OleDbParameter("@SALARY", "0")
                                    , new System.Data.OleDb.OleDbParameter("@ADDRESS", SubstringLen(PRSB_LIB.GetStringValue(MainTable.Rows[i]["戶籍地址"]), 60))
                                    , new System.Data.OleDb.OleDbParameter("@TELNO", SubstringLen(PRSB_LIB.GetStringValue(MainTable.Rows[i]["連絡電話"]), 13))
                                    , new System.Data.OleDb.OleDbParameter("@QUITDAY", SubstringLen(PRSB_LIB.GetStringValue(MainTable.Rows[i]["離職日期"]), 7))
                                    , new System.Data.OleDb.OleDbParameter("@TAX", "0")
                                    , new System.Data.OleDb.OleDbParameter("@OTHERS", "0")
                                    , new System.Data.OleDb.OleDbParameter("@NETPAY", "0")
                                    };
               
                
                
                objDataAccessBase.Transaction(sqlStr, Argument, true, "");
                // A failed insert, such as a second row with the same employee number, is listed
                // as failed in the summary; its error is also written to the console.
                if (objDataAccessBase.ErrorMsg == "") 
                {
                    iSuccess = iSuccess + 1; 
                }
                else
                {
                    ErrInsertList.Add(EMPNO);
                    Console.WriteLine("{0}==={1}", EMPNO, objDataAccessBase.ErrorMsg);
                }

                
               
            }
            // Returns true even when rows failed; the failures are reported through the two lists
            // and iSuccess.
            return true;
        }
        #endregion
        
        #region DataToTransform
        /// <summary>
        /// SubstringLen
        /// </summary>
        private string SubstringLen(string val, int len)
        {
            // Example: ("ABCDEFGHIJKL", 10) returns "ABCDEFGHIJ"; a value of 10 characters or
            // fewer is returned unchanged.
            if (val.Length <= len)
            {
                return val;
            }
            else
            {
                return val.Substring(0,len);
            }
        }
        #endregion

        #region timer1_Tick
        /// <summary>
        /// timer1_Tick
        /// </summary>
        private void timer1_Tick(object sender, EventArgs e)
        {
            lbHoldOn1.Visible = true;
            // The count label appears only once RestoreData has started its first row.
            if (COUNTER > 0) { lbHoldOn2.Visible = true; }
            lbHoldOn2.Text = COUNTER.ToString() + " / " + TOTAL_COUNT.ToString();
            // Once the worker has cleared ISRUNNING, the controls are restored, the timer stops
            // and the counters reset for the next import.
            if(ISRUNNING == false) 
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
                this.Cursor = Cursors.Default;
            }
            else
            {
                // Repeated on each tick while the import runs, so Save, export mode and browse
                // stay unavailable.
                btnSave.Enabled = false;
                rbOutput.Enabled = false;
                btnBrowseI.Enabled = false;
                this.Cursor = Cursors.WaitCursor;
            }
            
        }
        #endregion
    
        #endregion

        
    }
    
}
