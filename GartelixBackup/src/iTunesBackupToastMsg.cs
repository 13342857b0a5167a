/*
 * A topmost, borderless-resize toast window that sits in the lower right corner of the screen
 * under the cursor and offers a one-click online backup of purchased iTunes media. Clicking the
 * button first makes sure a user name is stored, running the shell's login wizard if not. It then
 * shows a modal progress window while a thread pool worker builds processing rules from the
 * default rules file, adds an include rule for the iTunes library and passes them to the shell to
 * create the backup. Closing the window always writes the "show at startup" check box to the user
 * config.
 */
using System;
using System.Collections;
using System.Configuration;
using System.Data;
using System.Drawing;
using System.Globalization;
using System.Reflection;
using System.Resources;
using System.Threading;
using System.Windows.Forms;
using Galvilix.BMU;
using Galvilix.EvriMex;
using Galvilix.EvriMex.DataAccess;
using Galvilix.Utility;

namespace Galvilix.BMU.Tools
{
    public partial class iTunesBackupToastMsg : FadingForm
    {
        /// <summary>
        /// Shell that runs the login wizard and creates the online backup.
        /// </summary>
        private BMUMonitorShell mShell;
        private string mProductName;
        private string mAbbrCompanyName;
        /// <summary>
        /// Set only after CreateBackupForOnline returns without throwing, so it stays false when
        /// login is declined or the backup fails.
        /// </summary>
        private bool mCreatedBackup;
        /// <summary>
        /// Kept in a field so the catch block in DoOnlineBackup can still end progress after a
        /// failure.
        /// </summary>
        private IProgressCallback progressCallback;
        private ProgressWindow progressWnd;

        public bool CreatedBackup
        {
            get { return mCreatedBackup; }
        }

        private ResourceManager resourcesFormStrings = new ResourceManager("Galvilix.BMU.Tools.FormStrings",
                                                                            Assembly.GetExecutingAssembly());

        /// <summary>
        /// Field initializers run before the constructor body. A missing CurrentUICulture app
        /// setting passes null to CultureInfo, which throws and stops the form from being built.
        /// </summary>
        private CultureInfo ci =
            new CultureInfo(ConfigurationManager.AppSettings["CurrentUICulture"]);


        public iTunesBackupToastMsg(BMUMonitorShell shell)
        {
            // Set before InitializeComponent so the ComponentResourceManager loads the localized
            // strings and layout for this culture.
            Thread.CurrentThread.CurrentUICulture = ci;
            InitializeComponent();
            mShell = shell;

            DoBranding();
            // Uses the Width and Height already applied from resources by InitializeComponent.
            UpdateLocation();
            mDoOnlineBackupDelegate = new DoOnlineBackupDelegate(DoOnlineBackup);
        }

        private void DoBranding()
        {
            Branding branding = Branding.Instance;

            branding.SetFont(this);

            mProductName = branding.GetName(Branding.NameType.ShortQualifiedProductName);
            this.Text = mProductName;

            mAbbrCompanyName = branding.GetName(Branding.NameType.AbbreviatedCompanyName);

            branding.SetWindowIcon(this);
            // Text colors are changed only when an image was applied as the background.
            bool hasBackgroundImage = branding.SetWindowBackground(this);
            if (hasBackgroundImage)
            {
                branding.SetRegularTextColor(mBoldLabel);
                branding.SetRegularTextColor(mDescLabel);
                branding.SetRegularTextColor(mShowAtStartUpCheckBox);
                branding.SetRegularTextColor(mNote);
            }

            mBackupOnlineBtn.SetButtonStyle(CustomButton.ButtonStyle.ArcRight);
        }

        private void UpdateLocation()
        {
            // The working area leaves out the taskbar. For example, with Right 1920, Bottom 1040
            // and a 400x200 form, the form is placed at (1520, 840).
            Rectangle workArea = Screen.GetWorkingArea(Cursor.Position);
            // Set form in the lower right corner of the screen
            SetDesktopLocation(workArea.Right - Width, workArea.Bottom - Height);
        }

