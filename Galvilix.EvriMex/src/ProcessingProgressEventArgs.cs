/*
 * Event data for progress on one file during a transfer: the action, the file name, a result code,
 * a progress value and, optionally, a queue message. All values are fixed at construction and
 * exposed read-only. Constructors that take no action, result or message leave those at Backup,
 * the ResultCode default and null.
 */
using System;
using System.Security.Permissions;
using Galvilix.EvriMex.Providers;

namespace Galvilix.EvriMex
{
    [Serializable()]
    [PermissionSet(SecurityAction.InheritanceDemand, Name = "FullTrust")]
    [PermissionSet(SecurityAction.LinkDemand, Name = "FullTrust")]
    public class ProcessingProgressEventArgs : EventArgs
	{
		public enum ActionTypes
		{
            Backup = 1,
			Restore = 2,
            Sync = 3,
            Download = 4
		}
		/// <summary>
		/// ActionTypes starts at 1, so without this initializer the constructors that take no
		/// action would report 0, which is not a defined action.
		/// </summary>
		private ActionTypes mAction = ActionTypes.Backup;

		private Providers.ResultCode mResult;
        private string mFile;
		private int mProgress;
        private MessageQueue.Message mMsg;

		/// <summary>
		/// The send transfers' form, with the bytes moved so far; they are not kept.
		/// </summary>
		public ProcessingProgressEventArgs(String file, int progress, ulong bytesProcessed) : this(file, progress)
		{
		}

		/// <summary>
		/// The other short constructors chain to this one. Progress is stored as given, with no
		/// range check.
		/// </summary>
		public ProcessingProgressEventArgs(String file, int progress)
		{
			mFile = file;
			mProgress = progress;
		}

		/// <summary>
		/// As the stores report a transfer; the size of the file is not kept.
		/// </summary>
		public ProcessingProgressEventArgs(String file, long size, int progress) : this(file, progress)
		{
		}

		public ProcessingProgressEventArgs(ActionTypes action, String file, ResultCode result, int progress)
		{
            mAction = action;
			mFile = file;
			mResult = result;
			mProgress = progress;
		}
		
        /// <summary>
        /// Same as the four-argument form, plus the queue message exposed by Msg; only this
        /// constructor sets it.
        /// </summary>
        public ProcessingProgressEventArgs(ActionTypes action, String file, ResultCode result, int progress, MessageQueue.Message msg)
        {
            mAction = action;
            mFile = file;
            mResult = result;
            mProgress = progress;
            mMsg = msg;
        }

        public Providers.ResultCode Result
		{
			get
			{
				return mResult;
			}
		}

        
        public String File
		{
			get
			{
				return mFile;
			}
		}

        public ActionTypes ActionType
		{
			get
			{
				return mAction;
			}
		}

        public int Progress
		{
			get
			{
				return mProgress;
			}
		}

        public MessageQueue.Message Msg
        {
            get
            {
                return mMsg;
            }
        }
	}
}
