/*
 * Runs verification commands for provider instances and folders, and routes the rule matches they
 * report to the provider handlers. DoVerify goes through the loaded instances and calls
 * DoProviderVerify for each one that needs verification. DoProviderVerify builds a
 * VerifyJobCommand or a SyncCommand, stores it in mVerifyCommands under the provider id, and runs
 * it. Progress comes back through cmd_Notify, cmdSync_Notify or cmd_DirectoryNotify. These pass
 * matches to ProcessMatches or RestoreMatches, clear NeedsVerification when a command completes,
 * and remove the finished command from its table. Stop, Dispose and CancelProviderVerify cancel
 * commands that are still held in the two synchronized tables.
 */
using System;
using System.Collections;
using System.IO;
using System.Security.Permissions;
using System.Diagnostics;

using Galvilix.Utility;

using Galvilix.EvriMex;
using Galvilix.EvriMex.Providers;
using Galvilix.EvriMex.DataAccess;
using Galvilix.BMU.BusinessLogic;
using MessageQueue = Galvilix.EvriMex.MessageQueue;
using ProgressType = Galvilix.Utility.ProgressEventArgs.EventType;

#pragma warning disable 618

namespace Galvilix.BMU
{
	/// <summary>
	/// Base implementation of BMUEngineController. In most cases you should
	/// be using one of the ready made classes BMUEngine and BMUCmdEngine
	/// rather then using this class directly.
	/// </summary>
	[PermissionSet(SecurityAction.LinkDemand, Name="FullTrust")]
	[PermissionSet(SecurityAction.InheritanceDemand, Name="FullTrust")]
	public class BMUEngineController : Galvilix.EvriMex.EngineController
	{
		/// <summary>
		/// Set only by Dispose(true), after outstanding commands are cancelled; the verify entry
		/// points check it and throw ObjectDisposedException once it is true.
		/// </summary>
		private bool IsDisposed = false;
		// Provider status/verification
		private Hashtable mVerifyCommands = Hashtable.Synchronized(new Hashtable());
		/// <summary>
		/// Folder verifies belong to no provider, so they are keyed by the command's own
		/// GetHashCode(); cmd_DirectoryNotify removes an entry under that same key once the command
		/// is done or cancelled.
		/// </summary>
		private Hashtable mDirectoryVerifyCommands = Hashtable.Synchronized(new Hashtable());

		#region Constructors
		// Constructors
		public BMUEngineController() : base()
		{
		}
		public BMUEngineController(string pathToConfig) : base(pathToConfig)
		{
		}
		#endregion

		/// <summary>
		/// Cancelling first removes any stored command for this provider, so a later
		/// DoProviderVerify for it is not skipped by its "already running" check.
		/// </summary>
		public override void VerifyMessageSink(Guid providerInstanceId, bool bFullVerify)
		{
			if (this.IsDisposed)
				throw new ObjectDisposedException("BMUEngineController");

			// Make sure thats no verify currently in progress.
			this.CancelProviderVerify(providerInstanceId);

			// Send the verify message to the base
			base.VerifyMessageSink (providerInstanceId, bFullVerify);
		}

		public override void Start()
		{
			base.Start ();
		}
		public override void Stop()
		{
			// Commands that are already Done are skipped, and an exception from one Cancel is
			// swallowed so the loop still reaches the remaining commands; entries are not removed
			// from the tables here.
			base.Stop ();

			// Cancel any outstanding verifies.
			lock(mVerifyCommands.SyncRoot)
			{
				foreach(AsyncCommand cmd in mVerifyCommands.Values)
				{
					try
					{
						if(cmd != null && !cmd.Done)
						{
							DBG.INFO("BMUEngineController::Stop() - Cancelling Verify");
							cmd.Cancel();
						}
					}
					catch
					{
						DBG.WARNING("BMUEngineController::Stop() - Got exception trying to cancel verify command: ");
					}
				}
			}

			lock(mDirectoryVerifyCommands.SyncRoot)
			{
				foreach(AsyncCommand cmd in mDirectoryVerifyCommands.Values)
				{
					try
					{
						if(cmd != null && !cmd.Done)
						{
							DBG.INFO("BMUEngineController::Stop() - Cancelling DirectoryVerify");
							cmd.Cancel();
						}
					}
					catch(Exception ex)
					{
						DBG.WARNING("BMUEngineController::Stop() - Got exception trying to cancel directory verify command: "
							+ cmd.GetHashCode() + ": " + ex.ToString());
					}
				}
			}
		}

