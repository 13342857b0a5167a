/*
 * A backup provider that accepts every request and stores nothing. It reports itself ready, finds
 * no files at the destination, creates no file store, and treats each file as backed up. Its only
 * real work is loading an embedded bitmap as its icon and running the base maintenance.
 */
using System.Collections;
using System.IO;
using System.Reflection;
using Galvilix.EvriMex;
using Galvilix.EvriMex.Providers;
using Galvilix.EvriMex.DataAccess;
using Galvilix.EvriMex.Utility;
using Galvilix.Utility;

namespace Galvilix.BMU.Providers
{
	/// <summary>
	/// Summary description for BackupProvider.
	/// </summary>
	public class NOOPBackupProvider : BackupProviderBase
	{
		public NOOPBackupProvider()
		{
		}

		public override bool ReadyToProcess(bool connectIfNecessary)
		{
			return true;
		}

        public override System.Collections.ArrayList CheckFilesAtDest()
        {
            return new ArrayList();
        }

		protected override IFileStore2 CreateFileStore()
		{
			return null;
		}

		public override Stream GetImageStream()
		{
			Assembly myAssembly = Assembly.GetExecutingAssembly();
			// GetManifestResourceStream returns null if the assembly has no resource with this
			// name.
			Stream str = myAssembly.GetManifestResourceStream("Galvilix.BMU.Providers.recycle.bmp");
			return str;
		}
		public override Stream GetGrayImageStream()
		{
			// Calls the base implementation, not the override above, so the gray image comes from
			// BackupProviderBase rather than from the embedded bitmap.
			return base.GetImageStream();
		}
		public override void DoMaintenance()
		{
            base.DoMaintenance();

			DBG.VERBOSE ( "In DoMaintenance" );

		}

		protected override bool BackupAFile(string fileToBackup, ref StoreFileInstance inst, bool useShadowCopyService, string displayFile, bool fileExistsAtDest)
		{
			return true;
		}

		public static SpaceInfo GetSpaceInformation(object unused)
		{
			return ( new SpaceInfo ( ProviderDestinationStatus.Ok, false, 0, 0, 0 ) );
		}

	}
}
