using System;
using System.Security.Permissions;

using Galvilix.EvriMex.Providers;
using Galvilix.EvriMex.Utility;

namespace Galvilix.EvriMex
{
	/// <summary>
	/// What ProviderInstanceHUD sends to the UI proxies for begin, progress, finish and error of
	/// one item. It crosses remoting by value.
	/// </summary>
	[Serializable()]
	[PermissionSet(SecurityAction.InheritanceDemand, Name = "FullTrust")]
	[PermissionSet(SecurityAction.LinkDemand, Name = "FullTrust")]
	public class ProviderInstanceProcessingEventArgs : EventArgs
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
		private int mProgress;
		private int mResult;
		private string mName;
		private DownloadNotifyParam mDnp;
		private MessageQueue.Message mMsg;
		private object mAttachObject;

		public ProviderInstanceProcessingEventArgs(string file, int progress, int result, string name)
		{
			mFile = file;
			mProgress = progress;
			mResult = result;
			mName = name;
		}

		public ProviderInstanceProcessingEventArgs(ActionTypes action, string file, int progress, int result, string name)
			: this(file, progress, result, name)
		{
			mAction = action;
		}

		public ProviderInstanceProcessingEventArgs(ActionTypes action, string file, int progress, int result, string name, DownloadNotifyParam dnp)
			: this(action, file, progress, result, name)
		{
			mDnp = dnp;
		}

		public ProviderInstanceProcessingEventArgs(ActionTypes action, string file, int progress, int result, string name, MessageQueue.Message msg)
			: this(action, file, progress, result, name)
		{
			mMsg = msg;
		}

		/// <summary>
		/// A whole-plan event (a full sync) that carries its FileCopySyncInfo instead of a file.
		/// </summary>
		public ProviderInstanceProcessingEventArgs(ActionTypes action, FileCopySyncInfo info)
		{
			mAction = action;
			mFile = string.Empty;
			mAttachObject = info;
		}

		public ActionTypes Action { get { return mAction; } }
		public string File { get { return mFile; } }
		public int Progress { get { return mProgress; } }
		public int Result { get { return mResult; } }
		public string Name { get { return mName; } }
		public DownloadNotifyParam Dnp { get { return mDnp; } }
		public MessageQueue.Message Msg { get { return mMsg; } }

		public object GetAttachObject()
		{
			return mAttachObject;
		}

		public override string ToString()
		{
			return string.Format("{0} {1} {2}%", mAction, mFile, mProgress);
		}
	}
}