		/// <summary>
		/// Each match names a job id, and the message is handed to at most one handler of that
		/// loaded instance, chosen by the filter below and then by path suffix.
		/// </summary>
		protected override void ProcessMatches(RuleMatch[] matches, MessageQueue.Message msg)
		{
			if(matches.GetLength(0) > 0)
			{
				ProviderInstance pinst;
				foreach(RuleMatch match in matches)
				{
					pinst = null;
					if(this.ProviderInstances.ContainsKey(match.JobId))
					{
						// Sync instances that still need verification drop the message. Otherwise
						// the message goes on while the controller is Running if the instance
						// needs verification, is not scheduled, or the message is Add or Rename. A
						// Change message also goes on, in any controller state, if it is already
						// in the instance's input or pre-input queue. Example: a scheduled,
						// verified instance gets a Change for a file not yet queued, so it is
						// dropped; once that message is queued, it passes.
						pinst = (ProviderInstance)this.ProviderInstances[match.JobId];

						#region MemScheduler
						// Skip objects if we are running a verify and are a scheduled provider not explicity verified.
						if(pinst.ProviderInfo.Type == "Sync"
							&& pinst.NeedsVerification == true)
						{
							// Skip Sync messages when we don't want them.
							continue;
						}
						else if(mControllerStatus == ControllerStatus.Running &&
							(pinst.NeedsVerification == true	// Process message if a verify is required.
							|| pinst.HUD.IsScheduled() == false // Process message if not a scheduled instance.
							|| msg.Type == MessageQueue.Message.MessageTypes.Add // Process add message always.
							|| msg.Type == MessageQueue.Message.MessageTypes.Rename)
							
							|| (msg.Type == MessageQueue.Message.MessageTypes.Change 
								&& (
								pinst.InputQueue.Find(msg) != -1
								|| pinst.PreInputQueue.Find(msg) != -1)))
						{
						#endregion

							// The suffix check ignores case because the path is lowercased first:
							// "D:\Mail\Archive.PST" goes to HandleOutlookItems, a path ending in
							// "gartelix.rss" goes to HandleRssItems, and every other path goes to
							// HandleFile.
							if(msg.Path.ToLower().EndsWith(".pst"))
							{
								base.HandleOutlookItems(pinst, match, msg);
							}
							else if(msg.Path.ToLower().EndsWith("gartelix.rss"))
							{
								base.HandleRssItems(pinst, match, msg);
							}
							else
							{
								base.HandleFile(pinst, match, msg);
							}
						}
					}
					else
					{
						// Matches for job ids with no loaded instance are logged and skipped, and
						// the loop moves on to the next match.
						DBG.VERBOSE("BMUEngineController::ProcessMatches() - Requested instance was not loaded: " + match.JobId);
					}
				}
			}
			else
			{
				DBG.VERBOSE("BMUEngineController::ProcessMatches() - " + msg.Path + " will not be backed up. It did not match any backup job rules or it was blacklisted.");
			}
		}

