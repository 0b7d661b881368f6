/*
 * A Windows form that restores the working database from a backup file the user picks, then brings
 * its schema up to the current layout. The Save path checks the file name, then switches on
 * Library.PRSB_LIB.CheckDataAccessType. A New archive is decompressed into Tmp\PRSBBAK.MDB and
 * copied over the working database. An Old ARJ archive is extracted by ARJ.EXE, and a plain MDB is
 * copied into Tmp. For those two, old-layout data replaces the working database with
 * Tmp\PRSBTMP.MDB and copies rows across table by table, with Tmp\PRSBNOW.MDB kept as the rollback
 * copy. The PRSB005.Win510 flag is cleared when the form closes.
 */
using System;
using PELDERIX.Library.DataAccess;
using System.Data;
using System.Data.OleDb;
using System.IO;
using System.Windows.Forms;
using System.Diagnostics;

namespace PRSB
{
	public class PRSB510 : System.Windows.Forms.Form
	{
		private const string WorkTmpPath="C:\\TEMP\\";

		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Button btnFile;
		private System.Windows.Forms.TextBox txtFileName;
		private System.Windows.Forms.Button btnExit;
		private System.Windows.Forms.Button btnSave;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.OpenFileDialog openFileDialog1;

		public PRSB510()
		{
			InitializeComponent();
		}

		private void PRSB510_Load(object sender, System.EventArgs e)
		{
		}

		/// <summary>
		/// PRSB005.Win510 is also cleared in the Exit branch of Button_Click, so it ends false
		/// however the form is closed.
		/// </summary>
		private void PRSB510_FormClosed(object sender, System.Windows.Forms.FormClosedEventArgs e)
		{
			PRSB005.Win510=false;
		}

		/// <summary>
		/// All three buttons share this handler and it dispatches on the control's Name string. A
		/// button renamed in InitializeComponent matches no case, and its click then does nothing.
		/// </summary>
		private void Button_Click(object sender, System.EventArgs e)
		{
			switch (((System.Windows.Forms.Button) sender).Name)
			{
				case "btnFile":
					// The name is cleared first so the dialog does not open on the previous choice
					// or on the designer's "openFileDialog1" default.
					openFileDialog1.FileName="";
					openFileDialog1.Filter="來源檔案(*.arj;*.bz;*.mdb)|*.arj;*.bz;*.mdb";
					if (openFileDialog1.ShowDialog() == DialogResult.OK)
					{
						txtFileName.Text=openFileDialog1.FileName;
					}
					break;

				case "btnSave": 
					if (btnSaveClicking())
					{
						// btnSaveClick shows its own error messages, so the wait cursor here only
						// brackets the whole restore.
						this.Cursor=Cursors.WaitCursor;
						btnSaveClick();
						this.Cursor=Cursors.Default;
					}
					break;

				case "btnExit": 
					PRSB005.Win510=false;
					this.Close(); 
					break; 
			}
		}

		private bool btnSaveClicking()
		{
			// Only an empty box is rejected. Whitespace or a path that does not exist gets
			// through, and the failure then shows up as a message from btnSaveClick.
			if (txtFileName.Text=="")
			{
				Library.PRSB_LIB.ShowMessage("檔案位置不可為空白");
				Library.PRSB_LIB.SetFocus(txtFileName);
				return false;
			}
			else
			{
				return true;
			}
		}

