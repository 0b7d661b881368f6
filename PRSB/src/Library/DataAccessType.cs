namespace PRSB.Library
{
    /// <summary>
    /// 回復檔案（PRSB510）的格式，依副檔名判斷
    /// </summary>
    public enum DataAccessType
    {
        /// <summary>
        /// 新版備份：以 BZip2 壓縮的資料庫（.bz）
        /// </summary>
        New,
        /// <summary>
        /// 舊版備份：ARJ 壓縮檔（.arj）
        /// </summary>
        Old,
        /// <summary>
        /// 未壓縮的資料庫檔（.mdb 及其他）
        /// </summary>
        mdb
    }
}
