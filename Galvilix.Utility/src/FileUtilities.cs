/*
 * Static helpers that pass files through temp files for encryption, decryption, compression and
 * copying, plus small path, lock and provider checks. Most encrypt and decrypt overloads end in
 * Encryptor.EncryptFile or DecryptFile, which take file paths. Stream inputs are therefore first
 * spooled with CopyStream into a file from GetTempFile, which is later deleted with
 * ReleaseTempFile. Password overloads get a key and salt from Encryptor.GetEncryptionKeyAndSalt,
 * while the Prebaked overloads use Encryptor's fixed key and salt. The bool returned by
 * PrebakedCompressAndEncrypt must come back as wasCompressed when decrypting.
 */
using System;
using System.Windows.Forms;
using System.Collections;
using System.Data;
using System.IO;
using XMLSettings;
using System.Security;
using System.Security.Permissions;
using System.Runtime.InteropServices;
using System.Reflection;
using System.Globalization;
using System.Text;
using System.Resources;
/////////////////////////////
using ICSharpCode.SharpZipLib;
using ICSharpCode.SharpZipLib.Zip;


namespace Galvilix.Utility
{
	/// <summary>
	/// Callers must hold full trust at link time, and the private constructor leaves only the
	/// static members usable.
	/// </summary>
	[PermissionSet(SecurityAction.LinkDemand,Name="FullTrust")]	
	public sealed class FileUtilities
	{
		private FileUtilities()
		{}

		#region Encryption

		public static void CopyFileByStream(string sourceFile, string destFile, bool overwrite)
		{
			using (System.IO.FileStream myFileStream1 = System.IO.File.OpenRead(sourceFile))
			{
				// With overwrite false, FileMode.CreateNew throws when destFile already exists
				// instead of replacing it. FileShare.None keeps other openers out until the copy
				// finishes.
				using (System.IO.FileStream myFileStream2 = new System.IO.FileStream(destFile, overwrite ? FileMode.Create : FileMode.CreateNew, FileAccess.ReadWrite, FileShare.None))
				{
					FileUtilities.CopyStream(myFileStream1, myFileStream2);
				}
			}
		}

		/// <summary>
		/// Copies until Read returns 0, since Read may return fewer bytes than asked, and returns
		/// the total copied. A 25,000-byte input reads 10,240, 10,240, 4,520, then 0, and returns
		/// 25,000. Neither stream is closed or rewound.
		/// </summary>
		public static int CopyStream(Stream inStream, Stream outStream)
		{
			byte[] myBuffer = new byte[10240]; // 10k at a time
			int count = 0;
		
			while(true)
			{
				// Read the file in, copy it accross
				int bytesRead = inStream.Read(myBuffer, 0, 10240);
				if (bytesRead == 0) break;
			
				outStream.Write(myBuffer, 0, bytesRead);
				count += bytesRead;
			}

			return count;
		}

		
		/// <summary>
		/// Returns the path of a new temp file holding the plain data; the caller owns it and
		/// should release it with ReleaseTempFile.
		/// </summary>
		public static string PrebakedDecryptAndDecompressStream(Stream inStream, bool wasCompressed)
		{
			string tempFile1 = GetTempFile();

			// Copy the stream to a file
			System.IO.FileInfo tempIn = new System.IO.FileInfo(tempFile1);
			System.IO.FileStream tempOutStream = tempIn.OpenWrite();

			try
			{
				// Copy the file
				FileUtilities.CopyStream(inStream, tempOutStream);
			}
			finally
			{
				// The temp file has to be closed before decryption opens it again by path.
				tempOutStream.Close();
			}

			// Decrypt the file
			string tempFile3 = FileUtilities.PrebakedDecryptAndDecompress(tempFile1, wasCompressed);

			// We're done with the first temp file
			FileUtilities.ReleaseTempFile(tempFile1);

			return tempFile3;
		}// PrebakedDecryptAndDecompressStream


