using System;
using System.Security.Permissions;

using Galvilix.EvriMex.Providers;

namespace Galvilix.EvriMex
{
	public delegate void ProcessingEventHandler(object sender, ProcessingEventArgs args);
	public delegate void ProcessingProgressEventHandler(object sender, ProcessingProgressEventArgs args);

	/// <summary>
	/// Begin and finish of one item, as ProxyMessageSinkController passes them on to the UI.
	/// </summary>
	[Serializable()]
	[PermissionSet(SecurityAction.InheritanceDemand, Name = "FullTrust")]
	[PermissionSet(SecurityAction.LinkDemand, Name = "FullTrust")]
	public class ProcessingEventArgs : EventArgs
	{
		public enum ActionTypes
		{
			Backup = 1,
			Restore = 2,
			Sync = 3,
			Download = 4
		}

		private ActionTypes mAction = ActionTypes.Backup;
		private string mFile;
		private ResultCode mResult;
		private DateTime mTime;
		private MessageQueue.Message mMsg;
		private DownloadNotifyParam mDnp;
		private object mAttachObject;

		public ProcessingEventArgs(string file, ResultCode result, DateTime time)
		{
			mFile = file;
			mResult = result;
			mTime = time;
		}

		public ProcessingEventArgs(ActionTypes action, string file, ResultCode result, DateTime time)
			: this(file, result, time)
		{
			mAction = action;
		}

		public ProcessingEventArgs(ActionTypes action, string file, ResultCode result, DateTime time, MessageQueue.Message msg)
			: this(action, file, result, time)
		{
			mMsg = msg;
		}

		public ProcessingEventArgs(ActionTypes action, string file, ResultCode result, DateTime time, DownloadNotifyParam dnp)
			: this(action, file, result, time)
		{
			mDnp = dnp;
		}

		public ProcessingEventArgs(ActionTypes action, object attachObject)
			: this(action, string.Empty, ResultCode.Success, DateTime.Now)
		{
			mAttachObject = attachObject;
		}

		public ActionTypes ActionType { get { return mAction; } }
		public string File { get { return mFile; } }
		public ResultCode Result { get { return mResult; } }
		public DateTime Time { get { return mTime; } }
		public MessageQueue.Message Msg { get { return mMsg; } }
		public DownloadNotifyParam Dnp { get { return mDnp; } }

		public object GetAttachObject()
		{
			return mAttachObject;
		}
	}
}
