/*
 * Defers creating a directory at a relative path on a sync point until Perform passes it to
 * NewDirectory.
 */
namespace Gartelix.Server.Providers
{
	public class SyncActionNewDirectory : ISyncAction
	{
		private ISyncPoint sp;
		private string relPath;

		public SyncActionNewDirectory(ISyncPoint sp, string relPath)
		{
			this.sp = sp;
			this.relPath = relPath;
		}

		public void Perform()
		{
			sp.NewDirectory(this.relPath);
		}
	}
}