		// Takes an encrypted and compressed file as input 
		// Returns a un-encrypted and uncompressed version of the file
		public static string PrebakedDecryptAndDecompress(string inFilePath, bool wasCompressed)
		{

			Encryptor encryptEngine = new Encryptor();

			// Decrypt the file
			string tempFile2 = FileUtilities.GetTempFile();
			// The decrypted output goes to a fresh temp file, and inFilePath is not released here.
			encryptEngine.DecryptFile(inFilePath, tempFile2, Encryptor.GetPrebakedKey(), Encryptor.GetPrebakedSalt());

			// Uncompress the file
			if (wasCompressed)
			{
			
				// Only the decrypted intermediate is released; the decompressed file whose path is
				// returned stays for the caller.
				System.IO.FileInfo tempFile4 = new System.IO.FileInfo(Kompressor.DecompressFile(tempFile2));
				ReleaseTempFile(tempFile2);

				return tempFile4.FullName;

			}
			else
				return tempFile2;
		}// PrebakedDecryptAndDecompress


		public static void PrebakedDecrypt(Stream encryptedStream, string clearFile)
		{
			FileUtilities.Decrypt(encryptedStream, clearFile, Encryptor.GetPrebakedKey(), Encryptor.GetPrebakedSalt());
		}

		public static void PrebakedDecrypt(string encryptedFile, string clearFile)
		{
			FileUtilities.Decrypt(encryptedFile, clearFile, Encryptor.GetPrebakedKey(), Encryptor.GetPrebakedSalt());
		}

		public static void Decrypt(Stream encryptedStream, string clearFile, string password)
		{
			byte[] key, salt;
			// The derived salt is passed in the slot that the byte[] overloads name iv.
			Encryptor.GetEncryptionKeyAndSalt(password, out key, out salt);
	
			FileUtilities.Decrypt(encryptedStream, clearFile, key, salt);
		}

		public static void Decrypt(string encryptedFile, string clearFile, string password)
		{
			byte[] key, salt;
			Encryptor.GetEncryptionKeyAndSalt(password, out key, out salt);
	
			FileUtilities.Decrypt(encryptedFile, clearFile, key, salt);
		}

		/// <summary>
		/// Encryptor works on file paths, so the stream is first written to a temp file, which is
		/// deleted after DecryptFile returns.
		/// </summary>
		public static void Decrypt(Stream encryptedStream, string clearFile, byte[] key, byte[] iv)
		{
			string tempFile1 = FileUtilities.GetTempFile();

			// Copy the stream to a file
			System.IO.FileInfo tempIn = new System.IO.FileInfo(tempFile1);
			System.IO.FileStream tempOutStream = tempIn.OpenWrite();
			
			try
			{
				// Copy the file
				FileUtilities.CopyStream(encryptedStream, tempOutStream);
			}
			finally
			{
				tempOutStream.Close();
			}

			// Now decrypt the file
			Encryptor encryptEngine = new Encryptor();
			encryptEngine.DecryptFile(tempFile1, clearFile, key, iv);
			
			// Cleanup
			FileUtilities.ReleaseTempFile(tempFile1);

		}

		public static void Decrypt(string encryptedFile, string clearFile, byte[] key, byte[] iv)
		{
			Encryptor encryptEngine = new Encryptor();
			encryptEngine.DecryptFile(encryptedFile, clearFile, key, iv);
			
		}



