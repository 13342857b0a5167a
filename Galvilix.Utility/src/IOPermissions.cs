/*
 * Creates files and directories, grants the local built-in Users group a chosen set of file-system
 * rights on them, and checks whether the current Windows identity may write to or access a path.
 * Most methods catch their own exceptions, log them through DBG and return false instead of
 * throwing. The rights-taking overloads of CreateDirectory and CreateFile chain into
 * SetDirectoryPermissions and SetFilePermissions, and CreateFile(path, access) first creates a
 * missing parent folder with the same rights. MoveFile asks CheckFolderPermissionsForFile before
 * replacing an existing destination. IsAdmin reads the process token's group list through the
 * Win32 functions declared at the top.
 */
#region Using Directives

using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Security.Principal;

#endregion

namespace Galvilix.Utility
{	
	public class IOPermissions
	{
		
		#region Privates
		/// <summary>
		/// Sequential layout lets PtrToStructure read the pointer and then the 32-bit attributes in
		/// native order; the marshalled size is 8 bytes in a 32-bit process and 16 in a 64-bit one,
		/// and IsAdmin steps through the group array by that size.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)] 
		public struct _SID_AND_ATTRIBUTES 
		{
			public IntPtr Sid; 
			public int Attributes; 
		} 
      
		[DllImport("kernel32")]
		private static extern IntPtr GetCurrentProcess();
      
		[DllImport("advapi32")] 
		private static extern bool OpenProcessToken( 
			IntPtr ProcessHandle, // handle to the access token 
			int DesiredAccess,    // desired access to the access token 
			ref IntPtr TokenHandle  // handle to open access token  
			); 

		[DllImport("advapi32")] 
		private static extern bool GetTokenInformation( 
			IntPtr hToken, 
			uint tokenInfoClass, 
			IntPtr TokenInformation, 
			int tokeInfoLength, 
			ref int reqLength 
			); 

		[DllImport("advapi32")] 
		private static extern bool IsWellKnownSid(
			IntPtr pSid,
			int sidType
			);


		#endregion


		public static bool CreateDirectory(string path)
		{
			try
			{
				Directory.CreateDirectory(path);
				return true;
			}
			catch (Exception ex)
			{
				// Directory.CreateDirectory already succeeds when the folder exists; a
				// FileNotFoundException is also counted as success and is not logged, while any
				// other exception is logged and yields false.
				if (ex is FileNotFoundException)
				{
					return true;
				}

				DBG.ERROR("### IOPermissions::CreateDirectory() - Error creating directory - " + path + " - " + ex.ToString());
				return false;
			}
		}

		/// <summary>
		/// Rights are applied even when the directory already existed, and the result is whatever
		/// SetDirectoryPermissions returns.
		/// </summary>
		public static bool CreateDirectory(string path, FileSystemRights access)
		{
			try
			{
				Directory.CreateDirectory(path);
				return(IOPermissions.SetDirectoryPermissions(path, access));
			}
			catch (Exception ex)
			{
				DBG.ERROR("### IOPermissions::CreateDirectory() - Error creating directory - " + path + " - Permissions = " + access.ToString() + " - " + ex.ToString());
				return false;
			}
		}

		public static bool SetDirectoryPermissions(string path, FileSystemRights access)
		{
			// Declared outside the try so the catch can log the account name resolved so far; it
			// is still empty if the failure came before translation.
			string fileSystemAccountName = string.Empty;

			try
			{
				if (!Directory.Exists(path))
					return false;

				DirectoryInfo _dirInfo = new DirectoryInfo(path);
				DirectorySecurity _dirSecurity = _dirInfo.GetAccessControl();

				SecurityIdentifier builtInUserID = new SecurityIdentifier(WellKnownSidType.BuiltinUsersSid, null);
				// Translate yields a qualified name such as "BUILTIN\Users", and Path.GetFileName
				// keeps only the part after the last backslash, e.g. "Users".
				fileSystemAccountName = Path.GetFileName(builtInUserID.Translate(typeof(NTAccount)).ToString());
				
				FileSystemAccessRule rule = new FileSystemAccessRule(fileSystemAccountName, access, AccessControlType.Allow);
				// SetAccessRule replaces any existing Allow rules for this account with the new
				// one, unlike SetFilePermissions, which adds to them.
				_dirSecurity.SetAccessRule(rule);
				_dirInfo.SetAccessControl(_dirSecurity);

				return true;

			} catch (Exception ex)
			{
				DBG.ERROR("### IOPermissions::SetDirectoryPermissions() - Error setting permissions to directory - " + path + " - Permissions = " + access.ToString() + " - AccountName = " + fileSystemAccountName + " - " + ex.ToString());
				return false;
			}
		}

