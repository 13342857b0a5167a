/*
 * Implements the configuration panel for an online backup provider. It shows the account's sign-in
 * state, the encryption option and the version-retention option, and moves a rule's settings
 * between a Settings file and these controls. The host calls Initialize first: it may run the
 * login wizard, stores the task and the initial settings, and loads the saved values through
 * DisplaySettings. ValidateSettings then checks the version count and makes sure the user is
 * signed in. For create, switch and apply-name tasks it also lets the user pick an existing online
 * job and writes the chosen name and rules back into the rule configuration hash table.
 * SerializeSettings and CommitConfiguration then save and commit the result, and mJobName is the
 * state that links validation, serialization, commit and password checks.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Resources;
using System.Text;

using Galvilix.Utility;
using Galvilix.EvriMex;
using Galvilix.EvriMex.Providers;
using Galvilix.EvriMex.UI;
using Galvilix.EvriMex.Utility;
using Galvilix.EvriMex.DataAccess;
using Galvilix.BMU.Login;
using XMLSettings;

namespace Gartelix.Server.Providers
{
	/// <summary>
	/// A WinForms panel hosted by the provider configuration UI. Its IProviderConfigPanel methods
	/// are called in the order Initialize, ValidateSettings, SerializeSettings, then
	/// CommitConfiguration, and each later step reads fields filled in by the earlier ones.
	/// </summary>
	public class BackupOnlineProviderConfigPanel : ProviderConfigPanelForms, IProviderConfigPanel
    {
        #region Private Members
        /// <summary>
        /// The window used as the owner of message boxes. Initialize sets it to this panel, and
        /// ValidateSettings replaces it with the form of the progress window when the registry
        /// names one.
        /// </summary>
        private Control mWndOwner;
        /// <summary>
        /// The settings passed to Initialize, which may be null. DisplaySettings reads the saved
        /// values from it, and SerializeSettings copies its file as the base for the new settings.
        /// </summary>
        private Settings mInitialSettings;
        /// <summary>
        /// Set by Initialize, then overwritten in ValidateSettings from ruleConfig["task"], so
        /// later checks follow the task of the rule being validated.
        /// </summary>
        private RuleTask mTask;

        /// <summary>
        /// Looks up localized message strings by key. This is separate from the
        /// ComponentResourceManager that InitializeComponent and FixAccountInfo use to apply
        /// designer resources to controls.
        /// </summary>
        private ResourceManager resources = new ResourceManager("Gartelix.Server.Providers.FormStrings", System.Reflection.Assembly.GetExecutingAssembly());
        /// <summary>
        /// The culture built from the branding language. It is assigned as the thread's UI culture
        /// before resources are read, so lookups return text for that language.
        /// </summary>
        private System.Globalization.CultureInfo ci = new System.Globalization.CultureInfo(Branding.Instance.Language, false);
        /// <summary>
        /// Filled by DoBranding from the branding product name and used as a format argument in the
        /// encryption note and the ownership warning.
        /// </summary>
        private string mProductName = string.Empty;
        /// <summary>
        /// Empty until DoBranding sets it, so any text formatted with it must be built after
        /// DoBranding has run.
        /// </summary>
        private string mAbbrCompanyName = string.Empty;
        #endregion

        #region Job Members
        // Attributes
        private string mJobName = string.Empty;
        #endregion

        #region Designer Variables
        private System.Windows.Forms.Label mOptionalLabel;
        private System.Windows.Forms.GroupBox mIntroductoryOfferGroupBox;
        private System.Windows.Forms.LinkLabel mSignUpLinkLabel;
        private System.Windows.Forms.GroupBox mAccountInfoGroupBox;
        private System.Windows.Forms.Label mUserNameLabel;
        private System.Windows.Forms.LinkLabel mCurrentlySignedInLinkLabel;
        /// <summary>
        /// Holds the encryption and version-count options. HideOptionsPanel hides it for restore,
        /// unassign and apply-name tasks.
        /// </summary>
        private DevComponents.DotNetBar.PanelEx mOptionsPanel;
        private System.Windows.Forms.Label mEncryptionNote;
        private System.Windows.Forms.CheckBox mEncryptionCheckBox;
        private System.Windows.Forms.CheckBox mNumVersionsCheckBox;
        /// <summary>
        /// Shows the stored revision count minus one. SerializeSettings adds the one back when it
        /// saves the value.
        /// </summary>
        private System.Windows.Forms.TextBox mVersionCountTextBox;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label4;
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components = null;
        #endregion

        #region Constructor(s)
        /// <summary>
        /// Order matters here. The UI culture is set before InitializeComponent so designer
        /// resources load for that culture, and DoBranding runs before FixAccountInfo because
        /// FixAccountInfo formats text with mAbbrCompanyName.
        /// </summary>
        public BackupOnlineProviderConfigPanel()
		{
            System.Threading.Thread.CurrentThread.CurrentUICulture = ci;

			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
            DoBranding();

            FixAccountInfo();
		}

        #endregion

        #region Dispose
        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            // The designer's component container is disposed only on an explicit Dispose, not when
            // called from a finalizer.
            if( disposing )
            {
                if(components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose( disposing );
        }
        #endregion

        #region IProviderConfigPanel Implementation
        /// <summary>
        /// Initialize the control (called when the control is first displayed to the user).
        /// </summary>
        /// <param name="task">The type of user task</param>
        /// <param name="settings">The serialized configuration panel settings</param>
        /// <param name="driveLetter">The drive associated with the original job</param>
        public override void Initialize(RuleTask task, Settings settings, string driveLetter)
        {
            // Logs that this provider was chosen, then resets the UI culture, because the host may
            // call in on a thread with another culture.
            DBG.INFO("BackupOnlineProviderConfigPanel::Initialize() - Online provider selected");

            System.Threading.Thread.CurrentThread.CurrentUICulture = ci;

            // If the user is not signed in, show the sign in wizard
            if (string.IsNullOrEmpty(ConfigManager.Instance.UserName))
            {
                // The wizard runs only when no user name is stored. If the user cancels, the panel
                // carries on unsigned, and ValidateSettings will ask again.
                LoginWizard wizard = new LoginWizard();
                if (wizard.RunWizard(new Hashtable()) == DialogResult.OK)
                {
                    FixAccountInfo();
                    // Since the user signed in, we also need to update the gartelix register and access urls
                    BackupOnlineProvider.LoadGartelixUrls();
                }
            }
 
            // The owner is reset on every Initialize, so the progress window chosen during an
            // earlier validation is not reused.
            mWndOwner = this;
            mTask = task;
            mInitialSettings = settings;

            // Do not show options on restore or delete
            if (mTask == RuleTask.kRestore || mTask == RuleTask.kUnassign || mTask == RuleTask.kApplyName)
                HideOptionsPanel();

            // With null settings the controls keep their designer defaults. Passing false to
            // DisplaySettings disables the encryption controls, so the saved encryption choice
            // cannot be changed here.
            if (mInitialSettings != null)
            {
                // Initialize the UI with the saved settings
                DisplaySettings(false);
            }
        }

        /// <summary>
        /// Validate the user's configuration settings and display error message as needed.
        /// </summary>
        /// <param name="instanceID">The provider instance ID</param>
        /// <param name="instanceName">The provider instance name</param>
        /// <param name="ruleConfig">The rule configuration</param>
        /// <returns>true if settings are valid, false if not</returns>
        public bool ValidateSettings(string instanceID, string instanceName, Hashtable ruleConfig)
        {
            System.Threading.Thread.CurrentThread.CurrentUICulture = ci;

            try
            {
                // The registry value "ProgressWindow" holds a window handle as a number, and 0
                // means there is none. If the handle does not belong to a control in this process,
                // FromHandle returns null and the next call throws. That failure is logged below
                // and the current owner is kept.
                IntPtr wndHandle = new IntPtr(Convert.ToInt64(RegistryConfigInfo.Instance.GetValue("ProgressWindow", 0)));
                if (wndHandle != IntPtr.Zero)
                {
                    Control control = Control.FromHandle(wndHandle);
                    mWndOwner = control.FindForm();
                }
            }
            catch (Exception ex)
            {
                DBG.ERROR("### BackupOnlineProviderConfigPanel::ValidateSettings()- Progress Windows Registry - " + ex.ToString());
            }

            try
            {
                // The version count is checked before the task is read. A bad count therefore
                // fails validation even for expert tasks, and the box is reset to its fallback
                // value.
                if (!IsNumVersionsValid())
                    return false;

                // ruleConfig["task"] must hold a boxed RuleTask. A missing key unboxes null and
                // throws, which the catch below reports and turns into false. Expert tasks return
                // true at once, skipping the sign-in and job checks.
                mTask = (RuleTask)ruleConfig["task"];
                if (mTask == RuleTask.kExpert)
                    return true;        // nothing to do
            }
            catch (Exception exception)
            {
                // Any failure in the version or task checks shows the localized exception message
                // with the exception text, then fails validation.
                Control.CheckForIllegalCrossThreadCalls = false;
                MsgBox.ShowMsg(mWndOwner,
                    resources.GetString("ExceptionWindowTitle.Text"),
                    string.Format(resources.GetString("Exception.Text"), exception.Message),
                    MsgBox.MsgIcons.Error,
                    MsgBox.MsgButtons.OK);

                DBG.ERROR("### BackupOnlineProviderConfigPanel::ValidateSettings() - " + exception.ToString());
                return false;
            }
            finally
            {
                // This also runs on the early returns above, so the cursor is always reset to the
                // default.
                Cursor.Current = Cursors.Default;
            }

            // if the user is not signed in, keep asking until the user signs in or cancels.
            if (string.IsNullOrEmpty(ConfigManager.Instance.UserName))
            {
                LoginWizard wizard = new LoginWizard();
                // Each time the wizard does not return OK, a message box offers to sign in or to
                // cancel. Cancel rejects the configuration; any other answer runs the wizard
                // again. The wizard is given ruleConfig, not an empty table.
                while (wizard.RunWizard(ruleConfig) != DialogResult.OK)  // If user clicks Cancel button close and return
                {
                    string strProviderName = Branding.Instance.GetName(Branding.ProviderType.Online);
                    // Capitalizes only the first letter of the branded provider name, so "online
                    // store" becomes "Online store". An empty name would make Substring throw.
                    string firstLetter = strProviderName.Substring(0, 1).ToUpper();
                    strProviderName = firstLetter + strProviderName.Substring(1);

                    MsgBox messageBox = new MsgBox(
                        string.Format(resources.GetString("NotSignedInErrorTitle.Text"), mAbbrCompanyName),
                        string.Format(resources.GetString("NotSignedInError.Text"), strProviderName, mAbbrCompanyName),
                        null, null, null,
                        resources.GetString("SignIn.Text"),
                        resources.GetString("Cancel.Text"));

                    ShowMessageLinkLabel handle = new ShowMessageLinkLabel(messageBox.ShowMsg);
                    // The message box is shown through Invoke on the panel's UI thread and owned
                    // by the parent form. Invoke blocks until it closes and returns the delegate's
                    // DialogResult boxed as an object.
                    DialogResult result = (DialogResult)this.Invoke(handle, new object[]{this.ParentForm});

                    if (result == DialogResult.Cancel)
                    {
                        return false; // reject configuration
                    }
                }

                // Reached only after the wizard returns OK, so the account area is refreshed and
                // the provider URLs are reloaded for the new account.
                FixAccountInfo();
                // Since the user signed in, we also need to update the gartelix register and access urls
                BackupOnlineProvider.LoadGartelixUrls();
            }

            // Starts from the host's instance name. The job picked in the dialog below may replace
            // it.
            mJobName = instanceName;

            try
            {
                // Looks up the progress window's owner form again. Any failure is ignored and the
                // current owner is kept.
                IntPtr wndHandle = new IntPtr(Convert.ToInt64(RegistryConfigInfo.Instance.GetValue("ProgressWindow", 0)));
                if (wndHandle != IntPtr.Zero)
                {
                    Control control = Control.FromHandle(wndHandle);
                    mWndOwner = control.FindForm();
                }
            }
            catch{}

            try
            {
                // The task is read again here. Tasks other than apply-name, create and switch skip
                // job discovery and reach the final return true.
                mTask = (RuleTask)ruleConfig["task"];
                if (mTask == RuleTask.kExpert)
                    return true;        // nothing to do
        
                // Only these three tasks may reuse an existing online job, so only they fetch the
                // job list and may show the selection dialog.
                if (mTask == RuleTask.kApplyName || mTask == RuleTask.kCreate || mTask == RuleTask.kSwitch)
                {
                    Cursor.Current = Cursors.WaitCursor;

                    // Get collection of existing jobs
                    JobInfo[] jobsWithSameNames = BackupOnlineProvider.GetExistingJobList();
                    // Copies the array into an ArrayList so the loops below can remove the jobs
                    // that are not offered.
                    ArrayList jobsList = new ArrayList(jobsWithSameNames);
                    ArrayList badNames = new ArrayList();

                    bool bIsSelsyncMirror = false;
                    // One BackupSettings instance serves both the mirror-set lookup and the
                    // active-plan name checks.
                    BackupSettings ls = new BackupSettings();

                    try
                    {
                        // Remove active selsync mirror sets from list
                        ArrayList selsyncNames = ls.GetActivePlanNamesAtDest(null);
                        // Any active mirror plan sets bIsSelsyncMirror. That flag decides later
                        // whether an apply-name task with no jobs left still shows the dialog.
                        if (selsyncNames.Count > 0)
                        {
                            bIsSelsyncMirror = true;

                            // Walks backwards so removals do not shift entries that have not been
                            // visited yet. Names are compared case-insensitively through ToUpper,
                            // and the Contains guard stops a second removal when several mirror
                            // names match the same job.
                            for (int xIndex = jobsList.Count - 1; xIndex >= 0; xIndex--)
                            {
                                JobInfo indexJob = jobsList[xIndex] as JobInfo;
                                foreach (string selsyncName in selsyncNames)
                                {
                                    if (jobsList.Contains(indexJob) && selsyncName.ToUpper() == indexJob.Name.ToUpper())
                                    {
                                        jobsList.Remove(indexJob);
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // If the mirror names cannot be read, the error is logged and the job list
                        // is kept whole.
                        DBG.ERROR("### BackupOnlineProviderConfigPanel::ValidateSettings() - " + ex.ToString());
                    }


                    // remove active backup sets from list
                    for (int index = jobsList.Count - 1; index >= 0; index--)
                    {
                        // Each remaining job whose name is already an active local plan is
                        // removed, and its name is recorded once in badNames.
                        JobInfo job = jobsList[index] as JobInfo;
                        if (ls.PlanNameExists(job.Name))
                        {
                            jobsList.Remove(job);
                            if (!badNames.Contains(job.Name))
                                badNames.Add(job.Name);
                        }
                    }

                    if( badNames.Count > 0)
                    {
                        Control.CheckForIllegalCrossThreadCalls = false;
                        // Joins the rejected names with commas; for example ["A", "B"] becomes "A,
                        // B".
                        string strActiveNameList = badNames[0].ToString();

                        for (int index = 1; index < badNames.Count; index++)
                        {
                            strActiveNameList += ", " + badNames[index].ToString();
                        }
                    }

                    // What is left are jobs that are neither active local plans nor mirror sets.
                    // These are the only candidates offered to the user.
                    JobInfo[] allJobs = (JobInfo[])jobsList.ToArray(typeof(JobInfo));

                    Cursor.Current = Cursors.Default;

                    // If there is an orphan job, offer it to the user to re-discover
                    if (allJobs != null && allJobs.Length > 0)
                    {
                        // The dialog lists the candidates for this task. Closing it, or confirming
                        // with no job selected, fails validation.
                        SelectStoreJobForm form = new SelectStoreJobForm(allJobs, mTask);
                        DialogResult result = form.ShowDialog();

                        if (result == DialogResult.OK)
                        {
                            if (form.Job != null)
                            {
                                // For create and switch tasks, the rule's task is changed to
                                // kSwitch so the chosen existing job is used; apply-name keeps its
                                // own task.
                                if (mTask != RuleTask.kApplyName)
                                    ruleConfig["task"] = RuleTask.kSwitch;                          // gotta flip to handle it directly

                                mJobName = (form.Job as OnlineJobInfo).Name;

                                // For a secure job that carries an owner token, the token is
                                // compared case-insensitively with the hash of this install's
                                // product key. If the product key is empty, the hash stays empty.
                                // A mismatch shows a warning and rejects the job.
                                if ((form.Job as OnlineJobInfo).IsSecure && (form.Job as OnlineJobInfo).OwnerToken != string.Empty)
                                {
                                    string tmpID = ConfigManager.Instance.ProductKey;
                                    string tmpHash = string.Empty;
                                    if (tmpID != string.Empty)
                                    {
                                        tmpHash = Encryptor.HashFromString(tmpID);
                                    }

                                    if (string.Compare((form.Job as OnlineJobInfo).OwnerToken, tmpHash, true) != 0)
                                    {
                                        // Off the UI thread the warning is queued with
                                        // BeginInvoke, which does not wait, so false is returned
                                        // before the box appears.
                                        if (this.InvokeRequired)
                                        {
                                            MethodInvoker buui = delegate
                                                {
                                                    MsgBox.ShowMsg(mWndOwner,
                                                        resources.GetString("OwnershipExceptionWindowTitle.Text"),
                                                        string.Format(resources.GetString("OwnershipException.Text"), mProductName),
                                                        MsgBox.MsgIcons.Warning,
                                                        MsgBox.MsgButtons.OK);
                                                };

                                            this.BeginInvoke(buui);
                                        }
                                        else
                                        {
                                            MsgBox.ShowMsg(mWndOwner,
                                                resources.GetString("OwnershipExceptionWindowTitle.Text"),
                                                 string.Format(resources.GetString("OwnershipException.Text"), mProductName),
                                                MsgBox.MsgIcons.Warning,
                                                MsgBox.MsgButtons.OK);
                                        }

                                        return false;
                                    }
                                }

                                // The encryption checkbox is set to match the chosen job's
                                // IsSecure flag, marshalled to the UI thread when needed. With
                                // BeginInvoke the change may land after this method returns.
                                if ((form.Job as OnlineJobInfo).IsSecure)
                                {
                                    if (this.InvokeRequired)
                                    {
                                        MethodInvoker buui = delegate
                                        {
                                            mEncryptionCheckBox.Checked = true;
                                        };

                                        this.BeginInvoke(buui);
                                    }
                                    else
                                    {
                                        mEncryptionCheckBox.Checked = true;
                                    }
                                }
                                else
                                {
                                    if (this.InvokeRequired)
                                    {
                                        MethodInvoker buui = delegate
                                        {
                                            mEncryptionCheckBox.Checked = false;
                                        };

                                        this.BeginInvoke(buui);
                                    }
                                    else
                                    {
                                        mEncryptionCheckBox.Checked = false;
                                    }
                                }

                                StringBuilder key_cldp = new StringBuilder();
                                // Builds the key "<provider_name>_rules"; for example
                                // provider_name "online" gives "online_rules".
                                key_cldp.AppendFormat("{0}_rules", (string)ruleConfig["provider_name"]);
                                ProcessingRules jobRules = BackupOnlineProvider.GetExistingProcessingRules((form.Job as OnlineJobInfo).Name);

                                // If the job has stored processing rules, they go under both that
                                // key and "configured_rules". Otherwise "configured_rules" takes
                                // whatever is already under the key, which may be null.
                                if (jobRules != null)
                                {
                                    ruleConfig[key_cldp.ToString()] = jobRules;
                                    ruleConfig["configured_rules"] = jobRules;
                                }
                                else
                                {
                                    ruleConfig["configured_rules"] = ruleConfig[key_cldp.ToString()];
                                }
                            }
                                // Bad path from if( form.Job != null ) branch
                            else
                            {
                                // The dialog returned OK without a selected job, so the
                                // configuration is rejected.
                                DBG.ERROR("### BackupOnlineProviderConfigPanel::ValidateSettings() - No inactive backup plans selected");
                                return false;
                            }
                        }
                        else
                        {
                            return false;   // bail if user closed the dialog
                        }                        
                    }
                    else
                    {
                        // cannot switch from an older provider if no job is found
                        if (mTask == RuleTask.kSwitch || mTask == RuleTask.kCreate)
                        {
                            // There are no candidates and the task is switch or create. The dialog
                            // is shown with no jobs, its result is ignored, and validation fails.
                            Control.CheckForIllegalCrossThreadCalls = false;
                            SelectStoreJobForm form = new SelectStoreJobForm(null, mTask);
                            form.ShowDialog();
                            return false;
                        }
                        
                        // allJobs comes from ToArray and so is not null, and switch and create
                        // have already returned, so only apply-name gets here. With active mirror
                        // sets the dialog is shown and validation fails.
                        if (allJobs != null)
                        {                            
                            if (bIsSelsyncMirror == true)
                            {
                                SelectStoreJobForm form = new SelectStoreJobForm(allJobs, mTask);
                                form.ShowDialog();
                                return false;
                            }
                        }
                    }
                        
                    
                    // If no job was chosen and mJobName is still empty, the instance name is used
                    // when it contains more than whitespace. The untrimmed value is stored.
                    if (mJobName.Length == 0 && instanceName != null && instanceName.Trim() != string.Empty)
                    {
                        mJobName = instanceName;
                    }

                    // Writes the final job name back so the host sees the chosen or default name.
                    ruleConfig["provider_instance_name"] = mJobName;

                    return true;
                }
            }
            catch (Exception exception)
            {
                // A failure during job discovery shows the localized exception message, marshalled
                // with BeginInvoke when called off the UI thread, and rejects the configuration.
                MethodInvoker buui = delegate
                    {
                    MsgBox.ShowMsg(mWndOwner,
                            resources.GetString("ExceptionWindowTitle.Text"),
                             string.Format(resources.GetString("Exception.Text"), exception.Message),
                        MsgBox.MsgIcons.Error,
                        MsgBox.MsgButtons.OK);
                    };
                if (this.InvokeRequired)
                {
                    this.BeginInvoke(buui);
                }
                else
                {
                    MsgBox.ShowMsg(mWndOwner,
                            resources.GetString("ExceptionWindowTitle.Text"),
                             string.Format(resources.GetString("Exception.Text"), exception.Message),
                            MsgBox.MsgIcons.Error,
                            MsgBox.MsgButtons.OK);
                }
                return false;
            }
            finally
            {
                Cursor.Current = Cursors.Default;
            }

            // Reached for tasks that need no job discovery.
            return true;
        }

        /// <summary>
        /// Accepts any text that parses as a non-negative Int32, so 0 is allowed. Non-numeric or
        /// overflowing text throws inside the try, and negative numbers fail too. On failure it
        /// shows an error, resets the box to "2", then selects and focuses it. The check runs
        /// whether or not the versions checkbox is ticked.
        /// </summary>
        bool IsNumVersionsValid()
        {
            bool bValid = true;
            try
            {
                int num = Convert.ToInt32(mVersionCountTextBox.Text);
                if (num < 0)
                    bValid = false;
            }
            catch (Exception ex)
            {
                DBG.WARNING("BackupOnlineProviderConfigPanel::IsNumVersionsValid() - " + ex.ToString());
                bValid = false;
            }

            if (!bValid)
            {
                Control.CheckForIllegalCrossThreadCalls = false;
                MsgBox.ShowMsg(this,
                    resources.GetString("InvalidVersionsWindowTitle.Text"),
                    resources.GetString("InvalidVersions.Text"),

                MsgBox.MsgIcons.Error,
                MsgBox.MsgButtons.OK);

                mVersionCountTextBox.Text = "2";
                mVersionCountTextBox.SelectAll();
                mVersionCountTextBox.Focus();
            }

            return bValid;
        }

        /// <summary>
        /// Check to see if the destination location is available.
        /// </summary>
        /// <param name="config">The configuration settings to be verified</param>
        /// <returns>A SpaceInfo that contains info if the destination is available and, if so, the space available</returns>
        public SpaceInfo ValidateConfiguration(Settings config)
        {
            // Starts with a status of Ok and unlimited available space. The value is replaced when
            // the store answers; any failure throws instead.
            SpaceInfo spaceInfo = new SpaceInfo(ProviderDestinationStatus.Ok, true, ulong.MaxValue, 0, 0);

            try
            {
                // Asks the store for its available and used space. A ConfigurationException is
                // passed on unchanged, and any other exception is wrapped in one with a connection
                // message.
                using (S3HttpFileStore store = new S3HttpFileStore())
                {
                    ulong available = store.GetAvailableSpace();
                    spaceInfo = new SpaceInfo(ProviderDestinationStatus.Ok, true, available, store.GetUsedSpace(), 0);
                    store.Dispose();
                }
            }
            catch (ConfigurationException)
            {
                throw;
            }
            catch (Exception exception)
            {
                throw new ConfigurationException("Failed to connect to destination", exception);
            }

            return spaceInfo;
        }

        /// <summary>
        /// Commit the user's configuration settings. Any changes or actions user has made in this panel up to 
        /// this point should commit to config only. Any activities that are dependant on changes to config 
        /// should take place here.
        /// </summary>
        /// <param name="settings">serialized settings</param>
        /// <param name="task">The configuration task</param>
        /// <returns>A boolean value indicating success or failure of the Commit.</returns>
        public override bool CommitConfiguration(Settings settings, RuleTask task)
        {
            bool success = true;
            Hashtable ht = new Hashtable();
            // Flattens the "ProviderSettings" section, a 2D array of [key, value] rows, into a
            // Hashtable. A later row with the same key overwrites an earlier one, and a null
            // section gives an empty table.
            string[,] values = settings.GetSettingAll("ProviderSettings");
            if (values != null)
            {
                for (int i = 0; i < values.GetLength(0); i++)
                {
                    ht[values[i, 0]] = values[i, 1];
                }
            }

            try
            {
                // Three known provider exceptions are logged and turned into false. Any other
                // exception reaches the caller.
                BackupOnlineProvider.CommitConfiguration(ht, mJobName, task);
            }
            catch (ServiceNotRespondingException)
            {
                DBG.ERROR("### BackupOnlineProviderConfigPanel::CommitConfiguration() - Service not responding");
                success = false;
            }
            catch (DuplicateBackupNameException)
            {
                DBG.ERROR("### BackupOnlineProviderConfigPanel::CommitConfiguration() - Duplicate backup name");

                success = false;
            }
            catch (IllegalBackupNameException)
            {
                DBG.ERROR("### BackupOnlineProviderConfigPanel::CommitConfiguration() - Illegal Backup Name");
                success = false;
            }

            return success;
        }

        /// <summary>
        /// Get the job name associated with the config
        /// </summary>
        /// <returns>The associated job name</returns>
        public string GetJobName()
        {
            // Returns the name set by ValidateSettings or SetJobName. It is empty if neither has
            // run.
            return mJobName;
        }

        /// <summary>
        /// If the panel does not need the server validation, set the job name here
        /// </summary>
        /// <param name="name">The jobo name to associated with the config</param>
        public void SetJobName(string name)
        {
            // Overwrites whatever ValidateSettings chose, and later serialization, commit and
            // password checks use this name.
            mJobName = name;
        }

        /// <summary>
        /// Validate the job name
        /// </summary>
        /// <param name="backupName">The job name to validate</param>
        /// <param name="task">The configuration task</param>
        /// <returns>A boolean value indicating whether the job name is valid.</returns>
        public bool ValidateJobName(string backupName, RuleTask task)
        {
            bool success = false;

            // Restore, unassign and apply-name accept any name, because they work on an existing
            // job. Every other task asks the provider.
            switch (task)
            {
                case RuleTask.kRestore:
                case RuleTask.kUnassign:
                case RuleTask.kApplyName:
                    success = true;
                    break;

                default:
                    success = BackupOnlineProvider.ValidateJobName(backupName);
                    break;
            }

            return success;
        }

        /// <summary>
        /// Verify the password is valid 
        /// </summary>
        /// <param name="password">The password to verify</param>
        /// <returns>A boolean value indicating whether the password is valid.</returns>
        public bool IsPasswordValid(string password)
        {
            // Checks against mJobName, so it depends on validation or SetJobName having set the
            // name.
            return BackupOnlineProvider.IsPasswordValid(mJobName, password);
        }

        /// <summary>
        /// Determine if the job is a V1 job - (proto or non-proto jobs).
        /// </summary>
        /// <returns>A boolean value indicating whether the job is a V1 job.</returns>
        public bool IsV1Job()
        {
            // This panel never reports a V1 job.
            return false;
        }

        #endregion

        #region Designer Generated Code
        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(BackupOnlineProviderConfigPanel));
            this.mOptionalLabel = new System.Windows.Forms.Label();
            this.mIntroductoryOfferGroupBox = new System.Windows.Forms.GroupBox();
            this.mSignUpLinkLabel = new System.Windows.Forms.LinkLabel();
            this.mAccountInfoGroupBox = new System.Windows.Forms.GroupBox();
            this.mCurrentlySignedInLinkLabel = new System.Windows.Forms.LinkLabel();
            this.mUserNameLabel = new System.Windows.Forms.Label();
            this.mOptionsPanel = new DevComponents.DotNetBar.PanelEx();
            this.mEncryptionNote = new System.Windows.Forms.Label();
            this.mEncryptionCheckBox = new System.Windows.Forms.CheckBox();
            this.mNumVersionsCheckBox = new System.Windows.Forms.CheckBox();
            this.mVersionCountTextBox = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.mIntroductoryOfferGroupBox.SuspendLayout();
            this.mAccountInfoGroupBox.SuspendLayout();
            this.mOptionsPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // mOptionalLabel
            // 
            resources.ApplyResources(this.mOptionalLabel, "mOptionalLabel");
            this.mOptionalLabel.Name = "mOptionalLabel";
            // 
            // mIntroductoryOfferGroupBox
            // 
            this.mIntroductoryOfferGroupBox.Controls.Add(this.mSignUpLinkLabel);
            resources.ApplyResources(this.mIntroductoryOfferGroupBox, "mIntroductoryOfferGroupBox");
            this.mIntroductoryOfferGroupBox.Name = "mIntroductoryOfferGroupBox";
            this.mIntroductoryOfferGroupBox.TabStop = false;
            // 
            // mSignUpLinkLabel
            // 
            resources.ApplyResources(this.mSignUpLinkLabel, "mSignUpLinkLabel");
            this.mSignUpLinkLabel.Name = "mSignUpLinkLabel";
            this.mSignUpLinkLabel.UseCompatibleTextRendering = true;
            this.mSignUpLinkLabel.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.mSignUpLinkLabel_LinkClicked);
            // 
            // mAccountInfoGroupBox
            // 
            resources.ApplyResources(this.mAccountInfoGroupBox, "mAccountInfoGroupBox");
            this.mAccountInfoGroupBox.Controls.Add(this.mCurrentlySignedInLinkLabel);
            this.mAccountInfoGroupBox.Controls.Add(this.mUserNameLabel);
            this.mAccountInfoGroupBox.Name = "mAccountInfoGroupBox";
            this.mAccountInfoGroupBox.TabStop = false;
            // 
            // mCurrentlySignedInLinkLabel
            // 
            resources.ApplyResources(this.mCurrentlySignedInLinkLabel, "mCurrentlySignedInLinkLabel");
            this.mCurrentlySignedInLinkLabel.Name = "mCurrentlySignedInLinkLabel";
            this.mCurrentlySignedInLinkLabel.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.mCurrentlySignedInLinkLabel_LinkClicked);
            // 
            // mUserNameLabel
            // 
            resources.ApplyResources(this.mUserNameLabel, "mUserNameLabel");
            this.mUserNameLabel.Name = "mUserNameLabel";
            // 
            // mOptionsPanel
            // 
            resources.ApplyResources(this.mOptionsPanel, "mOptionsPanel");
            this.mOptionsPanel.ColorSchemeStyle = DevComponents.DotNetBar.eDotNetBarStyle.OfficeXP;
            this.mOptionsPanel.Controls.Add(this.mEncryptionNote);
            this.mOptionsPanel.Controls.Add(this.mEncryptionCheckBox);
            this.mOptionsPanel.Controls.Add(this.mNumVersionsCheckBox);
            this.mOptionsPanel.Controls.Add(this.mVersionCountTextBox);
            this.mOptionsPanel.Controls.Add(this.label2);
            this.mOptionsPanel.Controls.Add(this.label4);
            this.mOptionsPanel.Name = "mOptionsPanel";
            this.mOptionsPanel.Style.Alignment = System.Drawing.StringAlignment.Center;
            this.mOptionsPanel.Style.BackColor1.Color = System.Drawing.Color.FromArgb(((int)(((byte)(230)))), ((int)(((byte)(240)))), ((int)(((byte)(200)))));
            this.mOptionsPanel.Style.BackColor2.Color = System.Drawing.Color.FromArgb(((int)(((byte)(230)))), ((int)(((byte)(240)))), ((int)(((byte)(200)))));
            this.mOptionsPanel.Style.BorderColor.ColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.PanelBorder;
            this.mOptionsPanel.Style.ForeColor.ColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.PanelText;
            this.mOptionsPanel.Style.GradientAngle = 90;
            // 
            // mEncryptionNote
            // 
            resources.ApplyResources(this.mEncryptionNote, "mEncryptionNote");
            this.mEncryptionNote.Name = "mEncryptionNote";
            // 
            // mEncryptionCheckBox
            // 
            resources.ApplyResources(this.mEncryptionCheckBox, "mEncryptionCheckBox");
            this.mEncryptionCheckBox.Name = "mEncryptionCheckBox";
            // 
            // mNumVersionsCheckBox
            // 
            resources.ApplyResources(this.mNumVersionsCheckBox, "mNumVersionsCheckBox");
            this.mNumVersionsCheckBox.Name = "mNumVersionsCheckBox";
            // 
            // mVersionCountTextBox
            // 
            resources.ApplyResources(this.mVersionCountTextBox, "mVersionCountTextBox");
            this.mVersionCountTextBox.Name = "mVersionCountTextBox";
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // label4
            // 
            resources.ApplyResources(this.label4, "label4");
            this.label4.Name = "label4";
            // 
            // BackupOnlineProviderConfigPanel
            // 
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.mOptionsPanel);
            this.Controls.Add(this.mAccountInfoGroupBox);
            this.Controls.Add(this.mIntroductoryOfferGroupBox);
            this.Controls.Add(this.mOptionalLabel);
            this.Name = "BackupOnlineProviderConfigPanel";
            resources.ApplyResources(this, "$this");
            this.mIntroductoryOfferGroupBox.ResumeLayout(false);
            this.mAccountInfoGroupBox.ResumeLayout(false);
            this.mOptionsPanel.ResumeLayout(false);
            this.mOptionsPanel.PerformLayout();
            this.ResumeLayout(false);

	    }
        #endregion

        /// <summary>
        /// Applies the branding font and background, then fills the format placeholders in the
        /// designer texts. This must run before FixAccountInfo, which also formats text with
        /// mAbbrCompanyName.
        /// </summary>
        private void DoBranding()
        {
            Branding brand = Branding.Instance;
            brand.SetFont(this);
            brand.SetPanelBackground(mOptionsPanel, Branding.ImageType.BackupOptionsBackground, Branding.ColorType.PanelBackground);
            // The company abbreviation is a fixed value here. It must be set before the format
            // calls below.
            mAbbrCompanyName = "Gartelix";
            mSignUpLinkLabel.Text = string.Format(mSignUpLinkLabel.Text, mAbbrCompanyName);
            // Records the length of the sign-up text before the pricing text is appended, so the
            // link area begins where the pricing text starts. For example, a 30-character base
            // text puts the link start at 30.
            int textLen = mSignUpLinkLabel.Text.Length;
            string textFormat = resources.GetString("PricingLinkText.Text");
            mSignUpLinkLabel.Text = mSignUpLinkLabel.Text + string.Format(textFormat, mAbbrCompanyName);
            mSignUpLinkLabel.LinkArea = new LinkArea(textLen, mSignUpLinkLabel.Text.Length);
            mCurrentlySignedInLinkLabel.Text = string.Format(mCurrentlySignedInLinkLabel.Text, mAbbrCompanyName);
            brand.SetLinkColor(mSignUpLinkLabel, Branding.ColorType.LinkText);
            brand.SetLinkColor(mCurrentlySignedInLinkLabel, Branding.ColorType.LinkText);
            // The branded product name is used in the encryption note and in the ownership warning
            // in ValidateSettings.
            mProductName = brand.GetName(Branding.NameType.Tether);
            mEncryptionNote.Text = string.Format(mEncryptionNote.Text, mProductName);
        }

        #region Space Methods
        /// <summary>
        /// Returns space allocation information for this provider.
        /// </summary>
        /// <param name="config">The configuration for this provider instance</param>
        public SpaceInfo GetSpaceInformation(Settings config)
        {
            // Delegates to the provider using the given configuration and ignores the panel's
            // current controls.
            return BackupOnlineProvider.GetSpaceInformation(config);
        }

        #endregion

        #region Helper Methods
        /// <summary>
        /// Disable the options display
        /// </summary>
        public void HideOptionsPanel()
        {
            // Hides only the options area and its label; the account and offer areas stay visible.
            mOptionalLabel.Visible = false;
            mOptionsPanel.Visible = false;
        }

        #endregion

        #region Private Instance Methods
        /// <summary>
        /// Reads secure (default true), revisions_enabled (default true) and revisions (default 0).
        /// The box shows revisions minus one, never below 0. For example, a stored 3 shows 2, and
        /// SerializeSettings writes 2 + 1 = 3 back; a stored 0 shows 0 and is saved back as 1.
        /// bEditable governs only the encryption controls, and when it is false the count box gets
        /// focus with its text selected.
        /// </summary>
        void DisplaySettings(bool bEditable)
        {
            mEncryptionCheckBox.Checked = Convert.ToBoolean(mInitialSettings.GetSettingStr("ProviderSettings", "secure", bool.TrueString));
            mEncryptionCheckBox.Enabled = mEncryptionNote.Enabled = bEditable;
            mNumVersionsCheckBox.Checked = Convert.ToBoolean(mInitialSettings.GetSettingStr("ProviderSettings", "revisions_enabled", bool.TrueString));
            int num = Convert.ToInt32(mInitialSettings.GetSettingStr("ProviderSettings", "revisions", "0"));          
            if (num > 0)
                num--;

            mVersionCountTextBox.Text = num.ToString();

            if (!bEditable)
            {
                mVersionCountTextBox.Focus();
                mVersionCountTextBox.SelectAll();
            }
        }

        /// <summary>
        /// Enables the count box and its two labels only while keeping versions is ticked.
        /// </summary>
        private void mNumVersionsCheckBox_CheckedChanged(object sender, System.EventArgs e)
        {
            if (!mNumVersionsCheckBox.Checked)
            {
                this.label2.Enabled = false;
                this.label4.Enabled = false;
                this.mVersionCountTextBox.Enabled = false;
            }
            else
            {
                this.label2.Enabled = true;
                this.label4.Enabled = true;
                this.mVersionCountTextBox.Enabled = true;
            }
        }

        #endregion

        #region Settings Methods

        /// <summary>
        /// Finalize settings after validation passes.
        /// </summary>
        /// <returns>Serialized XMLSettings.Settings object</returns>
        public Settings SerializeSettings()
        {
            // Works on a temp file. With no initial settings the temp file is deleted so Settings
            // starts empty. Otherwise the initial file is copied in, so sections this panel does
            // not write are kept.
            string tmpPath = Path.GetTempFileName();
            if (mInitialSettings == null)
                File.Delete(tmpPath);
            else
                File.Copy(mInitialSettings.XMLFileName, tmpPath, true);

            Settings settings = new Settings(string.Empty, tmpPath);
            // Writes null for the instance's usertoken, so the saved settings do not carry the
            // earlier token.
            settings.SaveSettingStr("Instance", "usertoken", null);

            settings.SaveSettingStr("ProviderSettings", "secure", mEncryptionCheckBox.Checked.ToString());
            settings.SaveSettingStr("ProviderSettings", "revisions_enabled", mNumVersionsCheckBox.Checked.ToString());
            // Stores the displayed count plus one. It relies on IsNumVersionsValid having accepted
            // the text; non-numeric text makes Convert throw here.
            settings.SaveSettingInt("ProviderSettings", "revisions", Convert.ToInt32(mVersionCountTextBox.Text) + 1);
            // Records the signed-in user, and stores the job name under "usermachine".
            settings.SaveSettingStr("ProviderSettings", "user", ConfigManager.Instance.UserName);
            settings.SaveSettingStr("ProviderSettings", "usermachine", mJobName);

            return settings;
        }
        #endregion

        #region Event Handlers
        private void mSignUpLinkLabel_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
		{
            // Reads the seller id from the server config, using an empty string when it is
            // missing, puts it into the store checkout address, and opens that in the browser.
            string seller_id = ConfigManager.Instance.GetSettingStr(ConfigManager.ConfigFile.Server,
                "OnlineBackup", "eSellerId", string.Empty);

            string url = string.Format("https://store3.esellerate.net/store/checkout/CustomLayout.aspx?s={0}&pc=&page=OnePageCatalog.htm",
                seller_id);

            InternetBrowser.LaunchBrowser(url);
        }

        private void mCurrentlySignedInLinkLabel_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
        {
            // Lets the user sign in again at any time. Only a successful wizard refreshes the
            // account area and reloads the provider URLs.
            LoginWizard wizard = new LoginWizard();
            if (wizard.RunWizard(new Hashtable()) == DialogResult.OK)
            {
                FixAccountInfo();
                // Since the user signed in, we also need to update the gartelix register and access urls
                BackupOnlineProvider.LoadGartelixUrls();
            }
        }

        /// <summary>
        /// Not signed in: formats the not-signed-in text and makes only the last occurrence of the
        /// click-here text a link, or the whole text when it is not found. The link area is left
        /// unchanged if that resource is missing, and the user-name label is hidden. Signed in:
        /// restores and formats the designer texts, shows the user name, and hides the offer box
        /// when space is unlimited.
        /// </summary>
        void FixAccountInfo()
        {
            if (string.IsNullOrEmpty(ConfigManager.Instance.UserName))
            {
                string linkLabelTextFormat = resources.GetString("NotSignedIn.Text");
                mCurrentlySignedInLinkLabel.Text = string.Format(linkLabelTextFormat, mAbbrCompanyName);
                string clickHereMessage = resources.GetString("ClickHereMessage.Text");
                if (clickHereMessage != null)
                {
                    int linkStartPosition = mCurrentlySignedInLinkLabel.Text.LastIndexOf(clickHereMessage);
                    if (linkStartPosition > -1)
                    {
                        mCurrentlySignedInLinkLabel.LinkArea = new LinkArea(linkStartPosition, clickHereMessage.Length);
                    }
                    else
                    {
                        mCurrentlySignedInLinkLabel.LinkArea = new LinkArea(0, mCurrentlySignedInLinkLabel.Text.Length);
                    }
                }
                mUserNameLabel.Visible = false;
            }
            else
            {
                // A local ComponentResourceManager, separate from the field of the same name.
                // Re-applying the designer resources restores the unformatted texts so the
                // placeholders can be filled again after an earlier call replaced them.
                System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(BackupOnlineProviderConfigPanel));
                resources.ApplyResources(this.mCurrentlySignedInLinkLabel, "mCurrentlySignedInLinkLabel");
                mCurrentlySignedInLinkLabel.Text = string.Format(this.mCurrentlySignedInLinkLabel.Text, mAbbrCompanyName);
                // A zero-length link area keeps the signed-in text from being clickable.
                mCurrentlySignedInLinkLabel.LinkArea = new System.Windows.Forms.LinkArea(0, 0);

                // show UserName label, just in case it was hidden
                resources.ApplyResources(this.mUserNameLabel, "mUserNameLabel");
                mUserNameLabel.Text = string.Format(mUserNameLabel.Text, ConfigManager.Instance.UserName);
                mUserNameLabel.Visible = true;

                // The offer box is shown only when the account does not have unlimited space.
                mIntroductoryOfferGroupBox.Visible = !ConfigManager.Instance.UnlimitSpace;
                if (!mIntroductoryOfferGroupBox.Visible)
                {
                    // Moves the account box left by half its distance from the parent's X. For
                    // example, an account box at X 200 with the parent at X 0 gives an offset of
                    // 100, so the box moves to X 100.
                    int offset = (mAccountInfoGroupBox.Location.X - mAccountInfoGroupBox.Parent.Location.X) / 2;
                    mAccountInfoGroupBox.Location = new Point(mAccountInfoGroupBox.Location.X - offset, mAccountInfoGroupBox.Location.Y);
                }
            }
        }

        #endregion

        #region Delegates/Inokes/UI Thread Handlers

        /// <summary>
        /// Matches the signature of MsgBox.ShowMsg taking an owner window, so ValidateSettings can
        /// pass it to Invoke and get the DialogResult back.
        /// </summary>
        delegate DialogResult ShowMessageLinkLabel(IWin32Window windowOwner);
        #endregion
    }
}
