namespace PELDERIX.POST.Security {
	/// <summary>
	/// 連線字串與設定值加解密 (與 EnDecrypt 相同的 DES 加解密)
	/// </summary>
	public class SecurityV1 : PELDERIX.Library.Security.EnDecrypt {
	}
}
