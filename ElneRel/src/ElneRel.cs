/*
 * Runs a single update check: it skips the check while a user-chosen reminder delay is still
 * running or while an earlier install is in progress, then asks UpdateManager for the result. On
 * UP_TO_DATE it either downloads the installer into an application-data temp folder or keeps the
 * update URL, then shows UpdateForm. The user then either postpones, which stores a timestamp in
 * the registry and arms a one-shot timer that reruns the whole check, or installs. The registry
 * values DownloadingUpdate and UpdateReminderTime carry state between runs. mDirectDownload and
 * mUpdatePath carry state from CheckForUpdates to InstallUpdate.
 */
using System;
using System.Configuration;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Net.NetworkInformation;
using System.Threading;
using System.Windows.Forms;

using Microsoft.Win32;

using Galvilix.Utility;

namespace ElneRel
{
	public class ElneRel
	{
#region Members
		private TimerCallback mUpdateTimerCallback;
		private System.Threading.Timer mUpdateTimer;
		/// <summary>
		/// True when the installer was fetched to a local file, false when the update is a URL for
		/// the browser; InstallUpdate branches on it.
		/// </summary>
		private bool          mDirectDownload;
    
		/// <summary>
		/// Set only by Exit; Main reads it after CheckForUpdates to decide whether to start the
		/// message loop.
		/// </summary>
		public  bool DoExit;

		private RegistryConfigInfo mRegistry = RegistryConfigInfo.Instance;
		/// <summary>
		/// Holds a local installer path or a browser URL, depending on mDirectDownload.
		/// </summary>
		private string             mUpdatePath = string.Empty;
#endregion


		#region Constructor, Destructor
    
		public ElneRel()  
		{
			mUpdateTimerCallback = new TimerCallback(DoUpdateReminder);
			// The timer is created disabled, with Infinite due time and period; only DoRemindLater
			// arms it, and then for one firing.
			mUpdateTimer = new System.Threading.Timer(mUpdateTimerCallback, null, Timeout.Infinite, Timeout.Infinite);
		}
    
		~ElneRel()
		{
			Exit();
		}

		#endregion

		#region Methods
		
		#region Check for updates and remind

