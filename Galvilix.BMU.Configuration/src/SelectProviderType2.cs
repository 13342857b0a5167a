/*
 * A wizard page where the user picks a destination provider and fills in its configuration panel;
 * it then validates the plan and commits it, or hands it on to a later page. The wizard pages
 * share state through the Hashtable in Frame.Tag, held here as ruleConfig and keyed by strings
 * such as task, destinationType, AutoShareTask, preconfig, provider_type and
 * provider_instance_settings. On entry, PageEnter loads the registered providers and builds a
 * button for the one that matches the configured type and name. Selecting a button loads that
 * provider's default rules and passes the provider to the ProviderConfigPanelContainer. GoNextPage
 * and PerformCommitProcess use AutoShareTask, provider id, task and destination to decide between
 * a name check, validation, commit or a jump to another page. Validation runs either in
 * ValidatePlan on the UI thread or in DoValidateProc on a pool thread behind a progress window,
 * and both report their result through bNotValidated.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;
using System.Data;
using System.Configuration;
using System.Globalization;
using System.Threading;
using Galvilix.EvriMex;
using Galvilix.EvriMex.Providers;
using Galvilix.EvriMex.UI;
using Galvilix.EvriMex.Utility;
using Galvilix.Utility;
using XMLSettings;
using Galvilix.BMU;
using Galvilix.BMU.Providers;
using Galvilix.Interop;
using Microsoft.Samples.DPAPI;
using Microsoft.Win32;
using System.Security.Permissions;
using Galvilix.EvriMex.DataAccess;
using Microsoft.Windows.Forms.Navigation;

namespace Galvilix.BMU.Configuration
{
    [PermissionSet(SecurityAction.InheritanceDemand, Name = "FullTrust")]
    [PermissionSet(SecurityAction.LinkDemand, Name = "FullTrust")]
    public partial class SelectProviderType2
        : Page
    {
        /// <summary>
        /// Runs the same setup as the other constructors: culture, controls, branding, then title
        /// and description by product type. mIsLastPage comes from the splash-screen flag.
        /// </summary>
        public SelectProviderType2()
        {
            if (this.IsDisposed)
            {
                throw new ObjectDisposedException("Object Disposed");
            }

            // Sets the UI culture from the CurrentUICulture app setting before
            // InitializeComponent, so the resources applied there use that culture. If the setting
            // is missing, null is passed to CultureInfo, which throws.
            Thread.CurrentThread.CurrentUICulture = new CultureInfo(ConfigurationManager.AppSettings["CurrentUICulture"]);

            // InitializeComponent has to run before DoBranding, because DoBranding sets images and
            // text colors on panelEx1, label1 and label2.
            InitializeComponent();

            // DoBranding also sets mProductName, which the description below is formatted with.
            // Formatting before this call would leave the product name blank.
            DoBranding();

            // The title depends on the product type. AutoShare also hides the left branding panel
            // panelEx1 and shows panelEx3 in its place.
            if (ConfigManager.Instance.ProductType == "Sync")
            {
                mTitle = resourcesFormStrings.GetString("SelectFolders.Text");
            }
            else if (ConfigManager.Instance.ProductType == "AutoShare")
            {
                mTitle = "Join Sharing Circles™";
                panelEx1.Visible = false;
                panelEx3.Visible = true;

            }
            else
            {
                mTitle = resourcesFormStrings.GetString("SelectDestination.Text").ToUpper();
            }

            // The splash-screen flag is used up here. It is reset so that only the first page
            // built after the splash is treated as not the last page.
            if (ConfigManager.Instance.IsFromSplashScreen == true)
            {
                ConfigManager.Instance.IsFromSplashScreen = false;
                this.mIsLastPage = false;
            }
            else
            {
                this.mIsLastPage = true;
            }
            mDescription = string.Format(resourcesFormStrings.GetString("BackupToDestination.Text"), mProductName);
        }

        /// <summary>
        /// Same setup as the default constructor, except that the caller sets mIsLastPage directly
        /// and the splash-screen flag is not touched.
        /// </summary>
        public SelectProviderType2(bool IsSubscriber)
        {
            if (this.IsDisposed)
            {
                throw new ObjectDisposedException("Object Disposed");
            }

            Thread.CurrentThread.CurrentUICulture = new CultureInfo(ConfigurationManager.AppSettings["CurrentUICulture"]);

            InitializeComponent();

            DoBranding();

            if (ConfigManager.Instance.ProductType == "Sync")
            {
                mTitle = resourcesFormStrings.GetString("SelectFolders.Text");
            }
            else if (ConfigManager.Instance.ProductType == "AutoShare")
            {
                mTitle = "Join Sharing Circles™";
                panelEx1.Visible = false;
                panelEx3.Visible = true;
            }
            else
            {
                mTitle = resourcesFormStrings.GetString("SelectDestination.Text").ToUpper();
            }

            // A value of true makes PerformCommitProcess skip the branch that validates behind a
            // progress window and then moves on to QuickPick3.
            mIsLastPage = IsSubscriber;
            mDescription = string.Format(resourcesFormStrings.GetString("BackupToDestination.Text"), mProductName);
        }

        /// <summary>
        /// Chains to the default constructor, which uses up the splash flag first, and then
        /// overrides mIsLastPage. For the drive 'E' the stored root is E:\, and PageEnter writes it
        /// into a temporary preconfig settings file.
        /// </summary>
        public SelectProviderType2(char driveLetter) : this()
        {
            mConfigureDriveLetter = driveLetter + ":\\";
            // The drive's plan is set up on the pages that follow.
            mIsLastPage = false;
        }

        /// <summary>
        /// Disposes only once. Designer components are released only on an explicit dispose, and an
        /// exception from the base Dispose is logged and swallowed so it does not escape teardown.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!this.IsDisposed)
            {
                try
                {
                    if (disposing)
                    {
                        if ((object)components != null)
                        {
                            components.Dispose();
                        }
                    }
                }
                finally
                {
                    try
                    {
                        base.Dispose(disposing);
                    }
                    catch (Exception ex)
                    {
                        DBG.ERROR(ex.ToString());
                    }
                }
            }
        }

        /// <summary>
        /// Applies branding to the window and the left panel. It also caches the product name, the
        /// company name and the support text used in titles and error messages.
        /// </summary>
        private void DoBranding()
        {
            Branding brand = Branding.Instance;

            brand.SetWindowBackground(this);
            // Sync uses the AutoShare left background through SetLeftPanelBackground. Other
            // products use the default panel image, and the label colors change only when that
            // image was set.
            if (ConfigManager.Instance.ProductType == "Sync")
            {
                SetLeftPanelBackground();
            }
            else
            {
                Boolean bImage = brand.SetPanelImage(panelEx1);
                if (bImage == true)
                {
                    brand.SetTextColor(label1, Branding.ColorType.SummarySetuptext2);
                    brand.SetTextColor(label2, Branding.ColorType.SummarySetuptext2);
                }
            }
            // mProductName is later formatted into descriptions and message boxes, so it must be
            // set before any of them are built.
            if (ConfigManager.Instance.ProductType == "Sync")
            {
                mProductName = brand.GetName(Branding.NameType.ProductNameSync);
            }
            else
            {
                mProductName = brand.GetName(Branding.NameType.ProductNameBackup);
            }

            mCompanyName = brand.GetName(Branding.NameType.CompanyName);
            // GetName is called here with a URLType value. The result appears as the support
            // information in the settings error messages.
            mTechSupportInfo = brand.GetName(Branding.URLType.SupportURL);
        }

        /// <summary>
        /// Called for Sync at startup, on the first provider pick and for PhotoShare. When branding
        /// cannot set the image, the panel's background image is cleared instead of keeping the
        /// designer image.
        /// </summary>
        private void SetLeftPanelBackground()
        {
            Branding brand = Branding.Instance;

            Boolean bImage = brand.SetPanelImage(panelEx1, Branding.ImageType.LeftBackgroundAutoShare);
            if (bImage == true)
            {

                brand.SetTextColor(label1, Branding.ColorType.ConfigSetuptext3);

                brand.SetTextColor(label2, Branding.ColorType.ConfigSetuptext3);
            }
            else
            {
                panelEx1.Style.BackgroundImage = null;
            }
        }

        /// <summary>
        /// Runs once when the page loads. Frame.Tag must already hold the shared Hashtable with
        /// destinationType, AutoShareTask and task, because unboxing a missing enum value throws.
        /// </summary>
        void SelectProviderType2_Load(object sender, System.EventArgs e)
        {
            ruleConfig = (System.Collections.Hashtable)Frame.Tag;

            string sStuffNameBackup = resourcesFormStrings.GetString("StuffNameBackup.Text");
            DestinationType destinationType = (DestinationType)ruleConfig["destinationType"];

            AutoShareTask autoShareTask = (AutoShareTask)ruleConfig["AutoShareTask"];

            // Subscribers get a different image on panelEx3. Otherwise the image set in the
            // designer stays.
            if (autoShareTask == AutoShareTask.Subscriber)
            {
                panelEx3.Style.BackgroundImage = FormStrings.Subscribe1;
            }

            // PhotoShare returns before the task switch, so its empty title and fixed description
            // are not overwritten.
            if (destinationType == DestinationType.PhotoShare)
            {
                SetLeftPanelBackground();

                string sStuffNamePhoto = resourcesFormStrings.GetString("StuffNamePhoto.Text");

                mTitle = "";
                mDescription = resourcesFormStrings.GetString("Lanbetra.Text");
                
                return;
            }

            // The task chooses the title and description. Restore keeps the title set in the
            // constructor, and RestoreInactive changes only the title.
            switch ((RuleTask)ruleConfig["task"])
            {
                case RuleTask.Backup:

                    if (ConfigManager.Instance.ProductType == "Sync")
                    {
                        mTitle = resourcesFormStrings.GetString("SelectFolders.Text");
                    }
                    else if (ConfigManager.Instance.ProductType == "AutoShare")
                    {
                        // Under AutoShare, a backup task's title depends on whether the user is
                        // publishing or joining.
                        if (autoShareTask == AutoShareTask.Publisher)
                        {
                            mTitle = "Create Your Sharing Circles™";
                        }
                        else
                        {
                            mTitle = "Join Sharing Circles™";
                        }
                    }
                    else
                    {
                        mTitle = resourcesFormStrings.GetString("SelectDestination.Text").ToUpper();
                    }

                    mDescription = string.Format(resourcesFormStrings.GetString("BackupToDestination.Text"), mProductName);

                    break;

                case RuleTask.BareMetalRecovery:
                    if (ConfigManager.Instance.ProductType == "Sync")
                    {
                        mTitle = resourcesFormStrings.GetString("SelectFolders.Text");
                    }
                    else if (ConfigManager.Instance.ProductType == "AutoShare")
                    {
                        mTitle = String.Empty;
                    }
                    else
                    {
                        mTitle = resourcesFormStrings.GetString("SelectDestination.Text").ToUpper();
                    }

                    // BareMetalRecovery uses the multiple-destinations description in place of the
                    // backup one.
                    mDescription = string.Format(resourcesFormStrings.GetString("MultipleDestinations.Text"), mProductName);

                    break;
                case RuleTask.Restore:
                    break;
                case RuleTask.RestoreInactive:
                    mTitle = resourcesFormStrings.GetString("SelectInactivePlan.Text");
                    break;
            }
        }

        /// <summary>
        /// Runs every time the wizard shows this page. It rebuilds its state from Frame.Tag on each
        /// entry, but builds the provider buttons only once, guarded by mProviderIcons and by
        /// panel1's control count.
        /// </summary>
        void SelectProviderType2_PageEnter(object sender, PageEventArgs e)
        {
            // ParentForm must be a ConfigWizard. Otherwise parentForm is null and SetStepNumber
            // throws before the try block is reached.
            ConfigWizard parentForm = this.ParentForm as ConfigWizard;
            String sProviderName = String.Empty;

            parentForm.SetStepNumber(1);

            ruleConfig = (System.Collections.Hashtable)Frame.Tag;

            AutoShareTask autoShareTask = (AutoShareTask)ruleConfig["AutoShareTask"];

            // original_task puts back the task that a later page may have changed, so the checks
            // below and the commit logic see the task the wizard started with.
            if (ruleConfig.ContainsKey("original_task"))
            {
                ruleConfig["task"] = ruleConfig["original_task"];
            }
            // sProviderName stays empty when provider_name is absent. The name match below then
            // accepts only a provider whose Name compares equal to an empty string.
            if (ruleConfig.ContainsKey("provider_name"))
            {
                sProviderName = (string)ruleConfig["provider_name"];
            }
            // A drive being configured is the new plan's destination.
            if (mConfigureDriveLetter.Length > 0 && !ruleConfig.ContainsKey("preconfig"))
            {
                // The preconfig is written only once, so a later entry finds the key and keeps the
                // first temporary file. That file holds only the drive root under
                // ProviderSettings/dest and is named with a fresh GUID in the temp folder.
                Settings drive = new Settings(string.Empty, Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml"));
                drive.SaveSettingStr("ProviderSettings", "dest", mConfigureDriveLetter);
                ruleConfig["preconfig"] = drive;
            }

            try
            {
                // The registered providers are loaded once per page instance and reused on later
                // entries.
                if (mRegisteredProviders == null)
                {
                   string setting = ConfigManager.Instance.PathToConfig(
                       "providers\\RegisteredProviders.xml");
                   mRegisteredProviders = RegisteredProvider.LoadRegisteredProviderSettings(
                       setting);
                }

                // sConfigDisplayName is compared with each registered provider's Type. A
                // destination type not listed in the switch keeps the value Backup.
                string sConfigDisplayName = "Backup";
                DestinationType destType = (DestinationType)ruleConfig["destinationType"];
                switch (destType)
                {
                    case DestinationType.PhotoShare:
                        sConfigDisplayName = "Photo Share";
                        break;
                    case DestinationType.Sync:
                        sConfigDisplayName = "Sync";
                        break;
                    case DestinationType.AutoShare:
                        sConfigDisplayName = DestinationType.AutoShare.ToString();
                        // AutoShare shows step 0 instead of the step 1 set on entry.
                        parentForm.SetStepNumber(0);
                        break;
                    default:
                        // For the remaining destination types, Next stays disabled until a
                        // provider is picked, and the click handlers enable it again.
                        if (bProviderSelected == false)
                        {
                            EnableButton((int)PropertyIndexes.ButtonIndex.Next, false);
                        }
                        break;
                }

                // Each row of kvp is one registered provider for this product type. Column 1 must
                // parse as a Guid, or the constructor throws and the whole entry falls into the
                // catch below. Column 0 is the key for the icon table.
                String[,] kvp = mRegisteredProviders.GetSettingAll(ConfigManager.Instance.ProductType);

                // Buttons are built only when the icon table is missing or empty.
                if (mProviderIcons == null || mProviderIcons.Count == 0)
                {
                    mProviderIcons = new Hashtable();
                    mProviderButtons = new ArrayList();

                    if (kvp != null &&
                        kvp.GetLength(0) > 0)
                    {
                        for (int i = 0; i < kvp.GetLength(0); i++)
                        {
                            RegisteredProvider registeredProvider = RegisteredProvider.GetRegisteredProvider(new Guid(kvp[i, 1]));

                            // For subscribers, every registered provider object is marked as a
                            // subscription before it is matched.
                            if (autoShareTask == AutoShareTask.Subscriber)
                            {
                                registeredProvider.IsSubscription = true;
                            }

                            // Type and Name are both compared without regard to case.
                            if (String.Compare(registeredProvider.Type, sConfigDisplayName, true) == 0 &&
                                String.Compare(registeredProvider.Name, sProviderName, true) == 0)
                            {
                                Boolean bIsTypeMatch = true;
                                Branding brand = Branding.Instance;

                                // Of the two ids listed, only the second is excluded here. Every
                                // other id, the first one included, counts as a match.
                                switch (registeredProvider.Id)
                                {
                                    case "65A93041-ECCC-4AF3-B252-0DA99AF6F11A":
                                        bIsTypeMatch = true;
                                        break;

                                    case "EE699F2B-6727-4db9-A273-6F45E87DE701":
                                        bIsTypeMatch = false;
                                        break;
                                    default:
                                        bIsTypeMatch = true;
                                        break;
                                }

                                // A provider with AllowConfig false gets no button.
                                if (registeredProvider.AllowConfig)
                                {
                                    if (bIsTypeMatch)
                                    {
                                        registeredProvider.FriendlyName = GetFriendlyName(registeredProvider.Id, registeredProvider.FriendlyName);
                                        registeredProvider.LongDescription = GetLongDescription(registeredProvider);

                                        string path = ConfigManager.Instance.PathToConfig(
                                           "providers");
                                        ProviderSelectionButton providerButton = new ProviderSelectionButton();
                                        try
                                        {
                                            // Loading the provider serves only to get its icon. A
                                            // failure is logged, and the button is still added
                                            // without an image.
                                            IProvider Iprovider = RegisteredProvider.LoadProvider(path, registeredProvider);
                                            Stream stream = Iprovider.GetImageStream();
                                            if (stream != null)
                                            {
                                                // The image goes both on the button and into
                                                // mProviderIcons. ShowProviderConfigForm later reads
                                                // that table by provider.Name.
                                                mProviderIcons[kvp[i, 0]] = providerButton.ProviderImage.Image = Image.FromStream(stream);
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            DBG.ERROR("SelectProviderType2_PageEnter error loading icon: " + ex.ToString());
                                        }
                                        // The RegisteredProvider is kept in Tag so that clicks and
                                        // SetSelectedProviderButton can get it back from the
                                        // button.
                                        providerButton.Tag = registeredProvider;
                                        providerButton.ProviderLabel.Text = registeredProvider.FriendlyName;
                                        mProviderButtons.Add(providerButton);
                                        // This break leaves the for loop, so at most one button is
                                        // built: the first registered provider that passes every
                                        // test.
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }

                // Buttons are placed only while panel1 is empty, so entering the page again does
                // not add the buttons or their click handlers a second time.
                if (panel1.Controls.Count == 0)
                {
                    // More than five buttons are laid out in one row starting at x 5 and spaced
                    // 105 apart: 5, 110, 215 and so on, all at y 5.
                    if (mProviderButtons.Count > 5)
                    {
                        int xPos = 5;
                        foreach (ProviderSelectionButton providerButton in mProviderButtons)
                        {
                            panel1.Controls.Add(providerButton);
                            providerButton.Click += new EventHandler(ProviderSelectionButton_Click);
                            // Clicks on the button's image and label go to a handler that selects
                            // their parent button.
                            providerButton.ProviderImage.Click += new EventHandler(ProviderSelectionButtonChild_Click);
                            providerButton.ProviderLabel.Click += new EventHandler(ProviderSelectionButtonChild_Click);
                            providerButton.Location = new Point(xPos, 5);
                            xPos += 105;
                        }
                    }
                    else
                    {
                        // Up to five buttons are centered 100 apart. For a panel 500 wide with 3
                        // buttons: x = 250 - 48 = 202, no shift because the count is odd, minus
                        // 1*100 gives 102, so the buttons go at 102, 202 and 302. With 2 buttons:
                        // 202 + 50 - 100 = 152, giving 152 and 252.
                        int x = panel1.Size.Width / 2 - 48;

                        if (mProviderButtons.Count % 2 == 0)
                        {
                            x = x + 50;
                        }

                        int xAdjust = mProviderButtons.Count / 2;
                        x = x - (xAdjust * 100);

                        foreach (ProviderSelectionButton providerButton in mProviderButtons)
                        {
                            panel1.Controls.Add(providerButton);

                            providerButton.Click += new EventHandler(ProviderSelectionButton_Click);
                            providerButton.ProviderImage.Click += new EventHandler(ProviderSelectionButtonChild_Click);
                            providerButton.ProviderLabel.Click += new EventHandler(ProviderSelectionButtonChild_Click);
                            providerButton.Location = new Point(x, 10);
                            x += 100;
                        }
                    }
                }

                // Chooses which button, if any, to select. Without a stored selected_provider it
                // takes the only button, or the hard-disk button when configure_drive is set. With
                // one, it takes the button whose provider has the same Name.
                if (panel1.Controls.Count > 0)
                {
                    ProviderSelectionButton controller = null;
                    RegisteredProvider configuredProvider = ruleConfig["selected_provider"] as RegisteredProvider;
                    if (configuredProvider == null)
                    {
                        if (panel1.Controls.Count == 1)
                        {
                            controller = panel1.Controls[0] as ProviderSelectionButton;
                        }
                        // configure_drive overrides the single-button pick only when some button's
                        // provider class is HardDiskBackupProvider2. If several match, the last
                        // one wins.
                        if (ruleConfig.ContainsKey("configure_drive"))
                        {
                            foreach (ProviderSelectionButton providerButton in mProviderButtons)
                            {
                                RegisteredProvider registeredProvider = providerButton.Tag as RegisteredProvider;
                                if (String.Compare(registeredProvider.Class, "Galvilix.BMU.Providers.HardDiskBackupProvider2", true) == 0)
                                {
                                    controller = providerButton;
                                }
                            }
                        }
                    }
                    else
                    {
                        foreach (ProviderSelectionButton providerButton in mProviderButtons)
                        {
                            RegisteredProvider registeredProvider = providerButton.Tag as RegisteredProvider;
                            if (registeredProvider != null && registeredProvider.Name == configuredProvider.Name)
                            {
                                controller = providerButton;
                            }
                        }

                    }

                    // Passing null here shows the "select a provider" prompt instead of a config
                    // form. A provider chosen here counts as picked, as a click on it does (a lone
                    // provider's button is hidden, so it cannot be clicked).
                    if (controller != null)
                    {
                        ProviderSelectionButton_Click(controller, EventArgs.Empty);
                    }
                    else
                    {
                        SetSelectedProviderButton(controller);
                    }
                }

                // With a single provider there is nothing to choose, so its button and panel3 are
                // hidden. For Sync or AutoShare the config panel is also enlarged.
                if (panel1.Controls.Count == 1)
                {
                    panel1.Controls[0].Visible = false;
                    panel3.Visible = false;
                    DisplayForAutoSyncOnly(destType);
                }
                RuleTask curTask = (RuleTask)ruleConfig["task"];

                // For RestoreInactive, label2 asks for the job location only once a provider has
                // been picked, and is blank before that.
                if (curTask == RuleTask.RestoreInactive)
                {
                    if (bProviderSelected == false)
                    {
                        label2.Text = String.Empty;
                    }
                    else
                    {
                        label2.Text = resourcesFormStrings.GetString("SelectJobLocation.Text");
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure while building or selecting is logged, and the page stays in
                // whatever state it had reached.
                DBG.ERROR("SelectProviderType2_PageEnter error: " + ex.ToString());
            }
        }

        /// <summary>
        /// Saves the config panel's current settings into provider_instance_settings for the pages
        /// that follow.
        /// </summary>
        void SelectProviderType2_PageLeave(object sender, PageEventArgs e)
        {
            if (IsDisposed)
            {
                throw new ObjectDisposedException("Object Disposed");
            }

            ruleConfig = (System.Collections.Hashtable)Frame.Tag;
            Settings currentProviderInstanceSetting = this.mProviderConfigPanelContainer.Serialize();
            ruleConfig["provider_instance_settings"] = currentProviderInstanceSetting;
        }

        /// <summary>
        /// Returning false keeps the wizard on this page. ruleConfig must already be set, which
        /// PageEnter does; the task and job name are read from the config panel.
        /// </summary>
        public override bool GoNextPage()
        {
            if (IsDisposed)
            {
                throw new ObjectDisposedException("Object Disposed");
            }

            AutoShareTask autoShareTask = (AutoShareTask)ruleConfig["AutoShareTask"];
            string Task = this.mProviderConfigPanelContainer.GetTask();
            string planName = this.mProviderConfigPanelContainer.GetJobName();
            // Names are collected only from plans whose stored AutoShareTask equals this panel's
            // task. The plan whose settings are being changed is skipped.
            string[] BackupSetNames = EnumExistingBackupSetNames(Task);

            // check if this new plan has duplicate plan name as the existing group plan,
            foreach (string BackupSetName in BackupSetNames)
            {
                // Names are compared without regard to case. An empty plan name also matches any
                // plan with the same task and no stored name, so that case shows the duplicate
                // dialog before the empty-name check below.
                if (String.Compare(BackupSetName, planName, true) == 0)
                {
                    string warning = String.Format(resourcesFormStrings.GetString(
                        "MessageBoxSharePlan.Text"), planName);
                    DuplicateShareDlg dlgMBox1 = new DuplicateShareDlg(warning);
                    dlgMBox1.ShowDialog();
                    return false;
                }
            }

            // create sharing circles
            if (autoShareTask == AutoShareTask.Publisher)
            {
                // A publisher must name the share before the server is asked about it.
                if (String.IsNullOrEmpty(planName))
                {
                    string release2warning = String.Format("\nPlease provide a name for your Sharing Circle.");
                    DuplicateShareDlg dlgMBox2 = new DuplicateShareDlg(release2warning);
                    dlgMBox2.ShowDialog();
                    return false;
                }

                string docSummary = string.Empty;
                WebClientManager clientMgr = new WebClientManager();

                try
                {
                    // check for all of my available sharing circles, not just the delivery ones
                    // only include active Sharing Circles
                    docSummary = clientMgr.DoGetShareSummary(ConfigManager.Instance.UserName, planName, 3);
                }
                finally
                {
                    // The finally disposes the client even when the request throws. That exception
                    // is not caught here and leaves GoNextPage.
                    if (clientMgr != null)
                    {
                        clientMgr.Dispose();
                    }
                }

                // Whether the name is refused depends only on isValidStatus of the server's reply.
                ResponseParser rp = new ResponseParser(docSummary);
                if (rp != null && rp.isValidStatus())
                {
                    // found a plan with this name, show error message and bail
                    string release2warning = String.Format("You already have a Sharing Circle named \"{0}\", please choose another name.", planName);
                    DuplicateShareDlg dlgMBox2 = new DuplicateShareDlg(release2warning);
                    dlgMBox2.ShowDialog();
                    return false;
                }

                // The publisher's plan name is passed on to InvitationList. This page does not
                // commit a publisher plan.
                ruleConfig["provider_instance_name"] = planName;

                Go(typeof(InvitationList));
                return true;
            }
            else if (autoShareTask == AutoShareTask.Subscriber)
            {
                // The flag is reset so that only a successful ValidatePlan run clears it.
                // ValidatePlan runs synchronously on the UI thread, with no progress window.
                bNotValidated = true;
                this.ValidatePlan();

                System.Windows.Forms.Cursor.Current = Cursors.Default;
                if (bNotValidated)
                {
                    return false;
                }
                // For the first of the listed provider ids, a subscriber must have at least one
                // share in subscribe_share_list, and then the method returns true without
                // committing. Other providers fall through to PerformCommitProcess.
                if (String.Compare((string)ruleConfig["provider_type"], "65A93041-ECCC-4AF3-B252-0DA99AF6F11A", true) == 0)
                {
                    if (ruleConfig["subscribe_share_list"] == null || ((string[])ruleConfig["subscribe_share_list"]).Length <= 0)
                    {
                        string release2warning1 = "Please select a Sharing Circle in order to continue.";
                        MessageBox.Show(this, release2warning1, "Select a Sharing Circle", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return false;
                    }
                    else
                    {
                        return true;
                    }
                }
            }

            return this.PerformCommitProcess();
        }

        /// <summary>
        /// Commits the configured plan, or checks it and moves on, choosing the path by
        /// provider_type and then by task and destination. Returning false keeps the user on the
        /// page.
        /// </summary>
        public bool PerformCommitProcess()
        {
            AutoShareTask autoShareTask = (AutoShareTask)ruleConfig["AutoShareTask"];

            // Either of the two listed provider ids commits the whole ruleConfig through the
            // panel, which shows its own message when the commit fails.
            if (String.Compare((String)ruleConfig["provider_type"], "65A93041-ECCC-4AF3-B252-0DA99AF6F11A", true) == 0 ||
                String.Compare((String)ruleConfig["provider_type"], "EE699F2B-6727-4db9-A273-6F45E87DE701", true) == 0)
            {
                Settings currentProviderInstanceSetting = this.mProviderConfigPanelContainer.Serialize();
                ruleConfig["provider_instance_settings"] = currentProviderInstanceSetting;
                try
                {
                    mCommitSuccess = mProviderConfigPanelContainer.CommitConfiguration(ruleConfig);

                    if (!mCommitSuccess)
                    {
                        // commit will show a message box if there's an issue
                        return false;
                    }

                    // The flag is saved only when the key holds true. A missing key leaves the
                    // stored setting unchanged.
                    if (ruleConfig["DontShowEnticePublishPlan"] != null && (Boolean)ruleConfig["DontShowEnticePublishPlan"])
                    {
                        // save "DON'T show this ..." flag
                        ConfigManager.Instance.SaveSettingStr(ConfigManager.ConfigFile.BMUConfigFile,
                            "Behavior", "ShowEnticeMessage", Boolean.FalseString);
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show(this,
                        String.Format(resourcesFormStrings.GetString("MessageBoxSettingError.Text"), mCompanyName, mTechSupportInfo),
                        resourcesFormStrings.GetString("MessageBoxSettingErrorCaption.Text"),
                        MessageBoxButtons.OK, MessageBoxIcon.Error);
                    DBG.ERROR("SelectProviderType2::GoNextPage() - " + ex.ToString());
                    return false;
                }

                // Each non-null config entry is written to the log by its ToString.
                DBG.INFO("SelectProviderType2::GoNextPage() - Config:");
                foreach (string key in ruleConfig.Keys)
                {
                    if (ruleConfig[key] != null)
                    {
                        DBG.INFO(key + " = " + ruleConfig[key].ToString());
                    }
                }

                // SendConfig is read from the provider settings as text. A value that is neither
                // true nor false makes Convert.ToBoolean throw, and nothing here catches it.
                bool sendConfigInfo = System.Convert.ToBoolean(currentProviderInstanceSetting.GetSettingStr("ProviderSettings", "SendConfig", "false"));
                if (sendConfigInfo)
                {
                    SendConfigInfo(currentProviderInstanceSetting);
                }

                return true;
            }
            else if (String.Compare((String)ruleConfig["provider_type"], "65A93041-ECCC-4AF3-B252-0DA99AF6F11A", true) == 0)
            {
                Settings currentProviderInstanceSetting = this.mProviderConfigPanelContainer.Serialize();
                ruleConfig["provider_instance_settings"] = currentProviderInstanceSetting;
                try
                {
                    if (autoShareTask == AutoShareTask.Publisher)
                    {
                        mCommitSuccess = mProviderConfigPanelContainer.CommitConfiguration(ruleConfig);
                    }
                    else
                    {
                        Settings currentProviderInstanceSettings = (Settings)ruleConfig["provider_instance_settings"];
                        mCommitSuccess = mProviderConfigPanelContainer.CommitConfiguration(
                            currentProviderInstanceSettings,
                            (RuleTask)ruleConfig["task"],
                            false);
                    }

                    if (!mCommitSuccess)
                    {
                        MessageBox.Show(this,
                            String.Format(resourcesFormStrings.GetString("MessageBoxSettingError.Text"), mCompanyName, mTechSupportInfo),
                            resourcesFormStrings.GetString("MessageBoxSettingErrorCaption.Text"),
                            MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return false;
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show(this,
                        String.Format(resourcesFormStrings.GetString("MessageBoxSettingError.Text"), mCompanyName, mTechSupportInfo),
                        resourcesFormStrings.GetString("MessageBoxSettingErrorCaption.Text"),
                        MessageBoxButtons.OK, MessageBoxIcon.Error);
                    DBG.ERROR("SelectProviderType2::GoNextPage() - " + ex.ToString());
                    return false;
                }

                DBG.INFO("SelectProviderType2::GoNextPage() - Config:");
                foreach (string key in ruleConfig.Keys)
                {
                    if (ruleConfig[key] != null)
                    {
                        DBG.INFO(key + " = " + ruleConfig[key].ToString());
                    }
                }

                bool sendConfigInfo = System.Convert.ToBoolean(currentProviderInstanceSetting.GetSettingStr("ProviderSettings", "SendConfig", "false"));
                if (sendConfigInfo)
                {
                    SendConfigInfo(currentProviderInstanceSetting);
                }
                return true;
            }
            else
            {
                // For every other provider, the task and then the destination type decide what
                // happens.
                RuleTask rgTask = (RuleTask)ruleConfig["task"];
                DestinationType destinationType = (DestinationType)ruleConfig["destinationType"];
                String buildType = (String)ruleConfig["build_type"];

                if (rgTask == RuleTask.CHANGESETTINGS)
                {
                    // An existing plan: the panel checks its settings under the plan's own id and
                    // job name and commits them; they then replace the plan's settings file.
                    Settings plan = (Settings)ruleConfig["preconfig"];
                    try
                    {
                        if (!mProviderConfigPanelContainer.ValidateSettings((string)ruleConfig["provider_instance_id"], mProviderConfigPanelContainer.GetJobName(), ruleConfig))
                        {
                            return false;
                        }
                        Settings changed = mProviderConfigPanelContainer.Serialize();
                        ruleConfig["provider_instance_settings"] = changed;
                        if (!mProviderConfigPanelContainer.CommitConfiguration(changed, rgTask))
                        {
                            return false;
                        }
                        // Overwrites the plan's original settings file with the committed copy.
                        // preconfig must be present here; otherwise plan is null, and the copy
                        // throws into the catch below.
                        File.Copy(changed.XMLFileName, plan.XMLFileName, true);
                        return true;
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(this,
                            String.Format(resourcesFormStrings.GetString("MessageBoxSettingError.Text"), mCompanyName, mTechSupportInfo),
                            resourcesFormStrings.GetString("MessageBoxSettingErrorCaption.Text"),
                            MessageBoxButtons.OK, MessageBoxIcon.Error);
                        DBG.ERROR("SelectProviderType2::PerformCommitProcess() - " + ex.ToString());
                        return false;
                    }
                }

                // The restore tasks check rules but do not commit. When no inclusion path is
                // enabled, the user is sent back to QuickPick3.
                if (rgTask == RuleTask.Restore ||
                    rgTask == RuleTask.RestoreInactive)
                {
                    ProcessingRules rules = ruleConfig["configured_rules"] as ProcessingRules;
                    CheckRules(rules);
                    if (!InclusionRulesEnabled(rules))
                    {
                        MessageBox.Show(this, string.Format(resourcesFormStrings.GetString("NoInclusionRulesMsg.Text"),
                            mProductName), resourcesFormStrings.GetString("NoInclusionRulesCaption.Text"));
                        Go(typeof(QuickPick3));
                    }
                    else
                    {
                        // restore and restore inactive does NOT commit to destination so abort here
                        RuleTask origTask = (RuleTask)ruleConfig["original_task"];

                        // original_task must be in ruleConfig, since unboxing a missing value
                        // throws. A plain Restore also returns true, through the final return.
                        if (origTask == RuleTask.RestoreInactive)
                        {
                            return true;
                        }
                    }
                }
                else if (destinationType == DestinationType.Sync)
                {
                    // A sync plan is set up on this page alone: its folders are checked, then
                    // committed.
                    bNotValidated = true;
                    ValidatePlan();
                    // The commit runs only when validation cleared the flag; the && skips it
                    // otherwise.
                    return !bNotValidated && mProviderConfigPanelContainer.CommitConfiguration(ruleConfig);
                }
                else if (!mIsLastPage)
                {
                    // A drive being configured: its destination is checked, then the user picks
                    // what to back up.
                    progressWnd = new ProgressWindow(Branding.NameType.ProductName);
                    // DoValidateProc runs on a pool thread and reports to the modal progress
                    // window. The result is read from bNotValidated once the dialog closes.
                    ThreadPool.QueueUserWorkItem(new WaitCallback(DoValidateProc), progressWnd);
                    progressWnd.ShowDialog(this);
                    if (bNotValidated)
                    {
                        return false;
                    }
                    // Go moves the wizard to QuickPick3, and the method still returns true.
                    Go(typeof(QuickPick3));
                }

                return true;
            }
        }

        /// <summary>
        /// Commits on a worker thread while reporting progress. Publishers commit the whole
        /// ruleConfig. Others commit provider_instance_settings for the current task, as the copy
        /// source when copy_oneclick is true.
        /// </summary>
        private void DoCommitProc(object status)
        {
            progressCallback = status as IProgressCallback;
            progressCallback.Begin(0, 100);
            progressCallback.SetRange(0, 100);
            progressCallback.SetText(resourcesFormStrings.GetString("Committing.Text"));

            System.Windows.Forms.Cursor.Current = Cursors.WaitCursor;

            ruleConfig = (System.Collections.Hashtable)Frame.Tag;

            bool setAsSource = false;
            if (ruleConfig.ContainsKey("copy_oneclick"))
            {
                // copy_oneclick is turned into text and then parsed, so it may hold either a bool
                // or the strings True and False.
                setAsSource = System.Convert.ToBoolean(ruleConfig["copy_oneclick"].ToString());
            }

            AutoShareTask autoShareTask = (AutoShareTask)ruleConfig["AutoShareTask"];

            if (autoShareTask == AutoShareTask.Publisher)
            {
                mCommitSuccess = mProviderConfigPanelContainer.CommitConfiguration(ruleConfig);
            }
            else
            {
                Settings currentProviderInstanceSettings = (Settings)ruleConfig["provider_instance_settings"];
                mCommitSuccess = mProviderConfigPanelContainer.CommitConfiguration(currentProviderInstanceSettings, (RuleTask)ruleConfig["task"], setAsSource);
            }

            // On abort it records the cancel in mUserCancelled and returns without ending the
            // progress or restoring the cursor.
            if (progressCallback.IsAborting)
            {
                mUserCancelled = true;
                return;
            }

            System.Windows.Forms.Cursor.Current = Cursors.Default;
            if ((object)progressCallback != null)
            {
                progressCallback.End();
            }
        }

        /// <summary>
        /// The first pick switches the left panel background and enables Next. Later picks only
        /// change the selection.
        /// </summary>
        private void ProviderSelectionButton_Click(object sender, EventArgs e)
        {
            if (bProviderSelected == false)
            {
                SetLeftPanelBackground();
                EnableButton((int)PropertyIndexes.ButtonIndex.Next, true);
                bProviderSelected = true;
            }
            ProviderSelectionButton psb = sender as ProviderSelectionButton;
            SetSelectedProviderButton(psb);
        }
        /// <summary>
        /// Clicks on the image and label land here. Their Parent must be the
        /// ProviderSelectionButton; otherwise null is passed and the prompt panel is shown.
        /// </summary>
        private void ProviderSelectionButtonChild_Click(object sender, EventArgs e)
        {
            if (bProviderSelected == false)
            {
                SetLeftPanelBackground();
                EnableButton((int)PropertyIndexes.ButtonIndex.Next, true);
                bProviderSelected = true;
            }
            Control ctrl = sender as Control;
            ProviderSelectionButton psb = ctrl.Parent as ProviderSelectionButton;
            SetSelectedProviderButton(psb);
        }


        #region Helper Methods

        /// <summary>
        /// Validates the chosen destination on a pool thread. The culture is set again so that
        /// resource strings on this thread match the page. It assigns a new instance id, checks the
        /// settings, asks for a password on secure destinations, and checks the destination for
        /// backup-type tasks, stepping the progress bar along the way.
        /// </summary>
        private void DoValidateProc(object status)
        {
            Thread.CurrentThread.CurrentUICulture = new CultureInfo(ConfigurationManager.AppSettings["CurrentUICulture"]);

            progressCallback = status as IProgressCallback;
            progressCallback.Begin(0, 100);
            progressCallback.SetRange(0, 100);
            progressCallback.SetText(resourcesFormStrings.GetString("Validating.Text"));

            System.Windows.Forms.Cursor.Current = Cursors.WaitCursor;

            ruleConfig = (System.Collections.Hashtable)Frame.Tag;

            // note SendConfig() sends this instance ID to the server, ensure new instance ID repopulates ruleconfig 
            String nextInstanceID = ConfigLogic.AssignNewInstanceID(ruleConfig);

            // Each abort check returns at once without calling End and leaves bNotValidated
            // unchanged.
            if (progressCallback.IsAborting)
            {
                return;
            }

            progressCallback.StepTo(10);

            // On a settings failure the progress is ended and bNotValidated keeps its current
            // value.
            // The plan's name, when the wizard was given one, is the job name the provider
            // checks against the backups already at the destination.
            if (mProviderConfigPanelContainer.ValidateSettings(nextInstanceID, (ruleConfig["provider_instance_name"] as string) ?? String.Empty, ruleConfig) == false)
            {
                if ((object)progressCallback != null)
                {
                    progressCallback.End();
                }
                return;
            }

            if (progressCallback.IsAborting)
            {
                return;
            }

            progressCallback.StepTo(25);

            Settings currentProviderInstanceSetting = mProviderConfigPanelContainer.Serialize();
            ruleConfig["provider_instance_settings"] = currentProviderInstanceSetting;

            // secure is read as text, and a missing value counts as false. An unsecured
            // destination needs no password and passes this step.
            bool isSecure = System.Convert.ToBoolean(currentProviderInstanceSetting.GetSettingStr(
                "ProviderSettings",
                "secure", bool.FalseString));
            if (!isSecure)
            {
                bNotValidated = false;
            }
            else
            {
                // A V1 job gets a new password through SetPasswordDialog. Any other job must be
                // given a password that the panel accepts.
                if (mProviderConfigPanelContainer.IsV1Job())
                {
                    SetPasswordDialog setPassDlg = new SetPasswordDialog();
                    System.Windows.Forms.DialogResult result = setPassDlg.ShowDialog();
                    if (progressCallback.IsAborting)
                    {
                        return;
                    }
                    progressCallback.StepTo(50);

                    // Cancelling the password dialog ends the progress and leaves bNotValidated as
                    // it was.
                    if (result != DialogResult.OK)
                    {
                        if ((object)progressCallback != null)
                        {
                            progressCallback.End();
                        }
                        return;
                    }

                    // DPAPI machine scope lets any account on this machine unprotect the value.
                    // UI_FORBIDDEN stops any prompt. Unprotecting needs the same entropy string,
                    // "Galvilix.BMU.Configuration".
                    String protectedPassword = DataProtection.ProtectData(setPassDlg.Password.Text,
                        "Galvilix.BMU.Configuration",
                        Microsoft.Samples.DPAPI.NativeMethods.CryptProtectFlags.CRYPTPROTECT_UI_FORBIDDEN | Microsoft.Samples.DPAPI.NativeMethods.CryptProtectFlags.CRYPTPROTECT_LOCAL_MACHINE);
                    currentProviderInstanceSetting.SaveSettingStr("ProviderSettings",
                        "encryption_password", protectedPassword);

                    bNotValidated = false;
                }
                else
                {
                    AskPassword askPassword = new AskPassword();
                    bool isPasswordValid = false;

                    // Loops until IsPasswordValid accepts a password. Cancelling the dialog or
                    // aborting the progress leaves the loop, and an exception from the check is
                    // logged before the dialog is shown again.
                    while (!isPasswordValid)
                    {
                        if (progressCallback.IsAborting)
                        {
                            return;
                        }
                        System.Windows.Forms.DialogResult result = askPassword.ShowDialog();
                        if (progressCallback.IsAborting)
                        {
                            return;
                        }
                        progressCallback.StepTo(60);

                        if (result != DialogResult.OK)
                        {
                            if ((object)progressCallback != null)
                            {
                                progressCallback.End();
                            }
                            return;
                        }

                        try
                        {
                            isPasswordValid = mProviderConfigPanelContainer.IsPasswordValid(askPassword.Password.Text);

                            if (progressCallback.IsAborting)
                            {
                                return;
                            }

                            progressCallback.StepTo(70);

                            if (isPasswordValid)
                            {
                                String protectedPassword = DataProtection.ProtectData(askPassword.Password.Text,
                                    "Galvilix.BMU.Configuration",
                                    Microsoft.Samples.DPAPI.NativeMethods.CryptProtectFlags.CRYPTPROTECT_UI_FORBIDDEN | Microsoft.Samples.DPAPI.NativeMethods.CryptProtectFlags.CRYPTPROTECT_LOCAL_MACHINE);
                                currentProviderInstanceSetting.SaveSettingStr("ProviderSettings",
                                    "encryption_password", protectedPassword);
                                bNotValidated = false;
                            }
                        }
                        catch (Exception ex)
                        {
                            DBG.ERROR("SelectProviderType2::DoValidateProc() - " + ex.ToString());
                        }
                    }
                }
            }

            // The flag starts true and only the subscriber and sync paths set it true again,
            // so after one successful validation later runs of this method pass this check.
            if (bNotValidated)
            {
                if ((object)progressCallback != null)
                {
                    progressCallback.End();
                }
                return;
            }

            if (progressCallback.IsAborting)
            {
                return;
            }

            progressCallback.StepTo(80);

            // Other tasks skip the destination check and finish with the flag as the password step
            // left it.
            if ((RuleTask)ruleConfig["task"] == RuleTask.Backup ||
                (RuleTask)ruleConfig["task"] == RuleTask.BareMetalRecovery ||
                (RuleTask)ruleConfig["task"] == RuleTask.Restore)
            {
                // The new instance id is written into the settings before the destination is
                // checked.
                currentProviderInstanceSetting.SaveSettingStr("ProviderSettings", "InstanceID", nextInstanceID);

                try
                {
                    SpaceInfo status_info = mProviderConfigPanelContainer.ValidateConfiguration(currentProviderInstanceSetting);

                    if (progressCallback.IsAborting)
                    {
                        return;
                    }

                    progressCallback.StepTo(90);

                    ruleConfig["config_panel_container"] = mProviderConfigPanelContainer;
                    // Incongruent returns with bNotValidated unchanged.
                    if (status_info.ProviderDestinationStatus == ProviderDestinationStatus.Incongruent)
                    {
                        //Nothing to do, because provider already shows the Dialog box
                        if ((object)progressCallback != null)
                        {
                            progressCallback.End();
                        }

                        return;
                    }
                    else
                    {
                        ruleConfig["space_info"] = status_info;
                    }
                    bNotValidated = false;
                }
                catch (Galvilix.Utility.ConfigurationException ex)
                {
                    MessageBox.Show(this,
                        String.Format(resourcesFormStrings.GetString("MessageBoxConfigDest.Text"), ex.Message),
                        resourcesFormStrings.GetString("MessageBoxConfigDestCaption.Text"),
                        MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(this,
                        String.Format(resourcesFormStrings.GetString("MessageBoxConfigDest.Text"), ex.Message),
                        resourcesFormStrings.GetString("MessageBoxConfigDestCaption.Text"),
                        MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }     
            
            System.Windows.Forms.Cursor.Current = Cursors.Default;
            if ((object)progressCallback != null)
            {
                // StepTo 100 and End run on every path that reaches this point, including after a
                // caught exception.
                progressCallback.StepTo(100);
                progressCallback.End();
            }
        }

        /// <summary>
        /// The synchronous variant used for subscribers and Sync, with no progress window and no
        /// password step. It validates with an empty job name. For Backup, BareMetalRecovery and
        /// Restore it then records the plan name and checks the destination; any other task passes
        /// at once.
        /// </summary>
        private void ValidatePlan()
        {
            Thread.CurrentThread.CurrentUICulture = new CultureInfo(ConfigurationManager.AppSettings["CurrentUICulture"]);
            
            ruleConfig = (System.Collections.Hashtable)Frame.Tag;

            // note SendConfig() sends this instance ID to the server, ensure new instance ID repopulates ruleconfig 
            String nextInstanceID = ConfigLogic.AssignNewInstanceID(ruleConfig);
            if (mProviderConfigPanelContainer.ValidateSettings(nextInstanceID, String.Empty, ruleConfig) == false)
            {
                return;
            }

            Settings currentProviderInstanceSetting = mProviderConfigPanelContainer.Serialize();
            ruleConfig["provider_instance_settings"] = currentProviderInstanceSetting;

            if ((RuleTask)ruleConfig["task"] == RuleTask.Backup ||
                (RuleTask)ruleConfig["task"] == RuleTask.BareMetalRecovery ||
                (RuleTask)ruleConfig["task"] == RuleTask.Restore)
            {
                currentProviderInstanceSetting.SaveSettingStr("ProviderSettings", "InstanceID", nextInstanceID);
                AutoShareTask autoShareTask = (AutoShareTask)ruleConfig["AutoShareTask"];
                // Subscribers take the plan name from Instance/User Name, everyone else from
                // ProviderSettings/usermachine. A missing value gives an empty name.
                if (autoShareTask == AutoShareTask.Subscriber)
                {
                    string userMachine = currentProviderInstanceSetting.GetSettingStr("Instance", "User Name", String.Empty);
                    ruleConfig["provider_instance_name"] = userMachine;
                }
                else
                {
                    string userMachine = currentProviderInstanceSetting.GetSettingStr("ProviderSettings",
                        "usermachine", String.Empty);
                    ruleConfig["provider_instance_name"] = userMachine;
                }
                try
                {
                    SpaceInfo status_info = mProviderConfigPanelContainer.ValidateConfiguration(
                        currentProviderInstanceSetting);

                    ruleConfig["config_panel_container"] = mProviderConfigPanelContainer;
                    if (status_info.ProviderDestinationStatus == ProviderDestinationStatus.Incongruent)
                    {
                        //Nothing to do, because provider already shows the Dialog box
                        return;
                    }
                    else
                    {
                        ruleConfig["space_info"] = status_info;
                    }
                    // Only a destination that is not Incongruent, checked without an exception,
                    // clears the flag on this path.
                    bNotValidated = false;
                }
                catch (Galvilix.Utility.ConfigurationException ex)
                {
                    MessageBox.Show(this,
                        String.Format(resourcesFormStrings.GetString("MessageBoxConfigDest.Text"), ex.Message),
                        resourcesFormStrings.GetString("MessageBoxConfigDestCaption.Text"),
                        MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(this,
                        String.Format(resourcesFormStrings.GetString("MessageBoxConfigDest.Text"), ex.Message),
                        resourcesFormStrings.GetString("MessageBoxConfigDestCaption.Text"),
                        MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            else
            {
                bNotValidated = false;
            }

            // The early returns above leave the cursor as it was.
            System.Windows.Forms.Cursor.Current = Cursors.Default;
        }

        /// <summary>
        /// Walks the enabled rules twice, and each pass stops at its first hit. A path is checked
        /// only when it contains a drive separator and is not a bare root: D:\Photos is checked,
        /// D:\ is not.
        /// </summary>
        private void CheckRules(ProcessingRules rules)
        {
            string colonSlash = ":" + Path.DirectorySeparatorChar;

            bool bHaveUserPath = false;
            // First pass: looks for a user-profile path whose user folder no longer exists, as
            // IsBadUserRulePath judges it.
            foreach (ProcessingRules.ProcessingRuleRow rule in rules.ProcessingRule)
            {
                if (rule.Enabled == false)
                {
                    // these don't actually need to exist
                    continue;
                }
                PathSpec[] pathSpecs = ProcessingRulesHelper.GetPathsForRule(rule);

                foreach (PathSpec spec in pathSpecs)
                {
                    if (spec.Path.IndexOf(colonSlash) != -1 &&
                        !spec.Path.EndsWith(colonSlash))
                    {
                        if (IsBadUserRulePath(spec.Path))
                        {
                            bHaveUserPath = true;
                            break;
                        }
                    }
                }

                if (bHaveUserPath)
                {
                    // we only need one
                    break;
                }
            }

            bool boolMissingRule = false;
            // Second pass: looks for a folder that does not exist and is not such a user-profile
            // path.
            foreach (ProcessingRules.ProcessingRuleRow rule in rules.ProcessingRule)
            {
                if (rule.Enabled == false)
                {
                    // these don't actually need to exist
                    continue;
                }
                PathSpec[] pathSpecs = ProcessingRulesHelper.GetPathsForRule(rule);

                foreach (PathSpec spec in pathSpecs)
                {
                    if (spec.Path.IndexOf(colonSlash) != -1 &&
                        !spec.Path.EndsWith(colonSlash))
                    {
                        if (!Directory.Exists(spec.Path) &&
                            !IsBadUserRulePath(spec.Path))
                        {
                            boolMissingRule = true;
                            break;
                        }
                    }
                }

                if (boolMissingRule)
                {
                    // we only need one
                    break;
                }
            }
        }

        /// <summary>
        /// Only for Sync with a sync destination, or AutoShare with an AutoShare destination.
        /// panel2 is brought to the top and given a fixed size at y 8, covering the area where the
        /// hidden buttons were.
        /// </summary>
        private void DisplayForAutoSyncOnly(DestinationType destType)
        {
            if ((ConfigManager.Instance.ProductType == "Sync" && destType == DestinationType.Sync) ||
                (ConfigManager.Instance.ProductType == "AutoShare" && destType == DestinationType.AutoShare))
            {
                panel2.BringToFront();
                panel1.SendToBack();
                mProviderConfigPanelContainer.Size = new System.Drawing.Size(544, 368);
                panel2.Size = new System.Drawing.Size(544, 376);
                panel2.Location = new Point(0, 8);
            }
        }

        /// <summary>
        /// Makes provider the selected one in ruleConfig and shows its config form. It writes
        /// selected_provider, provider_type (the id string) and provider_name, caches the rules
        /// under &lt;Name&gt;_rules, and points configured_rules at them.
        /// </summary>
        private void ShowProviderConfigForm(RegisteredProvider provider)
        {
            ruleConfig = (System.Collections.Hashtable)Frame.Tag;
            ruleConfig["selected_provider"] = provider;
            System.Text.StringBuilder key = new System.Text.StringBuilder();
            string providerId = provider.Id;
            ruleConfig["provider_type"] = providerId;

            ruleConfig["provider_name"] = provider.Name;
            key.AppendFormat("{0}_rules", provider.Name);
            // Rules are built once per provider name. Picking the same provider again reuses the
            // cached rules, edits included.
            if (ruleConfig.ContainsKey(key.ToString()) == false)
            {
                ProcessingRules rules = new ProcessingRules();

                System.Text.StringBuilder ruleFile = new System.Text.StringBuilder();
                ruleFile.AppendFormat("config\\{0}.DefaultRules.xml", provider.Name);
                String rulesFilePath = ConfigManager.Instance.PathToConfig(ruleFile.ToString());
                // A provider-specific config\<Name>.DefaultRules.xml takes priority over the
                // shared DefaultRules.xml.
                if (File.Exists(rulesFilePath))
                {
                    rules.ReadXml(rulesFilePath);
                }
                else
                {
                    rules.ReadXml(ConfigManager.Instance.PathToConfig("config\\DefaultRules.xml"));
                }

                #region TGR-2145 fix SOMETIMES THE COMBO BOX TEXT WILL NOT DISPLAY ON THE GUI 
                // DefaultRule falls back to a fixed rule id when the registered provider has none.
                String defaultRuleRegisteryKey = mRegisteredProviders.GetSettingStr(providerId,
                    "DefaultRule", "D3426A11-4DA5-43bd-946B-B66F6907C30A");
                ProcessingRulesHelper.AddDrivesToRule(rules, providerId, false, ConfigurationManager.AppSettings["RuleType"]);
                ProcessingRulesHelper.UpdateFilterToProviderRule(rules, true);

                // we don't want old registered providers showing rules for all drives
                if (Convert.ToBoolean(mRegisteredProviders.GetSettingStr(providerId,
                    "ShowBaseRules", Boolean.TrueString)) == false)
                {
                    string[] rulesToShow = new string[] { defaultRuleRegisteryKey };
                    rules = ProcessingRulesHelper.FilterByRuleIds(rules, rulesToShow);
                }
                #endregion

                ruleConfig[key.ToString()] = rules;
            }
            ruleConfig["configured_rules"] = ruleConfig[key.ToString()];

            // The key becomes <Name>_rules_default_rule_id and always gets the fixed id, not the
            // DefaultRule value read above.
            key.Append("_default_rule_id");
            ruleConfig[key.ToString()] = "D3426A11-4DA5-43bd-946B-B66F6907C30A";
            Guid newProviderId = new Guid(providerId);
            // The panel is reset only when the provider id changes, so picking the same provider
            // again keeps what the user has typed. mProviderId starts as Guid.Empty, so the first
            // pick always switches.
            if (newProviderId != mProviderId)
            {
                mProviderId = newProviderId;
                if (ruleConfig.ContainsKey("preconfig"))
                {
                    // The preconfig settings are put on the panel before SetProvider is called.
                    mProviderConfigPanelContainer.Settings = (Settings)ruleConfig["preconfig"];
                }
                mProviderConfigPanelContainer.SetProvider(newProviderId, ruleConfig);
                // An existing plan keeps its job name.
                if ((RuleTask)ruleConfig["task"] == RuleTask.CHANGESETTINGS)
                {
                    // The job name comes from preconfig's usermachine, falling back to
                    // provider_instance_name.
                    mProviderConfigPanelContainer.SetJobName(((Settings)ruleConfig["preconfig"]).GetSettingStr("ProviderSettings", "usermachine", (string)ruleConfig["provider_instance_name"]));
                }
            }

            // TGR-2232 the autoshare treeview has the provider description
            if (!ConfigManager.Instance.ProductType.Equals("AutoShare"))
            {
                label1.Text = provider.FriendlyName;
                label2.Text = provider.LongDescription;
                // Without an icon stored under provider.Name, the picture box is cleared.
                pictureBox1.Image = mProviderIcons[provider.Name] as Image;
            }
            RuleTask curTask = (RuleTask)ruleConfig["task"];
            if (curTask == RuleTask.RestoreInactive)
            {
                // The panel must implement IProviderConfigPanel here; otherwise tmpConfigPanel is
                // null and the call throws.
                IProviderConfigPanel tmpConfigPanel = mProviderConfigPanelContainer.GetConfigPanel() as IProviderConfigPanel;
                tmpConfigPanel.HideOptionsPanel();
                label2.Text = resourcesFormStrings.GetString("SelectJobLocation.Text");
            }
        }

        private void EnableButton(int bNumber, bool bEnabled)
        {
            // Requires ParentForm to be a ConfigWizard.
            ConfigWizard parentForm = (ParentForm as ConfigWizard);
            parentForm.EnableButton(bNumber, bEnabled);
        }

        /// <summary>
        /// Deselects every button, then either selects one and shows its form, or for null shows
        /// the prompt panel and leaves ruleConfig unchanged.
        /// </summary>
        private void SetSelectedProviderButton(ProviderSelectionButton selectedButton)
        {
            foreach (ProviderSelectionButton button in mProviderButtons)
            {
                button.IsSelected = false;
            }

            if (selectedButton != null)
            {
                mSelectProviderPanel.Visible = false;
                selectedButton.IsSelected = true;
                RegisteredProvider registeredProvider = selectedButton.Tag as RegisteredProvider;
                ShowProviderConfigForm(registeredProvider);
            }
            else
            {
                mSelectProviderPanel.Visible = true;
            }
        }

        /// <summary>
        /// Returns sName on every path, so the button shows the registered FriendlyName.
        /// </summary>
        private string GetFriendlyName(string sID, string sName)
        {
            Branding brand = Branding.Instance;
            String sFriendlyname = sName;

            if (sFriendlyname == string.Empty)
            {
                sFriendlyname = sName;
            }
            return sFriendlyname;
        }

        /// <summary>
        /// Returns the registered LongDescription on both paths.
        /// </summary>
        private string GetLongDescription(RegisteredProvider provider)
        {
            Branding brand = Branding.Instance;
            
            try
            {
                string id = provider.Id;
                return provider.LongDescription;
            }
            catch
            {
                return provider.LongDescription;
            }
        }

        #region Helper Methods

        /// <summary>
        /// True when the path is under the user-profile folder named by the DocumentsAndSettings
        /// resource and that user's folder no longer exists. UNC paths are never checked.
        /// </summary>
        private bool IsBadUserRulePath(string path)
        {
            // if this is a UNC, assume they know what they're doing (save time by preventing the check)
            if (path.StartsWith(@"\\"))
            {
                return false;
            }

            bool bHaveUserPath = false;
            string colonSlash = ":" + Path.DirectorySeparatorChar + resourcesFormStrings.GetString("DocumentsAndSettings.Text");
            int ixFound = path.IndexOf(colonSlash);
            if (ixFound > -1)
            {
                // Offsets are counted from the start of the path, so they land on the user folder
                // when the drive letter is one character at index 0. With a resource text S five
                // long and C:\S\bob\x: colonSlash is 7 long, ixThirdSlash is 9, the next separator
                // gives 12, and folderPart is C:\S\bob.
                int ixThirdSlash = colonSlash.Length + 2;
                // A path that ends right after the profile folder is too short to name a user and
                // is not flagged.
                if (ixThirdSlash > path.Length)
                {
                    return false;
                }
                string partPath = path.Substring(ixThirdSlash);
                int findNextSlash = partPath.IndexOf(Path.DirectorySeparatorChar) + ixThirdSlash;

                // No separator after the user name gives IndexOf -1, so the folder runs to the end
                // of the path.
                if (findNextSlash == (ixThirdSlash - 1))
                {
                    findNextSlash = path.Length;
                }
                string folderPart = path.Substring(0, findNextSlash);

                // don't specifically test for machine name because it might be different than
                // when it was recorded			
                if (Directory.Exists(folderPart) == false)
                {
                    bHaveUserPath = true;
                }
            }

            return bHaveUserPath;
        }

        /// <summary>
        /// True when the rules include at least one path. A null or empty result means there is
        /// nothing to restore.
        /// </summary>
        private bool InclusionRulesEnabled(ProcessingRules rules)
        {
            PathSpec[] includedPaths = ProcessingRulesHelper.PathsForRules(rules, true);
            if (includedPaths == null || includedPaths.Length == 0)
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Sends a feedback report with the current and previous provider config and the configured
        /// rules. It is skipped when offline. Each stage logs its own failure, so an error while
        /// gathering the details still lets the report be submitted.
        /// </summary>
        private void SendConfigInfo(Settings instanceSettings)
        {
            ruleConfig = (System.Collections.Hashtable)Frame.Tag;

            // just turn this off altogether when not connected
            if (!NetWatcher.IsInternetConnected())
            {
                return;
            }

            FeedbackForm frm = new FeedbackForm();

            try
            {
                ProviderConfigInfo providerConfigInfo = new ProviderConfigInfo(ConfigManager.Instance.InstanceDir);
                frm.AddInfo(resourcesFormStrings.GetString("CurrentConfigText.Text"), providerConfigInfo.GetCurrentConfigInfo(ruleConfig));
                if (providerConfigInfo.Count() > 0)
                {
                    frm.AddInfo(resourcesFormStrings.GetString("PreviousConfigText.Text"), providerConfigInfo.GetPreviousConfigInfo());
                }

                ProcessingRules rules = (ProcessingRules)ruleConfig["configured_rules"];
                frm.AddInfo(resourcesFormStrings.GetString("RulesText.Text"), rules.GetXml());
            }
            catch (Exception ex)
            {
                DBG.ERROR("ConfirmAutoShare::SendConfigInfo() - " + ex.ToString());
            }

            try
            {
                string ConfigurationFilePath = ConfigManager.Instance.PathToConfig("config\\BackMeUp.xml");
                Settings RegisterSettings = new Settings("Config", ConfigurationFilePath);
                String AnonymousId = RegisterSettings.GetSettingStr("User", "AnonymousId", String.Empty);

                // An anonymous id is taken from ClientID once and saved in config\BackMeUp.xml,
                // and later reports reuse it.
                if (AnonymousId.Length == 0)
                {
                    AnonymousId = ConfigManager.Instance.ClientID;
                    RegisterSettings.SaveSettingStr("User", "AnonymousId", AnonymousId);
                }
                
                System.Windows.Forms.Cursor.Current = Cursors.WaitCursor;

                // send the feedback
                Galvilix.Utility.ErrorReport report = frm.Report;
                report.Project = "Configuration";
                report.Area = "Gartelix Send";
                report.Description = "Config " + AnonymousId;
                report.Submit();

                System.Windows.Forms.Cursor.Current = Cursors.Default;
            }
            catch (Exception ex)
            {
                DBG.ERROR("ConfirmAutoShare::SendConfigInfo() - Failed to submit config info: " + ex.ToString());
            }
        }

        /// <summary>
        /// Returns the Instance/User Name of every settings file under the instance folder,
        /// searched recursively. Files without that value add empty strings, and a missing folder
        /// gives an empty array.
        /// </summary>
        private String[] EnumExistingBackupSetNames()
        {
            ArrayList setNames = new ArrayList();

            String instSettingsDir = ConfigManager.Instance.InstanceDir;
            if (!Directory.Exists(instSettingsDir))
            {
                return (String[])setNames.ToArray(typeof(String));
            }

            String[] files = Directory.GetFiles(instSettingsDir, "*.xml", SearchOption.AllDirectories);

            if (files.Length > 0)
            {
                Settings bsSettings;
                String BackupSetName;
                foreach (String file in files)
                {
                    bsSettings = new Settings(String.Empty, file);
                    BackupSetName = bsSettings.GetSettingStr("Instance", "User Name", String.Empty);
                    setNames.Add(BackupSetName);
                }
            }
            return (String[])setNames.ToArray(typeof(String));
        }

        /// <summary>
        /// The same scan, but it keeps only files whose ProviderSettings/AutoShareTask equals task
        /// without regard to case. It skips the preconfig file, compared by full path, also
        /// ignoring case.
        /// </summary>
        private String[] EnumExistingBackupSetNames(String task)
        {
            ArrayList setNames = new ArrayList();

            String instSettingsDir = ConfigManager.Instance.InstanceDir;
            if (!Directory.Exists(instSettingsDir))
            {
                return (String[])setNames.ToArray(typeof(String));
            }

            String[] files = Directory.GetFiles(instSettingsDir, "*.xml", SearchOption.AllDirectories);

            if (files.Length > 0)
            {
                Settings bsSettings;
                String BackupSetName;
                String StoredTask;
                // The plan whose settings are being changed keeps its own name.
                Settings own = ruleConfig["preconfig"] as Settings;
                foreach (String file in files)
                {
                    if (own != null && String.Compare(Path.GetFullPath(file), Path.GetFullPath(own.XMLFileName), true) == 0)
                    {
                        continue;
                    }
                    bsSettings = new Settings(String.Empty, file);
                    BackupSetName = bsSettings.GetSettingStr("Instance", "User Name", String.Empty);
                    StoredTask = bsSettings.GetSettingStr("ProviderSettings", "AutoShareTask", String.Empty);
                    // A file with no stored task matches an empty task.
                    if (String.Compare(StoredTask, task, true) == 0)
                    {
                        setNames.Add(BackupSetName);
                    }
                }
            }
            return (String[])setNames.ToArray(typeof(String));
        }

        #endregion
    }
        #endregion
}