		public static bool CreateFile(string path)
		{
			FileStream fs	= null;

			try
			{
				// File.Create also truncates an existing file to zero length; the finally block
				// closes the stream so no handle is left open.
				fs = File.Create(path);
				return true;
			}
			catch (Exception ex)
			{
				DBG.ERROR("### IOPermissions::CreateFile() - Error creating file - " + path + " - " + ex.ToString());
				return false;
			}
			finally
			{
				if (fs != null)
				{
					fs.Close();
					fs.Dispose();
					fs = null;
				}
			}
		}

		public static bool CreateFile(string path, FileSystemRights access)
		{
			FileStream fs	= null;

			try
			{
				string dirPath = Path.GetDirectoryName(path);

				// The result of CreateDirectory is not checked; if the folder is still missing,
				// File.Create throws and the catch returns false.
				if (!Directory.Exists(dirPath))
				{
					// Create directory and set permissions 
					IOPermissions.CreateDirectory(dirPath, access);
				}

				fs = File.Create(path);
				// Permissions are set while the new file's stream is still open; it is closed only
				// in the finally block.
				return(IOPermissions.SetFilePermissions(path, access));
			}
			catch (Exception ex)
			{
				DBG.ERROR("### IOPermissions::CreateFile() - Error creating file - " + path + " - Permissions = " + access.ToString() + " - " + ex.ToString());
				return false;
			}
			finally
			{
				if (fs != null)
				{
					fs.Close();
					fs.Dispose();
					fs = null;
				}
			}
		}

		public static bool SetFilePermissions(string path, FileSystemRights access)
		{
			try
			{
				if (!File.Exists(path))
					return false;

				FileInfo fi = new FileInfo(path);
				FileSecurity fsecurity	= fi.GetAccessControl();				

				SecurityIdentifier builtInUserID = new SecurityIdentifier(WellKnownSidType.BuiltinUsersSid, null);
				string fileSystemAccountName = Path.GetFileName(builtInUserID.Translate(typeof(NTAccount)).ToString());
				FileSystemAccessRule permission = new FileSystemAccessRule(fileSystemAccountName, access, AccessControlType.Allow);
				
				// AddAccessRule merges the rights into any existing Allow rule for the account
				// rather than replacing it.
				fsecurity.AddAccessRule(permission);
				fi.SetAccessControl(fsecurity);
				
				return true;
			}
			catch (Exception ex)
			{
				// Failures on .tmp, .dct and .lbt files are not logged, but they still return
				// false.
				string fileExt = Path.GetExtension(path).ToLower();
				if (fileExt != ".tmp" && fileExt != ".dct" && fileExt != ".lbt")
				{
					DBG.ERROR("### IOPermissions::SetFilePermissions() - Error setting permissions to file - " + path + " - Permissions = " + access.ToString() + " - " + ex.ToString());
				}
				return false;
			}
		}        

