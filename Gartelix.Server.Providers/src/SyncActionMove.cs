/*
 * Records a move from one relative path to another within a single sync point, and carries it out
 * through that point's Move when Perform runs.
 */
namespace Gartelix.Server.Providers
{
	public class SyncActionMove : ISyncAction
	{
		private ISyncPoint sp;
		private string sourceRelPath;
        private string destRelPath;

		public SyncActionMove(ISyncPoint sp, string sourceRelPath, string destRelPath)
		{
			this.sp = sp;
			this.sourceRelPath = sourceRelPath;
            this.destRelPath = destRelPath;
		}

		public void Perform()
		{
			sp.Move(this.sourceRelPath, this.destRelPath);
		}
	}
}
