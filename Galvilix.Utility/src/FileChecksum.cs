using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Galvilix.Utility
{
	/// <summary>
	/// The checksum that names a file's content in the stores: the SHA-1 of its bytes as 40
	/// lower-case hex digits. In a store it is kept under a path of two-digit folders taken from
	/// its start.
	/// </summary>
	public class FileChecksum
	{
		public static string Calculate(string path)
		{
			using (FileStream stream = File.OpenRead(path))
			{
				return Calculate(stream);
			}
		}

		public static string Calculate(Stream stream)
		{
			using (SHA1 sha = SHA1.Create())
			{
				return GetHashString(sha.ComputeHash(stream));
			}
		}

		/// <summary>
		/// A stream reading through inputStream that hashes what passes; hashAlg.Hash holds the
		/// checksum once the stream is read to its end and closed.
		/// </summary>
		public static Stream GetCryptoStreamFromStream(Stream inputStream, out HashAlgorithm hashAlg)
		{
			hashAlg = SHA1.Create();
			return new CryptoStream(inputStream, hashAlg, CryptoStreamMode.Read);
		}

		public static string GetHashString(byte[] hash)
		{
			StringBuilder hex = new StringBuilder(hash.Length * 2);
			foreach (byte b in hash)
				hex.Append(b.ToString("x2"));
			return hex.ToString();
		}

		/// <summary>
		/// "a1b2c3d4..." with 3 levels gives "a1\b2\c3\d4...".
		/// </summary>
		public static string ToPathString(string checksum, int levels)
		{
			StringBuilder path = new StringBuilder();
			int i = 0;
			for (; i < levels && i * 2 + 2 < checksum.Length; i++)
				path.Append(checksum, i * 2, 2).Append('\\');
			path.Append(checksum.Substring(i * 2));
			return path.ToString();
		}

		/// <summary>
		/// The checksum a stored file's path stands for (the inverse of ToPathString under root).
		/// </summary>
		public static string FromPathString(string path, string root)
		{
			string relative = path.Substring(root.Length);
			return relative.Replace("\\", string.Empty).Replace("/", string.Empty);
		}

		public static string ChecksumToFileName(string checksum)
		{
			return checksum + ".tmp";
		}
	}
}