		/// <summary>
		/// Returns true only if File.Move completed. A missing destination folder is created
		/// without extra rights. An existing destination file is deleted only when its folder
		/// passes the write check, otherwise nothing moves and false is returned. Any exception,
		/// including one from the check, is logged at verbose level.
		/// </summary>
		public static bool MoveFile(string sourceFile, string destFile)
		{
			bool moved = false;

			try
			{
				string dirPath = Path.GetDirectoryName(destFile);
				bool doMove = true;

				if (!Directory.Exists(dirPath))
				{
					IOPermissions.CreateDirectory(dirPath);
				}
				else
					if (File.Exists(destFile))
				{
					if (IOPermissions.CheckFolderPermissionsForFile(destFile))
						File.Delete(destFile);
					else
						doMove = false;
				}

				if (doMove)
				{
					File.Move(sourceFile, destFile);
					moved = true;
				}
				else
					moved = false;
			}
			catch(Exception ex)
			{
				DBG.VERBOSE("### IOPermissions::MoveFile() - Could not move file " + sourceFile + " to " + destFile + " Error: " + ex.Message);
				moved = false;
			}

			return moved;
		}      

		/// <summary>
		/// On Windows, every explicit and inherited rule for the user or one of its groups is
		/// scanned, and only rules that include all Write bits count. Any matching Deny rule
		/// outweighs any Allow rule, e.g. Users allowed Modify but the user denied Write gives
		/// false. This method does not catch exceptions from GetAccessControl, so callers receive
		/// them.
		/// </summary>
		public static bool CheckFolderPermissionsForFile(string fileName)
		{
			bool hasAccess = false;
			string directory = Path.GetDirectoryName(fileName);

			// Mono has no Windows access lists (they throw NotImplementedException); it reports a
			// folder its owner may not write to as read-only.
			if (Path.DirectorySeparatorChar == '/')
				return (new DirectoryInfo(directory).Attributes & FileAttributes.ReadOnly) == 0;

			WindowsIdentity identity					= WindowsIdentity.GetCurrent();
			SecurityIdentifier userSID					= identity.User;
			IdentityReferenceCollection groupSIDs		= identity.Groups;
			DirectorySecurity dirAC						= Directory.GetAccessControl(directory);
			AuthorizationRuleCollection accessRules		= dirAC.GetAccessRules(true, true, typeof(System.Security.Principal.SecurityIdentifier));

			bool isAllow = false;
			bool isDeny = false;

			foreach (FileSystemAccessRule rule in accessRules)
			{
				if ((userSID.CompareTo(rule.IdentityReference as SecurityIdentifier) == 0) || groupSIDs.Contains(rule.IdentityReference))
				{
					if ((rule.FileSystemRights & FileSystemRights.Write) == FileSystemRights.Write)
					{
						if (rule.AccessControlType == AccessControlType.Allow)
							isAllow = true;
						else
						if (rule.AccessControlType == AccessControlType.Deny)
							isDeny = true;
					}
				}
			}
	
			if (isAllow && !isDeny)
				hasAccess = true;
			else
				hasAccess = false;

			return hasAccess;
		}

