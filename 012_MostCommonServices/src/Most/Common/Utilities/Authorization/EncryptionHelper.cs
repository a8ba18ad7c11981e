using System;
using System.Security.Cryptography;
using System.Text;

namespace Most.Common.Utilities.Authorization
{
	/// <summary>
	/// Key and token handling for browser sign-in: the game sends a fresh AES-128 key with the
	/// ticket and gets the access token back encrypted with it.
	/// </summary>
	public static class EncryptionHelper
	{
		/// <summary>
		/// A random 128-bit key, base64-encoded.
		/// </summary>
		public static string GenerateAes128Key()
		{
			return Convert.ToBase64String(RandomNumberGenerator.GetBytes(16));
		}

		/// <summary>
		/// Decrypts a base64 token laid out as a 16-byte IV followed by the AES-CBC ciphertext
		/// (PKCS7 padding) under the base64 key from GenerateAes128Key.
		/// </summary>
		public static string DecryptSpaToken(string encryptedToken, string key)
		{
			var data = Convert.FromBase64String(encryptedToken);
			using var aes = Aes.Create();
			aes.Key = Convert.FromBase64String(key);
			var iv = data.AsSpan(0, 16).ToArray();
			var plain = aes.DecryptCbc(data.AsSpan(16), iv, PaddingMode.PKCS7);
			return Encoding.UTF8.GetString(plain);
		}
	}
}
