namespace PELDERIX.Library.Security {
	/// <summary>
	/// 登入狀態
	/// </summary>
	public enum LoginStatus {
		/// <summary>
		/// 不明原因
		/// </summary>
		NoUser=-5,
		/// <summary>
		/// 密碼錯誤
		/// </summary>
		PasswordError=-4,
		/// <summary>
		/// 鎖定中
		/// </summary>
		IsLock=-3,
		/// <summary>
		/// 完全正常
		/// </summary>
		Ok=1,
		/// <summary>
		/// 首次登入須修改密碼
		/// </summary>
		FirstLogin=2,
		/// <summary>
		/// 密碼已經過期
		/// </summary>
		IsExpire=3,
		/// <summary>
		/// 預設密碼
		/// </summary>
		IsDefaultPassword=4
	}
}
