using System;
using System.Globalization;
using System.IO;
using System.Resources;
using System.Reflection;
using System.Threading;

using Galvilix.EvriMex.Providers;
using Galvilix.EvriMex.CyviZo;
using Galvilix.Utility;


namespace Galvilix.EvriMex
{
	/// <summary>
	/// Summary description for DiskImageCmdStore.
	/// </summary>
	public class DiskImageCmdStore : FSFileStore2
	{

		#region Variables

		private ResourceManager resourcesFormStrings = new ResourceManager("Galvilix.EvriMex.FormStrings", Assembly.GetExecutingAssembly());
		private CultureInfo ci = new System.Globalization.CultureInfo(Branding.Instance.Language, false);

		#endregion

		public bool IsBusy()
		{
			return CyviZoManager.Instance.IsDiskImageBusy();
		}

		public void Cancel()
		{
			CyviZoManager.Instance.CancelDiskImage();
		}

		#region DiskImageCmdStore

		public DiskImageCmdStore( string baseDir, string userDir ) : base(baseDir, userDir, string.Empty)
		{
			// Sets the UI culture on the calling thread, so later resource lookups on that thread
			// use the branding language.
			Thread.CurrentThread.CurrentUICulture = ci;
		}
		#endregion


		#region Create Disk Image
		/// <summary>
		/// Runs the image tool through the background service and blocks until it exits. Returns
		/// IOError if the service is not running and GeneralError if an image is already in
		/// progress.
		/// </summary>
		public ResultCode CreateDiskImage( string driveId,   int partitions, string outputFile )
		{
			// Drive indexes passed in are between 0 and 25. The image tool uses drive indexes from 1 to 26
			int index = short.Parse( driveId ) + 1;
			ResultCode result = ResultCode.Success;
			string cmdName = getCmdName();
			string paramStr = string.Format( "/create /harddisk:{0} /filename:\"{1}\"",index.ToString(),outputFile );
	
			// Initialize the running jobs counter and create an object to notify the
			// Windows service of abort requests.
			CyviZoManager mrc = CyviZoManager.Instance;
			// Only one disk image may run at a time. This check comes before the free-space check
			// so a busy call touches no disks.
			if( IsBusy() == true )
			{
				DBG.INFO("DiskImageCmdStore::CreateDiskImage() - A disk image is already running");
				return ResultCode.GeneralError;
			}


			// outputFile must contain a backslash. Without one, LastIndexOf returns -1 and
			// Substring throws.
			string output = outputFile.Substring( 0, outputFile.LastIndexOf( '\\' ) );
			
			// Validate disk space
			if( checkDestinationFreeSpace( driveId.ToString(), output ) == false )
			{
				throw new UserInterventionRequiredException( ResultCode.OutOfDestinationSpaceError, output, resourcesFormStrings.GetString( "FileStoreFreeSpace.Text" )  );
			}


			DBG.INFO(string.Format("DiskImageCmdStore::CreateDiskImage() - {0} {1}", cmdName, paramStr ));

			try
			{
				if( mrc.IsServiceRunning(false) == true )
				{
					mrc.StartDiskImage( cmdName, paramStr, partitions );
					// Polls the service every 1500 ms, reporting progress until the tool exits.
					while( !mrc.WaitForExit( 1500 ) )
					{
						// Monitor process progress and notify events
						int percent = mrc.GetDiskImageStatus();
						DBG.VERBOSE( "DiskImageCmdStore::CreateDiskImage() - loop complete=" + percent );
						DoNotifyProgress( "Disk Image", 0, percent );
					}
				}
				else
				{
					result = ResultCode.IOError;
				}
			}
			catch( ThreadAbortException e )
			{
				// Notify the CyviZo.CyviZoServer service so it can kill the running processes.
				DBG.ERROR("### DiskImageCmdStore::CreateDiskImage() - thread aborted");
				// Tells the service to stop the tool before the abort propagates, so the tool is
				// not left running.
				mrc.CancelDiskImage();
				throw e;
			}

			return result;
		}

		private string getCmdName()
		{
			string cmdLocation = System.IO.Path.Combine( ConfigManager.Instance.InstallDir, "GartelixImageCmd.exe");
			return cmdLocation;
		}


		/// <summary>
		/// Checks whether the destination has room for the image of the given drive.
		/// </summary>
		/// <param name="index">Drive index</param>
		/// <param name="output">Output directory</param>
		private bool checkDestinationFreeSpace( string index, string output )
		{
			bool retVal = true;
			
			// calculate used disk space
			string[] drives = MDriveInfo.GetLogicalDiskToPartition( index );
			// aproximated size
			MDriveInfo destination = new MDriveInfo( output );
			MDriveInfo drive;
			ulong ulDriveUsedSpace = 0;
			foreach( string driveName in drives )
			{
				// Null entries in the partition list are skipped.
				if( driveName != null )
				{
					drive = new MDriveInfo( driveName );
					ulDriveUsedSpace += ( drive.Capacity - drive.TotalFreeSpace ); 
				}
			}

			// substract 10% to the drive used space, this is approximated value to fit images that are
			// bigger than the drive free space.
			ulDriveUsedSpace -= ulDriveUsedSpace / 10;

			// Equal sizes pass; only a strictly larger estimate fails.
			if( ulDriveUsedSpace.CompareTo(destination.FreeSpace) > 0 )
			{
				retVal = false;
				DBG.ERROR( string.Format("DiskImageCmdBackupProvider.checkDestinationFreeSpace - Disk image file ({0}) bigger than destination free space ({1})", ulDriveUsedSpace.ToString(), destination.FreeSpace.ToString()   ) );
			}
			else
			{
				DBG.INFO( string.Format("DiskImageCmdBackupProvider.checkDestinationFreeSpace - Disk image file ({0}) smaller than destination free space ({1})", ulDriveUsedSpace.ToString(), destination.FreeSpace.ToString()   ) );
			}

			return retVal;
		}
		#endregion
	}
}
