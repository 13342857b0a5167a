using System;
using System.IO;
using System.Reflection;
using System.Resources;
using System.Threading;

using Galvilix.EvriMex;
using Galvilix.EvriMex.DataAccess;
using Galvilix.Utility;

namespace Galvilix.BMU.BusinessLogic
{
	/// <summary>
	/// Verifies one plan: each folder its include rules name is reported as an Error when it is
	/// missing and as ErrorCleared when it is there, and each file of it the plan's rules take as
	/// a Match, so that the engine controller backs up what is not backed up yet.
	/// </summary>
	public class VerifyJobCommand : AsyncCommand
	{
		private Guid mJobId;
		private ResourceManager resourcesReportProgress = new ResourceManager("Galvilix.BMU.ReportProgress", Assembly.GetExecutingAssembly());

		public VerifyJobCommand(Guid jobId)
		{
			mJobId = jobId;
			Priority = ThreadPriority.BelowNormal;
		}

		public Guid JobId
		{
			get { return mJobId; }
		}

		protected override void DoCommand()
		{
			try
			{
				ProcessingRules rules = ProcessingRulesHelper.FilterByProviderID(ProcessingRulesManager.Instance.Rules, mJobId.ToString(), true);
				foreach (PathSpec spec in ProcessingRulesHelper.PathsForRules(rules, true))
				{
					if (!Directory.Exists(spec.Path) && !File.Exists(spec.Path))
					{
						ReportProgress(spec.Path, 0, (int)ProgressEventArgs.EventType.Error);
						continue;
					}
					ReportProgress(spec.Path, 0, (int)ProgressEventArgs.EventType.ErrorCleared);
					VerifyLogic.Verify(this, spec.Path, mJobId);
				}
				mDone = true;
				ReportProgress(resourcesReportProgress.GetString("Done.Text"), 100, (int)ProgressEventArgs.EventType.Done);
			}
			catch (CancelledException)
			{
				ReportProgress(resourcesReportProgress.GetString("Cancelled.Text"), 100, (int)ProgressEventArgs.EventType.Cancel);
			}
		}
	}
}
