/*
 * Reports backup plan status to the application server and removes plans queued for removal.
 * SendInformation collects current plan data through the base class and skips plans whose data
 * matches the last successful snapshot. It sends the others and creates a plan on the server when
 * the reply code is "311". It calls the modify-plan request when the Secure flag changed or the
 * plan is new. After all updates, RemovePlans drains the removal queue filled by
 * AddToPlanRemovalList. Failed removals are re-queued, and failed sends are left out of the
 * snapshot, so both are retried on a later pass. Errors along the way set the shared server status
 * to Busy, Disconnected or Connected.
 */
using System;
using System.Collections;
using System.Security.Principal;
using System.Security.Cryptography;

using Galvilix.EvriMex;
using Galvilix.Utility;

namespace Galvilix.BMU.Tools
{
	/// <summary>
	/// Summary description for PlanInformationUpdateManager.
	/// </summary>
	public class PlanInformationUpdateManager : LogPlanInformationManager
	{
		/// <summary>
		/// Holds plans from the last pass whose send did not fail, keyed by PlanId. It is null
		/// before the first pass, so every plan is sent then.
		/// </summary>
		private Hashtable mPlanInformationList;

		/// <summary>
		/// Holds plans waiting to be reported as removed. An entry whose removal fails is put back
		/// at the end for the next pass.
		/// </summary>
		private Queue mPlansToRemoveList;

		public PlanInformationUpdateManager()
		{
			mPlansToRemoveList = new Queue();
		}