		/// <summary>
		/// For each match whose job is loaded, asks that instance's provider to restore the file
		/// named by the message through RestoreFileToManifest; no queue or verification filtering
		/// is applied here.
		/// </summary>
		protected override void RestoreMatches(RuleMatch[] matches, MessageQueue.Message msg)
		{
			if(matches.GetLength(0) > 0)
			{
				ProviderInstance pinst;
				foreach(RuleMatch match in matches)
				{
					pinst = null;
					if(this.ProviderInstances.ContainsKey(match.JobId))
					{
						pinst = (ProviderInstance)this.ProviderInstances[match.JobId];

						DBG.INFO(String.Format("===================================================> Restoring File : {0}",
							msg.Path));

						// Restore last backed up version of the file
						if (pinst != null)
						{
							IProvider provider = pinst.Provider;
							bool success = provider.RestoreFileToManifest(msg);
						}
					}
					else				// this providerinstance is not running!
					{
						DBG.VERBOSE("BMUEngineController::ProcessMatches() - Requested instance was not loaded: " + match.JobId);
					}
				}
			}
			else
			{
				DBG.VERBOSE("BMUEngineController::ProcessMatches() - " + msg.Path + " will not be backed up. It did not match any backup job rules or it was blacklisted.");
			}
		}

		/// <summary>
		/// Only one verify per provider can be registered: if mVerifyCommands already holds this
		/// id, the call returns at once. Any failure, including an unrecognised provider type, is
		/// logged and swallowed, and no command is then registered.
		/// </summary>
		protected void DoProviderVerify(Guid providerId)
		{
			if(this.IsDisposed)
				throw new ObjectDisposedException("BMUEngineController");

			if(mVerifyCommands.ContainsKey(providerId))
				return;

			lock(this)
			{
				try
				{
					ProcessingRules filteredRules = null;

					// Only SyncCommand uses the rules filtered for this provider; VerifyJobCommand
					// receives just the id.
					filteredRules = ProcessingRulesHelper.FilterByProviderID(
						ProcessingRulesManager.Instance.Rules,
						providerId.ToString(),
						true
						);
					ProviderInstance pinst = (ProviderInstance)this.ProviderInstances[providerId];

					AsyncCommand cmd = null;
					
					if(pinst.ProviderInfo.Type == "Backup" || pinst.ProviderInfo.Type == "Photo Share" || pinst.ProviderInfo.Type == "AutoShare")
					{
						cmd = new VerifyJobCommand(providerId);
						cmd.Notify += new Galvilix.Utility.ProgressEventHandler(this.cmd_Notify);
					}
					else if(pinst.ProviderInfo.Type == "Sync")
					{
						cmd = new SyncCommand(pinst, filteredRules);
						((SyncCommand)cmd).ProviderId = providerId;
						cmd.Notify += new Galvilix.Utility.ProgressEventHandler(this.cmdSync_Notify);
					}
					else
					{
						throw new ApplicationException();
					}
					
					// The command is stored before Run so that a notification raised during Run
					// finds it and can remove it on completion.
					mVerifyCommands[providerId] = cmd;
					DBG.INFO("BMUEngineController::DoProviderVerify() - Starting verify on " + pinst.Name + ", ID = " + providerId.ToString());
					// Errors from the previous verify are cleared before the run, so the
					// instance's error list holds only what this run reports through Error events
					// in cmd_Notify.
					pinst.ClearErrorDB();
					cmd.Run();
				}
				catch(Exception ex)
				{
					DBG.ERROR("BMUEngineController::DoProviderVerify() - " + ex.ToString());
				}
			}
		}
		/// <summary>
		/// The entry is removed before Cancel so the provider's slot is free at once. The cmd2 ==
		/// cmd checks in the notify handlers then keep a late notification from this command from
		/// removing a newer command stored under the same id.
		/// </summary>
		public override void CancelProviderVerify(Guid providerId)
		{
			if(this.IsDisposed)
				throw new ObjectDisposedException("BMUEngineController");

			base.CancelProviderVerify(providerId);

			lock(mVerifyCommands.SyncRoot)
			{
				if(mVerifyCommands.ContainsKey(providerId))
				{
					AsyncCommand cmd = (AsyncCommand)mVerifyCommands[providerId];
					mVerifyCommands.Remove(providerId);
					DBG.INFO("BMUEngineController::CancelProviderVerify() - Cancelling Verify for " + providerId.ToString());
					cmd.Cancel();
				}
			}
		}
		/// <summary>
		/// NeedsVerification is cleared only when a command completes, so an instance whose verify
		/// was cancelled is picked up again on the next DoVerify. Instances with a command still
		/// running are skipped inside DoProviderVerify.
		/// </summary>
		protected override void DoVerify()
		{
			if(this.IsDisposed)
				throw new ObjectDisposedException("BMUEngineController");

			base.DoVerify ();

			// Find out the providers that we need status for
			foreach(Guid providerId in this.ProviderInstances.Keys)
			{
				ProviderInstance pinst = (ProviderInstance)this.ProviderInstances[providerId];
				if(pinst.NeedsVerification == true)
				{
					this.DoProviderVerify(providerId);
				}
			}
		}
		/// <summary>
		/// Only recursive folder verifies are expected: a false subFolders fails the Trace.Assert,
		/// but execution then continues with the same command.
		/// </summary>
		protected override void DoVerifyDirectory(string path, bool subFolders)
		{
			if(this.IsDisposed)
				throw new ObjectDisposedException("BMUEngineController");

			System.Diagnostics.Trace.Assert(subFolders);

			// We need to create a new command to handle the verify
			VerifyFolderCommand cmd = new VerifyFolderCommand(path);
			cmd.Notify +=new ProgressEventHandler(this.cmd_DirectoryNotify);

			mDirectoryVerifyCommands[cmd.GetHashCode()] = cmd;
			DBG.VERBOSE("BMUEngineController::DoVerifyDirectory() - Starting verify on " + path);
			cmd.Run();
		}

