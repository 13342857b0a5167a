using System;
using System.Security.Permissions;

using Galvilix.EvriMex.Providers;
using Galvilix.EvriMex.Utility;

namespace Galvilix.EvriMex
{
	// ---[ raised by BackupMessageSink, the worker of one plan ]---------
	public delegate void MessageSinkStatusChangedEventHandler(MessageSinkStatusChangedEventArgs msg);
	public delegate void MessageSinkNotifyUserEventHandler(NotifyUserEventArgs msg);
	public delegate void MessageSinkNotifyDestinationStatusEventHandler(NotifyDestinationStatusEventArgs msg);
	public delegate void MessageSinkProgressEventHandler(Galvilix.Utility.ProgressEventArgs msg);

	// ---[ raised by the message sink controllers to the UI ]-----------
	public delegate void MessageSinkControllerNotifyUserHandler(object sender, NotifyUserEventArgs args);
	public delegate void MessageSinkControllerNotifyDestinationStatusHandler(object sender, NotifyDestinationStatusEventArgs args);

	public delegate void RestoreLocalFileEventHandler(object sender, RestoreLocalFileEventArgs args);

	/// <summary>
	/// The new status of a plan. It crosses remoting by value.
	/// </summary>
	[Serializable()]
	[PermissionSet(SecurityAction.InheritanceDemand, Name = "FullTrust")]
	[PermissionSet(SecurityAction.LinkDemand, Name = "FullTrust")]
	public class MessageSinkStatusChangedEventArgs : EventArgs
	{
		private StatusCode mStatus;

		public MessageSinkStatusChangedEventArgs(StatusCode status)
		{
			mStatus = status;
		}

		public StatusCode Status
		{
			get { return mStatus; }
		}

		public override string ToString()
		{
			return mStatus.ToString();
		}
	}
}
