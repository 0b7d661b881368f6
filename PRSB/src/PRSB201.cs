/*
 * A Windows Forms dialog that creates monthly salary-transfer rows in the MONTHPAY table for a
 * chosen transfer day. The selected tab picks one of three modes: every current employee, an
 * inclusive range of employee numbers, or one employee found by number or by ID number. Save first
 * runs a Creating* method that validates and confirms, then the matching Create* method. That
 * method asks for the income year-month, finds the previous transfer day, builds rows from
 * EMPLOYEE with amounts carried from that day (or typed in, for the single mode) and writes them
 * through InsertMonthPayProcess. Each database step uses its own new DataAccessBase, and closing
 * the form clears the parent PRSB005's static Win201 flag.
 */
using System;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using System.Data.OleDb;
using PRSB.Library;
using System.IO;
using System.Collections.Specialized;
using PELDERIX.Library.DataAccess;

namespace PRSB
{
	/// <summary>
	/// PRSB201 的摘要描述。
	/// </summary>
	public class PRSB201 : System.Windows.Forms.Form
	{
		/// <summary>
		/// Set only by the constructor that takes PRSB005; the parameterless constructor leaves it
		/// null, and CreatedBySave calls into it.
		/// </summary>
		private PRSB005 parent;
        private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Button btnExit;
		private System.Windows.Forms.Button btnSave;
		private System.Windows.Forms.TabControl tabControl1;
		private System.Windows.Forms.TabPage tabPage1;
		private System.Windows.Forms.MonthCalendar monthCalendarByBatch;
		private System.Windows.Forms.TabPage tabPage2;
		/// <summary>
		/// Tab to open on load. It is 0 (the batch tab) unless the caller sets
		/// TabControlSelectedIndex before the form loads, since PRSB201_Load reads it once.
		/// </summary>
		private int selectedIndex=0;
		private System.Windows.Forms.ComboBox cmbEmpNoEnd;
		private System.Windows.Forms.MonthCalendar monthCalendarByMulti;
		private System.Windows.Forms.ComboBox cmbEmpNoStart;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.Label label6;
		private System.Windows.Forms.TabPage tabPage3;
		private System.Windows.Forms.TextBox txtOthers;
		private System.Windows.Forms.TextBox txtTax;
		private System.Windows.Forms.TextBox txtNetPay;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.MonthCalendar monthCalendarBySingle;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.ComboBox cmbEmpId;
		public int TabControlSelectedIndex
		{
			get { return this.selectedIndex; }
			set { this.selectedIndex = value; }
		}

        private ComboBox cmbEmpName;
        private Label label8;
        private ComboBox cmbEmpIdNo;
        private RadioButton rbEmpId;
        private RadioButton rbEmpIdNo;
        private Label label1;


		public PRSB201()
		{
			InitializeComponent();
		}

		public PRSB201(PRSB005 caller)
		{
			parent = caller;
			//
			// Windows Form 設計工具支援的必要項
			//
			InitializeComponent();
		}