		/// <summary>
		/// Exceptions are caught and logged, so a failure in this handler does not propagate back
		/// into the verify command that raised the event.
		/// </summary>
		private void cmd_Notify(object sender, Galvilix.Utility.ProgressEventArgs args)
		{
			try
			{
				// Make sure that we are getting non null command.
				VerifyJobCommand cmd = (VerifyJobCommand)sender;
				// A sender of another type fails the cast above and lands in the catch block; a
				// null sender passes the cast and fails this assertion.
				System.Diagnostics.Trace.Assert(!(cmd == null));

				// Handle error types.
				ProviderInstance pinst = null;
				// Error events add the message to the instance's error list and ErrorCleared
				// events remove it again. Match and Restore events turn the arguments into a
				// message and pass args.Context, as a RuleMatch array, to ProcessMatches or
				// RestoreMatches.
				switch(args.Type)
				{
					case ProgressType.Error:
						pinst = null;
						if(this.ProviderInstances.ContainsKey(cmd.JobId))
						{
							pinst = (ProviderInstance)this.ProviderInstances[cmd.JobId];
							pinst.ErrorDBAdd(args.Message, 11, new System.IO.DirectoryNotFoundException());
							DBG.WARNING("BMUEngineController::cmd_Notify() - Verify event = Rule Path Missing - Path does not exist or is not accessible - " + args.Message);
						}
						break;

					case ProgressType.ErrorCleared:
						pinst = null;
						if(this.ProviderInstances.ContainsKey(cmd.JobId))
						{
							pinst = (ProviderInstance)this.ProviderInstances[cmd.JobId];
							pinst.ErrorDBRemove(args.Message);
						}
						break;

					case ProgressType.Match:
						// Send the match to the derived class.
						MessageQueue.Message msg = new MessageQueue.Message(args);
						this.ProcessMatches((RuleMatch[])args.Context, msg);
						break;

					case ProgressType.Restore:
						MessageQueue.Message restoreMsg = new MessageQueue.Message(args);
						this.RestoreMatches((RuleMatch[])args.Context, restoreMsg);
						break;
				}
				
				// Every event, whatever its type, is forwarded to the instance's sink before the
				// completion checks run.
				lock(this)
				{
					// Notify that we are done.
					pinst = (ProviderInstance)this.ProviderInstances[cmd.JobId];
					if(pinst != null)
					{
						pinst.Sink.NotifyProgress(args);
					}

					// Check to see if the processing was cancelled
					if(cmd.Done || cmd.Cancelled)
					{
						// A cancelled command leaves NeedsVerification set, so the provider is
						// verified again later; only a normal completion clears it.
						if(cmd.Cancelled)
						{
							DBG.VERBOSE("BMUEngineController::cmd_Notify() - Verify Command cancelled: " + cmd.JobId);
						}
						else 
						{
							DBG.INFO("BMUEngineController::cmd_Notify() - Verify Command completed: " + (pinst != null ? pinst.Name : string.Empty) + ", ID = " + cmd.JobId);
							if(pinst != null)
								pinst.NeedsVerification = false;
							else
								DBG.ERROR("BMUEngineController::cmd_Notify() - Unable to find provider instance for " + cmd.JobId);
						}

						lock(mVerifyCommands.SyncRoot)
						{
							// The entry is removed only if it is still this command, so a newer
							// command started under the same job id stays registered.
							if(mVerifyCommands.ContainsKey(cmd.JobId))
							{
								VerifyJobCommand cmd2 = (VerifyJobCommand)mVerifyCommands[cmd.JobId];
								if(cmd2 == cmd)
								{
									mVerifyCommands.Remove(cmd.JobId);
								}
							}
						}

					}
				}
			}	// try
			catch (Exception e) 
			{
				DBG.ERROR("cmd_Notify: " + e.ToString());
			}
		}
		/// <summary>
		/// Every notification, whatever its type, queues one synthetic message for the instance. On
		/// completion, the handler also disposes the command's filtered rules and unregisters it.
		/// </summary>
		private void cmdSync_Notify(object sender, Galvilix.Utility.ProgressEventArgs args)
		{
			// we ignore args.Type
			// Make sure that we are getting non null command.
			SyncCommand cmd = (SyncCommand)sender;
			System.Diagnostics.Trace.Assert(!(cmd == null));

			lock(this)
			{
				// Notify provider that there is a new Sync Message
				ProviderInstance pinst = (ProviderInstance)this.ProviderInstances[cmd.ProviderId];
				if(pinst != null)
				{
					// The message is a Configured "Sync File" entry with no rule and zero size;
					// its new MessageID makes every notification a separate queue entry.
					MessageQueue.Message msg = new MessageQueue.Message();
					msg.Provider = cmd.ProviderId;
					msg.Rule = Guid.Empty;

					System.UriBuilder srcURI = new System.UriBuilder();
					srcURI.Scheme = "Sync";
					srcURI.Host = null;
					srcURI.Path = "Sync/FullFile";
					msg.Path = srcURI.ToString(); // Don't think this is being used anywhere.
					msg.MessageID = Guid.NewGuid();
					msg.Name = "Sync File";
					msg.AdditionalInfo = "updated";
					msg.Size = 0;

					msg.Type = MessageQueue.Message.MessageTypes.Configured;

					// The message goes to the pre-input queue, which ProcessMatches also searches
					// when it decides whether to pass on Change messages.
					pinst.AddToPreInputQueue(msg, msg.Name);
				}

				// Check to see if the processing was cancelled
				if(cmd.Done || cmd.Cancelled)
				{
					if(cmd.Cancelled)
					{
						DBG.INFO("Verify Command cancelled: " + cmd.ProviderId);
					}
					else 
					{
						DBG.INFO("Verify Command completed: " + cmd.ProviderId);
						if(pinst != null)
						{
							pinst.NeedsVerification = false;
						}
						else
							DBG.ERROR("Unable to find provider instance for " + cmd.ProviderId);
					}

					if(mVerifyCommands.ContainsKey(cmd.ProviderId))
					{
						SyncCommand cmd2 = (SyncCommand)mVerifyCommands[cmd.ProviderId];
						// The rules are disposed only by the command that still owns the slot; a
						// cancelled command that was already replaced keeps its rules undisposed
						// here.
						if(cmd2 == cmd)
						{
							((IDisposable)cmd.Rules).Dispose();
							mVerifyCommands.Remove(cmd.ProviderId);
						}
					}
				}
			}
		}
		/// <summary>
		/// Only Match events act: each one becomes a ForceIndexing message. That type is not Add,
		/// Rename or Change, so ProcessMatches passes it on only while the controller is Running
		/// and the instance needs verification or is not scheduled.
		/// </summary>
		private void cmd_DirectoryNotify(object sender, Galvilix.Utility.ProgressEventArgs args)
		{
			// we ignore args.Type
			// Make sure that we are getting non null command.
			AsyncCommand cmd = (AsyncCommand)sender;
			System.Diagnostics.Trace.Assert(!(cmd == null));

			if(args.Type == ProgressType.Match)
			{
				// Send the match to the derived class.
				MessageQueue.Message msg = new MessageQueue.Message();
				msg.Path = args.Message;
				msg.Type = MessageQueue.Message.MessageTypes.ForceIndexing;
				this.ProcessMatches((RuleMatch[])args.Context, msg);
			}

			// Check to see if the processing was cancelled
			if(cmd.Done || cmd.Cancelled)
			{
				if(cmd.Cancelled)
				{
					DBG.INFO("BMUEngineController::cmd_DirectoryNotify() - Verify Directory Command cancelled: " + cmd.GetHashCode());
				}
				else 
				{
					DBG.VERBOSE("BMUEngineController::cmd_DirectoryNotify() - Verify Directory Command completed: " + cmd.GetHashCode());
				}

				// The key is the same GetHashCode() value that DoVerifyDirectory used to store the
				// command.
				if(mDirectoryVerifyCommands.ContainsKey(cmd.GetHashCode()))
				{
					mDirectoryVerifyCommands.Remove(cmd.GetHashCode());
				}
			}
		}
		/// <summary>
		/// Runs its work once, and only when disposing is true; with disposing false it does
		/// nothing, not even the base call. Cancelling follows the same rules as Stop, but each
		/// failure is logged. The finally block makes sure base.Dispose runs even if cancelling
		/// throws, and an exception from the base is logged, not rethrown.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if(this.IsDisposed == false)
			{
				if(disposing == true)
				{
					try
					{
						// Cancel any outstanding verifies.
						lock(mVerifyCommands.SyncRoot)
						{
							foreach(AsyncCommand cmd in mVerifyCommands.Values)
							{
								try
								{
									if(cmd != null && !cmd.Done)
									{
										DBG.INFO("Cancelling VerifyJob");
										cmd.Cancel();
									}
								}
								catch(Exception ex)
								{
									DBG.WARNING("BMUEngineController::Dispose() - Got exception trying to cancel verify command: "
										+ cmd.GetHashCode() + ": " + ex.ToString());
								}
							}
						}
						lock(mDirectoryVerifyCommands.SyncRoot)
						{
							foreach(AsyncCommand cmd in mDirectoryVerifyCommands.Values)
							{
								try
								{
									if(cmd != null && !cmd.Done)
									{
										DBG.INFO("BMUEngineController::Dispose() - Cancelling VerifyFolder");
										cmd.Cancel();
									}
								}
								catch(Exception ex)
								{
									DBG.WARNING("Got exception trying to cancel directory verify command: "
										+ cmd.GetHashCode() + ": " + ex.ToString());
								}
							}
						}
						// IsDisposed is set before base.Dispose, so the verify entry points refuse
						// new work from here on.
						this.IsDisposed = true;
					}
					finally
					{
						try
						{
							base.Dispose(disposing);
						}
						catch(Exception ex)
						{
							DBG.ERROR(ex.ToString());
						}
					}
				}
			}
		}
	}
}