		private void btnSaveClick()
		{
			// This is the path of the working database, and every branch below overwrites it.
			string bakFileName=Library.PRSB_LIB.GetDataSourcePath();
			string fileName=txtFileName.Text;
			PELDERIX.Library.ZipUtils.ZipClass MyZip=new PELDERIX.Library.ZipUtils.ZipClass();
			// A value that matches none of the three cases falls through the switch with no action
			// and no message.
			switch (Library.PRSB_LIB.CheckDataAccessType(fileName))
			{
				case Library.DataAccessType.New:
					//解壓縮新 MDB 檔案
					try
					{
						// Only this path widens TELNO and adds the MONTHPAY DETAIL columns. The
						// Old and mdb paths add only CODING and WATERMARK.
						// Decompressed into Tmp first, so a damaged archive leaves the working
						// database as it was.
						MyZip.DecompressFile(Application.StartupPath+@"\Tmp\PRSBBAK.MDB",fileName);
						File.Copy(Application.StartupPath+@"\Tmp\PRSBBAK.MDB",bakFileName,true);

						//新增欄位
						AddCodingField();
						AddWatermarkField();				
						AlterTelNoLength();
						AddDetailField();
						AddDetail_NAMEField();

						Library.PRSB_LIB.ShowMessage(Library.MessageBySystem.RestoreSuccess);
					}
					catch (Exception err)
					{
						Library.PRSB_LIB.ShowMessage(err.Message);
					}
					finally
					{
						// The temporary copy is removed whether or not the restore succeeded.
						File.Delete(Application.StartupPath+@"\Tmp\PRSBBAK.MDB");
					}
					break;
				case Library.DataAccessType.Old:
					//解壓縮舊 MDB 檔案 (ARJ)
					try
					{
						// A PRSBBAK.MDB left by an earlier restore is deleted first.
						File.Delete(Application.StartupPath+@"\Tmp\PRSBBAK.MDB");
						// The ARJ exit code is never read, so the File.Exists check below is the
						// only way a failed extraction is caught.
						DecompressOldFile(fileName);						
						
						if (!File.Exists(Application.StartupPath+@"\Tmp\PRSBBAK.MDB"))
						{
							Library.PRSB_LIB.ShowMessage("解壓縮失敗\n\n主程式路徑名稱須為英數字且不得多於 8 個字及不可含有空白字元\n\n"+"主程式路徑名稱：\n"+Application.StartupPath);
							// Leaving here skips the database copies, so the working database
							// stays as it was.
							break;
						}

						//load 舊 mdb 到 data
						this.Cursor=Cursors.WaitCursor;
						// Keep a copy of the current working database in PRSBNOW.MDB before it is
						// overwritten. DataBaseTransfer copies it back if the row transfer reports
						// or throws an error.
						File.Copy(bakFileName,Application.StartupPath+@"\Tmp\PRSBNOW.MDB",true);
						// The working database is replaced by the PRSBTMP.MDB file, which
						// DataBaseTransfer then fills with rows read from the extracted old
						// database.
						File.Copy(Application.StartupPath+@"\Tmp\PRSBTMP.MDB",bakFileName,true);
						DataBaseTransfer(bakFileName);

						//刪除 Tmp 檔案
						try
						{
							// Cleanup errors are swallowed so that a locked temporary file does
							// not hide the result message already shown.
							File.Delete(Application.StartupPath+@"\Tmp\PRSBNOW.MDB");
							File.Delete(Application.StartupPath+@"\Tmp\PRSBBAK.MDB");
						}
						catch
						{
						}
					}
					catch (Exception err)
					{
						Library.PRSB_LIB.ShowMessage(err.Message);
					}
					break;
				case Library.DataAccessType.mdb:
					try
					{
						// The file is copied under the same Tmp name the archive paths produce, so
						// IsOldMdb and the transfer read it the same way.
						File.Copy(fileName,Application.StartupPath+@"\Tmp\PRSBBAK.MDB",true);
						//Load 到 tmp
						//檢查 mdb 格式
						if (!IsOldMdb())					
						{
							File.Copy(Application.StartupPath+@"\Tmp\PRSBBAK.MDB",bakFileName,true);
							//新增欄位
							AddCodingField();
							AddWatermarkField();
							Library.PRSB_LIB.ShowMessage(Library.MessageBySystem.RestoreSuccess);
						}
						else
						{
							File.Copy(bakFileName,Application.StartupPath+@"\Tmp\PRSBNOW.MDB",true);
							File.Copy(Application.StartupPath+@"\Tmp\PRSBTMP.MDB",bakFileName,true);
							DataBaseTransfer(bakFileName);
						}

						//刪除 Tmp 檔案
						try
						{
							File.Delete(Application.StartupPath+@"\Tmp\PRSBNOW.MDB");
							File.Delete(Application.StartupPath+@"\Tmp\PRSBBAK.MDB");
						}
						catch
						{
						}
					}
					catch (Exception err)
					{
						Library.PRSB_LIB.ShowMessage(err.Message);
					}
					break;
			}
		}

