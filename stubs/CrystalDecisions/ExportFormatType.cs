// Stand-in for the Crystal Reports runtime (CrystalDecisions.Shared), written for the PRSB
// project: Crystal Reports is a renderer this project does not rebuild. Only the export format
// the program uses is defined. See ReportDocument.cs for what the stand-in does.
namespace CrystalDecisions.Shared
{
    /// <summary>Export formats of <c>ReportDocument.ExportToStream</c>; only PDF is used.</summary>
    public enum ExportFormatType
    {
        /// <summary>Adobe PDF.</summary>
        PortableDocFormat = 5
    }
}
