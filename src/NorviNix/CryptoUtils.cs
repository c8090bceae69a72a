/*
 * Helpers that produce an MD5 hex digest and random codes drawn from an unambiguous character set.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace NorviNix
{
	public static class CryptoUtils
	{
		// Letters and digits without the look-alikes 0/O, 1/l/I.
		private const string CodeChars = "abcdefghijkmnopqrstuvwxyzABCDEFGHJKLMNPQRSTUVWXYZ23456789";

		/// <summary>
		/// Returns the 32-character lowercase hex of the MD5 of the UTF-8 bytes; null hashes the
		/// same as an empty string.
		/// </summary>
		public static string MD5Hash(string text)
		{
			using (MD5 md5 = MD5.Create())
			{
				byte[] hash = md5.ComputeHash(Encoding.UTF8.GetBytes(text ?? ""));
				StringBuilder sb = new StringBuilder(hash.Length * 2);
				foreach (byte b in hash)
					sb.Append(b.ToString("x2"));
				return sb.ToString();
			}
		}

		/// <summary>
		/// Each character takes four random bytes as an unsigned number, taken modulo the 57 code
		/// characters. Example: 1000 % 57 = 31, which picks "G". A length of 0 gives an empty
		/// string.
		/// </summary>
		public static string GenerateRandomCode(int length)
		{
			StringBuilder sb = new StringBuilder(length);
			byte[] buffer = new byte[4];
			using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
			{
				for (int i = 0; i < length; i++)
				{
					rng.GetBytes(buffer);
					uint n = BitConverter.ToUInt32(buffer, 0);
					sb.Append(CodeChars[(int)(n % (uint)CodeChars.Length)]);
				}
			}
			return sb.ToString();
		}
	}
}
