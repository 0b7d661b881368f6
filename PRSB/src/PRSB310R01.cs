namespace PRSB
{
    using CrystalDecisions.CrystalReports.Engine;

    /// <summary>
    /// 薪存團體戶存款單報表（PRSB310 列印、預覽、匯出 PDF 共用）。
    /// The designed .rpt layout belongs to the Crystal Reports runtime, which this project does not
    /// rebuild: with the stand-in (stubs/CrystalDecisions) the report renders its data set
    /// (RptTable1 company, RptTable2 totals by DETAIL) as a listing of tables and rows.
    /// </summary>
    public class PRSB310R01 : ReportClass
    {
    }
}