 		public void CheckForUpdates()
		{
			try {
				// This is set on every call because a reminder rerun arrives on a timer
				// thread-pool thread, and resource lookups there must also use the branding
				// language.
				Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo(Branding.Instance.Language, false);
				DBG.INFO("ElneRel::CheckForUpdates() - Checking for updates");
				// CheckIfRemindLater also clears an expired reminder time, so it must run before
				// the rest of the check.
				bool checkMeLater = CheckIfRemindLater();
				if (checkMeLater == true)
				{
					DBG.INFO("ElneRel::CheckForUpdates() - User wants to be reminded later, not yet time to remind user, return");
					return;
				}
				
				// check if we're downloading things right now
                bool isUpdating = CheckIfUpdating();
				if (isUpdating)
				{
					DBG.INFO("ElneRel::CheckForUpdates() - Dowloading update right now, return");
					return;
				}
				
				// check for updates
				UpdateManager cur                       = new UpdateManager();
				CheckUpdateResultCode check             = cur.HasUpdates();
				// Only UP_TO_DATE lets the flow continue to the update offer below; every other
				// result code ends the app here.
				if (check != CheckUpdateResultCode.UP_TO_DATE)
				{
					DBG.INFO("ElneRel::CheckForUpdates() - Exiting app, update result = " + check.ToString());
					Exit();
					return;
				}
				
				bool doShowDialog                            = false;
				
				DBG.INFO("ElneRel::CheckForUpdates() - DirectDownload = " + cur.UpdateVersion.DirectDownload);
				// This is an exact, case-sensitive string comparison with "True"; any other value
				// takes the browser route.
				if (cur.UpdateVersion.DirectDownload == bool.TrueString)
				{
					try {
						mDirectDownload = true;
					
						string tempDir = string.Empty;
						try {
							// A failure here is only logged, and tempDir then stays empty.
							tempDir  = System.IO.Path.Combine (ConfigurationInfo.GetAppDataSubDir(), "temp");
						}
						catch (Exception e1) {
							DBG.ERROR ("### ElneRel::CheckForUpdates() - " + e1.ToString());
						}
												
						try {
							if (!System.IO.Directory.Exists (tempDir))
							{
								DBG.INFO("ElneRel::CheckForUpdates() - Creating directory " + tempDir);
				                System.IO.Directory.CreateDirectory (tempDir);
							}
						}
						catch (Exception e2) {
							DBG.ERROR ("### ElneRel::CheckForUpdates() - " + e2.ToString());
						}
						
						// get the new version file name
						int idx             = cur.UpdateVersion.URL.LastIndexOf("/");
	                    string updateFile   = cur.UpdateVersion.URL.Substring(idx + 1, cur.UpdateVersion.URL.Length - idx - 1);
						string localFilename = System.IO.Path.Combine (tempDir, updateFile);
						
						// check if it exists
						DBG.INFO("ElneRel::CheckForUpdates() - Checking if " + localFilename + " exists");
						
						// An installer already downloaded by an earlier run is reused instead of
						// being fetched again.
						if (System.IO.File.Exists (localFilename))
						{
							mUpdatePath = localFilename;
							DBG.INFO("ElneRel::CheckForUpdates() - " + mUpdatePath + " exists, showing dialog");
	                        doShowDialog = true;
						}
						else 
						{
							// download the new version file 
							try {
								// The download goes to a fresh temp file first and is copied over
								// the target afterward, so a file at localFilename, which the
								// Exists check above reuses, only appears after DownloadFile
								// completed.
								string localtempFile       = System.IO.Path.GetTempFileName();
								WebClientNoKeepAlive   myWebClient    = new WebClientNoKeepAlive();
		                        myWebClient.IncreaseTimeout(600000);
								DBG.INFO("ElneRel::CheckForUpdates() - download path :  " + cur.UpdateVersion.URL + " to : " + localtempFile);
								myWebClient.DownloadFile(cur.UpdateVersion.URL, localtempFile);
								
								// copy to the target file and remove the temporary one
								System.IO.File.Copy   (localtempFile, localFilename, true);
							    if(System.IO.File.Exists(localtempFile)) {
							      System.IO.File.Delete(localtempFile);
							    }
								
							    DBG.INFO("ElneRel::CheckForUpdates() - The major update was successfully downloaded, showing dialog");
							    mUpdatePath   = localFilename;
							    doShowDialog  = true;
							}
							catch (Exception e) {
						        DBG.ERROR ("### ElneRel::CheckForUpdates() - " + e.Message);
						        // A failed download ends the app rather than falling back to the
						        // browser route.
						        Exit();
						        return;
							}
						}						
					}
					catch(Exception ee) {
						DBG.ERROR ("### ElneRel::CheckForUpdates() - " + ee.ToString());
					}
				}
				else 
				{       
					mDirectDownload = false;
					mUpdatePath     = cur.UpdateVersion.URL;
				    DBG.INFO("ElneRel::CheckForUpdates() - Update URL = " + mUpdatePath);
					doShowDialog    = true;
				}
				
				// checkMeLater is always false when the code reaches here, since true returned
				// early; the form's RemindLater choice replaces it.
				if (doShowDialog)
				{
					DBG.INFO("ElneRel::CheckForUpdates() - Prompting user to install update");
					UpdateForm mUpdateForm  = new UpdateForm ();
			        mUpdateForm.ShowDialog  ();
				
				    checkMeLater            = mUpdateForm.RemindLater;
				}
				
				if (checkMeLater)
			  	{
					DBG.INFO("ElneRel::CheckForUpdates() - User selects to be reminded later for updates");
					// Exit is not called, so DoExit stays false and Main starts the message loop,
					// keeping the process alive until the reminder timer fires.
					DoRemindLater();
				}	
				else
				{
					InstallUpdate();
					DBG.INFO("ElneRel::CheckForUpdates() - Installed update, exiting");
					Exit();
				}				
			}
			catch (Exception e) {
				DBG.ERROR("### ElneRel::CheckForUpdates() - " + e.ToString());
			}
		}
    
