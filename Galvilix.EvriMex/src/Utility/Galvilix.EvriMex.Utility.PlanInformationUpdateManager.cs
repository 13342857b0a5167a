/*
 * Sends backup plan statistics to the server and deletes plans that are queued for removal.
 * SendInformation gathers the current plans through the base class and skips any plan unchanged
 * since the last call. It sends the rest and creates a plan on the server when the reply code is
 * 311. The removal queue is then drained on the same connection, and failed removals are requeued
 * for the next send. Timeouts are retried up to HttpConnect.MAX_RETRIES; an unavailable server
 * stops at once, and ConfigManager records the server status.
 */
using System;
using System.Collections;
using Galvilix.Utility;

namespace Galvilix.EvriMex.Utility
{
	public class PlanInformationUpdateManager: LogPlanInformationManager
	{
		/// <summary>
		/// Snapshot from the previous send, keyed by PlanId; it is null before the first send, so
		/// every plan is sent then.
		/// </summary>
		private Hashtable mPlanInformationList;
		private Queue mPlansToRemoveList;

		public PlanInformationUpdateManager()
		{
			mPlansToRemoveList = new Queue();
		}
		
		/// <summary>
		/// A general error with retries left marks the server timed out and recurses with one fewer
		/// retry, so retries of 3 allows up to four attempts. With no retries left, or when the
		/// server is unavailable, ServiceNotRespondingException wraps the error; other exceptions
		/// are swallowed.
		/// </summary>
		private bool CreateBackupPlan(PlanInformation planInformation, int retries)
		{
			bool bRet = false;

			try
			{
				using(HttpConnect conn = new HttpConnect())
				{
					conn.CreateBackupPlan(ConfigManager.Instance.ClientEmail, planInformation.PlanName, planInformation.PlanId, planInformation.Secure, String.Empty, String.Empty, String.Empty, planInformation.DestinationType);
				}
			}
			catch(Exception e)
			{
				if(HttpConnect.IsGeneralError(e.Message))
				{
					if(retries > 0)
					{
						ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.TimedOut);
						DBG.INFO(String.Format("S3HttpFileStore::Initialize - Timed out - Attempting to reconnect server ({0}/{1}).", retries, S3HttpFileStore.MAX_RETRIES ));
						bRet = CreateBackupPlan(planInformation, retries - 1);
					}
					else
						throw new ServiceNotRespondingException(String.Empty, e);
				}
				else 
					if(HttpConnect.IsRemoteServerNotAvailable(e.Message))
				{
					ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.NotAvailable);
					throw new ServiceNotRespondingException(String.Empty, e);
				}
			}
			return(bRet);
		}

		/// <summary>
		/// Sends the plan's details through ModifyBackupPlan, with the same retry and exception
		/// handling as CreateBackupPlan.
		/// </summary>
		private bool UpdateBackupPlanDetails(PlanInformation planInformation, int retries)
		{
			bool bRet = false;

			try
			{
				using(HttpConnect conn = new HttpConnect())
				{
					conn.ModifyBackupPlan(ConfigManager.Instance.ClientEmail, planInformation.PlanName, planInformation.PlanId, planInformation.Secure, String.Empty, String.Empty, String.Empty, planInformation.DestinationType);
				}
			}
			catch(Exception e)
			{
				if(HttpConnect.IsGeneralError(e.Message))
				{
					if(retries > 0)
					{
						ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.TimedOut);
						DBG.INFO(String.Format("S3HttpFileStore::Initialize - Timed out - Attempting to reconnect server ({0}/{1}).", retries, S3HttpFileStore.MAX_RETRIES ));
						bRet = UpdateBackupPlanDetails(planInformation, retries - 1);
					}
					else
						throw new ServiceNotRespondingException(String.Empty, e);
				}
				else 
					if(HttpConnect.IsRemoteServerNotAvailable(e.Message))
				{
					ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.NotAvailable);
					throw new ServiceNotRespondingException(String.Empty, e);
				}
			}
			return(bRet);
		}

		public override bool SendInformation(IMessageSinkController[] messageSinkControllers)
		{
			return DoSendInformation(messageSinkControllers, HttpConnect.MAX_RETRIES);
		}

		/// <summary>
		/// Returns true if the server accepted at least one plan in this call, and false when every
		/// plan was unchanged or refused.
		/// </summary>
		private bool DoSendInformation(IMessageSinkController[] messageSinkControllers, int retries)
		{
			bool bRet = false;

			Hashtable planInformationList = this.GetPlanInformation(messageSinkControllers);
			using(HttpConnect conn = new HttpConnect())
			{
				foreach(PlanInformation pi in planInformationList.Values)
				{
					// bRetry controls whether statistics are sent, bUpdateDetails whether
					// ModifyBackupPlan also runs, and bCreated limits creation to once per plan.
					bool bRetry = true;
					bool bUpdateDetails = true;
					bool bReconnect = false;
					bool bCreated = false;
					if(mPlanInformationList != null && mPlanInformationList[pi.PlanId] != null)
					{
						PlanInformation prevPi = (PlanInformation) mPlanInformationList[pi.PlanId];
						// BookmarkCount and EmailCount are sent but not compared, so a change in
						// them alone does not cause a send.
						if(prevPi.Status == pi.Status && prevPi.TotalCount == pi.TotalCount && 
							prevPi.BackupUsedSpace == pi.BackupUsedSpace && prevPi.TotalSpace == pi.TotalSpace &&
							prevPi.TotalUsedSpace == pi.TotalUsedSpace && prevPi.PhotoCount == pi.PhotoCount &&
							prevPi.VideoCount == pi.VideoCount && prevPi.MusicCount == pi.MusicCount &&
							prevPi.OfficeCount == pi.OfficeCount && prevPi.FinancialCount == pi.FinancialCount &&
							prevPi.OtherCount == pi.OtherCount && prevPi.LastBackupTime == pi.LastBackupTime && 
							prevPi.ScheduledBackupTime == pi.ScheduledBackupTime)
						{
							bRetry = false;
						}
						// When Secure changed but the statistics did not, the send loop is
						// skipped, so the details are updated here instead.
						if(prevPi.Secure == pi.Secure)
						{
							bUpdateDetails = false;
						}
						else if(!bRetry)
						{
							UpdateBackupPlanDetails(pi, HttpConnect.MAX_RETRIES);
						}
					}

					while(bRetry)
					{
						String strRet = String.Empty;
						// retries is shared by all plans in this call, so timeouts on early plans
						// leave fewer attempts for later ones.
						do
						{
							try
							{
								strRet = conn.UpdateBackupPlanInformation(pi.PlanName, pi.Status, pi.DestinationType, pi.TotalSpace, pi.TotalUsedSpace, pi.TotalCount, pi.BackupUsedSpace, pi.PhotoCount, pi.VideoCount, pi.MusicCount, pi.OfficeCount, pi.FinancialCount, pi.BookmarkCount, pi.EmailCount, pi.OtherCount, pi.LastBackupTime, pi.ScheduledBackupTime);
								bReconnect = false;
							}
							catch (Exception e)
							{
								DBG.ERROR("### PlanInformationManager::DoSendInformation() - " + e.ToString());

								if(HttpConnect.IsGeneralError(e.Message))
								{
									if(retries > 0)
									{
										ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.TimedOut);
										DBG.INFO(String.Format("PlanInformationManager::DoSendInformation - Timed out - Attempting to reconnect server ({0}/{1}).", retries, HttpConnect.MAX_RETRIES ));
										retries--;
										bReconnect = true;
									}
									else
										bReconnect = false;
								}
								else 
									if(HttpConnect.IsRemoteServerNotAvailable(e.Message))
								{
									ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.NotAvailable);
									bReconnect = false;
									break;
								}
							}
						}
						while(bReconnect);
						
						ResponseParser rp = new ResponseParser(strRet);
						// A 311 reply creates the plan and resends once; a second 311 falls to the
						// else branch. Example: 311, then create, then a valid reply sets bRet.
						if(rp != null && rp.isValidStatus()){
							bRet = true;
							bRetry = false;
						}
						else if (rp.getCode() == "311" && !bCreated)
						{
							CreateBackupPlan(pi, HttpConnect.MAX_RETRIES);
							bCreated = true;
							bUpdateDetails = false;
						}
						else
						{
							bRetry = false;
						}

						// Runs after each pass, including before a resend; it is switched off
						// after a create.
						if(bUpdateDetails)
						{
							UpdateBackupPlanDetails(pi, HttpConnect.MAX_RETRIES);
						}
					}
				}

				RemovePlans(conn);
			}
			// Replaced whatever the replies were, so the next call compares against these values.
			mPlanInformationList = planInformationList;
			return(bRet);
		}

		/// <summary>
		/// The plan is removed during the next SendInformation, not here; a controller that yields
		/// no plan is ignored.
		/// </summary>
		public void AddToPlanRemovalList(IMessageSinkController msc)
		{
			PlanInformation pi = GetPlanInformationFromMessageSinkController(msc);
			if(pi != null)
			{
                mPlansToRemoveList.Enqueue(pi);
			}
		}

		/// <summary>
		/// Each plan is first marked Removed and then deleted, and each step has its own retry
		/// budget. On a final timeout or an unavailable server the plan is requeued and the method
		/// returns, leaving the rest for the next send, since the requeued plan keeps Count above
		/// zero.
		/// </summary>
		private void RemovePlans(HttpConnect conn)
		{
			while(mPlansToRemoveList.Count > 0)
			{
				PlanInformation pi = (PlanInformation) mPlansToRemoveList.Dequeue();
				int retries = HttpConnect.MAX_RETRIES;
				int reconnectCount = retries;
				bool reconnect = false;
				long totalCount = pi.TotalCount;
				String destinationType = pi.DestinationType;
				ulong backupUsedSpace = pi.BackupUsedSpace;
				DateTime lastBackupTime = pi.LastBackupTime;
				// first mark the backup as Removed on the server db
				do
				{
                    try
					{
						string strRet = conn.UpdateBackupPlanStatus(pi.PlanName, destinationType, "Removed", totalCount, backupUsedSpace, lastBackupTime);
                        reconnect = false;
						ResponseParser rp = new ResponseParser(strRet);
						if(rp != null)
						{
							ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.Available);
							// A 311 reply causes the plan to be created and the status update to
							// be repeated with a fresh retry count.
							if(!rp.isValidStatus() &&
								rp.getCode() == "311")
							{
								CreateBackupPlan(pi, HttpConnect.MAX_RETRIES);
								reconnect = true;
								reconnectCount = retries;
							}
						}
					}
					catch(Exception e)
					{
						if(HttpConnect.IsGeneralError(e.Message))
						{
							if(reconnectCount > 0)
							{
								ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.TimedOut);
								DBG.INFO(String.Format("S3HttpFileStore::DoMarkBackupAsInactiveOnServer - Timed out - Attempting to reconnect server ({0}/{1}).", reconnectCount, HttpConnect.MAX_RETRIES ));
								reconnectCount--;
								reconnect = true;
							}
							else
							{
                                reconnect = false;
								mPlansToRemoveList.Enqueue(pi);
								return;
							}
						}
						else 
							if(HttpConnect.IsRemoteServerNotAvailable(e.Message))
						{
							ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.NotAvailable);
                            reconnect = false;
							mPlansToRemoveList.Enqueue(pi);
							return;
						}
					}
				}
				while(reconnect);
                // Resets the flag and retry budget for the delete step.
                reconnect = false;
				reconnectCount = retries;
				do
				{
					try
					{
						bool bEmailServer = false;
						// Any destination type other than this literal passes true to
						// RemoveBackupPlan.
						if(destinationType != "Gartelix.Server.Providers.BackupOnline")
						{
							bEmailServer = true;
						}
						String strRet = conn.RemoveBackupPlan(pi.PlanName, bEmailServer);
						reconnect = false;
						reconnectCount = retries;
						ResponseParser rp = new ResponseParser(strRet);
						if(rp !=null)
						{
							ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.Available);
						}
					}
					catch(Exception e)
					{
						if(HttpConnect.IsGeneralError(e.Message))
						{
							if(reconnectCount > 0)
							{
								ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.TimedOut);
								DBG.INFO(String.Format("S3HttpFileStore::DoMarkBackupAsInactiveOnServer - Timed out - Attempting to reconnect server ({0}/{1}).", reconnectCount, HttpConnect.MAX_RETRIES ));
								reconnectCount--;
								reconnect = true;
							}
							else
							{
								reconnect = false;
								mPlansToRemoveList.Enqueue(pi);
								return;
							}
						}
						else 
							if(HttpConnect.IsRemoteServerNotAvailable(e.Message))
						{
							ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.NotAvailable);
							reconnect = false;
							mPlansToRemoveList.Enqueue(pi);
							return;
						}
					}
				}
				while(reconnect);
			}
		}
	}
}
