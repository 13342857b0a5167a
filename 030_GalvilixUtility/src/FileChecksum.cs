using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Galvilix.Utility
{
	/// <summary>
	/// The checksum of a file's content (MD5, as lower-case hex), which names the file's copy in
	/// a store.
	/// </summary>
	public class FileChecksum
	{
		public static string Calculate(string path)
		{
			using (Stream s = File.OpenRead(path))
			{
				return Calculate(s);
			}
		}

		public static string Calculate(Stream s)
		{
			using (MD5 md5 = MD5.Create())
			{
				return GetHashString(md5.ComputeHash(s));
			}
		}

		/// <summary>
		/// A stream that hashes what is read through it; the hash is in hashAlg once it is read
		/// to the end and closed.
		/// </summary>
		public static Stream GetCryptoStreamFromStream(Stream input, out HashAlgorithm hashAlg)
		{
			hashAlg = MD5.Create();
			return new CryptoStream(input, hashAlg, CryptoStreamMode.Read);
		}

		public static string GetHashString(byte[] hash)
		{
			StringBuilder sb = new StringBuilder(hash.Length * 2);
			foreach (byte b in hash)
				sb.Append(b.ToString("x2"));
			return sb.ToString();
		}

		/// <summary>
		/// The relative path of a checksum in a store: levels folders of two characters each,
		/// then the checksum itself ("d4\1d\...\d41d8cd98f...").
		/// </summary>
		public static string ToPathString(string checksum, int levels)
		{
			StringBuilder sb = new StringBuilder();
			for (int i = 0; i < levels && (i + 1) * 2 <= checksum.Length; i++)
			{
				sb.Append(checksum, i * 2, 2);
				sb.Append('\\');
			}
			sb.Append(checksum);
			return sb.ToString();
		}
	}

	public class HexToByteArray
	{
		public class HexEncoding
		{
			public static string ToString(byte[] bytes)
			{
				return FileChecksum.GetHashString(bytes).ToUpper();
			}
		}
	}

	public class FileRoutines
	{
		/// <summary>
		/// Copies source to destination in blocks, asking callback after each block whether to go
		/// on (it may cancel, which removes the partial copy, or stop).
		/// </summary>
		public static void CopyFile(FileInfo source, FileInfo destination, FileInfo display, CopyFileOptions options, CopyFileCallback callback)
		{
			FileMode mode = (options & CopyFileOptions.FailIfDestinationExists) != 0 ? FileMode.CreateNew : FileMode.Create;
			bool cancelled = false;
			using (Stream input = source.OpenRead())
			using (Stream output = new FileStream(destination.FullName, mode, FileAccess.Write))
			{
				byte[] buffer = new byte[65536];
				long total = input.Length;
				long done = 0;
				int read;
				while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
				{
					output.Write(buffer, 0, read);
					done += read;
					CopyFileCallbackAction action = callback == null ? CopyFileCallbackAction.Continue
						: callback(display, destination, null, total, done);
					if (action == CopyFileCallbackAction.Cancel)
					{
						cancelled = true;
						break;
					}
					if (action == CopyFileCallbackAction.Stop)
						break;
				}
			}
			if (cancelled)
			{
				destination.Delete();
				throw new OperationCanceledException("Copy of " + source.FullName + " cancelled");
			}
		}
	}
}
