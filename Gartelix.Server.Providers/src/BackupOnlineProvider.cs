using System;
using System.Collections;
using System.IO;

using Galvilix.Utility;
using Galvilix.EvriMex;
using Galvilix.EvriMex.DataAccess;
using Galvilix.EvriMex.Providers;
using Galvilix.EvriMex.Utility;
using XMLSettings;

namespace Gartelix.Server.Providers
{
	/// <summary>
	/// Backs up to the user's online account: each plan is a backup plan of the signed-in account,
	/// named by the plan's name ("usermachine"), kept by the online store (S3HttpFileStore).
	/// BackupOnlineProviderConfigPanel sets it up through the static methods.
	/// </summary>
	public class BackupOnlineProvider : BackupProviderBase
	{
		public BackupOnlineProvider()
		{
		}

		protected override IFileStore2 CreateFileStore()
		{
			return new S3HttpFileStore(mJobName, mInstanceID, mSecure, mRevisions);
		}

		/// <summary>
		/// Asks the online service for the addresses of the signed-in account.
		/// </summary>
		public static void LoadGartelixUrls()
		{
			using (S3HttpFileStore store = new S3HttpFileStore())
			{
				store.LoadGartelixUrls();
			}
		}

		/// <summary>
		/// The plans stored in the account.
		/// </summary>
		public static JobInfo[] GetExistingJobList()
		{
			using (S3HttpFileStore store = new S3HttpFileStore())
			{
				JobInfo[] jobs = store.EnumStoreJobs();
				OnlineJobInfo[] list = new OnlineJobInfo[jobs.Length];
				for (int i = 0; i < jobs.Length; i++)
				{
					list[i] = new OnlineJobInfo(jobs[i]);
				}
				return list;
			}
		}

		/// <summary>
		/// The rules stored with a plan, with no provider id, or null when there are none.
		/// </summary>
		public static ProcessingRules GetExistingProcessingRules(string jobName)
		{
			ProcessingRules rules = null;
			try
			{
				using (S3HttpFileStore store = new S3HttpFileStore(jobName, string.Empty, false, 0))
				{
					Stream ms = store.GetMetaData("EvriMex.ProcessingRules");
					if (ms != null)
					{
						rules = new ProcessingRules();
						rules.ReadXml(ms);
						ProcessingRulesHelper.ReplaceProviderID(rules, string.Empty, Guid.Empty.ToString());
						ms.Close();
					}
				}
			}
			catch (Exception ex)
			{
				DBG.ERROR(ex.ToString());
			}
			return rules;
		}

		/// <summary>
		/// Creates the plan in the account for a new plan, takes back the stored plan of that name
		/// when one is reattached, and writes its identifier file. A name already taken or not
		/// allowed, and a service that does not answer, reach the caller.
		/// </summary>
		public static void CommitConfiguration(Hashtable config, string jobName, RuleTask task)
		{
			string instanceID = (string)config["InstanceID"];
			using (S3HttpFileStore store = new S3HttpFileStore(jobName, instanceID,
				Convert.ToBoolean(config["secure"]), Convert.ToInt32(config["revisions"])))
			{
				if (task == RuleTask.FIRSTRUN || task == RuleTask.NEWPROVIDER)
				{
					store.Initialize(true);
				}
				else if (task == RuleTask.kSwitch || task == RuleTask.kRestore || task == RuleTask.kApplyName)
				{
					store.Initialize(false);
				}
				store.StoreIdentifierFile(instanceID);
			}
		}

		/// <summary>
		/// Whether the account has no plan of that name yet.
		/// </summary>
		public static bool ValidateJobName(string jobName)
		{
			using (S3HttpFileStore store = new S3HttpFileStore())
			{
				return store.IsValidJobName(jobName);
			}
		}

		/// <summary>
		/// Whether the password opens the key of an encrypted plan.
		/// </summary>
		public static bool IsPasswordValid(string jobName, string password)
		{
			using (S3HttpFileStore store = new S3HttpFileStore(jobName, string.Empty, false, 0))
			{
				return store.IsPasswordValid(password);
			}
		}

		public static SpaceInfo GetSpaceInformation(Settings config)
		{
			using (S3HttpFileStore store = new S3HttpFileStore())
			{
				return store.GetSpaceInfo();
			}
		}
	}

	/// <summary>
	/// A plan stored in the online account, as the plan list offers it.
	/// </summary>
	[Serializable]
	public class OnlineJobInfo : JobInfo
	{
		public OnlineJobInfo(JobInfo job) : base(job.IsEncrypted, job.Name, job.OwnerToken, job.StoreVersion)
		{
		}

		public bool IsSecure
		{
			get { return IsEncrypted; }
		}
	}
}
