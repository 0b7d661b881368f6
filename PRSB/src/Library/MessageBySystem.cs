namespace PRSB.Library
{
    /// <summary>
    /// 系統共用訊息
    /// </summary>
    public static class MessageBySystem
    {
        /// <summary>
        /// 登入：密碼錯誤（PRSB001）
        /// </summary>
        public const string PassWordErr = "密碼錯誤，請重新輸入。";

        /// <summary>
        /// 登入：查無此使用者代號（PRSB001）
        /// </summary>
        public const string NoUserId = "查無此使用者代號，請重新輸入。";

        /// <summary>
        /// 轉存日期早於今天（PRSB201）
        /// </summary>
        public const string CanNotLessThanSystemDate = "您所輸入之日期不可小於系統日。";

        /// <summary>
        /// 匯出檔案已存在，確認是否覆蓋（PRSB205、PRSB215、PRSB501）
        /// </summary>
        public const string FileExist = "檔案已存在，是否覆蓋原檔案?";

        /// <summary>
        /// 所選轉存日期不是最近一次的轉存日期，確認是否仍要製作媒體檔（PRSB215）
        /// </summary>
        public const string IsPayDateDuplicate = "您所選擇的轉存日期不是最近一次的轉存日期，是否仍要製作該日期的媒體檔案?";

        /// <summary>
        /// 檔案回復完成（PRSB510）
        /// </summary>
        public const string RestoreSuccess = "檔案回復完成！";
    }
}
