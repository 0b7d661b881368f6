/*
 * Shared static helpers for the payroll-transfer forms: message boxes and a built-in input dialog,
 * null-tolerant value conversion, CSV quoting and splitting, ROC date strings, combo boxes filled
 * from the EMPLOYEE and MONTHPAY tables, the fixed-width media-file table and its checksum, report
 * display and Code 39 text, and environment and configuration probes. LoginUserId and LoginCode
 * are process-wide mutable state that any form can read. GetStringValue is the common null/DBNull
 * normaliser, and most converters, selectors and formatters here pass their input through it
 * first.
 */
using System;
using System.Collections.Specialized;
using System.Configuration;
using System.Configuration.Internal;
using System.Data;
using System.Data.Common;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using CrystalDecisions.CrystalReports.Engine;
using PELDERIX.Library.DataAccess;
using PELDERIX.Library.Security;
using PELDERIX.POST.Security;

//PRSB_LIB：共用函式
//目的：各作業畫面共用的訊息、日期、員工與轉存日期選單、媒體檔及報表欄位格式。
namespace PRSB.Library
{
    /// <summary>
    /// 郵政薪資轉存系統共用函式
    /// </summary>
    public static class PRSB_LIB
    {
        /// <summary>
        /// 訊息視窗標題
        /// </summary>
        private const string Caption = "郵政薪資轉存系統";

        #region 登入資訊
        /// <summary>
        /// 登入的使用者代號（PRSB001 設定）
        /// </summary>
        public static string LoginUserId = "";

        /// <summary>
        /// 登入使用者的 CODE（PRSB001 設定）
        /// </summary>
        public static string LoginCode = "";
        #endregion