		//解開前兩版舊的 ARJ 格式
		private void	DecompressOldFile(string strSrcFileName)
		{

			//複製一份到主程式目錄下，來 unarj
			string desFileName=Application.StartupPath+@"\Tmp\"+Path.GetFileName(strSrcFileName);
			// The archive is copied into the Tmp folder because ARJ.EXE is started from that
			// folder and extracts into its working directory there.
			File.Copy(strSrcFileName,desFileName,true);

			//解 ARJ
			Process MyProcess;
			MyProcess = new Process();
			MyProcess.StartInfo.FileName=Application.StartupPath+@"\Tmp\ARJ.EXE";
			// The file name is passed quoted and relative to the working folder, so a space in it
			// does not split the argument.
			MyProcess.StartInfo.Arguments = " e \""+Path.GetFileName(strSrcFileName)+"\"";
			MyProcess.StartInfo.WorkingDirectory = Path.GetDirectoryName(desFileName);
			MyProcess.Start();
			// This blocks the UI thread until ARJ.EXE exits.
			MyProcess.WaitForExit();
			MyProcess.Dispose();

			//刪除暫存檔
			File.Delete(desFileName);
		}

		//收入在 ARJ 裡面的 MDB 格式
		private void DataBaseTransfer(string strDescFileName)
		{
			// tempDbClass reads through the "ConnectionTmp" connection and descDbClass receives
			// the inserts through Transaction. Each one keeps its own ErrorMsg, and InsertAllTable
			// checks both.
			DataAccessBase tempDbClass=new DataAccessBase();
			DataAccessBase descDbClass=new DataAccessBase();

			string strErrMsg;
			// A row that throws while it is read or converted rolls back like a reported error.
			try
			{
				strErrMsg=InsertAllTable(tempDbClass,descDbClass);
			}
			catch (Exception err)
			{
				strErrMsg=err.Message;
			}

			// An empty string means success. Any other value rolls back by copying PRSBNOW.MDB
			// over the destination, so the new columns are added only after a clean transfer.
			if (strErrMsg!="")
			{
				Library.PRSB_LIB.ShowMessage(strErrMsg);
				File.Copy(Application.StartupPath+@"\Tmp\PRSBNOW.MDB",strDescFileName,true);
			}
			else
			{
				//新增欄位
				AddCodingField();
				AddWatermarkField();

				Library.PRSB_LIB.ShowMessage(Library.MessageBySystem.RestoreSuccess);
			}
			tempDbClass=null;
			descDbClass=null;
		
		}
		/// <summary>
		/// Tables are copied in this order: company, employee, monthpay, password. A read-side
		/// error stops at once, so the later tables and the final Transaction call in
		/// InsertPassword are skipped. Insert-side errors in descDbClass are checked only once all
		/// four tables are done, so the rows after a failed insert are still attempted.
		/// </summary>
		private string InsertAllTable(DataAccessBase tempDbClass,DataAccessBase descDbClass)
		{
			//insert company
			InsertCompany(tempDbClass,descDbClass);
			if (tempDbClass.ErrorMsg!="")
			{
				return tempDbClass.ErrorMsg;
			}

			//insert employee
			InsertEmployee(tempDbClass,descDbClass);
			if (tempDbClass.ErrorMsg!="")
			{
				return tempDbClass.ErrorMsg;
			}

			//insert monthpay
			InsertMonthPay(tempDbClass,descDbClass);
			if (tempDbClass.ErrorMsg!="")
			{
				return tempDbClass.ErrorMsg;
			}

			//insert password
			InsertPassword(tempDbClass,descDbClass);
			if (tempDbClass.ErrorMsg!="")
			{
				return tempDbClass.ErrorMsg;
			}

			if (descDbClass.ErrorMsg!="")
			{
				return descDbClass.ErrorMsg;
			}
			else
			{
				return "";
			}
		}

