using System;
using System.Security.Cryptography;
using System.Text;

namespace Crypto
{
	public static class Crypto
	{
		public static string Encrypt(string input, byte[] key)
		{
			// No IV is set because ECB uses none, so Decrypt needs only the same key; the key
			// length must be one Rijndael accepts.
			using (SymmetricAlgorithm alg = new RijndaelManaged { Mode = CipherMode.ECB, Key = key })
			using (ICryptoTransform enc = alg.CreateEncryptor())
				return Convert.ToBase64String(enc.TransformFinalBlock(Encoding.UTF8.GetBytes(input)));
		}

		public static string Decrypt(string input, byte[] key)
		{
			using (SymmetricAlgorithm alg = new RijndaelManaged { Mode = CipherMode.ECB, Key = key })
			using (ICryptoTransform dec = alg.CreateDecryptor())
				return Encoding.UTF8.GetString(dec.TransformFinalBlock(Convert.FromBase64String(input)));
		}

		/// <summary>
		/// Encoding.ASCII turns each non-ASCII character into '?', so strings differing only in
		/// those characters hash alike.
		/// </summary>
		public static string Hash(string input)
		{
			using (HashAlgorithm alg = SHA1.Create())
				return Convert.ToBase64String(alg.ComputeHash(Encoding.ASCII.GetBytes(input)));
		}

		private static string GetString(this Encoding that, byte[] bytes)
		{
			return that.GetString(bytes, 0, bytes.Length);
		}

		private static byte[] TransformFinalBlock(this ICryptoTransform that, byte[] inputBuffer)
		{
			return that.TransformFinalBlock(inputBuffer, 0, inputBuffer.Length);
		}
	}
}
