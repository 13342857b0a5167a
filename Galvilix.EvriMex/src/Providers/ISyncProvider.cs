using System;

using Galvilix.EvriMex.MessageQueue;
using Galvilix.EvriMex.Utility;

namespace Galvilix.EvriMex.Providers
{
	/// <summary>
	/// A provider that keeps two folders the same: each change is handed over as it comes, and a
	/// full pass runs on a verify.
	/// </summary>
	[CLSCompliant(false)]
	public interface ISyncProvider : IProvider
	{
		ResultCode			HandleChangeEvent(Message msg);
		void				Sync(bool bVerify);
		bool				IsFileJustSynced(Message msg);
		StatusCode			ReadyToSyncProcess(bool connectIfNecessary);
		int					GetBackedUpCount();
		ulong				GetUsedSpace();
	}
}