        #region 訊息與輸入
        /// <summary>
        /// 顯示訊息（確定）
        /// </summary>
        public static void ShowMessage(string message)
        {
            MessageBox.Show(message, Caption, MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        /// <summary>
        /// 確認訊息（是/否），按「是」傳回 true
        /// </summary>
        public static bool ConfirmMessage(string message)
        {
            return MessageBox.Show(message, Caption, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes;
        }

        /// <summary>
        /// 確認訊息（確定/取消），按「確定」傳回 true
        /// </summary>
        public static bool ConfirmMessageOKCancel(string message)
        {
            // Pressing Esc or using the window's close button returns Cancel, so dismissing the
            // box also yields false.
            return MessageBox.Show(message, Caption, MessageBoxButtons.OKCancel, MessageBoxIcon.Question) == DialogResult.OK;
        }

        /// <summary>
        /// 確認訊息（是/否/取消），傳回所按的按鈕
        /// </summary>
        public static DialogResult ConfirmMessageYesNoCancel(string message)
        {
            // Callers compare the result with Yes, No and Cancel themselves; dismissing the box
            // with Esc also returns Cancel.
            return MessageBox.Show(message, Caption, MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);
        }

        /// <summary>
        /// 重試訊息（重試/取消），按「重試」傳回 true
        /// </summary>
        public static bool RetryMessage(string message)
        {
            return MessageBox.Show(message, Caption, MessageBoxButtons.RetryCancel, MessageBoxIcon.Warning) == DialogResult.Retry;
        }

        /// <summary>
        /// 輸入視窗：顯示提示與預設值，按「確定」傳回輸入的文字，取消傳回空字串
        /// </summary>
        public static string InputMessage(string prompt, string defaultValue, Form owner)
        {
            // The dialog is built in code on each call and disposed when the using block ends, so
            // its text is read before that happens.
            using (Form form = new Form())
            {
                Label label = new Label();
                label.Text = prompt;
                label.SetBounds(12, 12, 296, 20);

                TextBox textBox = new TextBox();
                textBox.Text = defaultValue;
                textBox.SetBounds(12, 36, 296, 22);

                Button btnOK = new Button();
                btnOK.Text = "確定";
                // Setting DialogResult on a button makes a click close the modal form with that
                // result, so no click handler is needed.
                btnOK.DialogResult = DialogResult.OK;
                btnOK.SetBounds(152, 68, 75, 25);

                Button btnCancel = new Button();
                btnCancel.Text = "取消";
                btnCancel.DialogResult = DialogResult.Cancel;
                btnCancel.SetBounds(233, 68, 75, 25);

                form.Text = Caption;
                form.ClientSize = new Size(320, 105);
                form.FormBorderStyle = FormBorderStyle.FixedDialog;
                form.StartPosition = FormStartPosition.CenterParent;
                form.MinimizeBox = false;
                form.MaximizeBox = false;
                form.ShowInTaskbar = false;
                form.Controls.AddRange(new Control[] { label, textBox, btnOK, btnCancel });
                // These map Enter to OK and Esc to Cancel.
                form.AcceptButton = btnOK;
                form.CancelButton = btnCancel;

                // The dialog is modal over owner. Closing it with the title-bar button also
                // returns Cancel, so that path falls through to the empty string.
                if (form.ShowDialog(owner) == DialogResult.OK)
                {
                    return textBox.Text.Trim();
                }
                // Callers get "" both for Cancel and for OK on blank or all-space input, because
                // the text above is trimmed.
                return "";
            }
        }

        /// <summary>
        /// 將焦點移到指定的控制項（null 不處理）
        /// </summary>
        public static void SetFocus(object control)
        {
            // The as cast turns null, or any object that is not a Control, into null, which is
            // then ignored without an error.
            Control target = control as Control;
            if (target != null)
            {
                target.Focus();
            }
        }

        /// <summary>
        /// KeyPress 事件：只允許數字與控制鍵（如 Backspace）
        /// </summary>
        public static void InputNumberOnly(object sender, KeyPressEventArgs e)
        {
            // Setting Handled stops the character from reaching the control. Control characters
            // pass, so Backspace and Ctrl+V still work, and text pasted that way is not filtered
            // by this handler.
            if (!char.IsControl(e.KeyChar) && (e.KeyChar < '0' || e.KeyChar > '9'))
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// 將例外附加寫入指定資料夾下的 PRSB.log（寫入失敗時忽略，不影響原流程）
        /// </summary>
        public static void WriteLog(Exception ex, string folder)
        {
            try
            {
                // Each entry is an invariant-culture timestamp plus ex.ToString(), which includes
                // the type, message and stack trace, so one entry can span several lines.
                string entry = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) + " " + ex + Environment.NewLine;
                // AppendAllText creates PRSB.log if it is missing. A missing folder or a locked
                // file throws, and the empty catch swallows it.
                File.AppendAllText(Path.Combine(folder, "PRSB.log"), entry, Encoding.UTF8);
            }
            catch (Exception)
            {
            }
        }
        #endregion

        #region 取值
        /// <summary>
        /// 字串值：null 或 DBNull 傳回空字串，其餘去除前後空白
        /// </summary>
        public static string GetStringValue(object value)
        {
            if (value == null || value == DBNull.Value)
            {
                return "";
            }
            // Leading and trailing whitespace is trimmed, so "  " and DBNull both end up as "".
            return value.ToString().Trim();
        }

        /// <summary>
        /// 整數值：null、DBNull 或空白傳回 0
        /// </summary>
        public static int GetIntegerValue(object value)
        {
            // The blank check goes through GetStringValue, but the conversion uses the raw value.
            // For example, "12" gives 12, while "1.5" or "abc" throw from Convert.ToInt32.
            if (GetStringValue(value) == "")
            {
                return 0;
            }
            return Convert.ToInt32(value);
        }

        /// <summary>
        /// 匯入檔的「本次不發薪」欄：Y（或 True）為 true，其餘為 false
        /// </summary>
        public static bool GetBooleanValue(object value)
        {
            // Upper-casing first makes "y", "true" and "True" all count. Anything else, including
            // "N", "1" or blank, is false.
            string text = GetStringValue(value).ToUpperInvariant();
            return text == "Y" || text == "TRUE";
        }

        /// <summary>
        /// CSV 匯出欄位：含逗號或雙引號時加上雙引號（內含雙引號重複一次），使其仍為一欄
        /// </summary>
        public static string SetCsvValue(string value)
        {
            // Only a comma or a double quote triggers quoting. For example, a,b becomes "a,b" and
            // say "hi" becomes "say ""hi""".
            if (value.IndexOfAny(new char[] { ',', '"' }) > -1)
            {
                return "\"" + value.Replace("\"", "\"\"") + "\"";
            }
            return value;
        }

        /// <summary>
        /// CSV 匯入一行：只在雙引號外的逗號分欄，加了雙引號的欄位去掉雙引號（SetCsvValue 的反向）
        /// </summary>
        public static string[] GetCsvValues(string line)
        {
            // The lookahead splits at a comma only when an even number of quotes follows it up to
            // the end of the line, which means the comma lies outside any quoted field. For
            // example, 1,"a,b",2 splits into 1, "a,b" and 2.
            string[] values = Regex.Split(line, ",(?=(?:[^\"]*\"[^\"]*\")*[^\"]*$)");
            for (int i = 0; i < values.Length; i++)
            {
                // Length > 1 keeps a field made of a single quote from being stripped. Inner ""
                // pairs turn back into one quote, so "say ""hi""" yields say "hi". Fields are not
                // trimmed.
                if (values[i].Length > 1 && values[i].StartsWith("\"") && values[i].EndsWith("\""))
                {
                    values[i] = values[i].Substring(1, values[i].Length - 2).Replace("\"\"", "\"");
                }
            }
            return values;
        }
        #endregion

        #region 日期
        /// <summary>
        /// 日期字串，ChineseDate 為民國 yyyMMdd，例：2024-03-15 為 1130315
        /// </summary>
        public static string GetDateString(DateTime date, SystemDateTimeType type)
        {
            // SystemDateTimeType 目前只有 ChineseDate
            return (date.Year - 1911).ToString("000") + date.Month.ToString("00") + date.Day.ToString("00");
        }

        /// <summary>
        /// 今天的日期字串（格式同 GetDateString）
        /// </summary>
        public static string GetSystemDateTime(SystemDateTimeType type)
        {
            // This uses local time, so the result follows the machine's clock and time zone.
            return GetDateString(DateTime.Now, type);
        }

        /// <summary>
        /// 顯示用日期：1130315 為 113/03/15，年月 11302 為 113/02，其他文字不變
        /// </summary>
        public static string SetDateFormat(string date)
        {
            // Seven digits are read as yyyMMdd and five as yyyMM purely by length. The value is
            // not checked as a real date, so 1131399 still becomes 113/13/99.
            if (date != null && Regex.IsMatch(date, "^[0-9]{7}$"))
            {
                return date.Substring(0, 3) + "/" + date.Substring(3, 2) + "/" + date.Substring(5, 2);
            }
            if (date != null && Regex.IsMatch(date, "^[0-9]{5}$"))
            {
                return date.Substring(0, 3) + "/" + date.Substring(3, 2);
            }
            // Null, six-digit text and already formatted text such as 113/03/15 come back
            // unchanged.
            return date;
        }

        /// <summary>
        /// 所得年月檢查：五位數字 yyyMM，月份 01～12
        /// </summary>
        public static bool CheckMonth(string month)
        {
            // Any three digits pass as the year, including 000. For example, 11302 is valid, while
            // 11313 and 1130 are not.
            return month != null && Regex.IsMatch(month, "^[0-9]{3}(0[1-9]|1[0-2])$");
        }
        #endregion

        #region 員工與轉存日期選單
        /// <summary>
        /// 員工選單：每位員工一項「員工編號 姓名」，依員工編號排序
        /// </summary>
        public static void GetAllUsers(ComboBox cmb)
        {
            DataTable dt = new DataAccessBase().RunSQL("SELECT EMPNO, EMPNAME FROM EMPLOYEE ORDER BY EMPNO", "Table1", "default");
            // Items are cleared before the null check, so a null table leaves an empty list rather
            // than stale entries.
            cmb.Items.Clear();
            if (dt == null)
            {
                return;
            }
            foreach (DataRow dr in dt.Rows)
            {
                // Trim drops the trailing space when EMPNAME is blank, so that item is just the
                // number. GetEmployeeNameValue and CheckUserContains rely on the first space
                // separating the number from the name.
                cmb.Items.Add((GetStringValue(dr["EMPNO"]) + " " + GetStringValue(dr["EMPNAME"])).Trim());
            }
        }

        /// <summary>
        /// 拆開員工選單項目：[0] 員工編號，[1] 姓名（只有編號時只有 [0]）
        /// </summary>
        public static string[] GetEmployeeNameValue(string text)
        {
            // The split limit of 2 keeps any later spaces inside the name, so "A001 X Y" gives
            // [A001, X Y].
            return GetStringValue(text).Split(new char[] { ' ' }, 2);
        }

        /// <summary>
        /// 身分證統一編號選單：項目為不重複的 IDNO；
        /// Tag 為 DataTable（IDNO、EMPNO、EMPNOCOMBO =「員工編號 姓名」），含每位員工
        /// </summary>
        public static void GetAllEmpIdNo(ComboBox cmb)
        {
            // The Tag table is attached and Items cleared before the query runs, so callers find a
            // DataTable in Tag even when the query returns null; it is then empty.
            DataTable tag = new DataTable("EmpIdNo");
            tag.Columns.Add("IDNO", typeof(string));
            tag.Columns.Add("EMPNO", typeof(string));
            tag.Columns.Add("EMPNOCOMBO", typeof(string));
            cmb.Tag = tag;
            cmb.Items.Clear();

            DataTable dt = new DataAccessBase().RunSQL("SELECT IDNO, EMPNO, EMPNAME FROM EMPLOYEE ORDER BY IDNO, EMPNO", "Table1", "default");
            if (dt == null)
            {
                return;
            }
            string lastIdNo = "";
            foreach (DataRow dr in dt.Rows)
            {
                string idNo = GetStringValue(dr["IDNO"]);
                string empNo = GetStringValue(dr["EMPNO"]);
                // Every employee row goes into Tag, including rows with a blank IDNO, so several
                // EMPNO rows can share one IDNO when looked up after a selection.
                tag.Rows.Add(idNo, empNo, (empNo + " " + GetStringValue(dr["EMPNAME"])).Trim());
                // 已依 IDNO 排序，與前一筆不同即為新的身分證號
                if (idNo != "" && idNo != lastIdNo)
                {
                    // Blank IDNO values never become items, but they still update lastIdNo below.
                    cmb.Items.Add(idNo);
                }
                lastIdNo = idNo;
            }
        }

        /// <summary>
        /// 拆開身分證選單項目：[0] 身分證統一編號
        /// </summary>
        public static string[] GetEmployeeIdNoValue(string text)
        {
            // Items here hold only the IDNO, so the split usually returns one element, the whole
            // trimmed text.
            return GetStringValue(text).Split(' ');
        }

        /// <summary>
        /// 員工選單離開時檢查：輸入的員工編號等於某項目的編號即選取該項目，查無則清除並提示
        /// </summary>
        public static void CheckUserContains(ComboBox cmb)
        {
            string text = cmb.Text.Trim();
            // Contains checks the untrimmed text for an exact item match. Only when that fails is
            // the trimmed text compared below as a bare employee number.
            if (text == "" || cmb.Items.Contains(cmb.Text))
            {
                return;
            }
            foreach (object item in cmb.Items)
            {
                // The comparison is exact and case-sensitive, so a001 does not match an item
                // numbered A001. The first match in EMPNO order is selected.
                if (GetEmployeeNameValue(item.ToString())[0] == text)
                {
                    cmb.SelectedItem = item;
                    return;
                }
            }
            cmb.Text = "";
            ShowMessage("查無此員工編號，請重新輸入。");
        }

        /// <summary>
        /// 轉存日期選單：MONTHPAY 中不重複的 PAYDAY，由新到舊
        /// </summary>
        public static void GetAllNetPay(ComboBox cmb)
        {
            // Descending order puts the most recent PAYDAY at index 0. Blank values are skipped
            // below.
            DataTable dt = new DataAccessBase().RunSQL("SELECT DISTINCT PAYDAY FROM MONTHPAY ORDER BY PAYDAY DESC", "Table1", "default");
            cmb.Items.Clear();
            if (dt == null)
            {
                return;
            }
            foreach (DataRow dr in dt.Rows)
            {
                string payDay = GetStringValue(dr["PAYDAY"]);
                if (payDay != "")
                {
                    cmb.Items.Add(payDay);
                }
            }
        }

        /// <summary>
        /// 轉存日期選單離開時檢查：輸入的日期不在選單中則清除並提示
        /// </summary>
        public static void CheckDateContains(ComboBox cmb)
        {
            // Blank text is accepted without a message. Any other text must match an item exactly,
            // with no trimming.
            if (cmb.Text == "" || CheckDateContainsExtra(cmb))
            {
                return;
            }
            cmb.Text = "";
            ShowMessage("查無此轉存日期之薪資資料，請重新輸入。");
        }

        /// <summary>
        /// 輸入的轉存日期是否為選單中的日期
        /// </summary>
        public static bool CheckDateContainsExtra(ComboBox cmb)
        {
            // Items.Contains compares with Equals, so the match is ordinal and case-sensitive, and
            // a trailing space makes it fail.
            return cmb.Items.Contains(cmb.Text);
        }
        #endregion

        #region 媒體檔（PRSB215）
        /// <summary>
        /// 每張 1.44 MB 磁片可存的記錄筆數。
        /// 每筆記錄 80 字元加換行 CR LF = 82 bytes；
        /// 1.44 MB 磁片（FAT12）共 2880 磁區 × 512 bytes，扣除開機磁區 1、FAT 2 × 9、根目錄 14 共 33 磁區，
        /// 可用 2847 × 512 = 1,457,664 bytes；1,457,664 / 82 = 17,776.4，取 17,776 筆。
        /// </summary>
        public const int FileCount = 17776;

        /// <summary>
        /// 媒體檔記錄欄位（皆為字串，依檔案中的順序，合計 80 字元）
        /// </summary>
        public static DataTable InitialPayTable()
        {
            DataTable dt = new DataTable("PayTable");
            // The column order here is the record layout. GetEncode walks Columns in this same
            // order, so reordering columns changes every checksum.
            foreach (string name in new string[] { "CARDNO", "OFFNO", "SPACE1", "GIRONO", "PAYDAY", "ACCTOFF", "ACCTNO", "IDNO", "NETPAY", "DETAIL", "SPACE2" })
            {
                dt.Columns.Add(name, typeof(string));
            }
            return dt;
        }

        /// <summary>
        /// 轉存金額：以分為單位，十位數字前補零，例：42000 為 0004200000
        /// </summary>
        public static string GetNetPayString(string netPay)
        {
            // Parsing uses the invariant culture, so the decimal separator must be a dot.
            // Math.Round on a decimal rounds half to even, so 12.345 becomes 1234.5 and then 1234
            // cents.
            long cents = (long)Math.Round(decimal.Parse(netPay.Trim(), CultureInfo.InvariantCulture) * 100);
            return cents.ToString(CultureInfo.InvariantCulture).PadLeft(10, '0');
        }

        /// <summary>
        /// 媒體檔檢核碼（存於 MONTHPAY.ENCODE），8 位數字。
        /// 規則：各筆記錄依欄位順序相接（即檔案中每筆 80 字元，不含換行），所有記錄依序串成一串
        /// c1 c2 … cn（字元碼），以多項式累算 h = (h × 269 + ck) mod 99999989（h 起始為 0，
        /// 即 Σ ck × 269^(n-k)），結果前補零為 8 位。99999989 為小於 10^8 的最大質數，269 為其原根，
        /// 所以（檔案少於約一億字元時）任一字元被改動、任兩個字元互換（含不同記錄間），檢核碼必定改變；
        /// 字元的權數隨位置而不同，記錄調換順序或增刪時，檢核碼也會改變（僅約一億分之一的機率巧合相同）。
        /// </summary>
        public static string GetEncode(DataTable table)
        {
            const long modulus = 99999989L;
            const long radix = 269L;
            // Horner evaluation keeps code below modulus after each step. code × 269 plus a char
            // code stays near 2.7e10 at most, well inside long, so nothing overflows.
            long code = 0;
            foreach (DataRow dr in table.Rows)
            {
                foreach (DataColumn dc in table.Columns)
                {
                    // DBNull.ToString() is empty, so a null field adds no characters. Each char
                    // contributes its UTF-16 code: for "AB", h = 65, then 65 × 269 + 66 = 17551.
                    foreach (char c in dr[dc].ToString())
                    {
                        code = (code * radix + c) % modulus;
                    }
                }
            }
            // The result is padded to eight digits, so 17551 becomes 00017551.
            return code.ToString("00000000");
        }
        #endregion

        #region 報表欄位（PRSB310）
        /// <summary>
        /// 局號/帳號顯示格式：補足 7 位，最後一碼為檢查碼，例：1234567 為 123456-7
        /// </summary>
        public static string SetAcctNo(string acctNo)
        {
            // Short input is zero-padded first, so 123 becomes 0000123 and shows as 000012-3.
            return SetCheckDigit(acctNo, 7);
        }

        /// <summary>
        /// 劃撥帳號顯示格式：補足 8 位，最後一碼為檢查碼，例：12345678 為 1234567-8
        /// </summary>
        public static string SetGiroNo(string giroNo)
        {
            return SetCheckDigit(giroNo, 8);
        }

        /// <summary>
        /// 局號/帳號條碼（Code 39）：*7 位數字*
        /// </summary>
        public static string SetAcctNo_Bar(string acctNo)
        {
            return SetBarCode(acctNo, 7);
        }

        /// <summary>
        /// 劃撥帳號條碼（Code 39）：*8 位數字*
        /// </summary>
        public static string SetGiroNo_Bar(string giroNo)
        {
            return SetBarCode(giroNo, 8);
        }

        /// <summary>
        /// 日期條碼（Code 39）：*1130315*
        /// </summary>
        public static string SetDateFormat_Bar(string date)
        {
            // Length 0 means no padding, and non-digits are stripped, so 113/03/15 gives
            // *1130315*.
            return SetBarCode(date, 0);
        }

        /// <summary>
        /// 數字條碼（Code 39）：*數字*
        /// </summary>
        public static string SetNum_Bar(string number)
        {
            return SetBarCode(number, 0);
        }

        /// <summary>
        /// 電話顯示格式：(區碼)局碼-末四碼，例：0223456789 為 (02)2345-6789；
        /// 區碼 037、049、082、089 為三碼，其餘 0 開頭者為兩碼，無區碼只加「-」；
        /// 含數字以外文字（如分機）或太短者原樣傳回
        /// </summary>
        public static string SetPhoneFormat(string phone)
        {
            // Parentheses and dashes are removed first, so already formatted input is reformatted
            // the same way. Spaces or extension text make the pattern fail, and the trimmed
            // original is returned.
            string number = ReplacePhoneFormat(phone);
            if (!Regex.IsMatch(number, "^[0-9]{6,}$"))
            {
                return GetStringValue(phone);
            }
            string area = "";
            if (number.StartsWith("0"))
            {
                // Three-digit area codes come from this fixed list. For example, 0371234567 takes
                // (037) and leaves 1234567, which later becomes (037)123-4567.
                area = Regex.IsMatch(number, "^0(37|49|82|89)") ? number.Substring(0, 3) : number.Substring(0, 2);
                number = number.Substring(area.Length);
                area = "(" + area + ")";
            }
            // At least five digits must remain after the area code so the part before the dash is
            // not empty. For example, 021234 leaves 1234 and is returned unchanged.
            if (number.Length < 5)
            {
                return GetStringValue(phone);
            }
            // The last four digits always follow the dash and the prefix takes the rest, so
            // 1234567 without an area code becomes 123-4567.
            return area + number.Substring(0, number.Length - 4) + "-" + number.Substring(number.Length - 4);
        }

        /// <summary>
        /// 去除 SetPhoneFormat 加上的「(」「)」「-」
        /// </summary>
        public static string ReplacePhoneFormat(string phone)
        {
            return GetStringValue(phone).Replace("(", "").Replace(")", "").Replace("-", "");
        }

        /// <summary>
        /// 列印報表：列印對話框預設份數，按「確定」後以所選印表機與份數列印
        /// </summary>
        public static void SetPrint(PrintDialog dialog, ReportDocument report, int copies)
        {
            // Copies is a short, so the count is cast before the dialog opens. PrintToPrinter
            // reads the count back from the dialog, so a number the user changes there wins, and
            // nothing prints if the dialog is cancelled.
            dialog.PrinterSettings.Copies = (short)copies;
            if (dialog.ShowDialog() == DialogResult.OK)
            {
                report.PrintOptions.PrinterName = dialog.PrinterSettings.PrinterName;
                report.PrintToPrinter(dialog.PrinterSettings.Copies, false, 0, 0);
            }
        }

        /// <summary>
        /// 數字補足長度後，在最後一碼（檢查碼）前加「-」；空白或非數字原樣傳回
        /// </summary>
        private static string SetCheckDigit(string value, int length)
        {
            string number = GetStringValue(value);
            // Only all-digit text is reformatted. Blank text fails the + quantifier and comes back
            // as "".
            if (!Regex.IsMatch(number, "^[0-9]+$"))
            {
                return number;
            }
            // PadLeft never shortens, so a longer value keeps all its digits and the dash goes
            // before its last one: 123456789 with length 7 gives 12345678-9.
            number = number.PadLeft(length, '0');
            return number.Substring(0, number.Length - 1) + "-" + number.Substring(number.Length - 1);
        }

        /// <summary>
        /// Code 39 條碼文字：取出數字（length > 0 時前補零至該長度），前後加「*」；沒有數字傳回空字串
        /// </summary>
        private static string SetBarCode(string value, int length)
        {
            // Non-digits are dropped rather than rejected, so A12-3 with length 7 gives *0000123*.
            string number = Regex.Replace(GetStringValue(value), "[^0-9]", "");
            if (number == "")
            {
                return "";
            }
            return "*" + number.PadLeft(length, '0') + "*";
        }
        #endregion

        #region 帳號、Excel 與執行環境
        /// <summary>
        /// 郵局局號/帳號檢查：1～7 位數字
        /// </summary>
        public static bool CheckAcctNo(string acctNo)
        {
            return acctNo != null && Regex.IsMatch(acctNo, "^[0-9]{1,7}$");
        }

        /// <summary>
        /// Excel 連線字串格式（appSettings connExcel 解密）：{0} 為檔案，{1} 為其他屬性（如 HDR=NO）
        /// </summary>
        public static string GetConnExcel()
        {
            string value = ConfigurationManager.AppSettings["connExcel"];
            // A missing or empty key returns "" without calling Decrypt. Otherwise the stored
            // value is passed to Decrypt, and any error it raises propagates.
            if (string.IsNullOrEmpty(value))
            {
                return "";
            }
            return SecurityV1.Decrypt(value);
        }

        /// <summary>
        /// 資料夾路徑結尾補上目錄分隔字元
        /// </summary>
        public static string AddSlash(string folder)
        {
            if (string.IsNullOrEmpty(folder) || folder.EndsWith("\\") || folder.EndsWith("/"))
            {
                // Either separator counts as already ending the path, and null or empty input
                // returns "". For example, C:\Data gives C:\Data\ on Windows.
                return folder ?? "";
            }
            return folder + Path.DirectorySeparatorChar;
        }

        /// <summary>
        /// 資料庫 Provider（appSettings DbProvider）
        /// </summary>
        public static string DbProvider
        {
            get
            {
                // A missing key yields "" rather than null.
                return ConfigurationManager.AppSettings["DbProvider"] ?? "";
            }
        }

        /// <summary>
        /// 是否可使用資料庫元件：System.Data.OleDb 可取得 Provider 並建立連線
        /// </summary>
        public static bool CheckMDAC()
        {
            try
            {
                // GetFactory throws when the invariant name is not registered, and the catch turns
                // that into false. The connection is only created and disposed, never opened, so
                // no database file is touched.
                using (DbConnection conn = DbProviderFactories.GetFactory("System.Data.OleDb").CreateConnection())
                {
                    return conn != null;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// 是否已安裝報表元件：可載入 CrystalDecisions.CrystalReports.Engine
        /// </summary>
        public static bool CheckCrystalReport()
        {
            // LoadWithPartialName returns null when the assembly cannot be found. Other load
            // errors throw and are turned into false.
            try
            {
                // 以部分名稱載入：先找程式目錄，再找 GAC（已安裝的 Crystal Reports 執行環境）
#pragma warning disable 618
                return Assembly.LoadWithPartialName("CrystalDecisions.CrystalReports.Engine") != null;
#pragma warning restore 618
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// 是否為 64 位元處理程序
        /// </summary>
        public static bool Is64BitProcess
        {
            get
            {
                return Environment.Is64BitProcess;
            }
        }

        /// <summary>
        /// 是否為 64 位元作業系統
        /// </summary>
        public static bool Is64BitOperatingSystem
        {
            get
            {
                return Environment.Is64BitOperatingSystem;
            }
        }

        /// <summary>
        /// 將 appSettings PELDERIX_Library_Security（PasswordRule.Init 讀取）指向程式目錄下的 security.xml，只改記憶體中的設定
        /// </summary>
        public static void UpdateSecurityFilePath()
        {
            const string key = "PELDERIX_Library_Security";
            string path = GetSecurityFilePath(false);

            // .NET Framework：AppSettings 每次傳回同一個唯讀集合，暫時解除唯讀後設定
            NameValueCollection settings = ConfigurationManager.AppSettings;
            // IsReadOnly is a non-public property of NameObjectCollectionBase. Reflection clears
            // it so the indexer can write, then sets it again so the collection stays read-only
            // for other code.
            PropertyInfo readOnly = typeof(NameObjectCollectionBase).GetProperty("IsReadOnly", BindingFlags.Instance | BindingFlags.NonPublic);
            readOnly.SetValue(settings, false, null);
            settings[key] = path;
            readOnly.SetValue(settings, true, null);

            // Mono：AppSettings 每次由快取的 Configuration 重新產生集合，需改該 Configuration 的 appSettings 區段
            if (ConfigurationManager.AppSettings[key] != path)
            {
                // Every static non-public field of ConfigurationManager is probed. Only values
                // that implement IInternalConfigSystem are searched further.
                foreach (FieldInfo systemField in typeof(ConfigurationManager).GetFields(BindingFlags.Static | BindingFlags.NonPublic))
                {
                    object configSystem = systemField.GetValue(null);
                    if (!(configSystem is IInternalConfigSystem))
                    {
                        continue;
                    }
                    foreach (FieldInfo configField in configSystem.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic))
                    {
                        // Any instance field holding a Configuration has its appSettings entry
                        // replaced. Removing first makes the added value the only one for the key,
                        // and nothing is saved to disk.
                        Configuration config = configField.GetValue(configSystem) as Configuration;
                        if (config != null)
                        {
                            config.AppSettings.Settings.Remove(key);
                            config.AppSettings.Settings.Add(key, path);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// security.xml 路徑：程式目錄下的 security.xml（程式只以 false 呼叫）
        /// </summary>
        public static string GetSecurityFilePath(bool fromConfig)
        {
            return Path.Combine(Application.StartupPath, "security.xml");
        }

        /// <summary>
        /// 密碼加密（與 PASSWORD 資料表所存相同）
        /// </summary>
        public static string EncryptPassword(string password)
        {
            return ValidateUser.GetEncryptPassword(password, false);
        }

        /// <summary>
        /// 舊版（ARJ 時期）檔案的密碼為明碼，去除前後空白後傳回
        /// </summary>
        public static string DecryptOldPassword(string password)
        {
            return GetStringValue(password);
        }

        /// <summary>
        /// 目前使用的資料庫檔：連線 default 的 Data Source（|AppPath| 換成程式目錄）
        /// </summary>
        public static string GetDataSourcePath()
        {
            ConnectionStringSettings setting = ConfigurationManager.ConnectionStrings["default"];
            DbConnectionStringBuilder builder = new DbConnectionStringBuilder();
            // LockItem serves as the marker of an encrypted connection string: when it is set, the
            // string is decrypted before it is parsed.
            builder.ConnectionString = setting.LockItem ? SecurityV1.Decrypt(setting.ConnectionString) : setting.ConnectionString;
            object dataSource;
            // TryGetValue leaves dataSource null when the key is absent, and GetStringValue turns
            // that into "". DbConnectionStringBuilder matches keys without regard to case.
            builder.TryGetValue("Data Source", out dataSource);
            // This is a plain text replacement. With BaseDirectory C:\App\, |AppPath|data.mdb
            // becomes C:\App\data.mdb.
            return GetStringValue(dataSource).Replace("|AppPath|", AppDomain.CurrentDomain.BaseDirectory);
        }

        /// <summary>
        /// 回復檔案格式（依副檔名，不分大小寫）：.bz 為新版，.arj 為舊版，其他為 mdb
        /// </summary>
        public static DataAccessType CheckDataAccessType(string fileName)
        {
            // Null becomes "" and falls through to mdb. Only the last extension counts, so
            // a.mdb.bz is New, and case is ignored, so .ARJ is Old.
            switch (Path.GetExtension(fileName ?? "").ToLowerInvariant())
            {
                case ".bz":
                    return DataAccessType.New;
                case ".arj":
                    return DataAccessType.Old;
                default:
                    return DataAccessType.mdb;
            }
        }
        #endregion
    }
}