		private void InsertCompany(DataAccessBase tempDbClass,DataAccessBase descDbClass)
		{
			string strSQL="SELECT * FROM COMPANY";
			// A null reader skips the table without raising anything here, so any error can only
			// come from tempDbClass.ErrorMsg.
			OleDbDataReader dr=(OleDbDataReader) tempDbClass.RunSQL(strSQL,"ConnectionTmp");
			if (dr!=null)
			{
				while (dr.Read())
				{

					string strNewSQL="INSERT INTO COMPANY ";
					strNewSQL=strNewSQL+"(COMPNAME, OWNER, CHIEF, STAFF, TELNO, FAXNO, ACCTOFF, ACCTNO, GIRONO, MEDIANO, ADDRESS) ";
					strNewSQL=strNewSQL+"VALUES ";
					strNewSQL=strNewSQL+"(@COMPNAME, @OWNER, @CHIEF, @STAFF, @TELNO, @FAXNO, @ACCTOFF, @ACCTNO, @GIRONO, @MEDIANO, @ADDRESS) ";

					OleDbParameter[] parms; 
					// The old COMPANY layout uses Chinese column names, and this array maps each
					// one onto the English column in the same position.
					parms=new OleDbParameter[]{
												  new OleDbParameter("@COMPNAME",Library.PRSB_LIB.GetStringValue(dr["公司名稱"])),
												  new OleDbParameter("@OWNER",Library.PRSB_LIB.GetStringValue(dr["公司負責人"])),
												  new OleDbParameter("@CHIEF",Library.PRSB_LIB.GetStringValue(dr["主管"])),
												  new OleDbParameter("@STAFF",Library.PRSB_LIB.GetStringValue(dr["經辦"])),
												  new OleDbParameter("@TELNO",Library.PRSB_LIB.GetStringValue(dr["公司電話"])),
												  new OleDbParameter("@FAXNO",Library.PRSB_LIB.GetStringValue(dr["傳真機號碼"])),
												  new OleDbParameter("@ACCTOFF",Library.PRSB_LIB.GetStringValue(dr["受託局號"])),
												  new OleDbParameter("@ACCTNO",Library.PRSB_LIB.GetStringValue(dr["受託局名"])),
												  new OleDbParameter("@GIRONO",Library.PRSB_LIB.GetStringValue(dr["劃撥帳號"])),
												  new OleDbParameter("@MEDIANO",Library.PRSB_LIB.GetStringValue(dr["媒體管制號碼"])),
												  new OleDbParameter("@ADDRESS",Library.PRSB_LIB.GetStringValue(dr["公司地址"])),
											  };
					// OleDb binds parameters by position and not by name, so the order of this
					// array must match the VALUES list exactly.
					descDbClass.Transaction(strNewSQL,parms);					
				}
				dr.Close();
			}
		}

