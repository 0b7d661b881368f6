/*
 * Encrypts strings with DES under one fixed key and IV and returns Base64 text, and Decrypt
 * reverses it. Since the key and IV never change, equal input gives equal output, so callers can
 * compare ciphertexts directly.
 */
using System;
using System.Security.Cryptography;
using System.IO;

namespace PELDERIX.Library.Security {
	/// <summary>
	/// DES 加解密
	/// </summary>
	public class EnDecrypt {
		/// <summary>
		/// Both methods use this key and the IV below; changing either leaves stored ciphertext
		/// unreadable and stops stored passwords from matching.
		/// </summary>
		private static byte[] KEY_64=new byte[]{0x01,0x02,0x03,0x04,0x05,0x06,0x07,0x08};
		private static byte[] IV_64=new byte[]{0x08,0x07,0x06,0x05,0x04,0x03,0x02,0x01};
		/// <summary>
		/// DES KEY 
		/// </summary>
		public static byte[] GetKEY_64 {
			get {
				return KEY_64;
			}
		}
		/// <summary>
		/// DES IV
		/// </summary>
		public static byte[] GetIV_64 {
			get {
				return IV_64;
			}
		}
		/// <summary>
		/// 字串資料加密
		/// </summary>
		public static string Encrypt(string value) { 
			using(DESCryptoServiceProvider dp=new DESCryptoServiceProvider()) {
				MemoryStream msr=new MemoryStream();
				using(CryptoStream cs=new CryptoStream(msr,dp.CreateEncryptor(GetKEY_64, GetIV_64), CryptoStreamMode.Write)) {
					StreamWriter tmpWriter=new StreamWriter(cs);
					tmpWriter.Write(value);
					tmpWriter.Flush();
					// Writes the padded last block; without it the stream would be missing up to
					// eight bytes.
					cs.FlushFinalBlock();
					msr.Flush();
					// GetBuffer can be longer than the data written, so only the first Length
					// bytes are encoded.
					return Convert.ToBase64String(msr.GetBuffer(),0,Convert.ToInt32(msr.Length));
				}
			}
		}
		/// <summary>
		/// 字串資料解密
		/// </summary>
		public static string Decrypt(string value) {
			using(DESCryptoServiceProvider dp=new DESCryptoServiceProvider()) {
				byte[] tmp=Convert.FromBase64String(value);
				MemoryStream msr=new MemoryStream(tmp);
				CryptoStream cs=new CryptoStream(msr,dp.CreateDecryptor(GetKEY_64, GetIV_64), CryptoStreamMode.Read);
				using(StreamReader tmpReader=new StreamReader(cs)) {
					return tmpReader.ReadToEnd();
				}
			}
		}
	}
}
