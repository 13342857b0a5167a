using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Collections;
using System.Reflection;
using System.Threading;
using System.Resources;
using System.Globalization;
using System.Configuration;
using System.IO;
using XMLSettings;
using Galvilix.BMU;
using Galvilix.BMU.BusinessLogic;
using Galvilix.EvriMex;
using Galvilix.EvriMex.UI;
using Galvilix.EvriMex.Providers;
using Galvilix.EvriMex.DataAccess;
using Galvilix.Utility;

namespace Galvilix.BMU.Configuration
{
	[System.Security.Permissions.PermissionSet(System.Security.Permissions.SecurityAction.LinkDemand, Name = "FullTrust"),
	System.Security.Permissions.PermissionSet(System.Security.Permissions.SecurityAction.InheritanceDemand, Name = "FullTrust")]
	public class ReattachRestoreConfirm : Microsoft.Windows.Forms.Navigation.Page
	{
		// ResourceManager for the form strings
		private System.Resources.ResourceManager resourcesFormStrings = new System.Resources.ResourceManager("Galvilix.BMU.FormStrings", Assembly.GetExecutingAssembly());

		// Culture variable set to culture specified in appsettings file
		CultureInfo ci = new CultureInfo(System.Configuration.ConfigurationManager.AppSettings["CurrentUICulture"]);

		// variable for holding company name
		private string mCompanyName;

		// variable for holding product name
		private string mProductName;

		// variable for holding tech support info
		private string mTechSupportInfo;

		// variable for holding plan name
		private string mPlanName;

		// variable for holding original prompt
		private string mOriginalLabel = string.Empty;

		// progress callback 
		private IProgressCallback progressCallback;

		// progress bar
		private ProgressWindow progressWnd = null;

		// flag to indicate if commit is successful
		private bool bCommitSuccess = false;

		// flag to indicate if user cancelled
		private bool bUserCancelled = false;

		// flag to indicate if we need to abort procedure
		private bool bAbortProc = false;

		private DevComponents.DotNetBar.PanelEx panelEx1;
    private System.Windows.Forms.RadioButton mDoReactivateOnlyRadioButton;
    private System.Windows.Forms.RadioButton mDoRestoreAndReactivateRadioButton;
    private DevComponents.DotNetBar.PanelEx panelEx2;
		private System.Windows.Forms.Label mPromptLabel;
		private System.Windows.Forms.Label mDescLabel;
		private System.Windows.Forms.Label label2;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		// variable for holding provider container control
		private ProviderConfigPanelContainer mProviderConfigPanelContainer;

		////////////////////////////
		//                        //
		// Restore Variables      //
		//                        //
		////////////////////////////
		private RestoreItem[] mRestoreItems = null;		// file/directory to be restored
		private string mBackupDestPath = string.Empty;		// backup path
		private string mLastRestoreToText = string.Empty;	// last path to be restored to
		private string mRestorePath = string.Empty;         // path location where restored files are to be placed
		private RestoreCommand mRestoreCommand = null;		// restore command
		private RestoreProgress mRestoreProgress = null;	// restore progress dialog
		private Hashtable mRuleConfig = null;               // config params
		private ArrayList mRestoreErrors = new ArrayList();	// restore errors
		private ArrayList mRestoreMsg = new ArrayList();	// restore warning/info messages
		private int mRestoreCount = 0;						// number of files restored
		private IFileStore2 mStore = null;                  // filestore