		private void InsertEmployee(DataAccessBase tempDbClass,DataAccessBase descDbClass)
		{
			string strSQL="SELECT * FROM EMPLOYEE";
			OleDbDataReader dr=(OleDbDataReader) tempDbClass.RunSQL(strSQL,"ConnectionTmp");
			if (dr!=null)
			{
				while (dr.Read())
				{		
					string strNewSQL="INSERT INTO EMPLOYEE ";
					strNewSQL=strNewSQL+"(EMPNO, EMPNAME, IDNO, ACCTOFF, ACCTNO, SALARY, ADDRESS, TELNO, QUITDAY, TAX, OTHERS, NETPAY) ";
					strNewSQL=strNewSQL+"VALUES ";
					strNewSQL=strNewSQL+"(@EMPNO, @EMPNAME, @IDNO, @ACCTOFF, @ACCTNO, @SALARY, @ADDRESS, @TELNO, @QUITDAY, @TAX, @OTHERS, @NETPAY) ";

					OleDbParameter[] parms; 
					// The old EMPLOYEE table already uses the new column names. The money fields
					// go through GetIntegerValue, and QUITDAY is zero-padded to 7 characters.
					parms=new OleDbParameter[]{
												  new OleDbParameter("@EMPNO",Library.PRSB_LIB.GetStringValue(dr["EMPNO"])),
												  new OleDbParameter("@EMPNAME",Library.PRSB_LIB.GetStringValue(dr["EMPNAME"])),
												  new OleDbParameter("@IDNO",Library.PRSB_LIB.GetStringValue(dr["IDNO"])),
												  new OleDbParameter("@ACCTOFF",Library.PRSB_LIB.GetStringValue(dr["ACCTOFF"])),
												  new OleDbParameter("@ACCTNO",Library.PRSB_LIB.GetStringValue(dr["ACCTNO"])),
												  new OleDbParameter("@SALARY",Library.PRSB_LIB.GetIntegerValue(dr["SALARY"])),
												  new OleDbParameter("@ADDRESS",Library.PRSB_LIB.GetStringValue(dr["ADDRESS"])),
												  new OleDbParameter("@TELNO",Library.PRSB_LIB.GetStringValue(dr["TELNO"])),
												  new OleDbParameter("@QUITDAY",GetNewDateFormat(dr["QUITDAY"],7)),
												  new OleDbParameter("@TAX",Library.PRSB_LIB.GetIntegerValue(dr["TAX"])),
												  new OleDbParameter("@OTHERS",Library.PRSB_LIB.GetIntegerValue(dr["OTHERS"])),
												  new OleDbParameter("@NETPAY",Library.PRSB_LIB.GetIntegerValue(dr["NETPAY"])),
											  };
					descDbClass.Transaction(strNewSQL,parms);					
				}
				dr.Close();
			}
		}

		private void InsertMonthPay(DataAccessBase tempDbClass,DataAccessBase descDbClass)
		{
			string strSQL="SELECT * FROM MONTHPAY";
			OleDbDataReader dr=(OleDbDataReader) tempDbClass.RunSQL(strSQL,"ConnectionTmp");
			if (dr!=null)
			{
				while (dr.Read())
				{
					string strNewSQL="INSERT INTO MONTHPAY ";
					strNewSQL=strNewSQL+"(PAYDAY, EMPNO, PAYMNTH, ACCTOFF, ACCTNO, NETPAY, TAX, OTHERS, DELMARK) ";
					strNewSQL=strNewSQL+"VALUES ";
					strNewSQL=strNewSQL+"(@PAYDAY, @EMPNO, @PAYMNTH, @ACCTOFF, @ACCTNO, @NETPAY, @TAX, @OTHERS, @DELMARK) ";

					OleDbParameter[] parms; 
					// PAYDAY is padded to 7 characters and PAYMNTH to 5. DELMARK is passed exactly
					// as read, with no conversion.
					parms=new OleDbParameter[]{
												  new OleDbParameter("@PAYDAY",GetNewDateFormat(dr["PAYDAY"],7)),
												  new OleDbParameter("@EMPNO",Library.PRSB_LIB.GetStringValue(dr["EMPNO"])),
												  new OleDbParameter("@PAYMNTH",GetNewDateFormat(dr["PAYMNTH"],5)),
												  new OleDbParameter("@ACCTOFF",Library.PRSB_LIB.GetStringValue(dr["ACCTOFF"])),
												  new OleDbParameter("@ACCTNO",Library.PRSB_LIB.GetStringValue(dr["ACCTNO"])),
												  new OleDbParameter("@NETPAY",Library.PRSB_LIB.GetIntegerValue(dr["NETPAY"])),
												  new OleDbParameter("@TAX",Library.PRSB_LIB.GetIntegerValue(dr["TAX"])),
												  new OleDbParameter("@OTHERS",Library.PRSB_LIB.GetIntegerValue(dr["OTHERS"])),
												  new OleDbParameter("@DELMARK",dr["DELMARK"])
											  };
					descDbClass.Transaction(strNewSQL,parms);					
				}
				dr.Close();
			}
		}

