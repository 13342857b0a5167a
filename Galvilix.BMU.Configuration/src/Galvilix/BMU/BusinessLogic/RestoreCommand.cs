using System;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Resources;
using System.Threading;

using Galvilix.EvriMex;
using Galvilix.EvriMex.Providers;
using Galvilix.Utility;

namespace Galvilix.BMU.BusinessLogic
{
	/// <summary>
	/// Restores a list of RestoreItems from their store (or, without one, their provider) on a
	/// thread of its own. Each file restored is reported as Restore, each failure as Error, and
	/// the end as Done or Cancel.
	/// </summary>
	public class RestoreCommand : AsyncCommand
	{
		private ICollection mItems;
		private IFileStore2 mStore;
		private IBackupProvider mProvider;
		private bool mRestoreInactive = false;
		private ResourceManager resourcesReportProgress = new ResourceManager("Galvilix.BMU.ReportProgress", Assembly.GetExecutingAssembly());

		public RestoreCommand(ICollection items, IFileStore2 store)
		{
			mItems = items;
			mStore = store;
			Priority = ThreadPriority.Normal;
		}

		public RestoreCommand(ICollection items, IBackupProvider provider)
		{
			mItems = items;
			mProvider = provider;
			Priority = ThreadPriority.Normal;
		}

		/// <summary>
		/// True while the files of a plan that is not active are being restored (reattaching a
		/// plan).
		/// </summary>
		public bool RestoreInactive
		{
			get { return mRestoreInactive; }
			set { mRestoreInactive = value; }
		}

		protected override void DoCommand()
		{
			int done = 0;
			foreach (RestoreItem item in mItems)
			{
				if (mCancelled)
				{
					ReportProgress(new RestoreProgressEventArgs(string.Empty, ResultCode.Success, resourcesReportProgress.GetString("Cancelled.Text"), 100, ProgressEventArgs.EventType.Cancel));
					return;
				}
				IFileStore2 store = (item.Store != null) ? item.Store : mStore;
				ResultCode result;
				string message = string.Empty;
				try
				{
					string folder = Path.GetDirectoryName(item.Path);
					if (!string.IsNullOrEmpty(folder))
					{
						Directory.CreateDirectory(folder);
					}
					// One empty key: the store decrypts with the plan's own key.
					ArrayList keys = new ArrayList(new string[] { string.Empty });
					if (store != null)
					{
						result = store.Restore(item.Instance.Name, item.Instance, item.Path, keys);
					}
					else
					{
						IBackupProvider provider = (item.Provider != null) ? item.Provider : mProvider;
						result = provider.Restore(item.Instance.Name, item.Instance, item.Path, keys);
					}
				}
				catch (Exception e)
				{
					DBG.ERROR("RestoreCommand - " + item.Path + ": " + e.ToString());
					result = ResultCode.GeneralError;
					message = e.Message;
				}
				done++;
				int percent = done * 100 / Math.Max(1, mItems.Count);
				if (result == ResultCode.Success)
				{
					ReportProgress(new RestoreProgressEventArgs(item.Path, result, item.Path, percent, ProgressEventArgs.EventType.Restore));
				}
				else
				{
					ReportProgress(new RestoreProgressEventArgs(item.Path, result, resourcesReportProgress.GetString("ErrorMsg.Text") + message, percent, ProgressEventArgs.EventType.Error));
				}
			}
			mDone = true;
			ReportProgress(new RestoreProgressEventArgs(string.Empty, ResultCode.Success, resourcesReportProgress.GetString("Done.Text"), 100, ProgressEventArgs.EventType.Done));
		}
	}
}
