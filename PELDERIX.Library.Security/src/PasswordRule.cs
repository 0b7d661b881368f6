/*
 * Holds a password policy in static fields, read from an XML file whose path comes from the
 * PELDERIX_Library_Security app setting, and applies it. ValidatePassword checks a new password,
 * IsRepeat compares it with history columns of a user row, and RuleMsg and ModifyRuleMsg describe
 * the policy as text. Init must run first. Until a file loads, every setting stays at zero or
 * false, which turns off the length, lock and expiry checks and lets ValidatePassword accept
 * digits only. ValidateUser calls Init before each login check.
 */
using System;
using System.Collections;
using System.IO;
using System.Data;
using System.Text;
using System.Configuration;

namespace PELDERIX.Library.Security {
/// <summary>
/// 密碼檢查規則
/// </summary>
	public struct PasswordCheckRule {
		/// <summary>
		/// 檢查項目 英數值_大寫字母_小寫字母
		/// </summary>
		public char CheckType;
		/// <summary>
		/// 最小數值
		/// </summary>
		public int MinChr;
		/// <summary>
		/// 最大數值
		/// </summary>
		public int MaxChr;
		/// <summary>
		/// 是否已檢查完成
		/// </summary>
		public bool IsOK;
		/// <summary>
		/// PasswordCheckRule
		/// </summary>
		public PasswordCheckRule(char CheckType, int MinChr, int MaxChr) {
			this.CheckType=CheckType;
			this.MinChr=MinChr;
			this.MaxChr=MaxChr;
			IsOK=false;
		}
	}
	/// <summary>
	/// 密碼安全政策
	/// </summary>
	public class PasswordRule {
		private static byte MaxLenData=0;//密碼允許最大長度,0-不檢查
		private static byte MinLenData=0;//密碼允許最小長度,0-不檢查
		private static byte MaxErrorCountData=0;//允許錯誤次數,0-不檢查
		private static byte LockHourData=0;//允許錯誤次數,刻意延後時間
		private static byte ValidityDaysData=0;//無修改天數後不允許登入,0-不檢查
		private static bool IsFirstModifyData=false;//是否首次登入需修改
		/// <summary>
		/// Comma-separated DataRow column names that hold earlier encrypted passwords; the number
		/// of entries is the history depth shown in ModifyRuleMsg.
		/// </summary>
		private static string LastRepeatPassword="";//歷程密碼欄位
		private static byte IsAcceptSpecialCharData=0;//0-不允許特殊字元 1-允許特殊字元 2-要求
		private static bool IsAcceptMixData=false;//允許混合資料
		private static bool IsAcceptUpperLowerData=false;//只允許大寫字母或小寫字母
		private static string DefaultPasswordData="";//預設密碼
		#region ConfigurePath
		/// <summary>
		/// ConfigurePath
		/// </summary>
		private static string ConfigurePath="";
		/// <summary>
		/// ErrorMsg
		/// </summary>
		private static string ErrorMsg="";
		#endregion
		#region Configuration settings
		/// <summary>
		/// Configuration DataSet
		/// </summary>
		private static DataSet ConfigureTemp=null;
		/// <summary>
		/// ValidityDays
		/// </summary>
		public static byte ValidityDays {
			get {
				return ValidityDaysData;
			}
		}
		/// <summary>
		/// LockHour
		/// </summary>
		public static byte LockHour {
			get {
				return LockHourData;
			}
		}
		/// <summary>
		/// MaxErrCount
		/// </summary>
		public static byte MaxErrCount {
			get {
				return MaxErrorCountData;
			}
		}
		/// <summary>
		/// 是否首次登入需修改密碼
		/// </summary>
		public static bool IsFirstModify {
			get {
				return IsFirstModifyData;
			}
		}
		/// <summary>
		/// 檢查密碼歷程欄位
		/// </summary>
		public static string RepeatPasswordColumn {
			get {
				return LastRepeatPassword.ToString();
			}
		}
		/// <summary>
		/// 預設密碼
		/// </summary>
		public static string DefaultPassword {
			get {
				return DefaultPasswordData;
			}
		}
		/// <summary>
		/// Password MaxLen
		/// </summary>
		public static byte MaxLen {
			get {
				return MaxLenData;
			}
		}
		/// <summary>
		/// Password MinLen
		/// </summary>
		public static byte MinLen {
			get {
				return MinLenData;
			}
		}
		#endregion
		/// <summary>
		/// 密碼規格定義
		/// </summary>
		public static string RuleMsg {
			get {
				StringBuilder PasswordMsg=new StringBuilder();
				if(MinLenData>0) {
					PasswordMsg.AppendLine("密碼長度不得少於 " + MinLenData.ToString() + " 個字元;");
				}
				if(MaxLenData>0) {
					PasswordMsg.AppendLine("密碼長度不得超過 " + MaxLenData.ToString() + " 個字元;");
				}
				// With mixing off, only the digit rule exists in ValidatePassword, so the text
				// permits digits only.
				if(!IsAcceptMixData) {
					PasswordMsg.AppendLine("允許數值資料;");
				} else {
					if (IsAcceptUpperLowerData) {
						PasswordMsg.AppendLine("需同時具有大小寫字母;");
					} else { 
						PasswordMsg.AppendLine("允許英數值資料;");
					}
				}
				if(IsAcceptSpecialCharData==2) {
					PasswordMsg.AppendLine("至少需含一位特殊字元;");
				} else if(IsAcceptSpecialCharData==1) { 
					PasswordMsg.AppendLine("允許特殊字元;");
				}
				return PasswordMsg.ToString();
			}
		}
		/// <summary>
		/// 密碼更改時密碼規格定義
		/// </summary>
		public static string ModifyRuleMsg {
			get {
				StringBuilder PasswordMsg=new StringBuilder();
				PasswordMsg.AppendLine(PasswordRule.RuleMsg);
				if(!string.IsNullOrEmpty(LastRepeatPassword)) {
					// Counts the column names, e.g. "A,B,C" gives 3 generations.
					PasswordMsg.AppendFormat("密碼不可與前 {0} 代相同;", LastRepeatPassword.Split(',').Length);
					PasswordMsg.AppendLine();
				}
				return PasswordMsg.ToString();
			}
		}
		/// <summary>
		/// 起始化
		/// </summary>
		public static  void Init() {
			// ConfigureTemp stays null when the setting or the file is missing, so later calls try
			// again; once the file has been read it is not loaded again, even if it lacked the
			// table.
			if(ConfigureTemp==null) {
				if(Array.IndexOf(ConfigurationManager.AppSettings.AllKeys, "PELDERIX_Library_Security")>=0) {
					ConfigurePath=ConfigurationManager.AppSettings["PELDERIX_Library_Security"].ToString();
					LoadConfigure();
				}
			}
		}
		/// <summary>
		/// 密碼檢查規則
		/// </summary>
		/// <param name="Password">檢查密碼</param>
		/// <returns>true-符合,false-密碼方位不對</returns>
		public static bool ValidatePassword(string Password) {
			bool IsOK=true;
			//檢查長度
			IsOK=MaxLenData>0 && Password.Trim().Length>MaxLenData ? false : IsOK;
			IsOK=MinLenData>0 && Password.Trim().Length<MinLenData ? false: IsOK;
			if(IsOK) {
				ArrayList RuleExprAry=new ArrayList();
				// 'M' marks a rule characters may use; 'N' marks one that at least one character
				// must match.
				char[] CheckChr={'M','N'};
				RuleExprAry.Add(new PasswordCheckRule(CheckChr[0], 48, 57));
				if(IsAcceptMixData) {
					// With upper and lower case required, both letter rules become 'N', so both
					// cases must appear; otherwise letters are optional.
					RuleExprAry.Add(new PasswordCheckRule(CheckChr[Convert.ToInt16(IsAcceptUpperLowerData)], 65, 90));
					RuleExprAry.Add(new PasswordCheckRule(CheckChr[Convert.ToInt16(IsAcceptUpperLowerData)], 97, 122));
				}
				if(IsAcceptSpecialCharData>0) {
					// The special rule is mandatory only for setting 2. Its range 33-126 also
					// covers digits and letters, but digits hit the earlier digit rule first and
					// letters are excluded by the test below.
					RuleExprAry.Add(new PasswordCheckRule(CheckChr[IsAcceptSpecialCharData>1 ? 1 : 0], 33, 126));
				}
				PasswordCheckRule[] RuleExpr;
				RuleExpr=(PasswordCheckRule[])RuleExprAry.ToArray(typeof(PasswordCheckRule));
				if(RuleExpr.Length>0) {
					//基本字元檢查
					for(int i=0; i<Password.Length; i++) {
						// Each character must fall in some rule's range; the first match marks
						// that rule as seen and ends the search, so rule order decides which rule
						// a character counts for.
						int Pos=Convert.ToInt32(Password[i]);
						bool IsCheckChr=false;
						for(int j=0; j<RuleExpr.Length; j++) {
							//特殊字元範圍 33-126 不含英文字母
							if(Pos>=RuleExpr[j].MinChr && Pos<=RuleExpr[j].MaxChr && !(RuleExpr[j].MaxChr==126 && char.IsLetter(Password[i]))) {
								// Sets the flag on the array element itself; a copy of the struct
								// would lose it.
								RuleExpr[j].IsOK=true;
								IsCheckChr=true;
								break;
							}
						}
						// A character outside every range, such as a space or a non-ASCII letter,
						// fails the whole password.
						if(!IsCheckChr) {
							IsOK=false;
							break;
						}
					}
					//特定字元最低需符合是否通過
					if(IsOK) {
						// Example with upper and lower case required and no special characters:
						// "abc123" leaves the uppercase 'N' rule unmatched and fails, while "aB1"
						// passes. An empty password passes this step only when no 'N' rule exists.
						for(int j=0; j<RuleExpr.Length; j++) {
							if(!RuleExpr[j].IsOK && RuleExpr[j].CheckType=='N') {
								IsOK=false;
								break;
							}
						}
					}
				}
			}
			return IsOK;
		}
		/// <summary>
		/// 檢查密碼歷程是否有相同密碼
		/// </summary>
		/// <param name="UserData">使用者資料</param>
		/// <param name="Password">要檢查之密碼</param>
		/// <returns>true-有相同密碼</returns>
		public static bool IsRepeat(DataRow UserData, string Password) {
			bool Result=false;
			if(!string.IsNullOrEmpty(LastRepeatPassword) && !string.IsNullOrEmpty(Password)) {
				// History columns hold ciphertext, so the candidate is encrypted and compared as
				// text; this works because Encrypt gives the same output for the same input.
				Password=EnDecrypt.Encrypt(Password);//強制密碼加密
				string[] PasswordColumns=LastRepeatPassword.Split(',');
				foreach(string PasswordColumn in PasswordColumns) {
					// Null history columns are skipped; a column name absent from the row makes
					// the DataRow lookup throw.
					if(!UserData.IsNull(PasswordColumn)) {
						if(Password==UserData[PasswordColumn].ToString()) {
							Result=true;
						}
						if(Result) {
							break;//發現舊密碼則立刻結束
						}
					}
				}
			}
			return Result;
		}
		#region LoadConfigure
		/// <summary>
		/// LoadConfigure
		/// </summary>
		private static void LoadConfigure() {
			if(File.Exists(ConfigurePath)) {
				ConfigureTemp=new DataSet();
				ConfigureTemp.ReadXml(ConfigurePath);
				if(ConfigureTemp.Tables.IndexOf("PELDERIX_Library_Security")>=0) {
					DataTable FrameConfigure=ConfigureTemp.Tables["PELDERIX_Library_Security"];
					// Only the first row of the table supplies settings.
					if(FrameConfigure.Rows.Count>0) {
						GetConfigure(FrameConfigure.Rows[0]);
					}
				} else { 
					ErrorMsg="找不到指態檔"+ConfigurePath.Trim();
				}
			} else {
				ErrorMsg="找不到設定檔";
			}
		}
		#endregion
		#region GetConfigure
		/// <summary>
		/// GetConfigure
		/// </summary>
		private static void GetConfigure(DataRow ConfigureInfo) {
			// Each setting is parsed in turn, so a missing column, non-numeric text or a value
			// above 255 throws, leaving earlier fields updated and later ones unchanged.
			MaxLenData=byte.Parse(ConfigureInfo["MaxLen"].ToString());
			MinLenData=byte.Parse(ConfigureInfo["MinLen"].ToString());
			MaxErrorCountData=byte.Parse(ConfigureInfo["MaxErrCount"].ToString());
			ValidityDaysData=byte.Parse(ConfigureInfo["ValidityDays"].ToString());
			LockHourData=byte.Parse(ConfigureInfo["LockHours"].ToString());
			// Flags are stored as numbers; any non-zero value, e.g. "2", reads as true.
			IsFirstModifyData=Convert.ToBoolean(byte.Parse(ConfigureInfo["IsFirstModify"].ToString()));
			LastRepeatPassword=ConfigureInfo["LastRepeatPassword"].ToString();
			IsAcceptSpecialCharData=byte.Parse(ConfigureInfo["IsAcceptSpecialChar"].ToString());
			IsAcceptMixData=Convert.ToBoolean(byte.Parse(ConfigureInfo["IsAcceptMix"].ToString()));
			IsAcceptUpperLowerData=Convert.ToBoolean(byte.Parse(ConfigureInfo["IsAcceptUpperLower"].ToString()));
			DefaultPasswordData=ConfigureInfo["DefaultPassword"].ToString();
		}
		#endregion
	}
}