		private void InsertPassword(DataAccessBase tempDbClass,DataAccessBase descDbClass)
		{
			string strSQL="SELECT * FROM [PASSWORD] ";
			OleDbDataReader dr=(OleDbDataReader) tempDbClass.RunSQL(strSQL,"ConnectionTmp");
			if (dr!=null)
			{
				while (dr.Read())
				{
					string strNewSQL="INSERT INTO [PASSWORD] ";
					strNewSQL=strNewSQL+"(USERID, CODE, [PASSWORD], ISUSE) ";
					strNewSQL=strNewSQL+"VALUES ";
					strNewSQL=strNewSQL+"(@USERID, @CODE, @PASSWORD, @ISUSE) ";

					OleDbParameter[] parms; 
					// A blank CODE becomes "N" and a blank ISUSE becomes "Y". The stored password
					// is converted from the old encoding to the current one.
					parms=new OleDbParameter[]{
												  new OleDbParameter("@USERID",Library.PRSB_LIB.GetStringValue(dr["USERID"])),
												  new OleDbParameter("@CODE",GetBooleanStringValue(dr["CODE"],"N")),
												  new OleDbParameter("@PASSWORD",DecryptFromOldPassword(Library.PRSB_LIB.GetStringValue(dr["PASSWORD"]))),
												  new OleDbParameter("@ISUSE",GetBooleanStringValue(dr["ISUSE"],"Y")),
											  };
					descDbClass.Transaction(strNewSQL,parms);					
				}
				dr.Close();
				// This is the only call that passes true as the third argument to Transaction. It
				// runs once, after all password rows have been sent.
				descDbClass.Transaction(null,null,true);
			}
		}        

		/// <summary>
		/// The comparison is trimmed and case-sensitive. For example, null gives the default, "  "
		/// gives the default, " N " gives "N", and both "n" and "X" give "Y".
		/// </summary>
		private string GetBooleanStringValue(object obj,string defaultVal)
		{
			if (obj == null)
			{
				return defaultVal;
			}
			else
			{
				if (obj.ToString().Trim()=="")
				{
					return defaultVal;
				}
				else
				{
					if (obj.ToString().Trim()=="N")
					{
						return "N";
					}
					else
					{
						return "Y";
					}
				}
			}

		}

		/// <summary>
		/// This pads on the left with zeros and never truncates. For example, "930105" with a len
		/// of 7 becomes "0930105", "9301" with a len of 5 becomes "09301", an 8-character value
		/// stays unchanged, and empty stays empty.
		/// </summary>
		private string GetNewDateFormat(object obj,int len)
		{
			string val=Library.PRSB_LIB.GetStringValue(obj);
			if (val=="")
			{
				return "";
			}
			else
			{
				return val.PadLeft(len, '0');
			}
		}

		//舊密碼解密
		private string DecryptFromOldPassword(string oldPassword)
		{
			// The password is decoded from the old scheme and then re-encoded with the current
			// EncryptPassword.
			string uncodedPassword=Library.PRSB_LIB.DecryptOldPassword(oldPassword);
			return Library.PRSB_LIB.EncryptPassword(uncodedPassword);
		}

		//檢查傳入的 MDB 是不是舊格式
		private bool IsOldMdb()
		{
			// The old layout is recognised by the Chinese company-name column in COMPANY, read
			// through ConnectionTmp. The new layout names that column COMPNAME instead.
			DataAccessBase tempDbClass=new DataAccessBase();
			string strSQLTemp="SELECT * FROM COMPANY";
			DataTable dt=tempDbClass.RunSQL(strSQLTemp,"Table1","ConnectionTmp");
			if (dt.Columns.IndexOf("公司名稱")>=0)
			{
				return true;
			}
			else
			{
				return false;
			}
		}

