// Stand-in for the Crystal Reports runtime (CrystalDecisions.Windows.Forms), written for the PRSB
// project: Crystal Reports is a renderer this project does not rebuild. The viewer shows the
// report as text (each table's name, columns and rows) in a read-only text box filling the
// control, instead of the designed page layout.
namespace CrystalDecisions.Windows.Forms
{
    using CrystalDecisions.CrystalReports.Engine;
    using System.Drawing;
    using System.Windows.Forms;

    /// <summary>Shows a report: set ReportSource to a ReportDocument.</summary>
    public class CrystalReportViewer : UserControl
    {
        private readonly TextBox textBox;
        private object reportSource;

        public CrystalReportViewer()
        {
            this.textBox = new TextBox();
            this.textBox.Name = "textBox";
            this.textBox.Multiline = true;
            this.textBox.ReadOnly = true;
            this.textBox.WordWrap = false;
            this.textBox.ScrollBars = ScrollBars.Both;
            this.textBox.BackColor = Color.White;
            this.textBox.Font = new Font(FontFamily.GenericMonospace, 10f);
            this.textBox.Dock = DockStyle.Fill;
            this.Controls.Add(this.textBox);
        }

        /// <summary>
        /// The report shown: a ReportDocument is rendered as text at once; null clears the view.
        /// Other sources (such as an .rpt path) are not supported by the stand-in and say so.
        /// </summary>
        public object ReportSource
        {
            get { return this.reportSource; }
            set
            {
                this.reportSource = value;
                ReportDocument report = value as ReportDocument;
                if (report != null)
                {
                    this.textBox.Text = report.RenderText();
                }
                else if (value == null)
                {
                    this.textBox.Text = "";
                }
                else
                {
                    this.textBox.Text = "The Crystal Reports stand-in shows ReportDocument objects only.";
                }
                this.textBox.Select(0, 0);
            }
        }
    }
}