		/// <summary>
		/// An existing directory gets a trailing backslash and its directory ACL is checked; any
		/// other path is treated as a file, so a missing path throws in File.GetAccessControl and
		/// gives false through the inner catch.
		/// </summary>
		public static bool HasPermission(string path, FileSystemRights access)
		{
			bool _retval = false;
			
			try
			{
				bool isDir = false;
				WindowsIdentity identity = WindowsIdentity.GetCurrent();

				if (Directory.Exists(path))
				{
					isDir = true;

					if (!path.EndsWith("\\")) 
						path += "\\";
				}
				  			
				try 
				{ 
					if (isDir)
					{
						DirectorySecurity accessControlList = System.IO.Directory.GetAccessControl(path); 
						
						AuthorizationRuleCollection accessRules = accessControlList.GetAccessRules(true, true, typeof(System.Security.Principal.SecurityIdentifier)); 
		
	
						foreach (FileSystemAccessRule _accessRule in accessRules) 
						{ 
							// The first rule for the current user or one of its groups covering every
							// requested bit decides. If that rule is not Allow, the answer is false
							// without looking at later rules.
							if ((_accessRule.FileSystemRights & access) == access && (identity.User.Equals(_accessRule.IdentityReference) || identity.Groups.Contains(_accessRule.IdentityReference))) 
							{ 
								if (!_accessRule.AccessControlType.Equals(AccessControlType.Allow)) 
									break;
								
								_retval = true; 
								break; 
							} 
						} 
					}
					else
					{
						FileSystemSecurity accessControlList = System.IO.File.GetAccessControl(path); 
						
						AuthorizationRuleCollection accessRules = accessControlList.GetAccessRules(true, true, typeof(System.Security.Principal.SecurityIdentifier)); 


						foreach (FileSystemAccessRule _accessRule in accessRules) 
						{ 
							// Same first-matching-rule test as the directory branch, applied to
							// the file's own access list.
							if ((_accessRule.FileSystemRights & access) == access && (identity.User.Equals(_accessRule.IdentityReference) || identity.Groups.Contains(_accessRule.IdentityReference))) 
							{ 
								if (!_accessRule.AccessControlType.Equals(AccessControlType.Allow)) 
									break;
								
								_retval = true; 
								break; 
							} 
						} 
					}
				}  
				catch(Exception ex)
				{
					_retval = false;
					DBG.VERBOSE("### IOPermissions::HasPermission() - Error checking permissions for path " + path + " - " + ex.Message);
				}
				
				// Denial, no matching rule and a caught exception all end here with false and are
				// logged the same way.
				if (!_retval)
				{
					DBG.VERBOSE("IOPermissions::HasPermission() - No " + access.ToString() + " permissions to path - " + path);
				}
				
				return _retval;
			}
			catch(Exception ex)
			{
				// The outer catch handles failures before the ACL read, such as
				// WindowsIdentity.GetCurrent throwing.
				_retval = false;
				DBG.ERROR("### IOPermissions::HasPermission() - " + ex.ToString());
				return _retval;
			}
		}

		public static bool IsAdmin() 
		{ 
			bool retval = false; 
			IntPtr tokenHandle = IntPtr.Zero; 

			OpenProcessToken( 
				GetCurrentProcess(), 
				8,  // tokenQueryAccess - the integer value of TOKEN_QUERY 
				ref tokenHandle 
				); 

			int tokeInfoLength = 0; 

			// The first call passes an empty buffer only to learn the required size in
			// tokeInfoLength; the second call fills a buffer of that size.
			GetTokenInformation( 
				tokenHandle, 
				2,  // TokenGroups - tokInfoClass 
				new IntPtr(0), 
				0, 
				ref tokeInfoLength 
				); 

			IntPtr tokenInformation = Marshal.AllocHGlobal(tokeInfoLength); 

			GetTokenInformation( 
				tokenHandle,
				2,   // TokenGroups - tokInfoClass 
				tokenInformation, 
				tokeInfoLength, 
				ref tokeInfoLength 
				); 
			
			// The TOKEN_GROUPS buffer starts with a 32-bit group count, followed by an array of
			// SID_AND_ATTRIBUTES entries aligned to pointer size (offset 4 or 8).
			int groupCount = Marshal.ReadInt32(tokenInformation); 
			long pSid = tokenInformation.ToInt64() + IntPtr.Size; 

			for(int i = 0; i < groupCount; i++) 
			{ 
				_SID_AND_ATTRIBUTES sidAndAttributes = (_SID_AND_ATTRIBUTES)Marshal.PtrToStructure( 
					new IntPtr(pSid),
					typeof(_SID_AND_ATTRIBUTES)
					); 
				
				// Once any group matches, retval stays true; the loop still walks every entry.
				if (IsWellKnownSid( 
					sidAndAttributes.Sid,
					26 // WinBuiltinAdministratorsSid 
					)
				) 
				{ 
					retval = true; 
				} 

				pSid += Marshal.SizeOf(typeof(_SID_AND_ATTRIBUTES)); 
			} 

			// The SIDs read in the loop point into this buffer, so all checks must finish before
			// it is freed.
			Marshal.FreeHGlobal(tokenInformation); 
			return retval; 
		} 
	}
}