		//舊版檔案沒有 CODING 欄位，所以要先加一個
		private void AddCodingField()
		{
			string strSQLTemp;
			DataAccessBase tempDbClass=new DataAccessBase();
			//如果是1.1版之前沒有CODING欄位的程式解回來的檔案, 沒有 CODING 欄位, 所以要加
			strSQLTemp="SELECT * FROM COMPANY";
			// The column is added only when the "default" connection's COMPANY table lacks it, so
			// repeating a restore is harmless. AddWatermarkField, AddDetailField and
			// AddDetail_NAMEField follow the same pattern.
			DataTable dt=tempDbClass.RunSQL(strSQLTemp,"Table1","default");
			if (dt.Columns.IndexOf("CODING")>=0)
			{
				//欄位已有
				return;
			}
			else
			{
				//增加欄位
				strSQLTemp="ALTER TABLE COMPANY ADD COLUMN CODING TEXT(8)";
				tempDbClass.RunSQL(strSQLTemp);
			}
		}

		//除了加 CODING 欄位之外，再多加一個 WATERMARK 欄位
		private void AddWatermarkField()
		{
			string strSQLTemp;
			DataAccessBase tempDbClass=new DataAccessBase();

			strSQLTemp="SELECT * FROM COMPANY";
			DataTable dt=tempDbClass.RunSQL(strSQLTemp,"Table1","default");
			if (dt.Columns.IndexOf("WATERMARK")>=0)
			{
				//欄位已有
				return;
			}
			else
			{
				//增加欄位
				strSQLTemp="ALTER TABLE COMPANY ADD COLUMN WATERMARK TEXT(8)";
				tempDbClass.RunSQL(strSQLTemp);
			}
		}

		//改變company 的 TELNO 的欄位長度
		private void AlterTelNoLength()
		{
			string strSQLTemp;
			DataAccessBase tempDbClass=new DataAccessBase();
			// The column is widened only when it is shorter than 21. A length of 15 is altered to
			// TEXT(21), while a length of 21 or more is left alone. If TELNO is missing, the
			// indexer returns null and the resulting exception is reported by the New branch's
			// catch.
			DataTable dt=tempDbClass.GetSchemaTable("COMPANY");
			if (dt.Columns["TELNO"].MaxLength<21)
			{			
				strSQLTemp="ALTER TABLE COMPANY ALTER COLUMN TELNO TEXT(21)";
				tempDbClass.RunSQL(strSQLTemp);
			}
		}
		//改變monthpay
		private void AddDetailField()
		{
			string strSQLTemp;
			DataAccessBase tempDbClass=new DataAccessBase();
			//如果是1.1版之前沒有DETAIL欄位的程式解回來的檔案, 沒有 DETAIL 欄位, 所以要加
			strSQLTemp="SELECT * FROM MONTHPAY";
			DataTable dt=tempDbClass.RunSQL(strSQLTemp,"Table1","default");
			// This adds DETAIL as TEXT(6) to MONTHPAY, and it is called only from the New archive
			// path.
			if (dt.Columns.IndexOf("DETAIL")>=0)
			{
				//欄位已有
				return;
			}
			else
			{
				//增加欄位
				strSQLTemp="ALTER TABLE MONTHPAY ADD COLUMN DETAIL TEXT(6)";
				tempDbClass.RunSQL(strSQLTemp);
			}
		}

