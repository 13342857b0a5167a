using System;
using System.Collections;
using System.Reflection;
using System.Resources;
using System.Threading;

using Galvilix.EvriMex.DataAccess;
using Galvilix.EvriMex.MessageQueue;
using Galvilix.Utility;

namespace Galvilix.BMU.BusinessLogic
{
	/// <summary>
	/// Runs a backup scan on a low-priority thread and queues the eligible files on the backup
	/// queue.
	/// </summary>
	public class BackupCommand : AsyncCommand
	{
		private Guid mProviderId;
	
		private ResourceManager resourcesReportProgress = new ResourceManager("Galvilix.BMU.ReportProgress", Assembly.GetExecutingAssembly());

		/// <summary>
		/// Default constructor required for serialization.
		/// </summary>
		public BackupCommand()
		{
			Priority = ThreadPriority.Lowest;
		}


		/// <summary>
		/// These values are sent as the type code in ReportProgress, so they must match what
		/// listeners expect.
		/// </summary>
		public enum MessageTypes
		{
			Processing = 1,
			BackedUp = 2,
			Skipped = 3,
			Error = 4,
			Done = 5,
			Cancelled = 6
		}

		public Guid ProviderId
		{
			get
			{
				return mProviderId;
			}

			set
			{
				mProviderId = value;
			}
		}

		private ProcessingRules mRules = null;

		public ProcessingRules Rules
		{
			get
			{
				return mRules;
			}
		}

		/// <summary>
		/// When left null, the paths come from the rules themselves.
		/// </summary>
		private ICollection mPaths = null;

		public BackupCommand(ProcessingRules backupRules, IMessageQueue backupQueue)
		{
			mRules = backupRules;
			mBackupQueue = backupQueue;
			Priority = ThreadPriority.Lowest;
		}

		/// <summary>
		/// Command to backup the files in the ICollection (of PathSpec) passed in. The
		/// Rules contained in the ProcessingRules will be used to backup the specified files.
		/// </summary>
		/// <param name="paths">An ICollection of PathSpec, defining the paths to backup.</param>
		/// <param name="backupRules">The ProcessingRules containing the rules for the backup.</param>
		/// <param name="backupQueue">The queue that receives the items to backup.</param>
		public BackupCommand(ICollection paths, ProcessingRules backupRules, IMessageQueue backupQueue)
		{
			mRules = backupRules;
			mPaths = paths;
			mBackupQueue = backupQueue;
			Priority = ThreadPriority.Lowest;
		}


		private IMessageQueue mBackupQueue = null;

		/// <summary>
		/// Without explicit paths, every path named by the rules is scanned.
		/// </summary>
		protected override void DoCommand()
		{
			try
			{
				if (mPaths == null)
					BackupLogic.Backup(this, mRules, mBackupQueue);
				else
					BackupLogic.Backup(this, mPaths, mRules, mBackupQueue);
				// BackupLogic.Backup has reported Done or Cancelled.
				mDone = true;
			}
			catch(ObjectDisposedException e)
			{
				DBG.ERROR(e.ToString());
				return;
			}	
		}
	}
}
