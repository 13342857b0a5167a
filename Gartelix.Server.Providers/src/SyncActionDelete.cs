/*
 * Defers deleting one relative path on a sync point until Perform passes it to Delete.
 */
namespace Gartelix.Server.Providers
{
	public class SyncActionDelete : ISyncAction
	{
		private ISyncPoint sp;
		private string relPath;

		public SyncActionDelete(ISyncPoint sp, string relPath)
		{
			this.sp = sp;
			this.relPath = relPath;
		}

		public void Perform()
		{
			sp.Delete(this.relPath);
		}
	}
}