		// Takes a file as input, compresses it when that saves space
		// and writes an encrypted version of it to outFilePath.
		// Returns true when the encrypted file was compressed.
		//
		public static bool PrebakedCompressAndEncrypt(string inFilePath, string outFilePath)
		{
			// Compress the file
			System.IO.FileInfo   tempIn = new System.IO.FileInfo(inFilePath);
			System.IO.FileInfo   tempOut = 
				new System.IO.FileInfo(Kompressor.CompressFile(inFilePath));

			string fileToEncrypt = null;
			// A positive saving means the compressed copy is smaller. For a 1,000-byte file
			// compressed to 400 bytes, savings is 600 and the log shows 60%. Zero or a negative
			// value encrypts the original instead.
			long compressionSavings = tempIn.Length - tempOut.Length;
			if (compressionSavings > 0)
			{
				DBG.INFO("Compression Savings: " + ((compressionSavings * 100) / tempIn.Length) + "%");
				// Here inFilePath is deleted now and the compressed copy after encryption. In the
				// other branch inFilePath is deleted after encryption, so the input is removed
				// either way.
				fileToEncrypt = tempOut.FullName;

				// We're done with the file, throw it away.
				ReleaseTempFile(tempIn.FullName);
			}
			else
			{
				DBG.INFO("No Compression Savings");
				fileToEncrypt = inFilePath;
			}

			// Encrypt the file
			Encryptor encryptEngine = new Encryptor();
			encryptEngine.EncryptFile(fileToEncrypt, outFilePath, Encryptor.GetPrebakedKey(), Encryptor.GetPrebakedSalt());

			// Cleanup
			if(fileToEncrypt != null)
				ReleaseTempFile(fileToEncrypt);

			// Callers hand this back as wasCompressed to PrebakedDecryptAndDecompress so
			// decryption knows to decompress.
			return (compressionSavings > 0);
		} // PrebakedCompressAndEncrypt


		// This function should almost never be used.  Almost all calls
		// should use PrebakedCompressAndEncrypt
		//
		//		
		public static void PrebakedEncrypt(string clearFile, string encryptedFile)
		{
			FileUtilities.Encrypt(clearFile, encryptedFile, Encryptor.GetPrebakedKey(), Encryptor.GetPrebakedSalt());
		}

		public static Stream PrebakedEncrypt(string clearFile)
		{
			return FileUtilities.Encrypt(clearFile, Encryptor.GetPrebakedKey(), Encryptor.GetPrebakedSalt());
		}

		public static void Encrypt(Stream clearStream, string encryptedFile, string password)
		{
			string tempFile = FileUtilities.GetTempFile();
			try
			{
				// The using block closes the spooled copy before Encrypt reopens it by path.
				using (Stream tempOutStream = File.OpenWrite(tempFile))
				{
					FileUtilities.CopyStream(clearStream, tempOutStream);
				}
				FileUtilities.Encrypt(tempFile, encryptedFile, password);
			}
			finally
			{
				// Runs even when encryption throws, so the spooled plain copy does not stay in the
				// temp directory.
				FileUtilities.ReleaseTempFile(tempFile);
			}
		}

		public static void Encrypt(string clearFile, string encryptedFile, string password)
		{
			byte[] key, salt;
			Encryptor.GetEncryptionKeyAndSalt(password, out key, out salt);
	
			FileUtilities.Encrypt(clearFile, encryptedFile, key, salt);
		}

		public static Stream Encrypt(string clearFile, string password)
		{
			byte[] key, salt;
			Encryptor.GetEncryptionKeyAndSalt(password, out key, out salt);
	
			return FileUtilities.Encrypt(clearFile, key, salt);
		}

		/// <summary>
		/// Encrypts into a fresh temp file and returns an open read stream over it, which the
		/// caller must close.
		/// </summary>
		public static Stream Encrypt(string clearFile, byte[] key, byte[] iv)
		{
			Encryptor encryptEngine = new Encryptor();
			string encryptedFile = FileUtilities.GetTempFile();
			encryptEngine.EncryptFile(clearFile, encryptedFile, key, iv);

			// Open the file and return the stream
			System.IO.FileInfo tempIn = new System.IO.FileInfo(encryptedFile);

			return tempIn.OpenRead();
		}

		public static void Encrypt(string clearFile, string encryptedFile, byte[] key, byte[] iv)
		{
			Encryptor encryptEngine = new Encryptor();
			encryptEngine.EncryptFile(clearFile, encryptedFile, key, iv);

		}

