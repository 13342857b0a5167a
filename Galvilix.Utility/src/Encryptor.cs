using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Galvilix.Utility
{
	/// <summary>
	/// Encryption of files and keys (AES in CBC mode with PKCS7 padding), keys made from
	/// passwords (PBKDF2), and the hashes the online service compares.
	/// </summary>
	public class Encryptor
	{
		// Salt of the password-derived keys; fixed, so the same password gives the same key.
		private static readonly byte[] KeySalt = Encoding.ASCII.GetBytes("Gartelix.KeySalt");

		// Password of the built-in ("prebaked") key that files the product keeps for itself use.
		private const string PrebakedPassword = "Gartelix AutoBackup local files";

		private const int Iterations = 1000;

		/// <summary>
		/// A 256-bit key and a 128-bit initialisation vector made from the password.
		/// </summary>
		public static void GetEncryptionKeyAndSalt(string password, out byte[] key, out byte[] salt)
		{
			using (Rfc2898DeriveBytes derive = new Rfc2898DeriveBytes(password, KeySalt, Iterations))
			{
				key = derive.GetBytes(32);
				salt = derive.GetBytes(16);
			}
		}

		public static byte[] GetPrebakedKey()
		{
			byte[] key, salt;
			GetEncryptionKeyAndSalt(PrebakedPassword, out key, out salt);
			return key;
		}

		public static byte[] GetPrebakedSalt()
		{
			byte[] key, salt;
			GetEncryptionKeyAndSalt(PrebakedPassword, out key, out salt);
			return salt;
		}

		private static SymmetricAlgorithm CreateAlgorithm(byte[] key, byte[] iv)
		{
			Rijndael algorithm = Rijndael.Create();
			algorithm.Mode = CipherMode.CBC;
			algorithm.Padding = PaddingMode.PKCS7;
			algorithm.Key = key;
			algorithm.IV = iv;
			return algorithm;
		}

		public void EncryptFile(string inFile, string outFile, byte[] key, byte[] iv)
		{
			Transform(inFile, outFile, key, iv, true);
		}

		public void DecryptFile(string inFile, string outFile, byte[] key, byte[] iv)
		{
			Transform(inFile, outFile, key, iv, false);
		}

		private static void Transform(string inFile, string outFile, byte[] key, byte[] iv, bool encrypt)
		{
			using (SymmetricAlgorithm algorithm = CreateAlgorithm(key, iv))
			using (FileStream input = File.OpenRead(inFile))
			using (FileStream output = new FileStream(outFile, FileMode.Create, FileAccess.Write))
			using (ICryptoTransform transform = encrypt ? algorithm.CreateEncryptor() : algorithm.CreateDecryptor())
			using (CryptoStream crypto = new CryptoStream(output, transform, CryptoStreamMode.Write))
			{
				input.CopyTo(crypto);
			}
		}

		/// <summary>
		/// Encrypts data (such as a plan's encryption key) with a key; the vector comes from the key.
		/// </summary>
		public static byte[] EncryptBytes(byte[] data, byte[] key)
		{
			using (SymmetricAlgorithm algorithm = CreateAlgorithm(key, MD5.Create().ComputeHash(key)))
			using (ICryptoTransform transform = algorithm.CreateEncryptor())
			{
				return transform.TransformFinalBlock(data, 0, data.Length);
			}
		}

		/// <summary>
		/// Undoes EncryptBytes for a key kept as hex text and encrypted with the key of the
		/// password; null if the password is wrong.
		/// </summary>
		public static byte[] DecryptKey(string encryptedKeyHex, string password)
		{
			byte[] key, salt;
			GetEncryptionKeyAndSalt(password, out key, out salt);
			byte[] data = new byte[encryptedKeyHex.Length / 2];
			for (int i = 0; i < data.Length; i++)
				data[i] = Convert.ToByte(encryptedKeyHex.Substring(i * 2, 2), 16);
			try
			{
				using (SymmetricAlgorithm algorithm = CreateAlgorithm(key, MD5.Create().ComputeHash(key)))
				using (ICryptoTransform transform = algorithm.CreateDecryptor())
				{
					return transform.TransformFinalBlock(data, 0, data.Length);
				}
			}
			catch (CryptographicException)
			{
				return null;
			}
		}

		/// <summary>
		/// The MD5 hash of the text (UTF-8) as upper-case hex.
		/// </summary>
		public static string HashFromString(string text)
		{
			byte[] hash = MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(text));
			StringBuilder hex = new StringBuilder();
			foreach (byte b in hash)
				hex.Append(b.ToString("X2"));
			return hex.ToString();
		}

		public static string MD5ChecksumBase64(byte[] data)
		{
			return Convert.ToBase64String(MD5.Create().ComputeHash(data));
		}

		public static string MD5ChecksumBase64(string text)
		{
			return MD5ChecksumBase64(Encoding.UTF8.GetBytes(text));
		}

		public static string MD5ChecksumBase64(Stream stream)
		{
			return Convert.ToBase64String(MD5.Create().ComputeHash(stream));
		}

		/// <summary>
		/// Triple-DES (ECB) of the text with a key made from the secret, as Base64.
		/// </summary>
		public static string TDES(string text, string secret)
		{
			using (TripleDESCryptoServiceProvider des = new TripleDESCryptoServiceProvider())
			{
				des.Key = MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(secret));
				des.Mode = CipherMode.ECB;
				des.Padding = PaddingMode.PKCS7;
				byte[] data = Encoding.UTF8.GetBytes(text);
				using (ICryptoTransform transform = des.CreateEncryptor())
				{
					return Convert.ToBase64String(transform.TransformFinalBlock(data, 0, data.Length));
				}
			}
		}
	}
}
