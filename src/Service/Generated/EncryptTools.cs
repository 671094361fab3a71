using System;
using System.Security.Cryptography;
using System.Text;

/// <summary>
/// Decrypts the game data files that do not ship as plain JSON or CSV:
/// Base64 text of the AES-CBC cipher, its 16-byte IV first, under the MD5 of the key.
/// </summary>
public static class EncryptTools
{
	public static string Decrypt(string text, string key)
	{
		byte[] data = Convert.FromBase64String(text.Trim());
		using (Aes aes = Aes.Create())
		using (MD5 md5 = MD5.Create())
		{
			aes.Key = md5.ComputeHash(Encoding.UTF8.GetBytes(key));
			byte[] iv = new byte[16];
			Array.Copy(data, iv, iv.Length);
			aes.IV = iv;
			using (ICryptoTransform decryptor = aes.CreateDecryptor())
			{
				byte[] plain = decryptor.TransformFinalBlock(data, iv.Length, data.Length - iv.Length);
				return Encoding.UTF8.GetString(plain);
			}
		}
	}
}
