/*
 * Translates bracketed tokens such as "[Personal]" into real folder paths on this machine and into
 * localized display names, and turns a few real folders back into tokens. GetSpecialPath resolves
 * tokens through Environment folders, environment variables, OLUtility, ConfigManager and
 * directory probes, and passes any unrecognized string through unchanged, so plain paths and
 * tokens can share one code path. The two friendly-name methods read strings from the embedded
 * FormStrings resources in the culture named by the CurrentCulture app setting. CSIDLPath reads
 * the current user's Shell Folders registry values and keeps them in a static cache shared by all
 * callers for the life of the process. The class has only static members, and the link and
 * inheritance demands require callers and subclasses to have full trust.
 */
using System;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Resources;
using System.Globalization;
using System.Configuration;
using System.Security.Permissions;

using Microsoft.Win32;

namespace Galvilix.Utility
{
	/// <summary>
	/// Summary description for SpecialPaths.
	/// </summary>
	[PermissionSetAttribute( SecurityAction.LinkDemand, Name="FullTrust") ]
	[PermissionSetAttribute( SecurityAction.InheritanceDemand, Name="FullTrust") ]
	public class SpecialPaths
	{
		private SpecialPaths()
		{
		}
		/// <summary>
		/// Checks only the bracket shape, so "[]" or "[Unknown]" also return true. A null path
		/// throws.
		/// </summary>
		public static bool IsSpecialPath( string path )
		{
			if( path.StartsWith( "[" ) && path.EndsWith( "]" ) )
				return true;
			return false;
		}

		/// <summary>
		/// A new ResourceManager and CultureInfo are built on every call. A missing or invalid
		/// CurrentCulture setting makes the CultureInfo constructor throw.
		/// </summary>
		public static string GetFriendlyName( string path )
		{
			ResourceManager resManager = new ResourceManager("Galvilix.Utility.FormStrings",
				Assembly.GetExecutingAssembly());
			CultureInfo culture = new CultureInfo(ConfigurationManager.AppSettings["CurrentCulture"], false);
			string displayName = null;

			switch( path )
			{
				case "[Any]":
					// "[Any]" deliberately has an empty label, unlike in
					// GetSourcePathFriendlyName.
					displayName = "";
					break;
				case "[System]":
					displayName = resManager.GetString("System.Text", culture);
					break;
				case "[ProgramFiles]":
					displayName = resManager.GetString("ProgramFile.Text", culture);
					break;
				case "[MyPictures]":
					displayName = resManager.GetString( "MyPictures.Text", culture);
					break;
				case "[Personal]":
					displayName = resManager.GetString("Personal.Text", culture);
					break;
				case "[Favorites]":
					displayName = resManager.GetString("Favorites.Text", culture);
					break;
				case "[DesktopDirectory]":
					displayName = resManager.GetString( "DesktopDirectory.Text", culture);
					break;
				case "[OutlookFolder]":
					displayName = resManager.GetString( "Outlook.Text", culture);
					break;
				case "[OE_EMailFolder]":
					displayName = resManager.GetString("OE_EMail.Text", culture);
					break;
				case "[WindowsMailFolder]":
					// This label is a fixed string and is not localized.
					displayName = "Windows Mail";
					break;
				case "[OE_WABFolder]":
					displayName = resManager.GetString("OE_WAB.Text", culture);
					break;
				case "[RssFolder]":
					displayName = resManager.GetString("Rss.Text", culture);
					break;
				case "[FirefoxFolder]":
					displayName = resManager.GetString("Firefox.Text", culture);
					break;
				case "[NetscapeFolder]":
					displayName = resManager.GetString("Netscape.Text", culture);
					break;
				default:
					// Every unrecognized value, including plain paths, gets the same
					// "default.Text" label. ResourceManager returns null when a resource name is
					// absent.
					displayName = resManager.GetString("default.Text", culture);
					break;
			}
			return displayName;
		}

