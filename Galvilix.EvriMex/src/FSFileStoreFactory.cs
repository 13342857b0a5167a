/*
 * Remotable factory that passes file-store requests to FSFileStore.GetFSFileStore, with calls on
 * one factory instance serialized by a lock on that instance.
 */
using System;

namespace Galvilix.EvriMex
{
	[CLSCompliant(false)]
	public class FSFileStoreFactory : MarshalByRefObject, IFileStoreFactory
	{
		public IFileStore GetFileStore(string rootPath, int pathBreakupCount)
		{
			lock (this) return FSFileStore.GetFSFileStore(rootPath, pathBreakupCount);
		}

		public IFileStore GetFileStore(string rootPath, string uniqueID, int pathBreakupCount)
		{
			lock (this) return FSFileStore.GetFSFileStore(rootPath, uniqueID, pathBreakupCount);
		}

		// We do not want object to be expired.
		public override object InitializeLifetimeService()
		{
			// A null lease means the remoting lifetime service never ends this object's lifetime.
			return null;
		}
	}
}
