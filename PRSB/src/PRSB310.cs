/*
 * A Windows form that prints the salary-deposit summary for one pay date chosen in the combo box.
 * Preview, Print and the watermark export each run the same non-empty date check first. Preview
 * hands the date to a separate viewer form. Print and export fill a Crystal report from the
 * two-table DataSet built by GetRptData. The export renders that report to PDF, then copies every
 * page into a new PDF with the company watermark drawn diagonally underneath. Exiting or closing
 * clears the shared PRSB005.Win310 flag.
 */
namespace PRSB
{
    using CrystalDecisions.CrystalReports.Engine;
    using CrystalDecisions.Shared;
    using PELDERIX.Library.DataAccess;
    using iTextSharp.text.pdf;
    using PRSB.Library;
    using System;
    using System.ComponentModel;
    using System.Data;
    using System.Data.OleDb;
    using System.Drawing;
    using System.IO;
    using System.Text;
    using System.Windows.Forms;

    public class PRSB310 : Form
    {
        private IContainer components;
        private Button btnExit;
        private Button btnPrint;
        private Button btnPreview;
        private ComboBox cmbPayDay;
        private Label label3;
        private Label label2;
        private Label label1;
        private PrintDialog printDialog1;
        private Button btnWatermark;
        /// <summary>
        /// Set only by the constructor that takes the caller; FormClosed reports back through it.
        /// </summary>
        private PRSB005 parent;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(PRSB310));
            this.btnExit = new Button();
            this.btnPrint = new Button();
            this.btnPreview = new Button();
            this.cmbPayDay = new ComboBox();
            this.label3 = new Label();
            this.label2 = new Label();
            this.label1 = new Label();
            this.printDialog1 = new PrintDialog();
            this.btnWatermark = new Button();
            this.SuspendLayout();
            this.btnExit.Anchor = AnchorStyles.Top;
            this.btnExit.BackColor = Color.FromArgb(235, 255, 255);
            this.btnExit.Location = new Point(348, 131);
            this.btnExit.Name = "btnExit";
            this.btnExit.Size = new Size(75, 23);
            this.btnExit.TabIndex = 15;
            this.btnExit.Text = "離開";
            this.btnExit.UseVisualStyleBackColor = false;
            this.btnExit.Click += new EventHandler(this.Button_Click);
            this.btnPrint.Anchor = AnchorStyles.Top;
            this.btnPrint.BackColor = Color.FromArgb(235, 255, 255);
            this.btnPrint.Location = new Point(105, 131);
            this.btnPrint.Name = "btnPrint";
            this.btnPrint.Size = new Size(75, 23);
            this.btnPrint.TabIndex = 14;
            this.btnPrint.Text = "列印";
            this.btnPrint.UseVisualStyleBackColor = false;
            this.btnPrint.Click += new EventHandler(this.Button_Click);
            this.btnPreview.Anchor = AnchorStyles.Top;
            this.btnPreview.BackColor = Color.FromArgb(235, 255, 255);
            this.btnPreview.Location = new Point(24, 131);
            this.btnPreview.Name = "btnPreview";
            this.btnPreview.Size = new Size(75, 23);
            this.btnPreview.TabIndex = 13;
            this.btnPreview.Text = "預覽";
            this.btnPreview.UseVisualStyleBackColor = false;
            this.btnPreview.Click += new EventHandler(this.Button_Click);
            this.cmbPayDay.Anchor = AnchorStyles.Top;
            this.cmbPayDay.ForeColor = Color.Navy;
            this.cmbPayDay.FormattingEnabled = true;
            this.cmbPayDay.ImeMode = ImeMode.Disable;
            this.cmbPayDay.Location = new Point(198, 85);
            this.cmbPayDay.MaxLength = 7;
            this.cmbPayDay.Name = "cmbPayDay";
            this.cmbPayDay.Size = new Size(80, 20);
            this.cmbPayDay.TabIndex = 12;
            this.cmbPayDay.Leave += new EventHandler(this.cmbPayDay_Leave);
            this.cmbPayDay.KeyPress += new KeyPressEventHandler(this.cmbPayDay_KeyPress);
            this.label3.Anchor = AnchorStyles.Top;
            this.label3.AutoSize = true;
            this.label3.ForeColor = Color.Navy;
            this.label3.Location = new Point(284, 90);
            this.label3.Name = "label3";
            this.label3.Size = new Size(79, 12);
            this.label3.TabIndex = 11;
            this.label3.Text = "(民國年/月/日)";
            this.label2.Anchor = AnchorStyles.Top;
            this.label2.AutoSize = true;
            this.label2.Font = new Font("新細明體", 9f, FontStyle.Regular, GraphicsUnit.Point, 136);
            this.label2.ForeColor = Color.Navy;
            this.label2.Location = new Point(76, 90);
            this.label2.Name = "label2";
            this.label2.Size = new Size(125, 12);
            this.label2.TabIndex = 10;
            this.label2.Text = "請輸入薪資轉存日期：";
            this.label2.TextAlign = ContentAlignment.MiddleRight;
            this.label1.Anchor = AnchorStyles.Top;
            this.label1.Font = new Font("新細明體", 16f, FontStyle.Bold, GraphicsUnit.Point, 136);
            this.label1.ForeColor = Color.Navy;
            this.label1.Location = new Point(49, 27);
            this.label1.Name = "label1";
            this.label1.Size = new Size(350, 23);
            this.label1.TabIndex = 9;
            this.label1.Text = "列印委託代存薪資總表";
            this.label1.TextAlign = ContentAlignment.MiddleCenter;
            this.btnWatermark.Anchor = AnchorStyles.Top;
            this.btnWatermark.BackColor = Color.FromArgb(235, 255, 255);
            this.btnWatermark.Location = new Point(186, 131);
            this.btnWatermark.Name = "btnWatermark";
            this.btnWatermark.Size = new Size(156, 23);
            this.btnWatermark.TabIndex = 20;
            this.btnWatermark.Text = "匯出含浮水印PDF檔";
            this.btnWatermark.UseVisualStyleBackColor = false;
            this.btnWatermark.Click += new EventHandler(this.Button_Click);
            this.AutoScaleDimensions = new SizeF(6f, 12f);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = Color.FromArgb(251, 255, 255);
            this.ClientSize = new Size(447, 177);
            this.Controls.Add(this.btnWatermark);
            this.Controls.Add(this.btnExit);
            this.Controls.Add(this.btnPrint);
            this.Controls.Add(this.btnPreview);
            this.Controls.Add(this.cmbPayDay);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.FormBorderStyle = FormBorderStyle.Fixed3D;
            this.Icon = (Icon) resources.GetObject("$this.Icon");
            this.Name = "PRSB310";
            this.Text = "委託代存薪資總表列印作業_P310";
            this.WindowState = FormWindowState.Maximized;
            this.Load += new EventHandler(this.PRSB310_Load);
            this.FormClosed += new FormClosedEventHandler(this.PRSB310_FormClosed);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        public PRSB310()
        {
            this.InitializeComponent();
        }