		/// <summary>
		/// Differs from GetFriendlyName in its resource names and in its fallback, which returns
		/// the input itself, so ordinary folder paths are shown as they are.
		/// </summary>
		public static string GetSourcePathFriendlyName( string path )
		{
			ResourceManager resManager = new ResourceManager("Galvilix.Utility.FormStrings",
				Assembly.GetExecutingAssembly());
			CultureInfo culture = new CultureInfo(ConfigurationManager.AppSettings["CurrentCulture"], false);
			string displayName = null;

			switch( path )
			{
				case "[Any]":
					displayName = resManager.GetString("AnyFolder.Text", culture);
					break;
				case "[System]":
					displayName = resManager.GetString("SystemFolder.Text", culture);
					break;
				case "[ProgramFiles]":
					displayName = resManager.GetString("ProgramFilesFolder.Text", culture);
					break;
				case "[MyPictures]":
					displayName = resManager.GetString("MyPicturesFolder.Text", culture);
					break;
				case "[Personal]":
					displayName = resManager.GetString("PersonalFolder.Text", culture);
					break;
				case "[Favorites]":
					displayName = resManager.GetString("FavoritesFolder.Text", culture);
					break;
				case "[DesktopDirectory]":
					displayName = resManager.GetString("DesktopDirectoryFolder.Text", culture);
					break;
				case "[OutlookFolder]":
					displayName = resManager.GetString("OutlookFolder.Text", culture);
					break;
				case "[OE_EMailFolder]":
					displayName = resManager.GetString("OE_EMailFolder.Text", culture);
					break;
				case "[WindowsMailFolder]":
					displayName = "Windows Mail";
					break;
				case "[OE_WABFolder]":
					displayName = resManager.GetString("OE_WABFolder.Text", culture);
					break;
				// This method matches "[RSS_Folder]", whereas GetFriendlyName and GetSpecialPath
				// use "[RssFolder]". A "[RssFolder]" input therefore takes the default and comes
				// back unchanged.
				case "[RSS_Folder]":
					displayName = resManager.GetString("Rss_Folder.Text", culture);
					break;
				case "[FirefoxFolder]":
					displayName = resManager.GetString("FirefoxFolder.Text", culture);
					break;
				case "[NetscapeFolder]":
					displayName = resManager.GetString("NetscapeFolder.Text", culture);
					break;
				default:
					displayName = path;
					break;
			}
			return displayName;
		}