        /// <summary>
        /// Reads the flag InstallUpdate keeps set during an install, so another run does not start
        /// a check meanwhile. Convert.ToBoolean parses "True"/"False" without regard to case, and
        /// any other stored text throws into the caller's catch.
        /// </summary>
        bool CheckIfUpdating ()
        {
			bool isUpdating = Convert.ToBoolean(mRegistry.GetValue("DownloadingUpdate", bool.FalseString));
			DBG.INFO ("ElneRel::CheckIfUpdating() - Downloading update right now = " + isUpdating.ToString());
			return (isUpdating);
		}
		
		
		/// <summary>
		/// The flag is set before anything else and always deleted in finally, so it marks only the
		/// install window, even when launching or killing throws.
		/// </summary>
		void InstallUpdate ()
		{
			// Set registry, and when we do updates, we know we're doing updates
			mRegistry.SetValue("DownloadingUpdate", bool.TrueString);
			DBG.INFO("ElneRel::InstallUpdate() - Set DownloadingUpdate in " + mRegistry.RegistryBase);
			
			try {
			    if (mDirectDownload == false)
				{
					// just launch the browser, don't download the file
					DBG.INFO("ElneRel::InstallUpdate() - not a direct download, launching " + mUpdatePath);
					InternetBrowser.LaunchBrowser(mUpdatePath);
				}
				else 
				{
				    // Process.Kill only starts termination without waiting for it, so the fixed
				    // three-second sleep below comes before the installer starts.
				    string processName      = ConfigurationManager.AppSettings["ProcessName"];
					Process[] processes     = Process.GetProcessesByName(processName);
				
				    foreach (Process aproc in processes)
				    {
				        aproc.Kill();
					    DBG.INFO("ElneRel::InstallUpdate() - Killed " + processName + ", id = " + aproc.Id);
				    }
					
					Thread.Sleep (3000);
	
			    	// run the downloaded installer
					DBG.INFO ("ElneRel::InstallUpdate() - launching updates from " + mUpdatePath);
					ProcessStartInfo info  = new ProcessStartInfo ();
					info.FileName   = mUpdatePath;
			        Process theProc = Process.Start(info);
			        // This blocks until the installer exits, so DownloadingUpdate stays set for
			        // the whole installation.
			        theProc.WaitForExit();
					DBG.INFO ("ElneRel::InstallUpdate() - The latest update has been successfully installed");
	            }
			}
			catch(Exception e) {
			    DBG.ERROR("### ElneRel::InstallUpdate() - " + e.ToString());
			}
			finally {
			    // Reset registry
			    mRegistry.DeleteValue("DownloadingUpdate");				
			    DBG.INFO("ElneRel::InstallUpdate() - Deleted DownloadingUpdate from " + mRegistry.RegistryBase);				
			}
		}		

