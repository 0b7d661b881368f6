/*
 * Loads an XML settings file and, when it contains an XML digital signature element, checks that
 * signature and throws CryptographicException if the check fails. An unsigned file loads with no
 * check at all. The derived ToolKit class only passes its path to this constructor, and the loaded
 * document is not kept.
 */
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using System.Xml;

namespace PELDERIX.POST.Security {
	/// <summary>
	/// 安全設定檔(XML)讀取，檔案如有進行簽章(加簽)則進行驗證
	/// </summary>
	public class EncodedXML {
		/// <summary>
		/// 讀入設定檔，簽章驗證失敗時拋出 CryptographicException
		/// </summary>
		/// <param name="path">設定檔路徑</param>
		public EncodedXML(string path) {
			XmlDocument document=new XmlDocument();
			// Whitespace must stay exactly as loaded, because the signed digest covers it and
			// reformatting would make the check fail.
			document.PreserveWhitespace=true;
			document.Load(path);
			XmlNodeList signatures=document.GetElementsByTagName("Signature", SignedXml.XmlDsigNamespaceUrl);
			if(signatures.Count>0) {
				SignedXml signed=new SignedXml(document);
				signed.LoadXml((XmlElement)signatures[0]);
				if(!signed.CheckSignature()) {
					throw new CryptographicException("設定檔簽章驗證失敗：" + path);
				}
			}
		}
	}
}

namespace PELDERIX.Library.ToolKit {
	/// <summary>
	/// 安全設定檔(XML)讀取 (同 PELDERIX.POST.Security.EncodedXML)
	/// </summary>
	public class EncodedXML : PELDERIX.POST.Security.EncodedXML {
		/// <summary>
		/// 讀入設定檔，簽章驗證失敗時拋出 CryptographicException
		/// </summary>
		public EncodedXML(string path) : base(path) {
		}
	}
}
