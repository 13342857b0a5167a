/*
 * Wraps one copy as an ISyncAction: the constructor records the source sync point, relative path
 * and destination, and Perform passes them to the source's CopyTo.
 */
using System;

namespace Gartelix.Server.Providers
{
	public class SyncActionCopy : ISyncAction
	{
		private ISyncPoint sourceSP;
		private string sourceRelPath;
		private ISyncPoint destSP;

        public SyncActionCopy(ISyncPoint sourceSP, string sourceRelPath, ISyncPoint destSP)
		{
			this.destSP = destSP;
            this.sourceSP = sourceSP;
            this.sourceRelPath = sourceRelPath;       
		}

		public void Perform()
		{
            sourceSP.CopyTo(this.sourceRelPath, this.destSP);
		}
	}
}