        public PRSB310(PRSB005 caller)
        {
            this.parent = caller;
            this.InitializeComponent();
        }

        /// <summary>
        /// Collects every failed check into one message joined by newlines and keeps the first
        /// failing control for focus. Returns false so Button_Click skips the action; today the
        /// only check is an empty date.
        /// </summary>
        private bool btnPreviewClicking()
        {
            string message = "";
            string separator = "";
            object focusTarget = null;
            if (this.cmbPayDay.Text == "")
            {
                message = message + separator + "轉存日期不可為空白";
                separator = "\n";
                if (focusTarget == null)
                {
                    focusTarget = this.cmbPayDay;
                }
            }
            if (message != "")
            {
                PRSB.Library.PRSB_LIB.ShowMessage(message);
                PRSB.Library.PRSB_LIB.SetFocus(focusTarget);
                return false;
            }
            return true;
        }

        private void btnPreviewClick()
        {
            PRSB31000 viewer = new PRSB31000();
            // The date goes to a static property on the viewer type, not the instance, with
            // backslashes stripped as in the other actions.
            PRSB31000.PayDay = this.cmbPayDay.Text.Replace(@"\", "");
            viewer.ShowDialog();
        }

        private void btnPrintClick()
        {
            string strDate = this.cmbPayDay.Text.Replace(@"\", "");
            DataSet rptData = this.GetRptData(strDate);
            PRSB310R01 report = new PRSB310R01();
            report.SetDataSource(rptData);
            // The same report and DataSet as the PDF export are sent to the print dialog here.
            PRSB.Library.PRSB_LIB.SetPrint(this.printDialog1, report, 2);
        }

        private void btnWatermarkClick()
        {
            string strDate = this.cmbPayDay.Text.Replace(@"\", "");
            DataSet rptData = this.GetRptData(strDate);
            PRSB310R01 report = new PRSB310R01();
            report.SetDataSource(rptData);
            // The report is rendered to PDF in memory so iTextSharp can re-read it page by page
            // before the save dialog is shown.
            Stream stream = report.ExportToStream(ExportFormatType.PortableDocFormat);
            using (PdfReader reader = new PdfReader(stream))
            {
                SaveFileDialog dialog = new SaveFileDialog {
                    Filter = "Pdf Files|*.pdf",
                    FileName = this.cmbPayDay.Text
                };
                // Cancelling the save dialog returns before any file is created.
                if (dialog.ShowDialog() != DialogResult.OK)
                {
                    return;
                }
                using (FileStream output = new FileStream(dialog.FileName, FileMode.Create, FileAccess.Write))
                {
                    // Every output page uses the first source page's size and rotation.
                    iTextSharp.text.Rectangle pageSizeWithRotation = reader.GetPageSizeWithRotation(1);
                    iTextSharp.text.Document document = new iTextSharp.text.Document(pageSizeWithRotation);
                    PdfWriter writer = PdfWriter.GetInstance(document, output);
                    string watermark = this.GetWatermark();
                    document.Open();
                    // iTextSharp numbers pages from 1, so the loop runs 1 through NumberOfPages
                    // inclusive.
                    for (int i = 1; i <= reader.NumberOfPages; i++)
                    {
                        document.NewPage();
                        // The font path is built from the Windows system folder's sibling Fonts
                        // directory.
                        string name = Environment.GetFolderPath(Environment.SpecialFolder.System) + @"\..\Fonts\kaiu.ttf";
                        BaseFont font = BaseFont.CreateFont(name, BaseFont.IDENTITY_H, BaseFont.NOT_EMBEDDED);
                        PdfImportedPage page = writer.GetImportedPage(reader, i);
                        // Text drawn on the under-layer sits beneath the page content added later.
                        PdfContentByte directContentUnder = writer.DirectContentUnder;
                        directContentUnder.BeginText();
                        directContentUnder.SetFontAndSize(font, 36f);
                        directContentUnder.SetRgbColorFill(152, 253, 0);
                        // Two diagonal runs of the watermark text, starting at (206, 802) and (30,
                        // 420) in PDF points from the bottom-left corner.
                        float[] xPositions = new float[] { 206f, 30f };
                        float[] yPositions = new float[] { 802f, 420f };
                        for (int j = 0; j < xPositions.Length; j++)
                        {
                            for (int k = 0; k < watermark.Length; k++)
                            {
                                // Each character is drawn centred, then the point moves 50 right
                                // and 58 down, so the second character of the first run lands at
                                // (256, 744) and the third at (306, 686).
                                directContentUnder.ShowTextAligned(PdfContentByte.ALIGN_CENTER, watermark[k].ToString(), xPositions[j], yPositions[j], 0f);
                                xPositions[j] += 50f;
                                yPositions[j] -= 58f;
                            }
                        }
                        directContentUnder.EndText();
                        // Adding the imported page after the text puts the report content on top
                        // of the watermark in the same layer.
                        directContentUnder.AddTemplate(page, 0f, 0f);
                    }
                    document.Close();
                    writer.Close();
                }
            }
        }

        /// <summary>
        /// Dispatches on the control's Name, so renaming a button in the designer silently disables
        /// its branch.
        /// </summary>
        private void Button_Click(object sender, EventArgs e)
        {
            switch (((Button) sender).Name)
            {
                case "btnPreview":
                    this.Cursor = Cursors.WaitCursor;
                    if (this.btnPreviewClicking())
                    {
                        this.btnPreviewClick();
                    }
                    this.Cursor = Cursors.Default;
                    break;

                case "btnPrint":
                    this.Cursor = Cursors.WaitCursor;
                    if (this.btnPreviewClicking())
                    {
                        this.btnPrintClick();
                    }
                    this.Cursor = Cursors.Default;
                    break;

                case "btnWatermark":
                    this.Cursor = Cursors.WaitCursor;
                    if (this.btnPreviewClicking())
                    {
                        this.btnWatermarkClick();
                    }
                    this.Cursor = Cursors.Default;
                    break;

                case "btnExit":
                    // Clears the flag before closing; FormClosed also clears it and asks whether
                    // to continue.
                    PRSB005.Win310 = false;
                    this.Close();
                    break;
            }
        }

        /// <summary>
        /// Returns a DataSet with RptTable1 holding company details and RptTable2 holding per-group
        /// pay totals for strDate. RptTable3 is used only for the ENCODE check and is not added.
        /// </summary>
        public DataSet GetRptData(string strDate)
        {
            // The _BAR columns are copies of their source columns so the raw values and the
            // barcode-formatted values can both reach the report.
            string cmdText = "SELECT COMPNAME, CHIEF, STAFF, TELNO, FAXNO, ACCTOFF, ACCTOFF AS ACCTOFF_BAR, ACCTNO, GIRONO, GIRONO AS GIRONO_BAR, ADDRESS FROM COMPANY ";
            DataAccessBase rSQL = new DataAccessBase();
            DataTable dt = rSQL.RunSQL(cmdText, "RptTable1", "default");
            // Rewrites account, giro and phone fields in place with the library formatters before
            // the table is added to the DataSet.
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                dt.Rows[i]["ACCTOFF"] = PRSB.Library.PRSB_LIB.SetAcctNo(dt.Rows[i]["ACCTOFF"].ToString());
                dt.Rows[i]["ACCTOFF_BAR"] = PRSB.Library.PRSB_LIB.SetAcctNo_Bar(dt.Rows[i]["ACCTOFF_BAR"].ToString());
                dt.Rows[i]["ACCTNO"] = PRSB.Library.PRSB_LIB.SetAcctNo(dt.Rows[i]["ACCTNO"].ToString());
                dt.Rows[i]["GIRONO"] = PRSB.Library.PRSB_LIB.SetGiroNo(dt.Rows[i]["GIRONO"].ToString());
                dt.Rows[i]["GIRONO_BAR"] = PRSB.Library.PRSB_LIB.SetGiroNo_Bar(dt.Rows[i]["GIRONO_BAR"].ToString());
                dt.Rows[i]["TELNO"] = PRSB.Library.PRSB_LIB.SetPhoneFormat(dt.Rows[i]["TELNO"].ToString());
                dt.Rows[i]["FAXNO"] = PRSB.Library.PRSB_LIB.SetPhoneFormat(dt.Rows[i]["FAXNO"].ToString());
            }
            DataSet rptData = new DataSet();
            rptData.Tables.Add(dt);
            OleDbParameter[] encodeParams = new OleDbParameter[] { new OleDbParameter("@PAYDAY", strDate) };
            OleDbParameter[] summaryParams = new OleDbParameter[] { new OleDbParameter("@PAYDAY", strDate) };
            // Appending 'A' with the Access & operator turns a Null ENCODE into "A", the same as
            // an empty ENCODE, so Null and empty count as one value.
            cmdText = "SELECT a.PAYDAY, Max(a.ENCODE & 'A' ) AS MaxENCODE, Min(a.ENCODE & 'A') AS MinENCODE\r\n            FROM MONTHPAY a inner join EMPLOYEE b on a.EMPNO = b.EMPNO WHERE (((a.PAYDAY)=@PAYDAY)) GROUP BY a.PAYDAY";
            DataTable encodeTable = rSQL.RunSQL(cmdText, "RptTable3", encodeParams);
            // If the pay date's rows do not all share one ENCODE, it is cleared for every row of
            // that date. Example: rows "X" and Null give MaxENCODE "XA" and MinENCODE "A", so both
            // rows are set to ''.
            if ((encodeTable.Rows.Count > 0) && (encodeTable.Rows[0]["MaxENCODE"].ToString() != encodeTable.Rows[0]["MinENCODE"].ToString()))
            {
                // Single quotes are doubled so the date can sit inside the quoted literal.
                rSQL.RunSQL("update MONTHPAY set ENCODE = '' where PAYDAY = '" + (strDate ?? "").Replace("'", "''") + "'");
            }
            StringBuilder sb = new StringBuilder();
            sb.Append("SELECT a.PAYDAY, a.ENCODE, COUNT(a.EMPNO) AS PAY_COUNT, SUM(a.NETPAY) AS PAY_SUM, ");
            // PAY_COUNT_BAR and PAY_SUM_BAR are selected as ENCODE only to create the columns; the
            // loop below overwrites them from PAY_COUNT and PAY_SUM.
            sb.Append("a.DETAIL, a.DETAIL_NAME, a.PAYDAY AS PAYDAY_BAR, a.ENCODE AS PAY_COUNT_BAR, a.ENCODE AS PAY_SUM_BAR, a.DETAIL AS DETAIL_BAR ");
            sb.Append("FROM MONTHPAY a ");
            sb.Append("INNER JOIN EMPLOYEE b on a.EMPNO = b.EMPNO ");
            sb.Append("WHERE a.PAYDAY=@PAYDAY ");
            // Unlike the ENCODE check above, this query drops zero-pay rows and rows marked
            // deleted.
            sb.Append("AND a.NETPAY <> 0 ");
            sb.Append("AND a.DELMARK=FALSE ");
            sb.Append("GROUP BY a.PAYDAY, a.ENCODE, a.DETAIL, a.DETAIL_NAME");
            DataTable summaryTable = rSQL.RunSQL(sb.ToString(), "RptTable2", summaryParams);
            rptData.Tables.Add(summaryTable);
            // The table is already in the DataSet, so these edits change the data the report
            // receives.
            for (int j = 0; j < summaryTable.Rows.Count; j++)
            {
                summaryTable.Rows[j]["PAYDAY"] = PRSB.Library.PRSB_LIB.SetDateFormat(summaryTable.Rows[j]["PAYDAY"].ToString());
                summaryTable.Rows[j]["PAYDAY_BAR"] = PRSB.Library.PRSB_LIB.SetDateFormat_Bar(summaryTable.Rows[j]["PAYDAY_BAR"].ToString());
                summaryTable.Rows[j]["PAY_COUNT_BAR"] = PRSB.Library.PRSB_LIB.SetNum_Bar(summaryTable.Rows[j]["PAY_COUNT"].ToString());
                summaryTable.Rows[j]["PAY_SUM_BAR"] = PRSB.Library.PRSB_LIB.SetNum_Bar(summaryTable.Rows[j]["PAY_SUM"].ToString());
                summaryTable.Rows[j]["DETAIL_BAR"] = PRSB.Library.PRSB_LIB.SetNum_Bar(summaryTable.Rows[j]["DETAIL_BAR"].ToString());
            }
            return rptData;
        }

        /// <summary>
        /// Reads WATERMARK from the first COMPANY row, and uses a fixed default text when there is
        /// no row or the value is empty.
        /// </summary>
        private string GetWatermark()
        {
            string stringValue = string.Empty;
            DataAccessBase rSQL = new DataAccessBase();
            string cmdText = "SELECT WATERMARK FROM COMPANY";
            DataTable table = rSQL.RunSQL(cmdText, "Table1", "default");
            if (table.Rows.Count != 0)
            {
                stringValue = PRSB.Library.PRSB_LIB.GetStringValue(table.Rows[0]["WATERMARK"]);
            }
            if (stringValue == string.Empty)
            {
                stringValue = "郵政薪資轉存系統";
            }
            return stringValue;
        }

        private void cmbPayDay_KeyPress(object sender, KeyPressEventArgs e)
        {
            // Keystrokes are filtered by the library, so the date cannot be typed with non-numeric
            // characters unless that helper allows them.
            PRSB.Library.PRSB_LIB.InputNumberOnly(sender, e);
        }

        private void cmbPayDay_Leave(object sender, EventArgs e)
        {
            // Validates the date when focus leaves the combo box, before any button click.
            PRSB.Library.PRSB_LIB.CheckDateContains(this.cmbPayDay);
        }

        private void PRSB310_FormClosed(object sender, FormClosedEventArgs e)
        {
            // Only when the user confirms does the form report back to the parent with a null
            // value.
            if (PRSB.Library.PRSB_LIB.ConfirmMessage("是否繼續『列印薪存團體戶存款單』作業?"))
            {
                this.parent.SetReturnValue("PRSB310", null);
            }
            PRSB005.Win310 = false;
        }

        private void PRSB310_Load(object sender, EventArgs e)
        {
            // Fills the pay-date list through the library helper and puts focus on it so the user
            // can choose or type a date at once.
            PRSB.Library.PRSB_LIB.GetAllNetPay(this.cmbPayDay);
            PRSB.Library.PRSB_LIB.SetFocus(this.cmbPayDay);
        }
    }
}
