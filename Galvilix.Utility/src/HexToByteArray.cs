using System.Text;

namespace Galvilix.Utility
{
	public class HexToByteArray
	{
		/// <summary>
		/// Bytes as hexadecimal text, two upper-case digits a byte (Encryptor.DecryptKey reads it
		/// back).
		/// </summary>
		public class HexEncoding
		{
			public static string ToString(byte[] bytes)
			{
				StringBuilder hex = new StringBuilder(bytes.Length * 2);
				foreach (byte b in bytes)
					hex.Append(b.ToString("X2"));
				return hex.ToString();
			}
		}
	}
}
