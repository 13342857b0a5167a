using System;
using System.IO;

namespace Galvilix.Utility
{
	/// <summary>
	/// Tells a file's media type from its first bytes.
	/// </summary>
	public class FileMimeTypeUtil
	{
		private static readonly object[][] mSignatures = new object[][]
		{
			new object[] { "image/jpeg", 0, new byte[] { 0xFF, 0xD8, 0xFF } },
			new object[] { "image/png", 0, new byte[] { 0x89, 0x50, 0x4E, 0x47 } },
			new object[] { "image/gif", 0, new byte[] { 0x47, 0x49, 0x46, 0x38 } },
			new object[] { "image/bmp", 0, new byte[] { 0x42, 0x4D } },
			new object[] { "image/tiff", 0, new byte[] { 0x49, 0x49, 0x2A, 0x00 } },
			new object[] { "image/tiff", 0, new byte[] { 0x4D, 0x4D, 0x00, 0x2A } },
			new object[] { "audio/mpeg", 0, new byte[] { 0x49, 0x44, 0x33 } },
			new object[] { "audio/mpeg", 0, new byte[] { 0xFF, 0xFB } },
			new object[] { "audio/wav", 8, new byte[] { 0x57, 0x41, 0x56, 0x45 } },
			new object[] { "video/avi", 8, new byte[] { 0x41, 0x56, 0x49, 0x20 } },
			new object[] { "video/mp4", 4, new byte[] { 0x66, 0x74, 0x79, 0x70 } },
			new object[] { "video/x-ms-wmv", 0, new byte[] { 0x30, 0x26, 0xB2, 0x75 } },
			new object[] { "video/mpeg", 0, new byte[] { 0x00, 0x00, 0x01, 0xBA } },
			new object[] { "application/pdf", 0, new byte[] { 0x25, 0x50, 0x44, 0x46 } },
			new object[] { "application/zip", 0, new byte[] { 0x50, 0x4B, 0x03, 0x04 } },
			new object[] { "text/xml", 0, new byte[] { 0x3C, 0x3F, 0x78, 0x6D, 0x6C } },
			new object[] { "text/html", 0, new byte[] { 0x3C, 0x68, 0x74, 0x6D, 0x6C } },
		};

		/// <summary>
		/// The media type of the file, or an empty string when its bytes match none known.
		/// </summary>
		public static string CheckType(string path)
		{
			byte[] head = new byte[16];
			int count;
			using (FileStream file = File.OpenRead(path))
			{
				count = file.Read(head, 0, head.Length);
			}
			foreach (object[] signature in mSignatures)
			{
				int offset = (int)signature[1];
				byte[] magic = (byte[])signature[2];
				if (offset + magic.Length > count)
					continue;
				bool match = true;
				for (int i = 0; i < magic.Length && match; i++)
					match = head[offset + i] == magic[i];
				if (match)
					return (string)signature[0];
			}
			return string.Empty;
		}
	}
}