		/// <summary>
		/// 清除任何使用中的資源。
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form 設計工具產生的程式碼
		/// <summary>
		/// Designer layout: three tabs, each with its own calendar; both buttons share
		/// Button_Click; cmbEmpName and label8 start hidden and rbEmpId starts checked.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PRSB201));
			this.btnExit = new System.Windows.Forms.Button();
			this.btnSave = new System.Windows.Forms.Button();
			this.tabControl1 = new System.Windows.Forms.TabControl();
			this.tabPage1 = new System.Windows.Forms.TabPage();
			this.monthCalendarByBatch = new System.Windows.Forms.MonthCalendar();
			this.tabPage2 = new System.Windows.Forms.TabPage();
			this.cmbEmpNoEnd = new System.Windows.Forms.ComboBox();
			this.monthCalendarByMulti = new System.Windows.Forms.MonthCalendar();
			this.cmbEmpNoStart = new System.Windows.Forms.ComboBox();
			this.label5 = new System.Windows.Forms.Label();
			this.label6 = new System.Windows.Forms.Label();
			this.tabPage3 = new System.Windows.Forms.TabPage();
			this.label1 = new System.Windows.Forms.Label();
			this.rbEmpIdNo = new System.Windows.Forms.RadioButton();
			this.rbEmpId = new System.Windows.Forms.RadioButton();
			this.cmbEmpId = new System.Windows.Forms.ComboBox();
			this.cmbEmpName = new System.Windows.Forms.ComboBox();
			this.label8 = new System.Windows.Forms.Label();
			this.cmbEmpIdNo = new System.Windows.Forms.ComboBox();
			this.txtOthers = new System.Windows.Forms.TextBox();
			this.txtTax = new System.Windows.Forms.TextBox();
			this.txtNetPay = new System.Windows.Forms.TextBox();
			this.label4 = new System.Windows.Forms.Label();
			this.monthCalendarBySingle = new System.Windows.Forms.MonthCalendar();
			this.label3 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.tabControl1.SuspendLayout();
			this.tabPage1.SuspendLayout();
			this.tabPage2.SuspendLayout();
			this.tabPage3.SuspendLayout();
			this.SuspendLayout();
			// 
			// btnExit
			// 
			this.btnExit.Anchor = System.Windows.Forms.AnchorStyles.Top;
			this.btnExit.BackColor = System.Drawing.Color.FromArgb(235, 255, 255);
			this.btnExit.Location = new System.Drawing.Point(231, 408);
			this.btnExit.Name = "btnExit";
			this.btnExit.Size = new System.Drawing.Size(75, 23);
			this.btnExit.TabIndex = 5;
			this.btnExit.Text = "離開";
			this.btnExit.UseVisualStyleBackColor = false;
			this.btnExit.Click += new System.EventHandler(this.Button_Click);
			// 
			// btnSave
			// 
			this.btnSave.Anchor = System.Windows.Forms.AnchorStyles.Top;
			this.btnSave.BackColor = System.Drawing.Color.FromArgb(235, 255, 255);
			this.btnSave.Location = new System.Drawing.Point(150, 408);
			this.btnSave.Name = "btnSave";
			this.btnSave.Size = new System.Drawing.Size(75, 23);
			this.btnSave.TabIndex = 4;
			this.btnSave.Text = "確定";
			this.btnSave.UseVisualStyleBackColor = false;
			this.btnSave.Click += new System.EventHandler(this.Button_Click);
			// 
			// tabControl1
			// 
			this.tabControl1.Anchor = System.Windows.Forms.AnchorStyles.Top;
			this.tabControl1.Controls.Add(this.tabPage1);
			this.tabControl1.Controls.Add(this.tabPage2);
			this.tabControl1.Controls.Add(this.tabPage3);
			this.tabControl1.Location = new System.Drawing.Point(12, 14);
			this.tabControl1.Name = "tabControl1";
			this.tabControl1.SelectedIndex = 0;
			this.tabControl1.Size = new System.Drawing.Size(432, 388);
			this.tabControl1.TabIndex = 3;
			// 
			// tabPage1
			// 
			this.tabPage1.BackColor = System.Drawing.Color.FromArgb(251, 255, 255);
			this.tabPage1.Controls.Add(this.monthCalendarByBatch);
			this.tabPage1.Location = new System.Drawing.Point(4, 21);
			this.tabPage1.Name = "tabPage1";
			this.tabPage1.Padding = new System.Windows.Forms.Padding(3);
			this.tabPage1.Size = new System.Drawing.Size(424, 363);
			this.tabPage1.TabIndex = 0;
			this.tabPage1.Text = "整批新建";
			// 
			// monthCalendarByBatch
			// 
			this.monthCalendarByBatch.Anchor = System.Windows.Forms.AnchorStyles.Top;
			this.monthCalendarByBatch.Location = new System.Drawing.Point(78, 9);
			this.monthCalendarByBatch.Name = "monthCalendarByBatch";
			this.monthCalendarByBatch.TabIndex = 4;
			// 
			// tabPage2
			// 
			this.tabPage2.BackColor = System.Drawing.Color.FromArgb(251, 255, 255);
			this.tabPage2.Controls.Add(this.cmbEmpNoEnd);
			this.tabPage2.Controls.Add(this.monthCalendarByMulti);
			this.tabPage2.Controls.Add(this.cmbEmpNoStart);
			this.tabPage2.Controls.Add(this.label5);
			this.tabPage2.Controls.Add(this.label6);
			this.tabPage2.Location = new System.Drawing.Point(4, 21);
			this.tabPage2.Name = "tabPage2";
			this.tabPage2.Padding = new System.Windows.Forms.Padding(3);
			this.tabPage2.Size = new System.Drawing.Size(424, 363);
			this.tabPage2.TabIndex = 1;
			this.tabPage2.Text = "多筆增加";
			// 
			// cmbEmpNoEnd
			// 
			this.cmbEmpNoEnd.Anchor = System.Windows.Forms.AnchorStyles.Top;
			this.cmbEmpNoEnd.ForeColor = System.Drawing.Color.Navy;
			this.cmbEmpNoEnd.FormattingEnabled = true;
			this.cmbEmpNoEnd.ImeMode = System.Windows.Forms.ImeMode.Disable;
			this.cmbEmpNoEnd.Location = new System.Drawing.Point(196, 225);
			this.cmbEmpNoEnd.Name = "cmbEmpNoEnd";
			this.cmbEmpNoEnd.Size = new System.Drawing.Size(120, 20);
			this.cmbEmpNoEnd.TabIndex = 7;
			this.cmbEmpNoEnd.Leave += new System.EventHandler(this.cmbEmpNoEnd_Leave);
			// 
			// monthCalendarByMulti
			// 
			this.monthCalendarByMulti.Anchor = System.Windows.Forms.AnchorStyles.Top;
			this.monthCalendarByMulti.Location = new System.Drawing.Point(78, 9);
			this.monthCalendarByMulti.Name = "monthCalendarByMulti";
			this.monthCalendarByMulti.TabIndex = 5;
			// 
			// cmbEmpNoStart
			// 
			this.cmbEmpNoStart.Anchor = System.Windows.Forms.AnchorStyles.Top;
			this.cmbEmpNoStart.ForeColor = System.Drawing.Color.Navy;
			this.cmbEmpNoStart.FormattingEnabled = true;
			this.cmbEmpNoStart.ImeMode = System.Windows.Forms.ImeMode.Disable;
			this.cmbEmpNoStart.Location = new System.Drawing.Point(196, 197);
			this.cmbEmpNoStart.Name = "cmbEmpNoStart";
			this.cmbEmpNoStart.Size = new System.Drawing.Size(120, 20);
			this.cmbEmpNoStart.TabIndex = 6;
			this.cmbEmpNoStart.SelectedIndexChanged += new System.EventHandler(this.cmbEmpNoStart_SelectedIndexChanged);
			this.cmbEmpNoStart.Leave += new System.EventHandler(this.cmbEmpNoStart_Leave);
			// 
			// label5
			// 
			this.label5.Anchor = System.Windows.Forms.AnchorStyles.Top;
			this.label5.AutoSize = true;
			this.label5.ForeColor = System.Drawing.Color.Navy;
			this.label5.Location = new System.Drawing.Point(101, 200);
			this.label5.Name = "label5";
			this.label5.Size = new System.Drawing.Size(89, 12);
			this.label5.TabIndex = 4;
			this.label5.Text = "起始員工編號：";
			// 
			// label6
			// 
			this.label6.Anchor = System.Windows.Forms.AnchorStyles.Top;
			this.label6.AutoSize = true;
			this.label6.ForeColor = System.Drawing.Color.Navy;
			this.label6.Location = new System.Drawing.Point(101, 228);
			this.label6.Name = "label6";
			this.label6.Size = new System.Drawing.Size(89, 12);
			this.label6.TabIndex = 5;
			this.label6.Text = "終止員工編號：";
			// 
			// tabPage3
			// 
			this.tabPage3.BackColor = System.Drawing.Color.FromArgb(251, 255, 255);
			this.tabPage3.Controls.Add(this.label1);
			this.tabPage3.Controls.Add(this.rbEmpIdNo);
			this.tabPage3.Controls.Add(this.rbEmpId);
			this.tabPage3.Controls.Add(this.cmbEmpId);
			this.tabPage3.Controls.Add(this.cmbEmpName);
			this.tabPage3.Controls.Add(this.label8);
			this.tabPage3.Controls.Add(this.cmbEmpIdNo);
			this.tabPage3.Controls.Add(this.txtOthers);
			this.tabPage3.Controls.Add(this.txtTax);
			this.tabPage3.Controls.Add(this.txtNetPay);
			this.tabPage3.Controls.Add(this.label4);
			this.tabPage3.Controls.Add(this.monthCalendarBySingle);
			this.tabPage3.Controls.Add(this.label3);
			this.tabPage3.Controls.Add(this.label2);
			this.tabPage3.Location = new System.Drawing.Point(4, 21);
			this.tabPage3.Name = "tabPage3";
			this.tabPage3.Size = new System.Drawing.Size(424, 363);
			this.tabPage3.TabIndex = 2;
			this.tabPage3.Text = "單筆增加";
			// 
			// label1
			// 
			this.label1.Anchor = System.Windows.Forms.AnchorStyles.Top;
			this.label1.AutoSize = true;
			this.label1.ForeColor = System.Drawing.Color.Navy;
			this.label1.Location = new System.Drawing.Point(106, 225);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(65, 12);
			this.label1.TabIndex = 18;
			this.label1.Text = "證統一編號";
			// 
			// rbEmpIdNo
			// 
			this.rbEmpIdNo.AutoSize = true;
			this.rbEmpIdNo.ForeColor = System.Drawing.Color.Navy;
			this.rbEmpIdNo.Location = new System.Drawing.Point(89, 206);
			this.rbEmpIdNo.Name = "rbEmpIdNo";
			this.rbEmpIdNo.Size = new System.Drawing.Size(119, 16);
			this.rbEmpIdNo.TabIndex = 3;
			this.rbEmpIdNo.Text = "欲增加之員工身分";
			this.rbEmpIdNo.UseVisualStyleBackColor = true;
			this.rbEmpIdNo.CheckedChanged += new System.EventHandler(this.rbEmpIdNo_CheckedChanged);
			// 
			// rbEmpId
			// 
			this.rbEmpId.AutoSize = true;
			this.rbEmpId.Checked = true;
			this.rbEmpId.ForeColor = System.Drawing.Color.Navy;
			this.rbEmpId.Location = new System.Drawing.Point(89, 175);
			this.rbEmpId.Name = "rbEmpId";
			this.rbEmpId.Size = new System.Drawing.Size(119, 16);
			this.rbEmpId.TabIndex = 1;
			this.rbEmpId.TabStop = true;
			this.rbEmpId.Text = "欲增加之員工編號";
			this.rbEmpId.UseVisualStyleBackColor = true;
			// 
			// cmbEmpId
			// 
			this.cmbEmpId.Anchor = System.Windows.Forms.AnchorStyles.Top;
			this.cmbEmpId.ForeColor = System.Drawing.Color.Navy;
			this.cmbEmpId.FormattingEnabled = true;
			this.cmbEmpId.ImeMode = System.Windows.Forms.ImeMode.Disable;
			this.cmbEmpId.Location = new System.Drawing.Point(220, 174);
			this.cmbEmpId.Name = "cmbEmpId";
			this.cmbEmpId.Size = new System.Drawing.Size(116, 20);
			this.cmbEmpId.TabIndex = 2;
			// 
			// cmbEmpName
			// 
			this.cmbEmpName.Anchor = System.Windows.Forms.AnchorStyles.Top;
			this.cmbEmpName.ForeColor = System.Drawing.Color.Navy;
			this.cmbEmpName.FormattingEnabled = true;
			this.cmbEmpName.ImeMode = System.Windows.Forms.ImeMode.Disable;
			this.cmbEmpName.Location = new System.Drawing.Point(220, 255);
			this.cmbEmpName.Name = "cmbEmpName";
			this.cmbEmpName.Size = new System.Drawing.Size(116, 20);
			this.cmbEmpName.TabIndex = 5;
			this.cmbEmpName.Visible = false;
			// 
			// label8
			// 
			this.label8.Anchor = System.Windows.Forms.AnchorStyles.Top;
			this.label8.AutoSize = true;
			this.label8.ForeColor = System.Drawing.Color.Navy;
			this.label8.Location = new System.Drawing.Point(104, 258);
			this.label8.Name = "label8";
			this.label8.Size = new System.Drawing.Size(101, 12);
			this.label8.TabIndex = 13;
			this.label8.Text = "欲增加之員工姓名";
			this.label8.Visible = false;
			// 
			// cmbEmpIdNo
			// 
			this.cmbEmpIdNo.Anchor = System.Windows.Forms.AnchorStyles.Top;
			this.cmbEmpIdNo.ForeColor = System.Drawing.Color.Navy;
			this.cmbEmpIdNo.FormattingEnabled = true;
			this.cmbEmpIdNo.ImeMode = System.Windows.Forms.ImeMode.Disable;
			this.cmbEmpIdNo.Location = new System.Drawing.Point(220, 213);
			this.cmbEmpIdNo.Name = "cmbEmpIdNo";
			this.cmbEmpIdNo.Size = new System.Drawing.Size(116, 20);
			this.cmbEmpIdNo.TabIndex = 4;
			this.cmbEmpIdNo.TextChanged += new System.EventHandler(this.cmbEmpIdNo_TextChanged);
			// 
			// txtOthers
			// 
			this.txtOthers.Anchor = System.Windows.Forms.AnchorStyles.Top;
			this.txtOthers.ForeColor = System.Drawing.Color.Navy;
			this.txtOthers.ImeMode = System.Windows.Forms.ImeMode.Disable;
			this.txtOthers.Location = new System.Drawing.Point(139, 324);
			this.txtOthers.Name = "txtOthers";
			this.txtOthers.Size = new System.Drawing.Size(60, 22);
			this.txtOthers.TabIndex = 8;
			this.txtOthers.Text = "0";
			this.txtOthers.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			this.txtOthers.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.txtOthers_KeyPress);
			// 
			// txtTax
			// 
			this.txtTax.Anchor = System.Windows.Forms.AnchorStyles.Top;
			this.txtTax.ForeColor = System.Drawing.Color.Navy;
			this.txtTax.ImeMode = System.Windows.Forms.ImeMode.Disable;
			this.txtTax.Location = new System.Drawing.Point(294, 295);
			this.txtTax.Name = "txtTax";
			this.txtTax.Size = new System.Drawing.Size(60, 22);
			this.txtTax.TabIndex = 7;
			this.txtTax.Text = "0";
			this.txtTax.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			this.txtTax.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.txtTax_KeyPress);
			// 
			// txtNetPay
			// 
			this.txtNetPay.Anchor = System.Windows.Forms.AnchorStyles.Top;
			this.txtNetPay.ForeColor = System.Drawing.Color.Navy;
			this.txtNetPay.ImeMode = System.Windows.Forms.ImeMode.Disable;
			this.txtNetPay.Location = new System.Drawing.Point(139, 296);
			this.txtNetPay.Name = "txtNetPay";
			this.txtNetPay.Size = new System.Drawing.Size(60, 22);
			this.txtNetPay.TabIndex = 6;
			this.txtNetPay.Text = "0";
			this.txtNetPay.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			this.txtNetPay.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.txtNetPay_KeyPress);
			// 
			// label4
			// 
			this.label4.Anchor = System.Windows.Forms.AnchorStyles.Top;
			this.label4.AutoSize = true;
			this.label4.ForeColor = System.Drawing.Color.Navy;
			this.label4.Location = new System.Drawing.Point(77, 330);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(65, 12);
			this.label4.TabIndex = 7;
			this.label4.Text = "其他扣項：";
			// 
			// monthCalendarBySingle
			// 
			this.monthCalendarBySingle.Anchor = System.Windows.Forms.AnchorStyles.Top;
			this.monthCalendarBySingle.Location = new System.Drawing.Point(78, 9);
			this.monthCalendarBySingle.Name = "monthCalendarBySingle";
			this.monthCalendarBySingle.TabIndex = 0;
			// 
			// label3
			// 
			this.label3.Anchor = System.Windows.Forms.AnchorStyles.Top;
			this.label3.AutoSize = true;
			this.label3.ForeColor = System.Drawing.Color.Navy;
			this.label3.Location = new System.Drawing.Point(231, 302);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(65, 12);
			this.label3.TabIndex = 6;
			this.label3.Text = "所得稅額：";
			// 
			// label2
			// 
			this.label2.Anchor = System.Windows.Forms.AnchorStyles.Top;
			this.label2.AutoSize = true;
			this.label2.ForeColor = System.Drawing.Color.Navy;
			this.label2.Location = new System.Drawing.Point(77, 302);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(65, 12);
			this.label2.TabIndex = 5;
			this.label2.Text = "轉存金額：";
			// 
			// PRSB201
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackColor = System.Drawing.Color.FromArgb(251, 255, 255);
			this.ClientSize = new System.Drawing.Size(456, 446);
			this.Controls.Add(this.btnExit);
			this.Controls.Add(this.btnSave);
			this.Controls.Add(this.tabControl1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Name = "PRSB201";
			this.Text = "每月薪資資料_P201";
			this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
			this.Load += new System.EventHandler(this.PRSB201_Load);
			this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.PRSB201_FormClosed);
			this.tabControl1.ResumeLayout(false);
			this.tabPage1.ResumeLayout(false);
			this.tabPage2.ResumeLayout(false);
			this.tabPage2.PerformLayout();
			this.tabPage3.ResumeLayout(false);
			this.tabPage3.PerformLayout();
			this.ResumeLayout(false);
		}
		#endregion

		/// <summary>
		/// Applies the preset tab, fills the employee-number combos and the ID-number combo through
		/// the library, and caps each amount box at 8 characters.
		/// </summary>
		private void PRSB201_Load(object sender, System.EventArgs e)
		{
			//選擇索引頁
			tabControl1.SelectedIndex=this.TabControlSelectedIndex;
			
			//員工員號
			Library.PRSB_LIB.GetAllUsers(cmbEmpNoStart);
			Library.PRSB_LIB.GetAllUsers(cmbEmpNoEnd);
			Library.PRSB_LIB.GetAllUsers(cmbEmpId);
            // Other methods read cmbEmpIdNo.Tag as a DataTable with IDNO, EMPNO and EMPNOCOMBO
            // columns, so it must hold one by the time the ID-number radio or text is used.
            Library.PRSB_LIB.GetAllEmpIdNo(cmbEmpIdNo);

			//單筆增加Ctrl最大字數
			txtOthers.MaxLength=8;
			txtTax.MaxLength=8;
			txtNetPay.MaxLength=8;
		}
		/// <summary>
		/// Clears the parent's open-window flag however the form closes, including the title-bar
		/// close button, which does not go through btnExit.
		/// </summary>
		private void PRSB201_FormClosed(object sender, System.Windows.Forms.FormClosedEventArgs e)
		{
			PRSB005.Win201=false;
		}
		/// <summary>
		/// Both buttons share this handler and are told apart by control Name. For Save, the
		/// selected tab picks a validate-and-confirm step, and the matching create step runs only
		/// when that step returns true.
		/// </summary>
		private void Button_Click(object sender, System.EventArgs e)
		{
			switch (((Button)sender).Name)
			{
				case "btnSave":
					switch(tabControl1.SelectedIndex)
					{
						case 0:
							if(this.CreatingByBatch()==false)return;
							this.CreateByBatch();
							break;
						case 1:
							if(this.CreatingByMulti()==false)return;
							this.CreateByMulti();
							break;
						case 2:
							if(this.CreatingBySingle()==false)return;
							this.CreateBySingle();
							break;
					}
					break;
				case "btnExit":
					PRSB005.Win201=false;
					this.Close();
					break;
			}
		}

		#region 整批新建員工每月薪資作業
		/// <summary>
		/// Rejects a transfer day before today, then asks the user to confirm the day formatted for
		/// display and returns the answer. Today itself passes, because only the Date parts are
		/// compared.
		/// </summary>
		private bool CreatingByBatch()
		{
			DateTime dtSelectedDate=monthCalendarByBatch.SelectionStart;

			//檢查日期不可小於系統日期
			if(dtSelectedDate.Date.CompareTo(DateTime.Now.Date)<0)
			{
				PRSB.Library.PRSB_LIB.ShowMessage(PRSB.Library.MessageBySystem.CanNotLessThanSystemDate);
				return false;
			}

			string strSelectedDate=PRSB_LIB.GetDateString(dtSelectedDate, SystemDateTimeType.ChineseDate);

			return PRSB_LIB.ConfirmMessage("請確定您輸入的轉存日期為"+PRSB_LIB.SetDateFormat(strSelectedDate)+"?");
		}

		#endregion

		#region 多筆增加員工每月薪資作業
		/// <summary>
		/// Checks the employee range first, so a bad range is reported before any date check. It
		/// then rejects past days and, when MONTHPAY already holds a later transfer day than the
		/// chosen one, asks once more before the final confirmation.
		/// </summary>
		private bool CreatingByMulti()
		{
            // 檢查起始、終止員工編號
            if (this.UnAllowEmptyByMulti() == false) return false;

			//取得選暉日期
			DateTime dtSelectedDate=monthCalendarByMulti.SelectionStart;
			
			//檢查日期不可小於系統日期
			if(dtSelectedDate.Date.CompareTo(DateTime.Now.Date)<0)
			{
				PRSB.Library.PRSB_LIB.ShowMessage(PRSB.Library.MessageBySystem.CanNotLessThanSystemDate);
				return false;
			}

			//取得最大薪轉日期
			string strMaxPayDay=GetMaxSalaryDate();
			
			string strSelectedDate=PRSB_LIB.GetDateString(dtSelectedDate, SystemDateTimeType.ChineseDate);
			
			//檢查選取日期是否大於最大日期 (MONTHPAY 無資料時只確認日期)
			if(strMaxPayDay!="" && strSelectedDate.CompareTo(strMaxPayDay)<0)
			{
				if(!PRSB_LIB.ConfirmMessage("最近轉存日期為"+PRSB_LIB.SetDateFormat(strMaxPayDay)+"，您所輸入之日期為"+PRSB_LIB.SetDateFormat(strSelectedDate)+"，是否要新增薪轉資料?"))
				{
					return false;
				}
			}
			return PRSB_LIB.ConfirmMessage("請確定您輸入的轉存日期為"+PRSB_LIB.SetDateFormat(strSelectedDate)+"?");
		}
		#endregion

		#region 單筆增加員工每月薪資作業
		/// <summary>
		/// Same flow as CreatingByBatch, preceded by the required-field check for the
		/// single-employee tab.
		/// </summary>
		private bool CreatingBySingle()
		{
			if(this.UnAllowEmptyBySingle()==false)return false;

			//取得選取日期
			DateTime dtSelectedDate=monthCalendarBySingle.SelectionStart;

			//檢查日期不可小於系統日期
			if(dtSelectedDate.Date.CompareTo(DateTime.Now.Date)<0)
			{
				PRSB.Library.PRSB_LIB.ShowMessage(PRSB.Library.MessageBySystem.CanNotLessThanSystemDate);
				return false;
			}

			string strSelectedDate=PRSB_LIB.GetDateString(dtSelectedDate, SystemDateTimeType.ChineseDate);

			return PRSB_LIB.ConfirmMessage("請確定您輸入的轉存日期為"+PRSB_LIB.SetDateFormat(strSelectedDate)+"?");
		}
		#endregion

		#region 新增薪轉資料
		#region 整批新建薪資資料
		/// <summary>
		/// Batch flow: compute the default income month, let the user keep or replace rows already
		/// stored for the day, and ask for the income month. It then finds the latest other
		/// transfer day as the source of carried amounts and deletes and reinserts the day's rows.
		/// Exceptions rethrown by the helpers end here and are only logged.
		/// </summary>
		private void CreateByBatch()
		{
			try
			{
				DateTime dtSelectedDate=monthCalendarByBatch.SelectionStart;
				string strSelectedDate=PRSB_LIB.GetDateString(dtSelectedDate, SystemDateTimeType.ChineseDate);

				//當月之上個月
				DateTime dtPayMonth=dtSelectedDate.AddMonths(-1);
				// The default income month is the month before the transfer day: the Minguo year
				// (Gregorian year minus 1911), padded to three digits, plus a two-digit month. A
				// day in month 1 of 2010 steps back to month 12 of 2009, giving 098 and 12, so
				// 09812.
				string strChineseYearMonth=(dtPayMonth.Year-1911).ToString().PadLeft(3, '0')+dtPayMonth.Month.ToString().PadLeft(2, '0');

				//是否刪除重複資料
				if(!this.CheckEmployeeSalary(strSelectedDate))return;
				
				//取得所得年月
				string strPayMnth=this.GetPayMonth(strChineseYearMonth);
				// An empty string means the income-month prompt was left empty.
				if(strPayMnth=="")return;
				
				//取得上一個薪轉日
				string strLastPayDay=GetLastPayDay(strSelectedDate);
				
				//Insert MonthPay	
				if(this.InsertPayMonthByBatch(strSelectedDate, strPayMnth, strLastPayDay))
				{
                    this.CreatedBySave(strSelectedDate);
				}
			}
			catch(Exception)
			{
				writeToLog("整批新建發生錯誤");
			}
		}
		#endregion

		#region 多筆增加薪資資料
		/// <summary>
		/// Range flow. It issues no delete for the day, and the previous transfer day is the
		/// overall latest PAYDAY with no day excluded. ENCODE is cleared for the whole day only
		/// after the insert reports success, since &amp;&amp; stops on false.
		/// </summary>
		private void CreateByMulti()
		{
			DateTime dtSelectedDate=monthCalendarByMulti.SelectionStart;
			string strSelectedDate=PRSB_LIB.GetDateString(dtSelectedDate, SystemDateTimeType.ChineseDate);

			//當月之上個月
			DateTime dtPayMonth=dtSelectedDate.AddMonths(-1);
			string strChineseYearMonth=(dtPayMonth.Year-1911).ToString().PadLeft(3, '0')+dtPayMonth.Month.ToString().PadLeft(2, '0');
			
			//取得所得年月
			string strPayMnth=this.GetPayMonth(strChineseYearMonth);
			if(strPayMnth=="")return;
			//取得上一個薪轉日
			string strLastPayDay=GetLastPayDay("");

			//Insert MonthPay	
			if(this.InsertPayMonthByMulti(strSelectedDate, strPayMnth, strLastPayDay)
				&& this.ClearEncode(strSelectedDate))
			{
                this.CreatedBySave(strSelectedDate);
			}

		}
		#endregion

		#region 單筆增加員工每月薪資作業
		/// <summary>
		/// Single flow, with the same steps as the range mode but amounts taken from the text
		/// boxes. On success the user may reset the employee fields to add another, with amounts
		/// and date kept as entered, or close the form; the parent is not notified here.
		/// </summary>
		private void CreateBySingle()
		{
			DateTime dtSelectedDate=monthCalendarBySingle.SelectionStart;
			
			string strSelectedDate=PRSB_LIB.GetDateString(dtSelectedDate, SystemDateTimeType.ChineseDate);
			
			//當月之上個月
			DateTime dtPayMonth=dtSelectedDate.AddMonths(-1);
			string strChineseYearMonth=(dtPayMonth.Year-1911).ToString().PadLeft(3, '0')+dtPayMonth.Month.ToString().PadLeft(2, '0');
			
			//取得所得年月
			string strPayMnth=this.GetPayMonth(strChineseYearMonth);
			if(strPayMnth=="")return;
			//取得上一個薪轉日
			string strLastPayDay=GetLastPayDay("");
												
			//Insert MonthPay
			if(this.InsertPayMonthBySingle(strSelectedDate, strPayMnth, strLastPayDay)
				&& this.ClearEncode(strSelectedDate))
			{
				if(PRSB_LIB.ConfirmMessage("已新增該筆員工薪轉資料，是否繼續新增?"))
				{
					this.cmbEmpId.Text="";
					// If rbEmpIdNo was checked, this unchecks it, and its CheckedChanged handler
					// hides the duplicate-name combo.
					this.rbEmpId.Checked=true;
					// When the combo held text, clearing it raises TextChanged, so ChkSameIdNo
					// runs again and empties cmbEmpName's items.
					this.cmbEmpIdNo.Text="";
					PRSB_LIB.SetFocus(cmbEmpId);
				}
				else
				{
					this.Close();
				}
			}

		}
		#endregion

		/// <summary>
		///整批新建 Save後是否重新修改金額 
		/// </summary>
		private void CreatedBySave(string strSelectedDate)
		{
            if (PRSB_LIB.ConfirmMessage(PRSB_LIB.SetDateFormat(strSelectedDate) + "薪資資料已產生，是否要繼續薪資金額逐筆更正作業?"))
			{
				parent.SetReturnValue("PRSB201", null);
				this.Close();
			}
		}				
		#endregion

		#region 依日期刪除薪資資料,再INSERT INTO
		/// <summary>
		/// The employee rows are read before anything is queued, so a read failure throws before
		/// the delete is issued.
		/// </summary>
		private bool InsertPayMonthByBatch(string strSelectedDate, string strPayMnth, string strLastPayDay)
		{
			DataTable MonthTable=this.GetMonthPayTableByBatch(strSelectedDate, strPayMnth, strLastPayDay);//取出人事資料檔
				
			string strCmd="DELETE FROM MONTHPAY WHERE PAYDAY=@PAYDAY";
			OleDbParameter[] objPara=new OleDbParameter[]
				{
					new OleDbParameter("@PAYDAY", strSelectedDate)
				};
			
			PELDERIX.Library.DataAccess.DataAccessBase objData=new DataAccessBase();
			// The delete is passed with the third argument false. ErrorMsg is read only after the
			// later call with a null command and true.
			objData.Transaction(strCmd, objPara, false, "default");

			// An exception in reading or queuing the rows passes on before the commit, so the
			// delete is not run either.
			this.InsertMonthPayProcess(MonthTable,objData);//寫入薪資資料
			objData.Transaction(null, null, true, "default");
			if(objData.ErrorMsg!="")
			{
				PRSB_LIB.ShowMessage(objData.ErrorMsg);
				return false;
			}
		
			return true;
		}
		#endregion

		#region 多筆增員工薪資
		/// <summary>
		/// Failures while reading or queuing are caught here, logged and returned as false, so
		/// CreateByMulti skips ClearEncode.
		/// </summary>
		private bool InsertPayMonthByMulti(string strSelectedDate, string strPayMnth, string strLastPayDay)
		{
			bool bResult=true;
			try
			{
				DataTable MonthTable=this.GetMonthPayTableByMulti(strSelectedDate, strPayMnth, strLastPayDay);

				
				PELDERIX.Library.DataAccess.DataAccessBase objData=new DataAccessBase();
				this.InsertMonthPayProcess(MonthTable, objData);//寫入薪資資料
				objData.Transaction(null, null, true, "default");
				if(objData.ErrorMsg!="")
				{
					PRSB_LIB.ShowMessage(objData.ErrorMsg);
					bResult=false;
				}
			}
			catch(Exception)
			{
				writeToLog("新增每月薪資(多筆)資料發生錯誤");
				bResult=false;
			}
			return bResult;
		}
		#endregion
		
		#region 單筆增加員工薪轉資料
		/// <summary>
		/// Adds one employee's row, then copies DETAIL and DETAIL_NAME onto it from a row already
		/// stored for the same day, when one exists.
		/// </summary>
		private bool InsertPayMonthBySingle(string strSelectedDate, string strPayMnth, string strLastPayDay)
		{				
			PELDERIX.Library.DataAccess.DataAccessBase objData=new DataAccessBase();
			
			// Read before the insert, so the source row is one of the rows that already existed
			// for the day. A day with no rows yields no row here and skips the copy step.
			string strCmd="SELECT TOP 1 DETAIL, DETAIL_NAME FROM [MONTHPAY] where PAYDAY = @PAYDAY";
			OleDbParameter[] objPara=new OleDbParameter[]
				{
					new OleDbParameter("@PAYDAY", strSelectedDate)
				};
			
			DataTable DetailTable=objData.RunSQL(strCmd, "DetailTable", objPara);

			DataTable MonthTable=this.GetMonthPayTableBySingle(strSelectedDate, strPayMnth, strLastPayDay);//取出人事資料檔

			//沒有資料
			if(MonthTable.Rows.Count==0)
			{
				MessageBox.Show("查無資料", "訊息");
				return false;
			}

			this.InsertMonthPayProcess(MonthTable, objData);//寫入薪資資料
			objData.Transaction(null, null, true, "default");
			if(objData.ErrorMsg!="")
			{
				PRSB_LIB.ShowMessage(objData.ErrorMsg);
				return false;
			}

			//用原有的DETAIL,DETAIL_NAME UPDATE回去
			if (DetailTable!=null && DetailTable.Rows.Count>0)
			{
				string strDETAIL="";
				string strDETAIL_NAME="";
				string strUpdateCmd="UPDATE [MONTHPAY]";
				// The SET clause names only non-empty fields, and with both empty no update runs.
				// For example, DETAIL empty and DETAIL_NAME X gives SET DETAIL_NAME =
				// @DETAIL_NAME.
				if (DetailTable.Rows[0]["DETAIL"].ToString()!="")
				{
					strDETAIL=DetailTable.Rows[0]["DETAIL"].ToString();
					strUpdateCmd=strUpdateCmd+" SET DETAIL = @DETAIL";
					if (DetailTable.Rows[0]["DETAIL_NAME"].ToString()!="")
					{
						strDETAIL_NAME=DetailTable.Rows[0]["DETAIL_NAME"].ToString();
						strUpdateCmd=strUpdateCmd+", DETAIL_NAME = @DETAIL_NAME";
					}
				}
				else  
				{
					if (DetailTable.Rows[0]["DETAIL_NAME"].ToString()!="")
					{
						strDETAIL_NAME=DetailTable.Rows[0]["DETAIL_NAME"].ToString();
						strUpdateCmd=strUpdateCmd+" SET DETAIL_NAME = @DETAIL_NAME";
					}
					else strUpdateCmd=null;
				}
				if (strUpdateCmd != null)
				{
					strUpdateCmd=strUpdateCmd+" WHERE PAYDAY = @PAYDAY  AND EMPNO = @EMPNO";
					// Column 1 of MonthTable is A.EMPNO from the SELECT.
					OleDbParameter[] objPara2=new OleDbParameter[]
					{
						new OleDbParameter("@DETAIL", strDETAIL),
						new OleDbParameter("@DETAIL_NAME", strDETAIL_NAME),
						new OleDbParameter("@PAYDAY", strSelectedDate),
						new OleDbParameter("@EMPNO", MonthTable.Rows[0][1])
					};
					// OLE DB binds by position: pass only the fields the SET clause names.
					objPara2=Array.FindAll(objPara2, p => p.Value.ToString()!="");
					// In the example above the filter leaves @DETAIL_NAME, @PAYDAY and @EMPNO,
					// matching the three placeholders in order.
					objData.RunSQL(strUpdateCmd, "UpdateTable", objPara2);	
					objData.Transaction(null, null, true, "default");
					if(objData.ErrorMsg!="")
					{
						PRSB_LIB.ShowMessage(objData.ErrorMsg);
						return false;
					}
				}
			}
			
			return true;
		}
		#endregion

		#region 取出SQL SERVER薪資資料呈現於DataGrid
		#region 依日首為刪除薪資資料並重新轉存薪資作業
		/// <summary>
		/// Selects every employee with an empty quit day, or one on or after the first day of the
		/// income month. PAYDAY and PAYMNTH come from parameters and all three amounts start as
		/// '0'; each amount is overwritten when the employee has a row on strLastPayDay.
		/// </summary>
		private DataTable GetMonthPayTableByBatch(string strSelectedDate, string strPayMnth, string strLastPayDay)
		{
			DataTable dtResult=new DataTable();
			//取出上個月為薪資資料
			ListDictionary ldLastPayDayData=this.GetLastPayDayData(strLastPayDay);

			string strCmd="SELECT @PAYDAY AS PAYDAY, A.EMPNO, @PAYMNTH AS PAYMNTH, A.ACCTOFF, A.ACCTNO, '0' AS NETPAY, '0' AS TAX, '0' AS OTHERS ";
            strCmd += "FROM EMPLOYEE AS A ";
            strCmd += "WHERE A.QUITDAY='' OR A.QUITDAY >= @QUITDAY ";
            strCmd += "GROUP BY A.EMPNO, A.ACCTOFF, A.ACCTNO ";

            OleDbParameter[] objPara = new OleDbParameter[]
				{
					new OleDbParameter("@PAYDAY", strSelectedDate),
					new OleDbParameter("@PAYMNTH", strPayMnth),
                    new OleDbParameter("@QUITDAY", strPayMnth+"01")
				};

			PELDERIX.Library.DataAccess.DataAccessBase objData=new DataAccessBase();
			try
			{
				dtResult=objData.RunSQL(strCmd, "Table1", objPara);
				for(int i=0; i<dtResult.Rows.Count; i++)
				{
					string strEmpNo=PRSB_LIB.GetStringValue(dtResult.Rows[i]["EMPNO"]);
					if(ldLastPayDayData.Contains(strEmpNo))
					{
						string strValues=ldLastPayDayData[strEmpNo].ToString();
						// GetLastPayDayData joins net pay, tax and others with '-', so indexes 0,
						// 1 and 2 are those three. A stored 30000-1500-0 fills NETPAY 30000, TAX
						// 1500 and OTHERS 0.
						string[] strValue=strValues.Split('-');
						dtResult.Rows[i]["NETPAY"]=strValue[0];
						dtResult.Rows[i]["TAX"]=strValue[1];
						dtResult.Rows[i]["OTHERS"]=strValue[2];
					}
				}
			}
			catch(Exception)
			{
				writeToLog("取出每月薪資資料發生錯誤");
				// Rethrown so CreateByBatch stops before the delete is issued.
				throw;
			}
			return dtResult;
		}
		#endregion

		#region 多筆增加員工薪資作業
		/// <summary>
		/// Same as the batch query but limited to EMPNO between the two chosen numbers, both ends
		/// included. Errors are not caught here; InsertPayMonthByMulti catches them.
		/// </summary>
		private DataTable GetMonthPayTableByMulti(string strSelectedDate, string strPayMnth, string strLastPayDay)
		{
			//取出上個月為薪資資料
			ListDictionary ldLastPayDayData=this.GetLastPayDayData(strLastPayDay);

			string strCmd="SELECT @PAYDAY AS PAYDAY, A.EMPNO, @PAYMNTH AS PAYMNTH, A.ACCTOFF, A.ACCTNO, '0' AS NETPAY, '0' AS TAX, '0' AS OTHERS ";
            strCmd += "FROM EMPLOYEE AS A ";
            strCmd += "WHERE A.EMPNO BETWEEN @EMPNO1 AND @EMPNO2 AND ( A.QUITDAY='' OR QUITDAY >= @QUITDAY)";
            strCmd += "GROUP BY A.EMPNO, A.ACCTOFF, A.ACCTNO ";

            OleDbParameter[] objPara = new OleDbParameter[]
				{
					new OleDbParameter("@PAYDAY", strSelectedDate),
					new OleDbParameter("@PAYMNTH", strPayMnth), 
					new OleDbParameter("@EMPNO1", PRSB_LIB.GetEmployeeNameValue(cmbEmpNoStart.Text)[0]), 
					new OleDbParameter("@EMPNO2", PRSB_LIB.GetEmployeeNameValue(cmbEmpNoEnd.Text)[0]),
                    new OleDbParameter("@QUITDAY", strPayMnth+"01")
				};

			PELDERIX.Library.DataAccess.DataAccessBase objData=new DataAccessBase();
			DataTable dtResult=objData.RunSQL(strCmd, "Table1", objPara);
			for(int i=0; i<dtResult.Rows.Count; i++)
			{
				string strEmpNo=PRSB_LIB.GetStringValue(dtResult.Rows[i]["EMPNO"]);
				if(ldLastPayDayData.Contains(strEmpNo))
				{
					string strValues=ldLastPayDayData[strEmpNo].ToString();
					string[] strValue=strValues.Split('-');
					dtResult.Rows[i]["NETPAY"]=strValue[0];
					dtResult.Rows[i]["TAX"]=strValue[1];
					dtResult.Rows[i]["OTHERS"]=strValue[2];
				}
			}

			return dtResult;
		}
		#endregion

		#region 單筆增員工薪資
		/// <summary>
		/// Builds the single row with the typed amounts. The employee number comes from cmbEmpId,
		/// the duplicate-name combo or an ID-number lookup, depending on the radio and on
		/// cmbEmpName's visibility.
		/// </summary>
		private DataTable GetMonthPayTableBySingle(string strSelectedDate, string strPayMnth, string strLastPayDay)
		{
			string strEmpNo=string.Empty;

			///新增 cmbEmpIdNo 參數
            string strCmd="SELECT @PAYDAY AS PAYDAY, A.EMPNO, @PAYMNTH AS PAYMNTH, A.ACCTOFF, A.ACCTNO, @NETPAY AS NETPAY, @TAX AS TAX, @OTHERS AS OTHERS ";

            strCmd += "FROM EMPLOYEE AS A ";
            strCmd += "WHERE A.EMPNO=@EMPNO ";
			DataRow[] drEmpIdNo;

			if(this.rbEmpId.Checked==true)
			{
				strEmpNo=PRSB_LIB.GetEmployeeNameValue(cmbEmpId.Text)[0];
			}
			else
			{
				// cmbEmpName is visible only when ChkSameIdNo found more than one employee with
				// the typed ID number, so the user's choice there decides.
				if(cmbEmpName.Visible==true)
				{
					strEmpNo=PRSB_LIB.GetEmployeeNameValue(cmbEmpName.Text)[0];					
				}
				else
				{
					//當新增欄位 cmbEmpIdNo Tag包含員工編號時啟用
					drEmpIdNo =((DataTable)this.cmbEmpIdNo.Tag).Select("IDNO = '"+this.cmbEmpIdNo.Text.Replace("'","''")+"'");
					if (drEmpIdNo.Length>0)
					{	
						// Only the first matching row's EMPNO is used; with a single match that is
						// the employee.
						strEmpNo = ((DataTable)this.cmbEmpIdNo.Tag).Select("IDNO = '"+this.cmbEmpIdNo.Text.Replace("'","''")+"'")[0]["EMPNO"].ToString().Replace("'","").Replace("--","");
					};
				};

			}

            strCmd += "GROUP BY A.EMPNO, A.ACCTOFF, A.ACCTNO ";

            OleDbParameter[] objPara = new OleDbParameter[]
				{
					new OleDbParameter("@PAYDAY", strSelectedDate),
					new OleDbParameter("@PAYMNTH", strPayMnth),
					new OleDbParameter("@NETPAY", txtNetPay.Text), 
					new OleDbParameter("@TAX", txtTax.Text),
					new OleDbParameter("@OTHERS", txtOthers.Text), 
					new OleDbParameter("@EMPNO", strEmpNo)
				};

			PELDERIX.Library.DataAccess.DataAccessBase objData=new DataAccessBase();
			DataTable dtResult=objData.RunSQL(strCmd, "Table1", objPara);
			return dtResult;
		}
		#endregion
		#endregion

		#region 未填寫(新增單筆時)
		/// <summary>
		/// Collects every problem into one newline-separated message and moves focus to the first
		/// failing control. The order check runs only when both ends are filled.
		/// </summary>
		private bool UnAllowEmptyByMulti()
		{
			string strMessage="";
            string strMsgHead = "";
			object objFocus=null;
			
			//起始員工編號不可為空白
			if(cmbEmpNoStart.Text=="")
			{
				strMessage+=strMsgHead+"起始員工編號不可為空白";
                strMsgHead = "\n";
				if(objFocus==null)objFocus=cmbEmpNoStart;
			}
			
			//終止員工編號不可為空白
			if(cmbEmpNoEnd.Text=="")
			{
                strMessage += strMsgHead + "終止員工編號不可為空白";
                strMsgHead = "\n";
				if(objFocus==null)objFocus=cmbEmpNoEnd;
			}

			if(cmbEmpNoStart.Text!="" && cmbEmpNoEnd.Text!="")
			{
				string strEmpnoS=PRSB_LIB.GetEmployeeNameValue(cmbEmpNoStart.Text)[0];
				string strEmpnoE=PRSB_LIB.GetEmployeeNameValue(cmbEmpNoEnd.Text)[0];
				//起始員工編號不可大於終止員工編號
				if(strEmpnoS.CompareTo(strEmpnoE)>0)
				{
                    strMessage += strMsgHead + "起始員工編號不可大於終止員工編號";
                    strMsgHead = "\n";
                    if (objFocus == null) objFocus = cmbEmpNoEnd;
				}
			}

			if(strMessage!="")
			{
				PRSB.Library.PRSB_LIB.ShowMessage(strMessage);
				PRSB.Library.PRSB_LIB.SetFocus(objFocus);
				return false;
			}
			return true;
		}

		/// <summary>
		/// The employee number is required only in employee-number mode. In ID-number mode the name
		/// combo is required only while it is visible, and an empty ID number is not checked here.
		/// </summary>
		private bool UnAllowEmptyBySingle()
		{
			string strMessage="";
            string strMsgHead = "";
			object objFocus=null;

			if(this.rbEmpId.Checked==true && cmbEmpId.Text=="")
			{
				strMessage+=strMsgHead+"員工編號不可為空白";
                strMsgHead = "\n";
				if(objFocus==null)objFocus=cmbEmpId;
			}
			if(txtNetPay.Text=="")
			{
				strMessage+=strMsgHead+"轉存金額不可為空白";
                strMsgHead = "\n";
				if(objFocus==null)objFocus=txtNetPay;
			}

			if(txtTax.Text=="")
			{
				strMessage+=strMsgHead+"所得稅額不可為空白";
                strMsgHead = "\n";
				if(objFocus==null)objFocus=txtTax;
			}

			if(txtOthers.Text=="")
			{
				strMessage+=strMsgHead+"其他扣項不可為空白";
                strMsgHead = "\n";
				if(objFocus==null)objFocus=txtOthers;
			}

			if(this.cmbEmpName.Visible==true && string.IsNullOrEmpty(this.cmbEmpName.Text))
			{
				strMessage+=strMsgHead+"欲增加之員工之姓名不能空白";
                strMsgHead = "\n";
				if(objFocus==null)objFocus=cmbEmpName;
			}
			
			if(strMessage!="")
			{
				PRSB.Library.PRSB_LIB.ShowMessage(strMessage);
				PRSB.Library.PRSB_LIB.SetFocus(objFocus);
				return false;
			}
			return true;
		}
		#endregion

        #region cmbEmpNo LostFocus Event Function
        /// <summary>
        /// Checks the typed text through CheckUserContains when focus leaves.
        /// </summary>
        private void cmbEmpNoStart_Leave(object sender, System.EventArgs e)
		{
		    PRSB.Library.PRSB_LIB.CheckUserContains(cmbEmpNoStart);
		}

		private void cmbEmpNoEnd_Leave(object sender, System.EventArgs e)
		{
			PRSB.Library.PRSB_LIB.CheckUserContains(cmbEmpNoEnd);
		}

		/// <summary>
		/// All three amount boxes filter keys through InputNumberOnly.
		/// </summary>
		private void txtNetPay_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
		{
			PRSB_LIB.InputNumberOnly(sender, e);
		}

		private void txtTax_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
		{
			PRSB_LIB.InputNumberOnly(sender, e);
		}

		private void txtOthers_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
		{
			PRSB_LIB.InputNumberOnly(sender, e);
		}
		#endregion

		#region 自動帶出員工編號
		/// <summary>
		/// Copies the start choice into the end combo only while the end is empty, so a range
		/// already set is kept.
		/// </summary>
		private void cmbEmpNoStart_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			if(cmbEmpNoEnd.Text=="")
			{
				cmbEmpNoEnd.Text=cmbEmpNoStart.Text;
				cmbEmpNoEnd.SelectedIndex=cmbEmpNoStart.SelectedIndex;
			}
		}
		#endregion
		
		#region 取得最大的轉存日

		/// <summary>
		/// Latest PAYDAY in MONTHPAY, with no range or day filter, or an empty string when no row
		/// comes back.
		/// </summary>
		private string GetMaxSalaryDate()
		{
			string strCmd="SELECT MAX(PAYDAY) AS MAX_PAYDAY FROM MONTHPAY ";
			PELDERIX.Library.DataAccess.DataAccessBase objData=new DataAccessBase();
			DataTable dtMaxDay=objData.RunSQL(strCmd, "Table1","default");
			if(dtMaxDay==null || dtMaxDay.Rows.Count==0)return "";
			return PRSB_LIB.GetStringValue(dtMaxDay.Rows[0]["MAX_PAYDAY"]);

		}
		#endregion

		#region 是否刪除重複日期的資料
		/// <summary>
		/// Returns true when no rows exist for the day, and otherwise the user's choice to delete
		/// them. A query failure is logged and treated as a refusal.
		/// </summary>
		private bool CheckEmployeeSalary(string strDate)
		{
			string strCmd="SELECT EMPNO FROM MONTHPAY WHERE PAYDAY=@PAYDAY ";
			OleDbParameter[] objPara=new OleDbParameter[]
				{
					new OleDbParameter("@PAYDAY", strDate)
				};
			
			PELDERIX.Library.DataAccess.DataAccessBase objData=new DataAccessBase();
			DataTable dtEmployeeNo=new DataTable();
			try
			{
				dtEmployeeNo=objData.RunSQL(strCmd, "Table1", objPara);
			}
			catch(Exception)
			{
				writeToLog("取得員工編號發生錯誤");
				return false;
			}

			if(dtEmployeeNo.Rows.Count==0)return true;
			return PRSB_LIB.ConfirmMessage("該轉存日期已有員工薪資資料，是否刪除原資料?");
		}
		#endregion

		#region 取得最後轉存日
		/// <summary>
		/// 取得最後轉存日
		/// </summary>
		/// <param name="strSelectedDate">若沒有此參數，則取資料庫最大轉存日，有指定則取最大轉存日且不包含此日條件</param>
		/// <returns></returns>
		private string GetLastPayDay(string strSelectedDate)
		{
			string strCmd="SELECT MAX(PAYDAY) AS LAST_PAYDAY FROM MONTHPAY ";
			if(strSelectedDate!="")
			{
				strCmd+="WHERE PAYDAY <> @PAYDAY ";
			}
			// Built in both cases but passed only when the WHERE clause uses it.
			OleDbParameter[] objPara=new OleDbParameter[]
				{
					new OleDbParameter("@PAYDAY", strSelectedDate)
				};
			
			PELDERIX.Library.DataAccess.DataAccessBase objData=new DataAccessBase();
			DataTable dtLastDay=new DataTable();
			try
			{
				if(strSelectedDate!="")
				{
					dtLastDay=objData.RunSQL(strCmd, "Table1", objPara);
				}
				else
				{
					dtLastDay=objData.RunSQL(strCmd, "Table1", "default");
				}
			}
			catch(Exception)
			{
				writeToLog("取得最後轉存日發生錯誤");
			}
			if(dtLastDay==null || dtLastDay.Rows.Count==0)return "";
			return PRSB_LIB.GetStringValue(dtLastDay.Rows[0]["LAST_PAYDAY"]);
		}
		
		/// <summary>
		/// Maps each EMPNO to its largest net pay, tax and others on one day. An empty day gives an
		/// empty map, so every amount stays 0. GROUP BY keeps keys unique, which ListDictionary.Add
		/// requires.
		/// </summary>
		private ListDictionary GetLastPayDayData(string strLastPayDay)
		{
			if(strLastPayDay=="")return new ListDictionary();

			string strCmd="SELECT EMPNO, MAX(NETPAY) AS MAX_NETPAY, MAX(TAX) AS MAX_TAX, MAX(OTHERS) AS MAX_OTHERS ";
			strCmd+="FROM MONTHPAY WHERE PAYDAY=@PAYDAY ";
			strCmd+="GROUP BY EMPNO ";
			OleDbParameter[] objPara=new OleDbParameter[]
				{
					new OleDbParameter("@PAYDAY", strLastPayDay)
				};
			
			PELDERIX.Library.DataAccess.DataAccessBase objData=new DataAccessBase();
			ListDictionary ldResult=new ListDictionary();
			try
			{
				DataTable dtResult=objData.RunSQL(strCmd, "Table1", objPara);
				for(int i=0; i<dtResult.Rows.Count; i++)
				{
					string strEmpNo=PRSB_LIB.GetStringValue(dtResult.Rows[i]["EMPNO"]);
					string strNetPay=PRSB_LIB.GetStringValue(dtResult.Rows[i]["MAX_NETPAY"]);
					string strTax=PRSB_LIB.GetStringValue(dtResult.Rows[i]["MAX_TAX"]);
					string strOthers=PRSB_LIB.GetStringValue(dtResult.Rows[i]["MAX_OTHERS"]);
					ldResult.Add(strEmpNo, strNetPay+"-"+strTax+"-"+strOthers);
				}
			}
			catch(Exception)
			{
				writeToLog("取得上一轉存日資料發生錯誤");
				throw;
			}
			return ldResult;
		}
		#endregion

		#region 取得所得年月
		/// <summary>
		/// Prompts with the default month and repeats while CheckMonth rejects the input. An empty
		/// reply at either prompt returns empty, which callers treat as a cancel.
		/// </summary>
		private string GetPayMonth(string defaultVal)
		{

			string strPayMonth=PRSB_LIB.InputMessage("請輸入所得年月", defaultVal, this);
			if(strPayMonth=="")return "";
			while(!PRSB_LIB.CheckMonth(strPayMonth))
			{
				strPayMonth=PRSB_LIB.InputMessage("輸入所得年月有誤，請重新輸入", defaultVal, this);
				if(strPayMonth=="")break;
			}
			return strPayMonth;
		}
		#endregion


		#region 紀別新增SQL建構
        /// <summary>
        /// Queues one INSERT per row of MonthTable on the caller's DataAccessBase, with DELMARK
        /// false and every other value read back as a string.
        /// </summary>
        private void InsertMonthPayProcess(DataTable MonthTable, DataAccessBase db)
		{
			try
			{
				string strCmd="INSERT INTO MONTHPAY ";
				strCmd+="(PAYDAY, EMPNO, PAYMNTH, ACCTOFF, ACCTNO, NETPAY, TAX, OTHERS, DELMARK) ";
				strCmd+="VALUES ";
				strCmd+="(@PAYDAY, @EMPNO, @PAYMNTH, @ACCTOFF, @ACCTNO, @NETPAY, @TAX, @OTHERS, @DELMARK) ";
				
				for(int i=0; i<MonthTable.Rows.Count; i++)
				{
					OleDbParameter[] objPara=new OleDbParameter[]
						{
							new OleDbParameter("@PAYDAY", PRSB_LIB.GetStringValue(MonthTable.Rows[i]["PAYDAY"])),
							new OleDbParameter("@EMPNO", PRSB_LIB.GetStringValue(MonthTable.Rows[i]["EMPNO"])),
							new OleDbParameter("@PAYMNTH", PRSB_LIB.GetStringValue(MonthTable.Rows[i]["PAYMNTH"])),
							new OleDbParameter("@ACCTOFF", PRSB_LIB.GetStringValue(MonthTable.Rows[i]["ACCTOFF"])),
							new OleDbParameter("@ACCTNO", PRSB_LIB.GetStringValue(MonthTable.Rows[i]["ACCTNO"])),
							new OleDbParameter("@NETPAY", PRSB_LIB.GetStringValue(MonthTable.Rows[i]["NETPAY"])),
							new OleDbParameter("@TAX", PRSB_LIB.GetStringValue(MonthTable.Rows[i]["TAX"])),
							new OleDbParameter("@OTHERS", PRSB_LIB.GetStringValue(MonthTable.Rows[i]["OTHERS"])),
							new OleDbParameter("@DELMARK", false)
						};
					// Each row is queued with commit false, and the caller commits after the loop.
					// An exception stops the loop at the failing row and is passed on, so the
					// caller commits nothing.
					db.Transaction(strCmd, objPara, false, "default");
				}
			}
			catch(Exception)
			{
				writeToLog("寫入資料發生錯誤");
				throw;
			}
		
		}

        /// <summary>
        /// Resets ENCODE on every row of the day in a single call with the third argument true and
        /// an empty connection key rather than default. Any error message is shown and the method
        /// returns false.
        /// </summary>
        private bool ClearEncode(string strPayDay)
        {
            PELDERIX.Library.DataAccess.DataAccessBase objData = new DataAccessBase();
            string strCmd = "UPDATE [MONTHPAY] SET ENCODE='' WHERE PAYDAY=@PAYDAY ";
            OleDbParameter[] objPara = new OleDbParameter[]
				{
					new OleDbParameter("@PAYDAY", strPayDay)
				};

            objData.Transaction(strCmd, objPara, true, "");
            if (objData.ErrorMsg != "")
            {
                PRSB_LIB.ShowMessage(objData.ErrorMsg);
                return false;
            }
            return true;
        }

		#endregion

        /// <summary>
        /// 增加重複身分證選單
        /// </summary>       
        private void ChkSameIdNo(ComboBox cmb)
        {
            string strIDNO = PRSB_LIB.GetEmployeeIdNoValue(cmb.Text)[0];

            DataTable dtEmpIdNo = (DataTable)cmb.Tag;

            // 清除欲增加之員工姓名 ComboBox 的選項內容
            this.cmbEmpName.Items.Clear();
            if (this.rbEmpIdNo.Checked != true)
            {
                label8.Visible = false;
                cmbEmpName.Visible = false;
            }
            else
            {
                DataRow[] drEmpIdNo = dtEmpIdNo.Select("IDNO = '" + strIDNO.Replace("'", "''") + "'", "EMPNO");

                // One match or none leaves the name combo hidden, so GetMonthPayTableBySingle
                // looks the ID number up itself.
                if (drEmpIdNo.Length > 1)
                {
                    foreach (DataRow drEmp in drEmpIdNo)
                    {
                        this.cmbEmpName.Items.Add(drEmp["EMPNOCOMBO"].ToString());
                    }
                    System.Windows.Forms.MessageBox.Show(string.Format("身分證統一編號【{0}】同時存在多筆資料、請選擇欲增加之員工姓名", drEmpIdNo[0]["IDNO"].ToString()));
                    label8.Visible = true;
                    cmbEmpName.Visible = true;
                }
                else
                {
                    label8.Visible = false;
                    cmbEmpName.Visible = false;
                };
            }
        }

        /// <summary>
        /// Reruns the duplicate check on entering ID-number mode, since the combo may already hold
        /// text.
        /// </summary>
        private void rbEmpIdNo_CheckedChanged(object sender, EventArgs e)
        {
            // 判斷為身分證統一編號時，才會判斷是否有重複之值
            RadioButton rb = (RadioButton)sender;
            if (rb.Checked)
            {
                ChkSameIdNo(cmbEmpIdNo);
            }
            else
            {
                label8.Visible = false;
                this.cmbEmpName.Visible = false;
            }
        }

        private void cmbEmpIdNo_TextChanged(object sender, EventArgs e)
        {
            ChkSameIdNo((ComboBox)sender);
        }
        private void writeToLog(string msg)
        {
            // A log that cannot be written does not stop the caller's own error handling.
            try
            {
                // FileMode.Append creates the file when it is missing but not the folder, and a
                // missing folder's exception is swallowed below.
                using (FileStream fs = new FileStream(@"C:\LOG\Log.txt", FileMode.Append))
                {
                    StreamWriter s1 = new StreamWriter(fs);
                    s1.WriteLine(msg);
                    s1.Flush();
                    s1.Close();
                }
            }
            catch (Exception)
            {
            }
        }

	}

}