		private void AddDetail_NAMEField()
		{
			string strSQLTemp;
			DataAccessBase tempDbClass=new DataAccessBase();
			//沒有 DETAIL_NAME 欄位, 所以要加
			strSQLTemp="SELECT * FROM MONTHPAY";
			DataTable dt=tempDbClass.RunSQL(strSQLTemp,"Table1","default");
			// DETAIL_NAME is added as TEXT(20), also only from the New archive path.
			if (dt.Columns.IndexOf("DETAIL_NAME")>=0)
			{
				//欄位已有
				return;
			}
			else
			{
				//增加欄位
				strSQLTemp="ALTER TABLE MONTHPAY ADD COLUMN DETAIL_NAME TEXT(20)";
				tempDbClass.RunSQL(strSQLTemp);
			}
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		/// <summary>
		/// The button Name values set here are the strings that Button_Click switches on.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PRSB510));
			this.label2 = new System.Windows.Forms.Label();
			this.btnFile = new System.Windows.Forms.Button();
			this.txtFileName = new System.Windows.Forms.TextBox();
			this.btnExit = new System.Windows.Forms.Button();
			this.btnSave = new System.Windows.Forms.Button();
			this.label1 = new System.Windows.Forms.Label();
			this.openFileDialog1 = new System.Windows.Forms.OpenFileDialog();
			this.SuspendLayout();
			// 
			// label2
			// 
			this.label2.Anchor = System.Windows.Forms.AnchorStyles.Top;
			this.label2.AutoSize = true;
			this.label2.ForeColor = System.Drawing.Color.Navy;
			this.label2.Location = new System.Drawing.Point(27, 90);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(65, 12);
			this.label2.TabIndex = 17;
			this.label2.Text = "檔案位置：";
			// 
			// btnFile
			// 
			this.btnFile.Anchor = System.Windows.Forms.AnchorStyles.Top;
			this.btnFile.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(235)), ((System.Byte)(255)), ((System.Byte)(255)));
			this.btnFile.Location = new System.Drawing.Point(465, 86);
			this.btnFile.Name = "btnFile";
			this.btnFile.Size = new System.Drawing.Size(40, 23);
			this.btnFile.TabIndex = 16;
			this.btnFile.Text = "瀏覽";
			this.btnFile.UseVisualStyleBackColor = false;
			this.btnFile.Click += new System.EventHandler(this.Button_Click);
			// 
			// txtFileName
			// 
			this.txtFileName.Anchor = System.Windows.Forms.AnchorStyles.Top;
			this.txtFileName.ForeColor = System.Drawing.Color.Navy;
			this.txtFileName.Location = new System.Drawing.Point(98, 87);
			this.txtFileName.Name = "txtFileName";
			this.txtFileName.Size = new System.Drawing.Size(367, 22);
			this.txtFileName.TabIndex = 15;
			// 
			// btnExit
			// 
			this.btnExit.Anchor = System.Windows.Forms.AnchorStyles.Top;
			this.btnExit.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(235)), ((System.Byte)(255)), ((System.Byte)(255)));
			this.btnExit.Location = new System.Drawing.Point(280, 130);
			this.btnExit.Name = "btnExit";
			this.btnExit.Size = new System.Drawing.Size(75, 23);
			this.btnExit.TabIndex = 14;
			this.btnExit.Text = "離開";
			this.btnExit.UseVisualStyleBackColor = false;
			this.btnExit.Click += new System.EventHandler(this.Button_Click);
			// 
			// btnSave
			// 
			this.btnSave.Anchor = System.Windows.Forms.AnchorStyles.Top;
			this.btnSave.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(235)), ((System.Byte)(255)), ((System.Byte)(255)));
			this.btnSave.Location = new System.Drawing.Point(199, 130);
			this.btnSave.Name = "btnSave";
			this.btnSave.Size = new System.Drawing.Size(75, 23);
			this.btnSave.TabIndex = 13;
			this.btnSave.Text = "確定";
			this.btnSave.UseVisualStyleBackColor = false;
			this.btnSave.Click += new System.EventHandler(this.Button_Click);
			// 
			// label1
			// 
			this.label1.Anchor = System.Windows.Forms.AnchorStyles.Top;
			this.label1.Font = new System.Drawing.Font("新細明體", 16F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(136)));
			this.label1.ForeColor = System.Drawing.Color.Navy;
			this.label1.Location = new System.Drawing.Point(0, 27);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(553, 31);
			this.label1.TabIndex = 12;
			this.label1.Text = "檔案回復作業";
			this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// openFileDialog1
			// 
			this.openFileDialog1.FileName = "openFileDialog1";
			this.openFileDialog1.Title = "請選擇欲回復的檔案";
			// 
			// PRSB510
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(251)), ((System.Byte)(255)), ((System.Byte)(255)));
			this.ClientSize = new System.Drawing.Size(550, 174);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.btnFile);
			this.Controls.Add(this.txtFileName);
			this.Controls.Add(this.btnExit);
			this.Controls.Add(this.btnSave);
			this.Controls.Add(this.label1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Name = "PRSB510";
			this.Text = "檔案回復作業_P510";
			this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
			this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.PRSB510_FormClosed);
			this.Load += new System.EventHandler(this.PRSB510_Load);
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion
	}
}