        public void Display()
        {
            this.Show();

            this.Persist();
        }

        private void mBackupOnlineBtn_Click(object sender, EventArgs e)
        {
            // Any non-empty stored user name counts as signed in, so no login prompt is shown.
            bool readyToBackup = !String.IsNullOrEmpty(ConfigManager.Instance.UserName);

            if (!readyToBackup)
            {
                readyToBackup = PromptLogin();
            }

            if (readyToBackup)
            {
                //Starts a progressWnd. 
                //Creates a threadpool work item to backup everything.
                //Waits for backup to be complete. take 1 sec to confim it is finished
                //Closes the progress window.

                progressWnd = new ProgressWindow(Branding.NameType.ShortQualifiedProductName);
                // The worker receives the progress window as its status argument and reports
                // through it. ShowDialog blocks this handler until that window is dismissed, and
                // the one-second sleep then also blocks the UI thread before Close.
                ThreadPool.QueueUserWorkItem(DoOnlineBackup, progressWnd);
                progressWnd.StartPosition = FormStartPosition.CenterScreen;
                progressWnd.ShowDialog(this);
                Thread.Sleep(1000);
                progressWnd.Close();
            }

            // Close the iTunes backup tips window
            DialogResult = DialogResult.OK;
            // Close raises FormClosing, which saves the check box state whether or not a backup
            // ran.
            Close();
        }

        /// <summary>
        /// Returns true if the first wizard succeeds. Otherwise the user is offered one more try
        /// from a message box, and the result of that second wizard decides. Choosing Close returns
        /// false. The toast is hidden first because it is TopMost and would sit over the wizard.
        /// </summary>
        private bool PromptLogin()
        {
            //Hide itunes tip message since pop up login window is about to show
            Hide();
            DBG.INFO("iTunesBackupToastMsg::PromptLogin() - User does not have online account, prompt user");

            // Opens up login wizard for user to login
            DialogResult result = mShell.DoLoginWizard();

            //Prompts if person to sign in if they are not already.
            if (result != DialogResult.OK)
            {
                DBG.INFO("iTunesBackupToastMsg::PromptLogin() - User cancels prompt");

                // The abbreviated company name fills the {0} placeholder of the sign-in message.
                string msg =
                    string.Format(FormStrings.SignInRequired_Text, mAbbrCompanyName);
                MsgBox msgBox = new MsgBox(mProductName,
                                           msg,
                                           null, // no error msg
                                           null, // no secondary msg
                                           null, // no icon
                                           resourcesFormStrings.GetString("SignIn.Text"),
                                           resourcesFormStrings.GetString("Close.Text"),
                                           null);
                result = msgBox.ShowMsg(this);

                if (result == DialogResult.OK)
                {
                    DBG.INFO(
                        "iTunesBackupToastMsg::PromptLogin() - User selects to do LoginWizard");
                    return (mShell.DoLoginWizard() == DialogResult.OK);
                }
                return false;
            }
            return true;
        }

        private DoOnlineBackupDelegate mDoOnlineBackupDelegate;

        private delegate void DoOnlineBackupDelegate(object status);

