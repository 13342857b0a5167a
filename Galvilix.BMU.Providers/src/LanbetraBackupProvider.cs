/*
 * Logs in to a Lanbetra server with a configured email and password, keeps the returned ticket,
 * and uploads JPEG files under the configured job name. Config must run first to supply the
 * credentials. DoConnect then stores the ticket in mAuthToken, which BackupAFile sends with every
 * upload. Upload failures are recognized by parsing the server's reply out of the exception
 * message, and certain error codes become RejectedException. Restore always throws.
 */
using System;
using System.Text.RegularExpressions;
using System.IO;
using System.Collections;
using System.Reflection;

using System.Windows.Forms;

using Galvilix.Interop;
using Galvilix.Utility;

using Galvilix.EvriMex;
using Galvilix.EvriMex.DataAccess;
using Galvilix.EvriMex.Utility;
using Galvilix.EvriMex.Providers;

namespace Galvilix.BMU.Providers
{
	/// <summary>
	/// Backup provider that uploads images to Lanbetra.
	/// </summary>
	public class LanbetraBackupProvider : BackupProviderBase
	{
		public const string ConfigEmailAddress = "UserEmail";
		public const string ConfigPassword = "Password";
		private string mJobName = string.Empty;
		private string mUserName = string.Empty;
		private string mPassword = string.Empty;
		/// <summary>
		/// Read once per instance from the BackMeUp settings file, falling back to the built-in
		/// default when no Lanbetra URL is set.
		/// </summary>
		private string mServer = ConfigManager.Instance.GetSettingStr(ConfigManager.ConfigFile.BackMeUpXML, "Lanbetra", "URL", "http://up1.lanbetra.com");
		private string mAuthToken = string.Empty;

		/// <summary>
		/// IsFileTypeSupported lowercases its input before comparing, so these entries must stay
		/// lowercase.
		/// </summary>
		private static string[] sAllowedFormats = new string[] {"jpg", "jpeg"};

		public LanbetraBackupProvider() : base() {}

		public override void Config(Hashtable config)
		{
			// Keys absent from the table leave the current value in place, which is empty unless
			// an earlier Config call set it.
			base.Config (config);
			if( config.ContainsKey( ConfigEmailAddress ) )
				mUserName = (string)config[ ConfigEmailAddress ];
			if( config.ContainsKey( ConfigPassword ) )
				mPassword = (string)config[ ConfigPassword ];
			if( config.ContainsKey( "Job Name" ) )
				mJobName = (string)config[ "Job Name" ];
		}

		/// <summary>
		/// only really used in the configure dialog
		/// </summary>
		/// <param name="server">the http://up1.lanbetra.com for example</param>
		/// <param name="email"></param>
		/// <param name="pass"></param>
		/// <returns></returns>
		public static bool CheckLogin( string server, string email, string pass )
		{
			// Any exception counts as a failed login instead of propagating, and an empty ticket
			// also returns false.
			try
			{
				string auth = LanbetraProtocol.GetAuthenticationTicket(server,email,pass);
				return (auth.Length > 0);
			}
			catch( Exception e )
			{
				DBG.WARNING( e.ToString() );
				return false;
			}
		}

		protected override bool DoConnect(string userToken)
		{
			try
			{
				// The ticket is kept for BackupAFile, so uploads work only after a successful
				// connect.
				mAuthToken = LanbetraProtocol.GetAuthenticationTicket(mServer,mUserName,mPassword);
				return (mAuthToken.Length > 0);
			}
			catch( Exception e )
			{
				DBG.ERROR( "Connect failed: " + e.ToString() );
				return false;
			}
		}

		public override bool ReadyToProcess(bool connectIfNecessary)
		{
			// When offline, this returns false without calling the base readiness check, so no
			// connect is attempted.
			if( NetWatcher.IsInternetConnected() )
			{
				return base.ReadyToProcess (connectIfNecessary);
			}
			else
				return false;
		}

