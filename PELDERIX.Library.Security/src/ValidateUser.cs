/*
 * Decides a login outcome by checking lockout, password match, first login, default password and
 * expiry in that order, and returns the status of the first check that fails, or Ok. Passwords are
 * compared as ciphertext from EnDecrypt. The DataRow overload reads the stored values from the
 * columns PWD, PWD_MODIFY_DATE, Error_Num and Login_NUM.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Security.Cryptography;

namespace PELDERIX.Library.Security {
/// <summary>
/// 帳號密碼檢證
/// </summary>
	public class ValidateUser {
		/// <summary>
		/// 檢查登入狀況
		/// </summary>
		public static LoginStatus CheckLogin(string UserPassword, string CheckPassword, DateTime ModifyDate, byte Error_Num, int LoginCount) {
			LoginStatus LoginResult=LoginStatus.PasswordError;
			bool GoOn=true;	
			PasswordRule.Init();
			if(GoOn && PasswordRule.MaxErrCount > 0) {
				// Strictly greater: with MaxErrCount 3, an error count of 3 still passes and 4
				// locks.
				if(Error_Num > PasswordRule.MaxErrCount) {
					LoginResult=LoginStatus.IsLock;
					GoOn=false;
				}
			}
			if(!ValidateUser.CheckUserPassword(UserPassword, CheckPassword) & GoOn) {
				LoginResult=LoginStatus.PasswordError;
				GoOn=false;
			}
			// Zero logins means first use; this forces a change only when IsFirstModify is set.
			if(GoOn && LoginCount ==0) {
				if(PasswordRule.IsFirstModify ) {
					LoginResult=LoginStatus.FirstLogin;
					GoOn=false;
				}
			}
			if(GoOn && ValidateUser.CheckUserPassword(UserPassword, PasswordRule.DefaultPassword)) {
				LoginResult=LoginStatus.IsDefaultPassword;
				GoOn=false;
			}
			if(GoOn && PasswordRule.ValidityDays > 0) {
				// Counts whole days since the last change, e.g. with ValidityDays 90, 91 days
				// gives IsExpire while 90 still passes.
				if(DateTime.Today.Subtract(ModifyDate).Days>PasswordRule.ValidityDays) {
					LoginResult=LoginStatus.IsExpire;
					GoOn=false;
				}
			}
			if(GoOn) {
				LoginResult=LoginStatus.Ok;
			}
			return LoginResult;
		}
		/// <summary>
		/// CheckLogin
		/// </summary>
		public static LoginStatus CheckLogin(DataRow UserInfo, string CheckPassword) {
			string UserPassword=UserInfo["PWD"].ToString();
			DateTime PWD_MODIFY_DATE=DateTime.Parse(UserInfo["PWD_MODIFY_DATE"].ToString());
			// byte.Parse throws if the stored error count is above 255.
			byte Error_Num=byte.Parse(UserInfo["Error_Num"].ToString());
			int Login_NUM=int.Parse(UserInfo["Login_NUM"].ToString());
			return CheckLogin(UserPassword, CheckPassword, PWD_MODIFY_DATE, Error_Num, Login_NUM);
		}
		#region GetEncryptPassword
		/// <summary>
		/// 加密密碼
		/// </summary>
		/// <param name="Password">密碼</param>
		/// <param name="NullofDefault">是否密碼為Null則以預設密碼</param>
		public static string GetEncryptPassword(string Password, bool NullofDefault) {
			if(NullofDefault) {
				// A null Password throws whether or not NullofDefault is set.
				if(Password.Trim().Length == 0) {
					Password=PasswordRule.DefaultPassword;
				}
			}
			Password=EnDecrypt.Encrypt(Password.ToString());
			return Password;
		}
		#endregion
		#region CheckUserPassword
		/// <summary>
		/// 檢查使用者密碼
		/// </summary>
		/// <param name="UserPassword">使用者密碼</param>
		/// <param name="CheckPassword">測試密碼</param>
		public static bool CheckUserPassword(string UserPassword, string CheckPassword) {
			// Encrypts the candidate and compares ciphertexts, so UserPassword must already be
			// encrypted.
			string TestPassword=EnDecrypt.Encrypt(CheckPassword.ToString());
			bool Result=false;
			if(TestPassword == UserPassword) {
				Result=true;
			}
			return Result;
		}
	}
		#endregion
}
