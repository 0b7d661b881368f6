namespace PRSB.Library
{
    /// <summary>
    /// 系統日期格式
    /// </summary>
    public enum SystemDateTimeType
    {
        /// <summary>
        /// 民國日期 yyyMMdd（年 = 西元年 - 1911，三位數），例：2024-03-15 為 1130315
        /// </summary>
        ChineseDate
    }
}