		#endregion
		/// <summary>
		/// Create an empty file in the temp directory
		/// </summary>
		/// <returns>path to the temp file</returns>
		public static string GetTempFile()
		{
			string retVal = null; 
			try
			{
				// Path.GetTempFileName creates a zero-byte file with a unique name and throws
				// IOException when it cannot. The error is logged and rethrown so callers still
				// see it.
				retVal = System.IO.Path.GetTempFileName();
			}
			catch(Exception e)
			{
				DBG.ERROR(e.ToString());
				throw;
			}		
			
			return retVal;
		}

		/// <summary>
		/// Errors are logged and swallowed, so callers never learn whether the deletion happened.
		/// </summary>
		public static void ReleaseTempFile(string tempFile)
		{
			// Just do nothing if there's no file to release
			if (null == tempFile || tempFile.Length == 0)
			    return;

			try 
			{
				// Only attempt to delete the file if it actually exists
				if (System.IO.File.Exists(tempFile)) 
				{
					// Clearing the attributes first lets read-only files be deleted, which
					// File.Delete otherwise refuses.
					File.SetAttributes(tempFile, FileAttributes.Normal);
					File.Delete(tempFile);			
				}
			}
			catch(Exception e)
			{
				DBG.ERROR(e.ToString());
			}		
		
		}

		public static void DumpTempFiles()
		{
		}