        /// <summary>
        /// Runs on a thread pool thread. Progress moves through 25, 50, 75 and 100 as the stages
        /// finish. A status that is not an IProgressCallback leaves the field as it was.
        /// </summary>
        private void DoOnlineBackup(object status)
        {
            try
            {
            DBG.INFO("iTunesBackupToastMsg::DoOnlineBackup() - User has online account, creating one-click online backup for username " +
                     ConfigManager.Instance.UserName);
            if (status is IProgressCallback)
                progressCallback = status as IProgressCallback;
            if (progressCallback != null)
            {
                progressCallback.Begin(0, 100);
                progressCallback.SetRange(0, 100);
                progressCallback.SetText(resourcesFormStrings.GetString("Committing.Text"));
            }
            // 1) Get instance name
            string instance_name = resourcesFormStrings.GetString("PurchasediTunesMedia.Text");

            // 2) Get rules template
            ProcessingRules rules = new ProcessingRules();
            // The rules template is read from config\DefaultRules.xml under the configuration
            // path.
            rules.ReadXml(ConfigManager.Instance.PathToConfig("config\\DefaultRules.xml"));

            // 2.1) Update filter-to-provider references
            ProcessingRulesHelper.UpdateFilterToProviderRule(rules, true);

            // 3) Get provider instance Id
            Guid tempProviderInstanceId = Guid.NewGuid();
            // The same upper-case GUID string replaces the Guid.Empty placeholder in the rules and
            // is passed as provider_instance_id, so the rules and the instance refer to the same
            // provider.
            string instance_id = tempProviderInstanceId.ToString().ToUpper();

            // 4) Update rules: Replace provider ID with instance ID
            ProcessingRulesHelper.ReplaceProviderID(rules, Guid.Empty.ToString(), instance_id);
            // 5) Update rules: replace virtual dirs with real dirs
            ProcessingRulesHelper.ReplaceVirtualDirsWithRealOnes(rules);
            if (progressCallback != null)
                progressCallback.StepTo(25);

            // 6) Add a backup rule to back-up iTunes music and videos
            string iTunesLibPath = iTunesManager.iTunesLibraryPath;
            // A single path spec rooted at the iTunes library, with no file filter. Only the last
            // array is filled, with the "[iTunesPurchased]" entry.
            PathSpec pathSpec =
                new PathSpec(iTunesLibPath,
                             true, // assume iTunesLibPath is well-formed
                             string.Empty, // no file filter
                             new string[] {}, new string[] {}, new string[] {},
                             new string[] {"[iTunesPurchased]"});

            PathSpec[] pathArray = new PathSpec[1];
            pathArray[0] = pathSpec;
            if (progressCallback != null)
                progressCallback.StepTo(50);
            // The new include rule gets a fresh GUID, and its rule type comes from the RuleType
            // app setting. Passing Guid.Empty ties it to no filter-to-provider rule.
            ProcessingRulesHelper.AddRuleWithFilters(rules,
                                     Guid.NewGuid(),
                                     true,
                                     false,
                                     ConfigurationManager.AppSettings["RuleType"],
                                     iTunesLibPath,
                                     "Include",
                                     Guid.Empty, // don't use filtertoprovider rule
                                     pathArray);
            #region 7) Prepare to backup provider instance
            // These three keys are what CreateBackupForOnline receives for the new provider
            // instance.
            Hashtable args = new Hashtable();
            args["provider_instance_name"] = instance_name;
            args["rules"] = rules;
            args["provider_instance_id"] = instance_id;

            DBG.INFO("iTunesBackupToastMsg::DoOnlineBackup() - Creating online backup for " +
                     instance_name);
            if (progressCallback != null)
                progressCallback.StepTo(75);
            mShell.CreateBackupForOnline(args);
            mCreatedBackup = true;
            #endregion
            if (progressCallback != null)
            {
                progressCallback.StepTo(100);
                progressCallback.End();
            }
            }
            catch (Exception ex)
            {
                // Any failure is only logged, not rethrown. Progress is ended, CreatedBackup stays
                // false, and the click handler still closes the toast.
                DBG.INFO("iTunesBackupToastMsg::DoOnlineBackup() - Online backup failed: " + ex.ToString());
                if (progressCallback != null)
                    progressCallback.End();
            }
        }

        private void iTunesBackupToastMsg_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Save ShowiTunesBackupTips config to user.config
            bool showBackupTips = mShowAtStartUpCheckBox.Checked;
            // Stored as the string "True" or "False" under Behavior/ShowiTunesBackupTips. This
            // runs on every close, including the close after the button click.
            ConfigManager.Instance.SaveSettingStr(ConfigManager.ConfigFile.USER, "Behavior",
                                                  "ShowiTunesBackupTips",
                                                  showBackupTips.ToString());
            DBG.INFO(
                "iTunesBackupToastMsg::iTunesBackupToastMsg_FormClosing() - User selects to show iTunes backup tip window = " +
                showBackupTips.ToString());
        }
    }
}