		/// <summary>
		/// Returns true only while the stored reminder time lies less than UpdateTimerMSecs in the
		/// past. With 604,800,000 ms (seven days), a time stored two days ago gives about
		/// 172,800,000 ms and skips the check. A time nine days ago, or one in the future (negative
		/// difference), clears the value and returns false.
		/// </summary>
		bool CheckIfRemindLater ()
		{
			string reminderTimeStr      = Convert.ToString(mRegistry.GetValue("UpdateReminderTime", null));
			if (string.IsNullOrEmpty(reminderTimeStr))
				return false;
				
		    // The invariant culture matches the invariant "G" format DoRemindLater writes. A
		    // malformed value throws into CheckForUpdates' outer catch, which ends that check.
		    DateTime reminderTime  = System.DateTime.Parse(reminderTimeStr, System.Globalization.CultureInfo.InvariantCulture);
			DateTime now           = System.DateTime.Now;
			TimeSpan tsSpanMSecs   = now - reminderTime;
						
		    int tsMSecs            = (int) tsSpanMSecs.TotalMilliseconds;
            // The last argument, seven days in milliseconds, is passed as the default.
            int reminderTimer      = ConfigManager.Instance.GetSettingInt (ConfigManager.ConfigFile.CDAF_INI, "Behavior", "UpdateTimerMSecs", 	7 * 24 * 60 * 60 * 1000);

			if ((tsMSecs > 0) && (tsMSecs < reminderTimer))
			{
				DBG.INFO("ElneRel::CheckIfRemindLater() - wait time (msecs) = " + tsMSecs + ", reminder timer (msecs) = " + reminderTimer);
				DBG.INFO("ElneRel::CheckIfRemindLater() - Not yet time to remind user of software update");
				return true;
			}
			
			// An expired or future timestamp is removed so later runs check normally.
			mRegistry.DeleteValue("UpdateReminderTime");
			
			DBG.INFO("ElneRel::CheckIfRemindLater() - wait time (msecs) = " + tsMSecs + ", reminder timer (msecs) = " + reminderTimer);
			DBG.INFO("ElneRel::CheckIfRemindLater() - Time to remind user of software update");				
			return false;
		}
		
		void DoRemindLater ()
		{
			mRegistry.SetValue("UpdateReminderTime", System.DateTime.Now.ToString("G", System.Globalization.CultureInfo.InvariantCulture));
			
			int reminderTimer        = ConfigManager.Instance.GetSettingInt (ConfigManager.ConfigFile.CDAF_INI, "Behavior", "UpdateTimerMSecs", 	7 * 24 * 60 * 60 * 1000);
			// Zero is replaced because Change with a due time of 0 fires immediately.
			if (reminderTimer == 0)
			    reminderTimer        = 7 * 24 * 60 * 60 * 1000;
			
            // An Infinite period makes this a single firing.
            mUpdateTimer.Change(reminderTimer, Timeout.Infinite);
			DBG.INFO("ElneRel::DoRemindnLater() - Set Update Remind Later timer (msecs) from now = " + reminderTimer);			
		}
		
		
    	/// <summary>
    	/// Runs on a thread-pool thread when the reminder fires. It disarms the timer, then reruns
    	/// the full check, which either postpones again by rearming it or installs and exits.
    	/// </summary>
    	private void DoUpdateReminder (Object s)
    	{
			try {
				mUpdateTimer.Change (Timeout.Infinite, Timeout.Infinite);
				DBG.INFO("ElneRel::DoUpdateReminder() - Cancelled update timer");				
				DBG.INFO("ElneRel::DoUpdateReminder() - Time to check for updates");
				
				CheckForUpdates();
			}
			catch(Exception e) {
			    DBG.INFO("ElneRel::DoUpdateReminder() - " + e.ToString());				
			}
		}
		


		/// <summary>
		/// Exit can run both from CheckForUpdates and from the finalizer; the null checks skip
		/// disposal on later calls.
		/// </summary>
		void Exit ()
		{
			if (mUpdateTimer != null){
				mUpdateTimer.Dispose ();
				mUpdateTimer = null;
			}
			
			if (mUpdateTimerCallback != null)
				mUpdateTimerCallback = null;

            DBG.INFO("ElneRel::Exit() - Exiting application");
			// When Exit runs before the message loop starts, Main sees DoExit and skips
			// Application.Run.
			DoExit = true;
		    Application.Exit();

		}
		
		#endregion  // Check for updates and remind

		#endregion
	}

}