		#region Support Methods
		/// <summary>
		/// Retries by recursion on general errors. With retries 3 there are up to four attempts,
		/// logged as (3/3), (2/3) and (1/3) before ServiceNotRespondingException is thrown.
		/// </summary>
		private bool CreateBackupPlan(PlanInformation planInformation, int retries)
		{
			bool isTryAgain = false;
			try
			{
				using(HttpConnect httpConnect = new HttpConnect())
				{
					httpConnect.CreateBackupPlan(ConfigManager.Instance.ClientEmail, planInformation.PlanName,
						planInformation.PlanId, planInformation.Secure, string.Empty, string.Empty, string.Empty, planInformation.DestinationType);
				}
			}
			catch(Exception e)
			{
				if(HttpConnect.IsGeneralError(e.Message))
				{
					if(retries > 0)
					{
						ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.Busy);
						DBG.INFO(string.Format("S3HttpFileStore::Initialize - Timed out - Attempting to reconnect server ({0}/{1}).", retries, 3));
						isTryAgain = CreateBackupPlan(planInformation, retries - 1);
					}
					else
					{
						throw new ServiceNotRespondingException(string.Empty, e);
					}
				}
				else if(HttpConnect.IsRemoteServerNotAvailable(e.Message))
				{
					// An unavailable server is not retried; the exception is thrown at once after
					// marking the status Disconnected.
					ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.Disconnected);

					throw new ServiceNotRespondingException(string.Empty, e);
				}
			}
			// Exceptions of neither kind are caught here without being rethrown, and the method
			// returns false.
			return isTryAgain;
		}
		/// <summary>
		/// Follows the same retry and error rules as CreateBackupPlan, but modifies an existing
		/// plan using the same arguments.
		/// </summary>
		private bool UpdateBackupPlanDetails(PlanInformation planInformation, int retries)
		{
			bool isTryAgain = false;
			try
			{
				using(HttpConnect httpConnect = new HttpConnect())
				{
					httpConnect.ModifyBackupPlan(ConfigManager.Instance.ClientEmail, planInformation.PlanName,
						planInformation.PlanId, planInformation.Secure, string.Empty, string.Empty, string.Empty, planInformation.DestinationType);
				}
			}
			catch(Exception e)
			{
				if(HttpConnect.IsGeneralError(e.Message))
				{
					if(retries > 0)
					{
						ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.Busy);
						DBG.INFO(string.Format("S3HttpFileStore::Initialize - Timed out - Attempting to reconnect server ({0}/{1}).", retries, 3));
						isTryAgain = UpdateBackupPlanDetails(planInformation, retries - 1);
					}
					else
					{
						throw new ServiceNotRespondingException(string.Empty, e);
					}
				}
				else if(HttpConnect.IsRemoteServerNotAvailable(e.Message))
				{
					ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.Disconnected);

					throw new ServiceNotRespondingException(string.Empty, e);
				}
			}
			return isTryAgain;
		}
		#endregion

		#region Overriden methods
		public override bool SendInformation(IMessageSinkController[] messageSinkControllers)
		{
			// The three retries form one budget for the whole pass, because DoSendInformation
			// decrements retries and never resets it between plans.
			return DoSendInformation(messageSinkControllers, 3);	
		}

		private bool DoSendInformation(IMessageSinkController[] messageSinkControllers, int retries)
		{
			bool bSuccess = false;

			Hashtable planInformationList = GetPlanInformation(messageSinkControllers);
			Hashtable sentPlanInformationList = new Hashtable();

			using(HttpConnect httpConnect = new HttpConnect())
			{
				foreach(PlanInformation planInformation in planInformationList.Values)
				{
					bool isSendPlanInfo = true;
					bool isTryAgain = false;
					bool isUpdatePlanInfo = true;
					bool isPlanCreated = false;
					bool isSendFailed = false;

					// A plan is skipped only if every compared field matches the snapshot.
					// BookmarkCount, EmailCount, PlanName and DestinationType are not compared, so
					// changes in only those fields are not sent.
					if(mPlanInformationList != null && mPlanInformationList[planInformation.PlanId] != null)
					{
						PlanInformation planInfo = (PlanInformation)mPlanInformationList[planInformation.PlanId];
						if(planInfo.Status == planInformation.Status && planInfo.TotalCount == planInformation.TotalCount &&
							planInfo.BackupUsedSpace == planInformation.BackupUsedSpace && planInfo.TotalSpace == planInformation.TotalSpace &&
							planInfo.TotalUsedSpace == planInformation.TotalUsedSpace && planInfo.PhotoCount == planInformation.PhotoCount &&
							planInfo.VideoCount == planInformation.VideoCount && planInfo.MusicCount == planInformation.MusicCount &&
							planInfo.OfficeCount == planInformation.OfficeCount && planInfo.FinancialCount == planInformation.FinancialCount &&
							planInfo.OtherCount == planInformation.OtherCount && planInfo.LastBackupTime == planInformation.LastBackupTime &&
							planInfo.ScheduledBackupTime == planInformation.ScheduledBackupTime)
						{
							isSendPlanInfo = false;
						}
						// A changed Secure flag forces a send even when all counts match, and
						// keeps isUpdatePlanInfo true so the modify request follows.
						if(planInfo.Secure == planInformation.Secure)
						{
							isUpdatePlanInfo = false;
						}
						else
						{
							isSendPlanInfo = true;
						}
					}
					// Runs at most twice per plan: once normally, and once more after a "311"
					// reply has caused the plan to be created.
					while(isSendPlanInfo)
					{
						string responseString = string.Empty;
						do
						{
							try
							{
								responseString = httpConnect.UpdateBackupPlanInformation(planInformation.PlanName, planInformation.Status,
									planInformation.DestinationType, planInformation.TotalSpace, planInformation.TotalUsedSpace, planInformation.TotalCount,
									planInformation.BackupUsedSpace, planInformation.PhotoCount, planInformation.VideoCount, planInformation.MusicCount,
									planInformation.OfficeCount, planInformation.FinancialCount, planInformation.BookmarkCount, planInformation.EmailCount,
									planInformation.OtherCount, planInformation.LastBackupTime, planInformation.ScheduledBackupTime);
								isTryAgain = false;
							}
							catch (Exception e)
							{
								DBG.ERROR("### PlanInformationManager::DoSendInformation() - "+e.ToString());
								// Errors that are neither general nor server-unavailable end the
								// attempts at once, leaving responseString empty.
								isTryAgain = false;
								if(HttpConnect.IsGeneralError(e.Message))
								{
									if(retries > 0)
									{
										ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.Busy);
										DBG.INFO(string.Format("PlanInformationManager::DoSendInformation - Timed out - Attempting to reconnect server ({0}/{1}).", retries, 3));
										retries--;
										isTryAgain = true;
									}
									else
									{
										isTryAgain = false;
									}
								}
								else if(HttpConnect.IsRemoteServerNotAvailable(e.Message))
								{
									ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.Disconnected);
									isTryAgain = false;
								}
							}
						}
						while(isTryAgain);

						ResponseParser parser = new ResponseParser(responseString);
						
						if((parser != null) && parser.isValidStatus())
						{
							// bSuccess becomes true if any single plan is accepted, even when
							// others fail.
							bSuccess = true;
							isSendPlanInfo = false;
						}
						else if(!isPlanCreated && parser.getCode() == "311")
						{
							// This call can throw ServiceNotRespondingException, which leaves
							// DoSendInformation without updating the snapshot or processing
							// removals.
							CreateBackupPlan(planInformation, 3);
							isPlanCreated = true;
							// Creating the plan sends the same name, id, Secure flag and
							// destination type that the modify request would, so the modify
							// request is skipped.
							isUpdatePlanInfo = false;
						}
						else
						{
							isSendPlanInfo = false;
							isSendFailed = true;
						}

						// When the plan is not being created, this runs after each reply while the
						// flag is set; it can also throw out of the pass.
						if(isUpdatePlanInfo)
						{
							UpdateBackupPlanDetails(planInformation, 3);
						}
					}
					// A plan whose send failed is left out of the snapshot, so the next pass
					// treats it as new and sends it again.
					if(!isSendFailed)
					{
						sentPlanInformationList[planInformation.PlanId] = planInformation;
					}
				}

				// Removals run only after all updates, and they reuse the same connection.
				RemovePlans(httpConnect);
			}
			// The snapshot is replaced after every pass and leaves out plans whose send failed.
			mPlanInformationList = sentPlanInformationList;

			return bSuccess;
		}
		#endregion

		/// <summary>
		/// A null lookup result is ignored. Queued plans are processed only at the end of the next
		/// SendInformation pass.
		/// </summary>
		public void	AddToPlanRemovalList(IMessageSinkController msc)
		{
			PlanInformation planInformation = GetPlanInformationFromMessageSinkController(msc);

			if(planInformation != null)
			{
				mPlansToRemoveList.Enqueue(planInformation);
			}
		}

		private void RemovePlans(HttpConnect conn)
		{
			// Each plan goes through two phases: first its status is set to "Removed", then the
			// plan itself is removed. A failure in either phase re-queues the plan and stops the
			// pass, so the next pass starts that plan again from the status phase.
			while(mPlansToRemoveList.Count > 0)
			{
				PlanInformation planInformation = (PlanInformation)mPlansToRemoveList.Dequeue();
				bool isTryAgain = false;
				int retries = 3;
				int totalRetries = retries;
				// These values are read once and reused for every attempt.
				long totalCount = planInformation.TotalCount;
				string  destinationType = planInformation.DestinationType ;
				UInt64 backupUsedSpace = planInformation.BackupUsedSpace;
				DateTime lastBackupTime = planInformation.LastBackupTime;
				do
				{
					try
					{
						string responseString = conn.UpdateBackupPlanStatus(planInformation.PlanName, destinationType, "Removed", totalCount, backupUsedSpace, lastBackupTime);
						isTryAgain = false;

						ResponseParser parser = new ResponseParser(responseString);
						
						if(parser != null)
						{
							ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.Connected);

							// A "311" reply creates the plan, resets the retry budget and repeats
							// the status update.
							if(!parser.isValidStatus() && parser.getCode() == "311")
							{
								CreateBackupPlan(planInformation, 3);
								isTryAgain = true;
								totalRetries = retries;
							}
						} 
					}
					catch (Exception e2)
					{
						if(HttpConnect.IsGeneralError(e2.Message))
						{
							if(totalRetries > 0)
							{
								ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.Busy);
								DBG.INFO(string.Format("S3HttpFileStore::DoMarkBackupAsInactiveOnServer - Timed out - Attempting to reconnect server ({0}/{1}).", totalRetries, 3));
								totalRetries--;
								isTryAgain = true;						
							}
							else
							{
								isTryAgain = false;
								// Returning here leaves the rest of the queue for a later pass,
								// with this plan now at the back.
								mPlansToRemoveList.Enqueue(planInformation);
								return;
							}
						}
						else if(HttpConnect.IsRemoteServerNotAvailable(e2.Message))
						{
							ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.Disconnected);
							isTryAgain = false;
							mPlansToRemoveList.Enqueue(planInformation);
							return;
						}
					}
				}
				while(isTryAgain);

				isTryAgain = false;
				// The second phase gets its own full budget of three retries.
				totalRetries = retries;
				do
				{
					try
					{
						bool isLocalBackup = false;
						// Any destination type other than the online provider string is reported
						// as a local backup.
						if(destinationType != "Gartelix.Server.Providers.BackupOnline")
						{
							isLocalBackup = true;
						}

						string responseString = conn.RemoveBackupPlan(planInformation.PlanName, isLocalBackup);
						isTryAgain = false;
						totalRetries = retries;
						
						ResponseParser parser = new ResponseParser(responseString);
						
						if(parser != null)
						{
							ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.Connected);
						} 
					}
					catch (Exception e2)
					{
						if(HttpConnect.IsGeneralError(e2.Message))
						{
							if(totalRetries > 0)
							{
								ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.Busy);
								DBG.INFO(string.Format("S3HttpFileStore::DoMarkBackupAsInactiveOnServer - Timed out - Attempting to reconnect server ({0}/{1}).", totalRetries, 3));
								totalRetries--;
								isTryAgain = true;						
							}
							else
							{
								isTryAgain = false;
								mPlansToRemoveList.Enqueue(planInformation);

								return;
							}
						}
						else if(HttpConnect.IsRemoteServerNotAvailable(e2.Message))
						{
							ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.Disconnected);
							isTryAgain = false;
							mPlansToRemoveList.Enqueue(planInformation);
							return;
						}
						else
						{
							// Unlike the status phase, any other error here also re-queues the
							// plan and ends the pass.
							DBG.ERROR("### PlanInformationUpdateManager::RemovePlans() - "+e2.ToString());
							isTryAgain = false;
							mPlansToRemoveList.Enqueue(planInformation);
							return;
						}
					}
				}
				while(isTryAgain);
			}
		}
	}
}