		public static void Check_BMU_Directory(string baseDir)
		{
			//
			// make sure the registered version can't access this directory $BMU$
			//
			ResourceManager rm = new ResourceManager( "Galvilix.Utility.FormStrings", Assembly.GetExecutingAssembly());
			try 
			{
				// The marker checked is a directory named $BMU$ directly under baseDir, not a
				// file.
				string fileName = Path.Combine(baseDir, "$BMU$");
				
				if (System.IO.Directory.Exists(fileName))
				{
					// branding name
					Branding myBranding = Branding.Instance;
					string compName = myBranding.GetName(Branding.NameType.AutoShare);
					
					// The warning text receives the AutoShare brand name as {0} and baseDir as
					// {1}. Any exception here is only logged, and no message is shown.
					MessageBox.Show(String.Format(rm.GetString("VersionErrorMessage.Text"), compName, baseDir), rm.GetString("VersionErrorWindowTitle.Text"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
				}
			}
			catch (Exception e) 
			{
				DBG.ERROR("Check for \"$BMU$\" directory. " + e.ToString() );
			}

		}

		public static string GetItemTypeFromPath(string path)
		{
			if(path.IndexOf("://") == -1)
				return Uri.UriSchemeFile;

			try
			{
				Uri tempURI = new Uri(path);
				return tempURI.Scheme;
			}
			catch
			{
				return Uri.UriSchemeFile;
			}
		}//GetItemTypeFromPath

		public static bool IsProviderRegistered(string providerID)
		{
			bool isRegistered = false;

			// Get the provider filename
			string providerFile = ConfigManager.Instance.PathToConfig("providers\\RegisteredProviders.xml");
			// A missing RegisteredProviders.xml throws ConfigurationException rather than
			// returning false.
			if(File.Exists(providerFile))
			{
				Settings settings = new Settings(string.Empty,  providerFile);
				string[,] providers = settings.GetSettingAll(ConfigManager.Instance.ProductType);
				// Each row returned for the current ProductType has column 1 compared with
				// providerID ignoring case, and the first match ends the scan.
				for(int i=0;i<providers.GetLength(0);i++)
				{
					if(string.Compare(providers[i, 1], providerID, true, CultureInfo.InvariantCulture) == 0)
					{
						isRegistered = true;
						break;
					}
				}
			}
			else
				throw new ConfigurationException("RegisteredProviders.xml is missing");

			return isRegistered;
		}//IsProviderRegistered

		public static string[] SplitPath(string path)
		{
			// Since we allow UNC paths in the provider settings, we need to be 
			// able to determine if the extra leading slashes are part of the path.
			ArrayList list = new ArrayList();
			// A UNC path keeps its leading double backslash as one first element, so
			// @"\\srv\share\dir" gives "\\", "srv", "share", "dir". @"C:\a\b" gives "C:", "a",
			// "b", and a trailing separator adds an empty last element.
			if (path.StartsWith(@"\\"))
			{
				list.Add(@"\\");
				list.AddRange(path.Substring(2).Split(Path.DirectorySeparatorChar));
			}
			else 
			{
				list.AddRange(path.Split(Path.DirectorySeparatorChar));
			}
			return (string[])list.ToArray(typeof(string));
		}

		/// <summary>
		/// Any failure to open for reading counts as locked, including a missing file or denied
		/// access. A successful open is closed at once.
		/// </summary>
		public static bool IsFileLocked(string path)
		{
			bool locked = false;
			FileStream stream = null;
						
			try 
			{
				stream = File.Open(path, FileMode.Open, FileAccess.Read);
			}
			catch (Exception ex) 
			{
				DBG.ERROR(path + ": " + ex.ToString());
				
				// The file is likely locked
				locked = true;
			}
			finally 
			{				
				if (null != stream)
				{
					stream.Close();
				}
			}
			return locked;
		}

		[DllImport("kernel32.dll", SetLastError=true)]
		static extern IntPtr CreateFile(string lpFileName,
			uint       dwDesiredAccess,
			uint       dwShareMode,
			IntPtr     lpSecurityAttributes,
			uint       dwCreationDisposition,
			uint       dwFlagsAndAttributes,
			IntPtr     hTemplateFile);

		[DllImport("kernel32.dll", SetLastError=true)]
		static extern int CloseHandle(IntPtr hObject);

		/// <summary>
		/// Win32 access, share, creation and flag values for the CreateFile import.
		/// </summary>
		const uint FILE_SHARE_READ               = 0x00000001;
		const uint FILE_SHARE_WRITE              = 0x00000002;
		const uint FILE_SHARE_DELETE             = 0x00000004;
		const uint OPEN_EXISTING        = 3;
		const uint GENERIC_READ                  = (0x80000000);
		const uint GENERIC_WRITE        = (0x40000000);
		const uint FILE_FLAG_NO_BUFFERING = 0x20000000;
		const uint FILE_READ_ATTRIBUTES  = (0x0080);
		const uint FILE_WRITE_ATTRIBUTES  = 0x0100;
		const uint ERROR_INSUFFICIENT_BUFFER = 122;

		public static bool IsFileLocked2(string path)
		{
			bool locked = false;

			
			// Try to get a handle of the file.

			IntPtr pFile = CreateFile(path,
				GENERIC_READ,
				0,
				IntPtr.Zero,
				OPEN_EXISTING,
				0,
				IntPtr.Zero);


			// -1 is INVALID_HANDLE_VALUE. Share mode 0 asks for exclusive access, so any other
			// open handle on the file, even a read-only one, makes the open fail, and a missing
			// file also reports locked.
			if(pFile.ToInt32() == -1)
				locked = true;

			// Cleanup the file handle
			CloseHandle(pFile);

			// ret val
			return locked;
		}

		/// <summary>
		/// Check if the supplied path is valid in format 
		/// </summary>
		public static bool IsPathValid(string path)
		{
			// Get the invalid chars.
			char[] invalidChrs = System.IO.Path.GetInvalidFileNameChars();

			// Check if there is any invalid chars.
			foreach(char invalidchr in invalidChrs)
			{ 
				// A single character from Path.GetInvalidFileNameChars anywhere in the string
				// makes it invalid; an empty string passes.
				if(path.Contains(invalidchr.ToString()))
					return false;
			}


			// everything's ok, path is valid :-)
			return true;
		}
	}

}
