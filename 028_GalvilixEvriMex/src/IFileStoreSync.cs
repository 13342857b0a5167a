using System;

using Galvilix.Utility;
using XMLSettings;

namespace Galvilix.EvriMex
{
	/// <summary>
	/// The store of a sync plan (FSFileStoreSync, FTPFileStoreSync): the two sides of the sync
	/// and the identifier (.jim) file on each.
	/// </summary>
	[CLSCompliant(false)]
	public interface IFileStoreSync
	{
		event RemoteEventArrivedHandler OnProcessingProgress;

		bool		Connect();
		bool		Ping();
		Settings	GetJimFileInfo(string jobId, string driveLetter);
	}
}