		/// <summary>
		/// Needs to return if it successfully backed up
		/// This function shouldn't consume the file you pass in
		/// (don't delete, move, overwrite)
		/// </summary>
		/// <param name="fileToBackup"></param>
		/// <param name="inst"></param>
		/// <returns></returns>
		protected override bool BackupAFile(string fileToBackup, FileInstance inst)
		{
			try
			{
				FileInfo fi = new FileInfo(fileToBackup);
				LanbetraProtocol.UploadImage( 
					mServer, 
					mAuthToken, 
					mJobName, 
					string.Empty, 
					string.Empty,
					fileToBackup, 
					inst.Name);
			}
			catch( ApplicationException e )
			{
				// Expects the ErrCode, ErrMsg, Success, Failed and Status fields in that order,
				// each ending in a newline and <BR>. Singleline lets . span those newlines. A
				// message that does not match is rethrown unchanged.
				Regex regex = new Regex(
					"^.*ErrCode=(?<errCode>[0-9]+)\\n\\<BR\\>.*ErrMsg=(?<errMsg>.+)\\n\\<BR\\>.*Success=(?<success>0|1)\\n\\<BR\\>.*Failed=(?<failed>0|1)\\n\\<BR\\>.*Status=(?<status>ERROR|OK).*$",
					RegexOptions.IgnoreCase | RegexOptions.Singleline);
				Match match = regex.Match( e.Message );
				if( !match.Success )
					throw;

				string errCode = match.Groups["errCode"].Value;
				string errMsg = match.Groups["errMsg"].Value;
				string success = match.Groups["success"].Value;
				string failed = match.Groups["failed"].Value;
				string status = match.Groups["status"].Value;
				string details = string.Format(
					"Error: {0}, Error Message: {1}, Success: {2}, Failed: {3}, Status: {4}",
					errCode, errMsg, success, failed, status );

				// A parsed reply with Success=1 falls through to return true despite the
				// exception. For example, ErrCode=14 with Success=0 throws
				// RejectedException(errMsg), while ErrCode=7 with Success=0 reaches the
				// ApplicationException below.
				if( success != "1" )
				{
					DBG.ERROR( "Error from upload: " + details );
					switch( errCode )
					{
						case "4":
						case "13":
						case "14":
							throw new RejectedException( errMsg );
					}
					// Only the file name part of inst.Name is used, e.g. "photo.jpg" file -
					// <errMsg>.
					throw new ApplicationException( string.Format( "\"{0}\" file - {1}", Path.GetFileName( inst.Name ), errMsg ) );
				}
			}
			return true;
		}

		/// <summary>
		/// Returns whether or not it actually was able to restore
		/// (NOT whether or not it's restored)
		/// </summary>
		/// <param name="inst"></param>
		/// <param name="restoreFilePath"></param>
		/// <param name="encryptionKeys"></param>
		/// <returns></returns>
		protected override bool RestoreAFile(FileInstance inst, string restoreFilePath, ArrayList encryptionKeys)
		{
			// Callers learn this ahead of time from CanRestore, which returns false.
			throw new RestoreException( "Unsupported Operation" );
		}

		protected override bool ValidStoreDestination()
		{
			return true;
		}		

		public override System.IO.Stream GetImageStream()
		{
			Assembly assembly = Assembly.GetExecutingAssembly();
			// The name must match the embedded bitmap's manifest name, otherwise
			// GetManifestResourceStream returns null.
			System.IO.Stream imageStream = assembly.GetManifestResourceStream(
				"Galvilix.BMU.Providers.Lanbetra.bmp");
			return imageStream;	
		}
		public override System.IO.Stream GetGrayImageStream()
		{
			// The same image serves as the gray variant.
			return this.GetImageStream ();
		}

		public static SpaceInfo GetSpaceInformation(XMLSettings.Settings config)
		{
			SpaceInfo si = null;
			return si;
		}

		public override SpaceInfo GetSpaceInformation()
		{
			return base.GetSpaceInformation();
		}

		protected override Galvilix.EvriMex.IFileStore2 CreateFileStore()
		{
			return null;
		}

		public override bool IsFileTypeSupported( string fileType )
		{
			// always convert to lower case
			string lower = fileType.ToLower(System.Globalization.CultureInfo.InvariantCulture);

			foreach( string sAllowedFormat in sAllowedFormats )
			{
				if( lower.Equals( sAllowedFormat ) )
				{
					return true;
				}
			}
			return false;
		}

		// this is the function you must change to enable / disable restore
		public override bool CanRestore()
		{
			return false;
		}
	}
	
	[Serializable]
	class LanbetraAuthFailedException : Exception
	{
		public LanbetraAuthFailedException()
			: base()
		{
		}
	}
}
