namespace PRSB
{
    using CrystalDecisions.Windows.Forms;
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;

    /// <summary>
    /// 列印薪存團體戶存款單預覽：PRSB310 的預覽視窗。Set PayDay before ShowDialog; on load the
    /// deposit-slip report PRSB310R01 is built on PRSB310.GetRptData(PayDay) and shown in a
    /// viewer filling the form.
    /// </summary>
    public class PRSB31000 : Form
    {
        /// <summary>The pay day to preview (ROC date "yyyMMdd"), set by PRSB310 before showing.</summary>
        public static string PayDay;

        private IContainer components;
        private CrystalReportViewer crystalReportViewer1;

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
            this.crystalReportViewer1 = new CrystalReportViewer();
            this.SuspendLayout();
            this.crystalReportViewer1.Dock = DockStyle.Fill;
            this.crystalReportViewer1.Location = new Point(0, 0);
            this.crystalReportViewer1.Name = "crystalReportViewer1";
            this.crystalReportViewer1.Size = new Size(792, 557);
            this.crystalReportViewer1.TabIndex = 0;
            this.AutoScaleDimensions = new SizeF(6f, 12f);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = Color.FromArgb(251, 255, 255);
            this.ClientSize = new Size(792, 557);
            this.Controls.Add(this.crystalReportViewer1);
            this.Name = "PRSB31000";
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "列印薪存團體戶存款單預覽";
            this.WindowState = FormWindowState.Maximized;
            this.Load += new EventHandler(this.PRSB31000_Load);
            this.ResumeLayout(false);
        }

        public PRSB31000()
        {
            this.InitializeComponent();
        }

        private void PRSB31000_Load(object sender, EventArgs e)
        {
            PRSB310R01 report = new PRSB310R01();
            // PRSB310 is only borrowed for its query: it is built without being shown, and
            // disposed here (disposing a form never shown raises no FormClosed, so its closing
            // prompt does not run).
            using (PRSB310 source = new PRSB310())
            {
                report.SetDataSource(source.GetRptData(PayDay));
            }
            this.crystalReportViewer1.ReportSource = report;
        }
    }
}