		/// <summary>
		/// Unrecognized names, including ordinary paths, are returned as they are. Any branch that
		/// leaves path null ends in an ArgumentException below.
		/// </summary>
		public static string GetSpecialPath( string pathName )
		{
			string path = null;
			switch( pathName )
			{
				case "[Any]":
					// "[Any]" maps to a wildcard rather than a folder.
					path = "*";
					break;
				case "[System]":
					path = Environment.GetFolderPath( Environment.SpecialFolder.System );
					break;
				case "[SystemDrive]":
					try
					{
						// Falls back to "C:" when the expansion is empty or throws.
						path = Environment.ExpandEnvironmentVariables("%SystemDrive%");
						if ((path == null) || (path == string.Empty) )
						{
							path = "C:";
						}
					}
					catch( Exception )
					{
						path = "C:";
					}
					break;
				case "[SystemRoot]":
					try
					{
						// Falls back to C:\WINDOWS for the same reasons as the system drive.
						path = Environment.ExpandEnvironmentVariables("%SystemRoot%");
						if ((path == null) || (path == string.Empty) )
						{
							path = @"C:\WINDOWS";
						}
					}
					catch( Exception )
					{
						path = @"C:\WINDOWS";
					}
					break;
				case "[ProgramFiles]":
					path = Environment.GetFolderPath( Environment.SpecialFolder.ProgramFiles );
					break;
				case "[MyPictures]":
					path = Environment.GetFolderPath( Environment.SpecialFolder.MyPictures );
					break;
				case "[GartelixShare]":
                    // Both app folders sit directly under the user's documents folder.
                    path = Path.Combine( Environment.GetFolderPath(Environment.SpecialFolder.Personal), "Gartelix Share" );
                    break;
                case "[GartelixSend]":
                    path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "Gartelix Send");
                    break;
				case "[MyVideos]":
					{
                        string strMyDocuments = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                        OSVersion.OSType ost = OSVersion.GetOSVersion();
                        if (ost == OSVersion.OSType.WindowsVista)
                        {
                            if (strMyDocuments.EndsWith(Path.DirectorySeparatorChar.ToString()))
                            {
                                strMyDocuments = strMyDocuments.TrimEnd(Path.DirectorySeparatorChar.ToString().ToCharArray());
                            }
                            strMyDocuments = strMyDocuments.Substring(0, strMyDocuments.LastIndexOf(Path.DirectorySeparatorChar.ToString()));
                            path = Path.Combine(strMyDocuments, @"Videos");
                        }
                        else
                        {
                            path = Path.Combine(strMyDocuments, @"My Videos");
                        }
						break;
					}

				case "[MyMusic]":
					path = Environment.GetFolderPath( Environment.SpecialFolder.MyMusic );
					break;
				case "[Personal]":
					path = Environment.GetFolderPath( Environment.SpecialFolder.Personal );
					break;
				case "[Favorites]":
					path = Environment.GetFolderPath( Environment.SpecialFolder.Favorites );
					break;
				case "[DesktopDirectory]":
					path = Environment.GetFolderPath( Environment.SpecialFolder.DesktopDirectory );
					break;
				case "[OutlookFolder]":
					// Uses the folder that holds the default PST file. If OLUtility yields null,
					// GetDirectoryName passes null on and the final check throws.
					path = OLUtility.GetOutlookInfo( OLUtility.OLProfile.DEFAULT_PST_FILE );
					path = System.IO.Path.GetDirectoryName( path );
					break;
				case "[OE_EMailFolder]":
					path = OLUtility.OE_EMail_Path();
					break;
				case "[WindowsMailFolder]":
					path = Environment.GetFolderPath( Environment.SpecialFolder.LocalApplicationData );
					// The result keeps a trailing separator, and so do the Firefox and Netscape
					// paths.
					path = Path.Combine( path, @"Microsoft\Windows Mail\" );
					break;
				case "[OE_WABFolder]":
					path = OLUtility.OE_WAB_Path();
					break;
				case "[RssFolder]":
					// Built with a literal backslash: CommonApplicationData\<app data subdir>\Rss.
					path = string.Format(@"{0}\{1}\Rss", Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), ConfigManager.Instance.GetAppDataSubDir());
					break;
				case "[FirefoxFolder]":
					path = Environment.GetFolderPath( Environment.SpecialFolder.ApplicationData );
					path = Path.Combine( path, @"Mozilla\Firefox\" );
					break;
				case "[NetscapeFolder]":
					path = Environment.GetFolderPath( Environment.SpecialFolder.ApplicationData );
					// Prefers the Navigator profile folder and then NSB. If neither exists, the
					// token itself is returned, so callers get "[NetscapeFolder]" back rather than
					// a path.
					if( Directory.Exists( Path.Combine( path, @"Netscape\Navigator\" ) ) )
						path = Path.Combine( path, @"Netscape\Navigator\" );
					else if( Directory.Exists( Path.Combine( path, @"Netscape\NSB\" ) ) )
						path = Path.Combine( path, @"Netscape\NSB\" );
                    else
                        path = pathName;
					break;
                case "[AllUsersFolder]":
                    string allUsersFolder = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                    OSVersion.OSType osType = OSVersion.GetOSVersion();

                    // On Vista the common application data folder is used as it is. Elsewhere its
                    // parent is used: "C:\Documents and Settings\All Users\Application Data"
                    // becomes "C:\Documents and Settings\All Users".
                    if (osType == OSVersion.OSType.WindowsVista)
                    {
                        path = allUsersFolder;
                    }
                    else
                    {
                        if (allUsersFolder.EndsWith(Path.DirectorySeparatorChar.ToString()))
                        {
                            allUsersFolder = allUsersFolder.TrimEnd(Path.DirectorySeparatorChar.ToString().ToCharArray());
                        }
                        path = allUsersFolder.Substring(0, allUsersFolder.LastIndexOf(Path.DirectorySeparatorChar.ToString()));
                    }
                    break;
                case "[CurrentUserFolder]":
					string currentUsersFolder = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
					if (currentUsersFolder.EndsWith(Path.DirectorySeparatorChar.ToString()))
					{
						currentUsersFolder = currentUsersFolder.TrimEnd(Path.DirectorySeparatorChar.ToString().ToCharArray());
					}
					path = currentUsersFolder.Substring(0, currentUsersFolder.LastIndexOf(Path.DirectorySeparatorChar.ToString()));
                    break;
				case "[DocumentsAndSettingsFolder]":
					string desktop = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
					string[] tokens = desktop.Split('\\');
					if (tokens.Length >= 2 && tokens[0] != null && tokens[1] != null)
						path = string.Format(@"{0}\{1}", tokens[0], tokens[1]);
					break;
				default:
					path = pathName;
					break;
			}

			if( path == null )
			{
				DBG.WARNING( string.Format("GetSpecialPath returned null for: {0}", pathName ) );
				throw new ArgumentException( "GetSpecialPath returned null for " + pathName );
			}

			return path;
		}

		/// <summary>
		/// The reverse of GetSpecialPath for six folders only. It uses an invariant,
		/// case-insensitive comparison, and the first match in this order wins. A trailing
		/// separator prevents a match, and unmatched paths are returned unchanged.
		/// </summary>
		public static string SpecialPathNameFromPath( string path )
		{
			if( string.Compare( path, Environment.GetFolderPath( Environment.SpecialFolder.System ), true, System.Globalization.CultureInfo.InvariantCulture ) == 0 )
				return "[System]";
			if( string.Compare( path, Environment.GetFolderPath( Environment.SpecialFolder.ProgramFiles ), true, System.Globalization.CultureInfo.InvariantCulture ) == 0 )
				return "[ProgramFiles]";
			if( string.Compare( path, Environment.GetFolderPath( Environment.SpecialFolder.MyPictures ), true, System.Globalization.CultureInfo.InvariantCulture ) == 0 )
				return "[MyPictures]";
			if( string.Compare( path, Environment.GetFolderPath( Environment.SpecialFolder.Favorites ), true, System.Globalization.CultureInfo.InvariantCulture ) == 0 )
				return "[Favorites]";
			if( string.Compare( path, Environment.GetFolderPath( Environment.SpecialFolder.Personal ), true, System.Globalization.CultureInfo.InvariantCulture ) == 0 )
				return "[Personal]";
			if( string.Compare( path, Environment.GetFolderPath( Environment.SpecialFolder.DesktopDirectory ), true, System.Globalization.CultureInfo.InvariantCulture ) == 0 )
				return "[DesktopDirectory]";
			return path;
		}

		/// <summary>
		/// A cache hit skips the registry. On a miss, the value from the current user's Shell
		/// Folders key is stored even when it is null, so a missing value is cached as null and
		/// returned as null. If the key cannot be opened or an error occurs, "" is returned and
		/// nothing is cached, so the next call tries again.
		/// </summary>
		public static string CSIDLPath( string keyName )
		{
			if( sCSIDLPaths.ContainsKey( keyName ) )
			{
				return (string) sCSIDLPaths[keyName];
			}

			string result = "";
			try
			{
				RegistryKey regKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Explorer\Shell Folders", false);
				if( regKey != null )
				{
					result = (string) regKey.GetValue( keyName );
					sCSIDLPaths[keyName] = result;
					regKey.Close();
				}
			}
			catch
			{
			}

			return result;
		}

		/// <summary>
		/// Trims all trailing separators and compares the result case-insensitively with the
		/// resolved system drive. For example, "c:\" becomes "c:" and matches "C:". A deeper path
		/// such as "C:\Windows" does not match.
		/// </summary>
		public static bool IsSystemDrivePath( string path )
		{
			bool isSystemdrive = false;

			if( path.EndsWith( Path.DirectorySeparatorChar.ToString() ) )
			{
				path = path.TrimEnd( Path.DirectorySeparatorChar.ToString().ToCharArray() );
			}
			if( string.Compare( path, GetSpecialPath( "[SystemDrive]" ), true ) == 0 )
			{
				isSystemdrive = true;
			}
			return isSystemdrive;
		}

		/// <summary>
		/// Shared by all callers and never cleared, so registry changes made after the first lookup
		/// are not seen.
		/// </summary>
		private static Hashtable sCSIDLPaths = new Hashtable();
	}
}
