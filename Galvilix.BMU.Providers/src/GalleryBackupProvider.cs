/*
 * Backs up picture and video files by uploading them to an album on a Gallery web site; restoring
 * is not supported. Config copies the URL, user name, password and album name from the job's
 * hashtable into fields, and CreateFileStore passes them to a new GalleryFileStore. Each backed-up
 * file then goes through the base class's mStore to that store's PutInstance. Config must run
 * before CreateFileStore, or the store gets the defaults: a null URL and the "MyPictures" album.
 */
using System;
using System.Collections;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Windows.Forms;
using Microsoft.Win32;
using System.Reflection;

using Galvilix.EvriMex;
using Galvilix.EvriMex.DataAccess;
using Galvilix.EvriMex.Providers;
using Galvilix.EvriMex.Utility;
using Galvilix.Utility;
using XMLSettings;

using Galvilix.Interop;
using GalleryClient;


namespace Galvilix.BMU.Providers
{
	public class GalleryBackupProvider : BackupProviderBase
	{

		/// <summary>
		/// Hashtable keys shared with GalleryBackupProviderConfigPanel, which reads and writes the
		/// same names under "ProviderSettings".
		/// </summary>
		public const String kConfig_GalleryURL       = "GalleryURL";
		public const String kConfig_UserName         = "UserName";
		public const String kConfig_Password         = "Password";
		public const String kConfig_AlbumName        = "AlbumName";
		private string mGalleryURL = null;
		private string mUserName;
		private string mPassword;
		/// <summary>
		/// Default used only when the config has no AlbumName key; both the display and safe names
		/// then stay "MyPictures".
		/// </summary>
		private string mAlbumName = "MyPictures";
		private string mSafeAlbumName = "MyPictures";
		
		/// <summary>
		/// Instantiates the Gallery version of the BackupProvider, GalleryBackupProvider
		/// </summary>
		public GalleryBackupProvider() : base() {}

		
		/// <summary>
		/// Returns true if the the fileType passed in is supported; otherwise returns false.
		/// </summary>
		/// <returns>True, if the file type is supported.  Otherwise, false.</returns>
		public override bool IsFileTypeSupported(string fileType)
		{
			// Extensions are matched without a leading dot, after lower-casing: "JPG" becomes
			// "jpg" and matches, but ".jpg" does not. A null fileType throws on ToLower.
			string[] supportedTypes = {"jpg", "gif", "png", "avi", "mpg", "wmv", "mov"};
			string ft = fileType.ToLower();
			
			foreach(string t in supportedTypes)
			{
				if(ft.Equals(t))
					return true;
			}
			return false;
		}

		/// <summary>
		/// Creates a remotable object that implements IFileStore for this provider's filestore
		/// </summary>
		protected override IFileStore2 CreateFileStore()
		{
			return new GalleryFileStore( mGalleryURL, mUserName, mPassword, mAlbumName, mSafeAlbumName );
		}

		/// <summary>
		/// Configures the provider's specific settings
		/// </summary>
		/// <param name="config">The settings to use when configuring the provider</param>
		public override void Config(Hashtable config)
		{
			base.Config(config);

			// A missing key leaves the field as it was, so calling Config twice keeps values the
			// second hashtable omits. A value that is not a string throws InvalidCastException on
			// the cast.
			if ( config.ContainsKey(kConfig_GalleryURL) )
				mGalleryURL = (string)config[kConfig_GalleryURL];

			if ( config.ContainsKey(kConfig_UserName) )
				mUserName = (string)config[kConfig_UserName];

			if ( config.ContainsKey(kConfig_Password) )
				mPassword = (string)config[kConfig_Password];

			if ( config.ContainsKey(kConfig_AlbumName) )
			{
				mAlbumName = (string)config[kConfig_AlbumName];
				// Only spaces are replaced before lower-casing, so "My Trip 2" becomes
				// "my_trip_2"; other characters pass through unchanged.
				mSafeAlbumName = mAlbumName.Replace(" ", "_").ToLower();
			}
		}

		/// <summary>
		/// Evaluates if the provider is ready, by checking for an Internet connection. 
		/// </summary>
		/// <param name="connectIfNecessary">Not used by this provider.</param>
		/// <returns>Returns true if an Internet connection is available; otherwise false.</returns>
		public override bool ReadyToProcess(bool connectIfNecessary)
		{
			try
			{
				// connectIfNecessary is ignored, and any exception from the connectivity check is
				// reported as not ready.
				return NetWatcher.IsInternetConnected();
			}
			catch(Exception)
			{
				return false;
			}
		}




		/// <summary>
		/// Function which backs up a single file.
		/// </summary>
		/// <param name="tempFile">Name of temporary file to use when pushing the data to the file store.</param>
		/// <param name="inst">The instance to be backed up</param> 
		protected override bool BackupAFile(string tempFile, FileInstance inst)
		{
			// The three false flags are encrypted, previousBackupExists and fileExistsAtDest.
			// GalleryFileStore ignores the last two and does not encrypt. Upload failures surface
			// as exceptions, so a normal return always means true.
			mStore.PutInstance(new StoreFileInstance(inst), tempFile, false, false, false);
			return true;
		}




		///<summary>
		///Function which restores a file.
		///</summary>
		///<param name="inst">The instance to be restored</param> 
		///<param name="restoreFilePath">Temporary file to use as a buffer while restoring</param>
		///<exception cref = "Galvilix.EvriMex.Providers.RestoreException">Always thrown, since restoring is not supported.</exception>
		protected override bool RestoreAFile( FileInstance inst, string restoreFilePath )
		{
			throw new RestoreException( "Unsupported Operation" );
		} // RestoreAFile

		
		/// <summary>
		/// Gets the provider's representation of a logo/image bitmap stream resource
		/// </summary>
		/// <returns>Stream containing image data of the image to be presented in the UI for this provider.</returns>
		public override Stream GetImageStream()
		{
			Assembly myAssembly = Assembly.GetExecutingAssembly();
			// GetManifestResourceStream returns null if no resource with this name is embedded in
			// the assembly.
			return myAssembly.GetManifestResourceStream( "Galvilix.BMU.Providers.gallery.bmp" );
		}
	}
}