		public ReattachRestoreConfirm()
		{
			// set the culture for this thread
			Thread.CurrentThread.CurrentUICulture = ci;

			// initialize components
			InitializeComponent();

			// do branding
			DoBranding();

			// page initializations
			mDescription = string.Empty;
			mTitle = resourcesFormStrings.GetString("RestoreAndReactivate.Text").ToUpper();
			// Keep the unformatted label text as a template. Each page entry formats from this
			// copy, so the plan name is substituted again rather than into text that was already
			// formatted.
			mOriginalLabel = label2.Text;
			mIsLastPage = false;
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			// if already disposed, return
			if(this.IsDisposed)
				return;

			try
			{
				if(disposing)
				{
					if(components != null)
						components.Dispose();
				}
			}
			finally
			{
				try
				{
					// An exception from the base Dispose is logged and not rethrown.
					base.Dispose(disposing);
				}
				catch(Exception e)
				{
					DBG.ERROR(e.ToString());
				}
			}
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ReattachRestoreConfirm));
			this.label2 = new System.Windows.Forms.Label();
			this.panelEx1 = new DevComponents.DotNetBar.PanelEx();
			this.panelEx2 = new DevComponents.DotNetBar.PanelEx();
			this.mDescLabel = new System.Windows.Forms.Label();
			this.mPromptLabel = new System.Windows.Forms.Label();
			this.mDoReactivateOnlyRadioButton = new System.Windows.Forms.RadioButton();
			this.mDoRestoreAndReactivateRadioButton = new System.Windows.Forms.RadioButton();
			this.panelEx2.SuspendLayout();
			this.SuspendLayout();
			// 
			// label2
			// 
			this.label2.BackColor = System.Drawing.Color.Transparent;
			resources.ApplyResources(this.label2, "label2");
			this.label2.ForeColor = System.Drawing.Color.Black;
			this.label2.Name = "label2";
			// 
			// panelEx1
			// 
			resources.ApplyResources(this.panelEx1, "panelEx1");
			this.panelEx1.Name = "panelEx1";
			this.panelEx1.Style.Alignment = System.Drawing.StringAlignment.Center;
			this.panelEx1.Style.BackColor1.Alpha = 200;
			this.panelEx1.Style.BackColor1.Color = System.Drawing.Color.Transparent;
			this.panelEx1.Style.BackColor2.Alpha = 200;
			this.panelEx1.Style.BackColor2.Color = System.Drawing.Color.Transparent;
			this.panelEx1.Style.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("panelEx1.Style.BackgroundImage")));
			this.panelEx1.Style.BorderColor.ColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.PanelBorder;
			this.panelEx1.Style.CornerType = DevComponents.DotNetBar.eCornerType.Square;
			this.panelEx1.Style.ForeColor.ColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.PanelText;
			this.panelEx1.Style.GradientAngle = 90;
			// 
			// panelEx2
			// 
			this.panelEx2.CanvasColor = System.Drawing.SystemColors.Control;
			this.panelEx2.Controls.Add(this.mDescLabel);
			this.panelEx2.Controls.Add(this.mPromptLabel);
			this.panelEx2.Controls.Add(this.mDoReactivateOnlyRadioButton);
			this.panelEx2.Controls.Add(this.mDoRestoreAndReactivateRadioButton);
			this.panelEx2.Controls.Add(this.label2);
			resources.ApplyResources(this.panelEx2, "panelEx2");
			this.panelEx2.Name = "panelEx2";
			this.panelEx2.Style.Alignment = System.Drawing.StringAlignment.Center;
			this.panelEx2.Style.BackColor1.Color = System.Drawing.Color.White;
			this.panelEx2.Style.BackColor2.Color = System.Drawing.Color.White;
			this.panelEx2.Style.BorderColor.ColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.PanelBorder;
			this.panelEx2.Style.CornerType = DevComponents.DotNetBar.eCornerType.Square;
			this.panelEx2.Style.ForeColor.ColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.PanelText;
			this.panelEx2.Style.GradientAngle = 90;
			// 
			// mDescLabel
			// 
			this.mDescLabel.BackColor = System.Drawing.Color.Transparent;
			resources.ApplyResources(this.mDescLabel, "mDescLabel");
			this.mDescLabel.ForeColor = System.Drawing.Color.Black;
			this.mDescLabel.Name = "mDescLabel";
			// 
			// mPromptLabel
			// 
			this.mPromptLabel.BackColor = System.Drawing.Color.Transparent;
			resources.ApplyResources(this.mPromptLabel, "mPromptLabel");
			this.mPromptLabel.ForeColor = System.Drawing.Color.Black;
			this.mPromptLabel.Name = "mPromptLabel";
			// 
			// mDoReactivateOnlyRadioButton
			// 
			resources.ApplyResources(this.mDoReactivateOnlyRadioButton, "mDoReactivateOnlyRadioButton");
			this.mDoReactivateOnlyRadioButton.Name = "mDoReactivateOnlyRadioButton";
			this.mDoReactivateOnlyRadioButton.TabStop = true;
			this.mDoReactivateOnlyRadioButton.UseVisualStyleBackColor = true;
			this.mDoReactivateOnlyRadioButton.Click += new System.EventHandler(this.mDoReactivateOnlyRadioButton_Click);
			this.mDoReactivateOnlyRadioButton.CheckedChanged += new System.EventHandler(this.mDoReactivateOnlyRadioButton_CheckedChanged);
			// 
			// mDoRestoreAndReactivateRadioButton
			// 
			resources.ApplyResources(this.mDoRestoreAndReactivateRadioButton, "mDoRestoreAndReactivateRadioButton");
			this.mDoRestoreAndReactivateRadioButton.Checked = true;
			this.mDoRestoreAndReactivateRadioButton.Name = "mDoRestoreAndReactivateRadioButton";
			this.mDoRestoreAndReactivateRadioButton.TabStop = true;
			this.mDoRestoreAndReactivateRadioButton.UseVisualStyleBackColor = true;
			this.mDoRestoreAndReactivateRadioButton.Click += new System.EventHandler(this.mDoRestoreAndReactivateRadioButton_Click);
			this.mDoRestoreAndReactivateRadioButton.CheckedChanged += new System.EventHandler(this.mDoRestoreAndReactivateRadioButton_CheckedChanged);
			// 
			// ReattachRestoreConfirm
			// 
			this.BackColor = System.Drawing.Color.WhiteSmoke;
			this.Controls.Add(this.panelEx2);
			this.Controls.Add(this.panelEx1);
			this.Name = "ReattachRestoreConfirm";
			this.ScrollBars = System.Windows.Forms.ScrollBars.None;
			resources.ApplyResources(this, "$this");
			this.PageEnter += new Microsoft.Windows.Forms.Navigation.PageEventHandler(this.ReattachRestoreConfirm_PageEnter);
			this.panelEx2.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		#region Private helper functions
		//
		// Branding
		//
		private void DoBranding()
		{
			// set branding
			Branding branding = Branding.Instance;
			branding.SetFont(this);
			branding.SetWindowBackground(this);
			branding.SetPanelImage(panelEx1);
			mCompanyName = branding.GetName(Branding.NameType.CompanyName);
			mProductName = branding.GetName(Branding.NameType.ProductName);
			mTechSupportInfo = branding.GetName(Branding.URLType.ContactTechSupport);
		}

		//
		// Handler for page entering
		//
		private void ReattachRestoreConfirm_PageEnter(object sender, Microsoft.Windows.Forms.Navigation.PageEventArgs e)
		{
			ConfigWizard wizard = this.ParentForm as ConfigWizard;

			// set the step number
			wizard.SetStepNumber(2);

			// get input params from rule config
			mRuleConfig = (Hashtable)Frame.Tag;

			// get plan name
			if(mRuleConfig.ContainsKey("provider_instance_name") == true)
			{
				mPlanName = mRuleConfig["provider_instance_name"].ToString();
				// The label text is a format string whose {0} takes the plan name.
				label2.Text = string.Format(mOriginalLabel, mPlanName);
			}

			// get reference to config form
			mProviderConfigPanelContainer = (ProviderConfigPanelContainer)mRuleConfig["config_panel_container"];

			// clear session variables
			Clear();

			////////////
			// Get config settings
			///////////
			XMLSettings.Settings settings = (XMLSettings.Settings)mRuleConfig["provider_instance_settings"];
			// An empty dest setting yields an empty source path.
			mBackupDestPath = settings.GetSettingStr("ProviderSettings", "dest", string.Empty);
		}

		//
		// Handler for next page logic
		// If user wishes to restore and reactivate, then do the restore first and wait until is' done
		// Else just reactivate
		//
		public override bool GoNextPage()
		{
			// Navigating on a disposed page throws instead of touching freed controls.
			if(this.IsDisposed)
				throw new ObjectDisposedException("Object Disposed");

			// set the culture for this thread
			Thread.CurrentThread.CurrentUICulture = ci;

			// get input params from rule config
			mRuleConfig = (Hashtable)Frame.Tag;

			// left blank for restore to original location
			mRestorePath = string.Empty;

			// if user wants to restore and reactivate
			if(mDoRestoreAndReactivateRadioButton.Checked == true)
			{
                // set cursor to default
                Cursor.Current = Cursors.Default;

				// bAbortProc is reset before the worker starts, because the worker only ever sets
				// it to true.
				bAbortProc = false;

				// create popup progress window - unknown max
				progressWnd = new ProgressWindow(Branding.NameType.ProductName);
        		
				// queue user work item to get the items to restore
				ThreadPool.QueueUserWorkItem(new WaitCallback(DoGetRestoreItemsProc), progressWnd);

				// cursor set to default upon dialog close in DoGetRestoreItemsProc()
				DialogResult dlgResult = progressWnd.ShowDialog(this);

				// add files to be restored into the config
				mRuleConfig["restore_items"] = mRestoreItems;

				// Stop here if the worker set bAbortProc or the user pressed cancel on the
				// progress window. restore_items has already been written to the config even in
				// this case, possibly as null.
				if((bAbortProc == true) || (progressWnd.CancelSelected == true))
				{
					// abort thread
					if(mRestoreCommand != null)
						mRestoreCommand.Cancel();
					return false;
				}

				// re-init user cancelled flag
				bUserCancelled = false;

				// clear errors/messages from previous restore
				mRestoreErrors.Clear();
				mRestoreMsg.Clear();

				// clear restore count
				mRestoreCount = 0;

				// do restore
				if(mRestoreItems != null && mRestoreItems.Length > 0)
					DoRestore();

				// add result into the config hash
				mRuleConfig["user_cancelled"] = bUserCancelled;
				mRuleConfig["restore_errors"] = mRestoreErrors;
				mRuleConfig["restore_msg"] = mRestoreMsg;
				mRuleConfig["restore_count"] = mRestoreCount;

				// A cancelled restore still moves to RestoreComplete but skips reactivation.
				if(bUserCancelled == true)
				{
					// goto restore complete page
					Go(typeof(RestoreComplete));
				}
				else
				{
					// reactivate job
					DoReactivate();

					// goto restore complete page
					Go(typeof(RestoreComplete));
				}
			}
			else
			{
				// reactivate job
				DoReactivate();
			}
        
			// return true so not to stay on same page
			return true;
		}
		#endregion

    private void mDoRestoreAndReactivateRadioButton_CheckedChanged(object sender, EventArgs e)
    {
      // Both Click and CheckedChanged apply the same state. Restore-and-reactivate shows Next and
      // is not the last page.
      ConfigWizard wizard = this.ParentForm as ConfigWizard;
      wizard.SetButton2Text(resourcesFormStrings.GetString("Next.Text"));
      this.IsLastPage = false;
    }

    private void mDoRestoreAndReactivateRadioButton_Click(object sender, EventArgs e)
    {
      ConfigWizard wizard = this.ParentForm as ConfigWizard;
      wizard.SetButton2Text(resourcesFormStrings.GetString("Next.Text"));
      this.IsLastPage = false;
    }

    private void mDoReactivateOnlyRadioButton_CheckedChanged(object sender, EventArgs e)
    {
      // Reactivate-only shows Done and makes this the last page.
      ConfigWizard wizard = this.ParentForm as ConfigWizard;
      wizard.SetButton2Text(resourcesFormStrings.GetString("Done.Text"));
      this.IsLastPage = true;
    }

    private void mDoReactivateOnlyRadioButton_Click(object sender, EventArgs e)
    {
      ConfigWizard wizard = this.ParentForm as ConfigWizard;
      wizard.SetButton2Text(resourcesFormStrings.GetString("Done.Text"));
      this.IsLastPage = true;
    }

		#region Private helper functions for doing restore
		//
		// Do restore
		//
		private bool DoRestore()
		{
			DBG.INFO("ReattachRestoreConfirm::DoRestore() - Restore from = " + mBackupDestPath);
			DBG.INFO("ReattachRestoreConfirm::DoRestore() - Restore destination = Original Location");
			DBG.INFO("ReattachRestoreConfirm::DoRestore() - Number of files to restore = " + mRestoreItems.Length);

			// create restore command
			bUserCancelled = false;
			mRestoreCommand = new RestoreCommand(mRestoreItems, mStore);
			// RestoreInactive stays true while the restore runs. Notify sets it back to false on
			// Done or Cancel.
			mRestoreCommand.RestoreInactive = true;
			mRestoreCommand.Notify += new ProgressEventHandler(mRestoreCommand_Notify);
			mRestoreProgress = new RestoreProgress(mRestoreCommand);

			// launch restore command
			mRestoreCommand.Run();

			// show dialog
			if(mRestoreProgress.ShowDialog() == DialogResult.Cancel)
			{
				// Cancel counts as a user cancel only when the dialog reports it. Notify's Cancel
				// event also sets the flag.
				if(mRestoreProgress.GetUserCancel() == true)
				{
					// user cancelled restore
					bUserCancelled = true;
					DBG.INFO("ReattachRestoreConfirm::DoRestore() - User cancelled restore for plan " + mPlanName);
				}
			}

			return true;
		}

		//
		// restore command callback
		//
		private void mRestoreCommand_Notify(object sender, ProgressEventArgs args)
		{
			RestoreCommand restoreCmd = sender as RestoreCommand;

			switch(args.Type)
			{
				case ProgressEventArgs.EventType.Done:
					restoreCmd.RestoreInactive = false;
					// Invoke runs the dialog's Done on this page's thread, since Notify may be
					// raised from the restore's own thread.
					this.Invoke(new MethodInvoker(mRestoreProgress.Done));
					DBG.INFO("ReattachRestoreConfirm::mRestoreCommand_Notify() - Restore done");
					break;
				case ProgressEventArgs.EventType.Cancel:
					restoreCmd.RestoreInactive = false;
					this.Invoke(new MethodInvoker(mRestoreProgress.Cancel));
					bUserCancelled = true;
					DBG.INFO("ReattachRestoreConfirm::mRestoreCommand_Notify() - Restore cancelled");
					break;
				case ProgressEventArgs.EventType.Error:
					// The event args themselves are kept, and GoNextPage passes the list on as
					// restore_errors.
					mRestoreErrors.Add(args);
					DBG.WARNING("*** ReattachRestoreConfirm::mRestoreCommand_Notify() - Restore error = " + args.Message);
					break;
				case ProgressEventArgs.EventType.Message:
					mRestoreMsg.Add(args);
					DBG.INFO("ReattachRestoreConfirm::mRestoreCommand_Notify() - Restore message = " + args.Message);
					break;
				case ProgressEventArgs.EventType.Restore:
					// increment handled file count
					mRestoreCount++;
					break;
			}
		}

		//
		// Do reactivation thru provider config panel's committing function
		//
		private bool DoReactivate()
		{
			try
			{
				DBG.INFO("ReattachRestoreConfirm::DoReactivate() - Reactivating plan " + mPlanName);

				// create popup progress window - unknown max
				progressWnd = new ProgressWindow(Branding.NameType.ProductName);
        		
				// queue user work item to commit the configuration
				ThreadPool.QueueUserWorkItem(new WaitCallback(DoCommitProc), progressWnd);

				// cursor set to default upon dialog close in DoCommitProc()
				DialogResult dlgResult = progressWnd.ShowDialog(mProviderConfigPanelContainer);

				// fixed wait before closing the progress window
				Thread.Sleep(1000);
				progressWnd.Close();

				// force cursor to default
				Cursor.Current = Cursors.Default;

				// check if user cancelled restore
				if(bUserCancelled == true)
				{
					DBG.INFO("ReattachRestoreConfirm::DoReactivate() - User cancelled reactivation for plan " + mPlanName);
					return false;
				}

				// check if commit was successful
				if(bCommitSuccess == false)
				{
					MessageBox.Show(this, 
               string.Format(resourcesFormStrings.GetString("MessageBoxSettingError.Text"),
               mCompanyName, mTechSupportInfo), resourcesFormStrings.GetString("MessageBoxSettingErrorCaption.Text"),
					MessageBoxButtons.OK, MessageBoxIcon.Error);
              return false;
				}
			}
			catch(Exception e)
			{
				MessageBox.Show(this, 
               string.Format(resourcesFormStrings.GetString("MessageBoxSettingError.Text"),
               mCompanyName, mTechSupportInfo), resourcesFormStrings.GetString("MessageBoxSettingErrorCaption.Text"),
					MessageBoxButtons.OK, MessageBoxIcon.Error);
				DBG.ERROR("### ReattachRestoreConfirm::DoReactivate() - " + e.ToString());
				return false;
			}

			DBG.INFO("ReattachRestoreConfirm::DoReactivate() - Config:");
			// The Password value is masked in the log. Every other value is written with ToString.
			foreach(string str in mRuleConfig.Keys)
            		{
				if(str != null)
					DBG.INFO("ReattachRestoreConfirm::DoReactivate() - " + str + " = " + (str == "Password" ? "********" : Convert.ToString(mRuleConfig[str])));
			}

			// delegate a callback
			ConfigWizard wizard = this.ParentForm as ConfigWizard;
			// The wizard's reactivate delegate is called only after a successful, uncancelled
			// commit.
			wizard.mDoReactivateDelegate(mRuleConfig);
			return true;
		}

		//
		// Do commit proc with ProgressWindow
		//
		private void DoCommitProc(object status)
		{
			try
			{
				// set the culture for this thread
				Thread.CurrentThread.CurrentUICulture = ci;	
				
				// progress callback
				progressCallback = status as IProgressCallback;

				// Progress moves 0, 25, 75, 100 around the single commit call.
				progressCallback.Begin(0, 100);
				progressCallback.SetRange(0, 100);
				progressCallback.SetText(resourcesFormStrings.GetString("Committing.Text"));

				// show watch cursor/default cursor
				Cursor.Current = Cursors.WaitCursor;

				// The config is read again from Frame.Tag on this worker thread.
				mRuleConfig = (Hashtable)Frame.Tag;

				progressCallback.StepTo(25);

				XMLSettings.Settings settings = (XMLSettings.Settings)mRuleConfig["provider_instance_settings"];

				// do commit - always reactivate
				bCommitSuccess = mProviderConfigPanelContainer.CommitConfiguration(settings, (RuleTask)mRuleConfig["task"]);

				// check if we need to abort
				if(progressCallback.IsAborting == true)
				{
					bUserCancelled = true;
					return;
				}
				progressCallback.StepTo(75);
			}
			catch(Exception e)
			{
				DBG.ERROR("### ReattachRestoreConfirm::DoCommitProc() - " + e.ToString());
				// Any exception from the commit is logged and treated as a failed commit.
				bCommitSuccess = false;
			}
			finally
			{
				// force default cursor
				Cursor.Current = Cursors.Default;
				
				// The finally block ends the progress even after an exception or abort. The null
				// check covers an exception thrown before the callback was assigned.
				if(progressCallback != null)
				{
					progressCallback.StepTo(100);
					progressCallback.End();
				}
			}
		}

		//
		// helper function to clear session variables
		//
		private void Clear()
		{
			// This runs on every page entry, so errors, counts and flags from an earlier visit
			// don't carry over.
			mRestoreErrors.Clear();
			mRestoreMsg.Clear();
			mRestoreItems = null;
			mRestoreCount = 0;
			bAbortProc = false;
			bUserCancelled = false;
			bCommitSuccess = false;
		}

		//
		// get restore items on a seperate thread
		// show progress window during get file info
		//
		private void DoGetRestoreItemsProc(object status)
		{
			DBG.INFO("ReattachRestoreConfirm::DoGetRestoreItemsProc() - Restoring files from plan " + mPlanName);

			// set the culture for this thread
			Thread.CurrentThread.CurrentUICulture = ci;	
				
			// progress callback
			progressCallback = status as IProgressCallback;

			// Progress moves 10, 25, 50, 75, 100 between the store setup, enumeration, instance
			// lookup and item building steps. Each IsAborting check sets bAbortProc and returns
			// without calling End.
			progressCallback.Begin(0, 100);
			progressCallback.SetRange(0, 100);
			progressCallback.SetText(resourcesFormStrings.GetString("GettingFileInfo.Text"));

			// show watch cursor
			Cursor.Current = Cursors.WaitCursor;

			// --- Configure store ---
			mRestoreItems = null;
			this.mStore = null;

			// get provider type
			string sProvType = (string)mRuleConfig["provider_type"];
			// sDest may be replaced by the FTP BaseDir above, and it is the path later enumerated
			// for backup files.
			string sDest = mBackupDestPath;
			string sUserdir = (string)mRuleConfig["provider_instance_name"];
			string sBackupPlanId = (string)mRuleConfig["provider_instance_id"];

			// A provider type not listed here leaves mStore null. No restore items are built,
			// mRestoreItems stays null, and GoNextPage skips DoRestore but still reactivates.
			switch(sProvType)
			{
				case "11BD00D1-D0E2-48AD-99BF-D4485265F917":		// FTP
				case "5E7BCDFC-7FBA-4F4D-8D92-E8D332C4C40C":		// Secure FTP
					FTPConfigurations ftpConfig = (FTPConfigurations)mRuleConfig["FTPConfig"];
					// For FTP the stored BaseDir and UserDir win over the plan's dest and name.
					// When either is empty, it is filled from the plan values, which writes back
					// into the FTPConfigurations object held in the config.
					if((ftpConfig.BaseDir == null) || (ftpConfig.BaseDir == System.String.Empty))
					{
						ftpConfig.BaseDir = sDest;
					}
					else
					{
						sDest = ftpConfig.BaseDir;
					}
							
					if((ftpConfig.UserDir == null) || (ftpConfig.UserDir == System.String.Empty))
					{
						ftpConfig.UserDir = sUserdir;
					}
					else
					{
						sUserdir = ftpConfig.UserDir;
					}
							
					// create ftp store
					this.mStore = new FTPFileStore2(ftpConfig, sBackupPlanId);
					break;
				case "52D09E46-4370-4106-87AC-5025ACFF808F":		// Hard drive
				case "182D5E33-0D92-48A2-85B4-F1AF3F757E3A":		// iPod
				case "2F91BF94-F772-4308-B1D7-5ACA820543F8":		// USB drive
				case "9503B986-45CE-4133-82A3-066E9203AFEC":		// Network share
					// create fs store
					this.mStore = new FSFileStore2(sDest, sUserdir, sBackupPlanId);
					break;
			}

			// stop if user abort
			if(progressCallback.IsAborting == true)
			{
				bAbortProc = true;
				return;
			}

			progressCallback.StepTo(10);

			string password = string.Empty;
			if(mRuleConfig.Contains("Password"))
			{
				password = (string)mRuleConfig["Password"];
			}

			if(this.mStore != null)
			{
				// set decryption key for restored files
				if(mRuleConfig.ContainsKey("Password") && password != string.Empty)
				{
					this.mStore.GetEncryptionKey(password);
				}

				// stop if user abort
				if(progressCallback.IsAborting == true)
				{
					bAbortProc = true;
					return;
				}

				progressCallback.StepTo(25);

				// For FTP provider, 
				// ensure we're connected first and that this plan id has backup file store already
				try
				{
				if(this.mStore as FTPFileStore2 != null)
				{
					// The FTP store is connected with its owner token and the password before the
					// plan folder is checked.
					string owner_token = this.mStore.GetOwnerToken();
					this.mStore.Connect(owner_token, password);
				}

				// if plan id not found, then exception will be thrown
				this.mStore.CheckDCMFolder(sBackupPlanId);

				// get all files from the storage dest
				string[] sFiles = GetAllBackupFiles(this.mStore, sDest);

				// stop if user abort
				if(progressCallback.IsAborting == true)
				{
					bAbortProc = true;
					return;
				}

				progressCallback.StepTo(50);

				// get latest file instance of all files on the server 
				StoreFileInstance[] instances = GetLatestInstanceForFiles(this.mStore, sFiles);

				// stop if user abort
				if(progressCallback.IsAborting == true)
				{
					bAbortProc = true;
					return;
				}

				progressCallback.StepTo(75);

				// get restore items
				mRestoreItems = GetRestoreItems(this.mStore, mRestorePath, instances);
				}
				catch(Exception e)
				{
					DBG.ERROR("### ReattachRestoreConfirm::DoGetRestoreItemsProc() - " + e.ToString());
					mRestoreItems = null;
					bAbortProc = true;
				}
			}

			// force cursor to default
			Cursor.Current = Cursors.Default;
				
			if(progressCallback != null)
			{
				progressCallback.StepTo(100);
				progressCallback.End();
			}
		}

		//
		// Get all backup files at the given path
		//
		private string[] GetAllBackupFiles(IFileStore2 store, string path)
		{
			DBG.INFO("ReattachRestoreConfirm::GetAllBackupFiles() - Getting backup file info for plan " + mPlanName + " at " + path);
			return store.EnumAllFiles(path);
		}

		//
		// get latest instance for each of the files
		//
		private StoreFileInstance[] GetLatestInstanceForFiles(IFileStore2 store, string[] sFiles)
		{
			DBG.INFO("ReattachRestoreConfirm::GetLatestInstanceForFiles() - Getting latest file instance for " + sFiles.Length + " files for plan " + mPlanName);

			ArrayList arrList = new ArrayList();

			foreach(string file in sFiles)
			{
				// get the latest instance of this file on the server
                FileInstance file_instance = new FileInstance(file);
                StoreFileInstance instance = store.GetLatestInstanceInfo(file_instance);
				// A file with no latest instance is dropped, so the result can be shorter than
				// sFiles.
				if(instance != null)
				{
					// add to the list
					arrList.Add(instance);
				}
			}
			// The order of sFiles is kept for the instances that were found.
			return (StoreFileInstance[])arrList.ToArray(typeof(StoreFileInstance));
		}

		//
		// Get restore items for restore command
		//
		private RestoreItem[] GetRestoreItems(IFileStore2 store, string restorePath, StoreFileInstance[] instances)
		{
			ArrayList arrList = new ArrayList();

            foreach (StoreFileInstance instance in instances)
			{
                RestoreItem restoreItem = new RestoreItem(store, restorePath, (FileInstance)instance);
				
				// if restore path sent in was nothing, means user wants to restore to orginal location
				if(restorePath == string.Empty)
				{
					// use backup file names
					restoreItem.Path = ((FileInstance)instance).Name;
				}
				else
				{
					// append new root path to server/local path
                    // as the local machine may not be able to handle the characters we altered for the server, remove them
					restoreItem.Path = Path.Combine(restorePath, ((FileInstance)instance).Name.Replace(":", "_"));
				}

				arrList.Add(restoreItem);
			}

			// log number of files to restore
			DBG.INFO("ReattachRestoreConfirm::GetRestoreItems() - " + arrList.Count + " files to restore for plan " + mPlanName);
			return (RestoreItem[])arrList.ToArray(typeof(RestoreItem));
		}
		#endregion
	}
}
