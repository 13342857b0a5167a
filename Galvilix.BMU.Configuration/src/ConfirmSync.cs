/*
 * Final page of the configuration wizard, which commits the chosen provider settings and can start
 * a background send of configuration details. Every step reads shared state from the Hashtable in
 * Frame.Tag, including the instance settings, task, config panel container, instance name and
 * configured rules. Confirm_PageEnter must run before GoNextPage, because it is what stores the
 * panel container that GoNextPage commits through. On a commit failure or exception, GoNextPage
 * shows a message naming the company and support info and returns false. Otherwise it records the
 * send-info choice and, when that box is checked, starts a worker thread.
 */
namespace Galvilix.BMU.Configuration
{
    using Microsoft.Windows.Forms.Navigation;
    using System;
    using System.Collections;
    using System.ComponentModel;
    using System.Configuration;
    using System.Drawing;
    using System.Globalization;
    using System.Resources;
    using System.Security.Permissions;
    using System.Security.Principal;
    using System.Threading;
    using System.Windows.Forms;
    using Galvilix.EvriMex;
    using Galvilix.EvriMex.Providers;
    using Galvilix.EvriMex.UI;
    using Galvilix.EvriMex.DataAccess;
    using Galvilix.Interop;
    using Galvilix.Utility;
    using XMLSettings;

    [PermissionSet(SecurityAction.LinkDemand, Name="FullTrust"), PermissionSet(SecurityAction.InheritanceDemand, Name="FullTrust")]
    public class ConfirmSync : Microsoft.Windows.Forms.Navigation.Page
    {
        /// <summary>
        /// Taken from the "config_panel_container" entry of the shared table on page entry; stays
        /// null until Confirm_PageEnter has run.
        /// </summary>
        private Galvilix.EvriMex.UI.ProviderConfigPanelContainer mProviderConfigPanelContainer;
        private string mProductName;
        private string mCompanyName;
        private string mTechSupportInfo;
        /// <summary>
        /// Kept so GoNextPage can tell whether an earlier send is still running before it starts
        /// another.
        /// </summary>
        private Thread mSendConfigInfoThread;
        private CheckBox mSendInfoCheckBox;
        private Label label6;
        private Label label5;
        private Label label3;
        private Label label2;
        private Label label4;
        private DevComponents.DotNetBar.PanelEx panelEx2;
        private DevComponents.DotNetBar.PanelEx panelEx1;
        private System.Resources.ResourceManager resourcesFormStrings;
        /// <summary>
        /// Holds label2's designer text as a format template, so each page entry formats from the
        /// template rather than from text already filled in.
        /// </summary>
        private string mPlanLabel;
        private System.ComponentModel.Container components;

        public ConfirmSync()
        {
            this.resourcesFormStrings = new System.Resources.ResourceManager("Galvilix.BMU.FormStrings", System.Reflection.Assembly.GetExecutingAssembly());
            this.mPlanLabel = string.Empty;
            this.components = null;
            // Set before InitializeComponent so the resources load in the configured culture; if
            // the CurrentUICulture app setting is missing, the CultureInfo constructor throws.
            Thread.CurrentThread.CurrentUICulture = new CultureInfo(ConfigurationManager.AppSettings["CurrentUICulture"]);
            this.InitializeComponent();
            this.DoBranding();
            this.mDescription = "";
            // Has to follow InitializeComponent, which is what puts the template text into label2.
            this.mPlanLabel = this.label2.Text;
            // Sets the base page's last-page flag for this page.
            this.mIsLastPage = true;
        }

        protected override void Dispose(bool disposing)
        {
            // The IsDisposed guard makes a repeated Dispose call do nothing.
            if (!base.IsDisposed)
            {
                try
                {
                    if (disposing && (this.components != null))
                    {
                        this.components.Dispose();
                    }
                }
                finally
                {
                    // An exception from base disposal is logged rather than thrown, so the
                    // components disposed above stay disposed.
                    try
                    {
                        base.Dispose(disposing);
                    }
                    catch (Exception exception)
                    {
                        DBG.ERROR(exception.ToString());
                    }
                }
            }
        }

        private void DoBranding()
        {
            Galvilix.Utility.Branding instance = Galvilix.Utility.Branding.Instance;
            instance.SetFont(this);
            instance.SetWindowBackground(this);
            instance.SetPanelImage(this.panelEx1, Galvilix.Utility.Branding.ImageType.WelcomePanelImage);
            this.mProductName = instance.GetName(Galvilix.Utility.Branding.NameType.PublicName);
            this.mCompanyName = instance.GetName(Galvilix.Utility.Branding.NameType.CompanyName);
            this.mTechSupportInfo = instance.GetName(Galvilix.Utility.Branding.URLType.TechnicalSupport);
        }

        public override bool GoNextPage()
        {
            if (base.IsDisposed)
            {
                throw new ObjectDisposedException("Object Disposed");
            }
            // The wizard-wide state table that all pages share; every key read below comes from
            // it.
            Hashtable tag = (Hashtable) base.Frame.Tag;
            this.resourcesFormStrings = new System.Resources.ResourceManager("Galvilix.BMU.FormStrings", System.Reflection.Assembly.GetExecutingAssembly());
            try
            {
                // A null container or a wrong entry type throws here and goes to the catch below,
                // which reports the same error and keeps the user on this page.
                Settings instanceSettings = (Settings) tag["provider_instance_settings"];
                if (!this.mProviderConfigPanelContainer.CommitConfiguration(instanceSettings, (RuleTask) tag["task"]))
                {
                    MessageBox.Show(this, string.Format(this.resourcesFormStrings.GetString("MessageBoxSettingError.Text"), this.mCompanyName, this.mTechSupportInfo), this.resourcesFormStrings.GetString("MessageBoxSettingErrorCaption.Text"), MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    return false;
                }
            }
            catch (Exception exception)
            {
                MessageBox.Show(this, string.Format(this.resourcesFormStrings.GetString("MessageBoxSettingError.Text"), this.mCompanyName, this.mTechSupportInfo), this.resourcesFormStrings.GetString("MessageBoxSettingErrorCaption.Text"), MessageBoxButtons.OK, MessageBoxIcon.Hand);
                DBG.ERROR(exception.ToString());
                return false;
            }
            // Logs every key and value in the shared table once the commit has succeeded.
            DBG.INFO("ConfirmSync::GoNextPage() - Config:");
            foreach (string str in tag.Keys)
            {
                if (str != null)
                {
                    DBG.INFO("ConfirmSync::GoNextPage() - key = " + str + ", value = " + tag[str].ToString());
                }
            }
            Settings instanceSettings2 = (Settings) tag["provider_instance_settings"];
            // Stores the checkbox as "True" or "False" (bool.ToString), so the choice is saved
            // even when nothing is sent.
            instanceSettings2.SaveSettingStr("ProviderSettings", "SendConfig", this.mSendInfoCheckBox.Checked.ToString());
            // Starts a new send only when no earlier thread exists or the earlier one has
            // finished, so pressing Next again never runs two sends at once.
            if (this.mSendInfoCheckBox.Checked && ((this.mSendConfigInfoThread == null) || !this.mSendConfigInfoThread.IsAlive))
            {
                SendConfigInfoThread objectToRun = new SendConfigInfoThread((Hashtable) base.Frame.Tag, instanceSettings2);
                this.mSendConfigInfoThread = new Thread(new ThreadStart(objectToRun.SendConfigInfo));
                this.mSendConfigInfoThread.Start();
            }
            return true;
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager manager = new System.ComponentModel.ComponentResourceManager(typeof(ConfirmSync));
            this.label3 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.mSendInfoCheckBox = new System.Windows.Forms.CheckBox();
            this.label6 = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.panelEx2 = new DevComponents.DotNetBar.PanelEx();
            this.panelEx1 = new DevComponents.DotNetBar.PanelEx();
            this.panelEx2.SuspendLayout();
            this.SuspendLayout();
            this.label3.BackColor = System.Drawing.Color.Transparent;
            manager.ApplyResources(this.label3, "label3");
            this.label3.ForeColor = System.Drawing.Color.Black;
            this.label3.Name = "label3";
            this.label2.BackColor = System.Drawing.Color.Transparent;
            manager.ApplyResources(this.label2, "label2");
            this.label2.ForeColor = System.Drawing.SystemColors.WindowText;
            this.label2.Name = "label2";
            this.mSendInfoCheckBox.BackColor = System.Drawing.Color.Transparent;
            this.mSendInfoCheckBox.Checked = true;
            this.mSendInfoCheckBox.CheckState = System.Windows.Forms.CheckState.Checked;
            manager.ApplyResources(this.mSendInfoCheckBox, "mSendInfoCheckBox");
            this.mSendInfoCheckBox.Name = "mSendInfoCheckBox";
            this.mSendInfoCheckBox.UseVisualStyleBackColor = false;
            this.label6.BackColor = System.Drawing.Color.Transparent;
            manager.ApplyResources(this.label6, "label6");
            this.label6.Name = "label6";
            this.label5.BackColor = System.Drawing.Color.Transparent;
            manager.ApplyResources(this.label5, "label5");
            this.label5.Name = "label5";
            this.label4.BackColor = System.Drawing.Color.Transparent;
            manager.ApplyResources(this.label4, "label4");
            this.label4.ForeColor = System.Drawing.SystemColors.WindowText;
            this.label4.Name = "label4";
            this.panelEx2.CanvasColor = System.Drawing.SystemColors.Control;
            this.panelEx2.Controls.Add(this.label5);
            this.panelEx2.Controls.Add(this.label4);
            this.panelEx2.Controls.Add(this.label3);
            this.panelEx2.Controls.Add(this.label2);
            this.panelEx2.Controls.Add(this.mSendInfoCheckBox);
            this.panelEx2.Controls.Add(this.label6);
            manager.ApplyResources(this.panelEx2, "panelEx2");
            this.panelEx2.Name = "panelEx2";
            this.panelEx2.Style.Alignment = System.Drawing.StringAlignment.Center;
            this.panelEx2.Style.BackColor1.Color = System.Drawing.Color.White;
            this.panelEx2.Style.BackColor2.Color = System.Drawing.Color.White;
            this.panelEx2.Style.BorderColor.ColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.PanelBorder;
            this.panelEx2.Style.CornerType = DevComponents.DotNetBar.eCornerType.Rounded;
            this.panelEx2.Style.ForeColor.ColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.PanelText;
            this.panelEx2.Style.GradientAngle = 90;
            manager.ApplyResources(this.panelEx1, "panelEx1");
            this.panelEx1.Name = "panelEx1";
            this.panelEx1.Style.Alignment = System.Drawing.StringAlignment.Center;
            this.panelEx1.Style.BackColor1.Alpha = 150;
            this.panelEx1.Style.BackColor1.Color = System.Drawing.Color.Transparent;
            this.panelEx1.Style.BackColor2.Alpha = 150;
            this.panelEx1.Style.BackColor2.Color = System.Drawing.Color.Transparent;
            this.panelEx1.Style.BackgroundImage = ((System.Drawing.Image) manager.GetObject("panelEx1.Style.BackgroundImage"));
            this.panelEx1.Style.BorderColor.ColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.PanelBorder;
            this.panelEx1.Style.CornerType = DevComponents.DotNetBar.eCornerType.Rounded;
            this.panelEx1.Style.ForeColor.ColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.PanelText;
            this.panelEx1.Style.GradientAngle = 90;
            this.BackColor = System.Drawing.Color.WhiteSmoke;
            this.Controls.Add(this.panelEx1);
            this.Controls.Add(this.panelEx2);
            manager.ApplyResources(this, "$this");
            this.Name = "ConfirmSync";
            this.ScrollBars = System.Windows.Forms.ScrollBars.None;
            this.PageEnter += new Microsoft.Windows.Forms.Navigation.PageEventHandler(this.Confirm_PageEnter);
            this.panelEx2.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Builds a feedback report from the current configuration, from the previous configuration
        /// when one exists, and from the rules XML, then submits it.
        /// </summary>
        private void SendConfigInfo(Settings instanceSettings)
        {
            Hashtable config = (Hashtable) base.Frame.Tag;
            // With no internet connection, nothing is built or sent.
            if (NetWatcher.IsInternetConnected())
            {
                FeedbackForm form = new FeedbackForm();
                try
                {
                    ProviderConfigInfo info = new ProviderConfigInfo(ConfigManager.Instance.InstanceDir);
                    form.AddInfo(this.resourcesFormStrings.GetString("CurrentConfigText.Text"), info.GetCurrentConfigInfo(config));
                    // The previous-configuration section is added only when the stored info holds
                    // at least one entry.
                    if (info.Count() > 0)
                    {
                        form.AddInfo(this.resourcesFormStrings.GetString("PreviousConfigText.Text"), info.GetPreviousConfigInfo());
                    }
                    ProcessingRules rules = (ProcessingRules) config["configured_rules"];
                    form.AddInfo(this.resourcesFormStrings.GetString("RulesText.Text"), rules.GetXml());
                }
                catch (Exception exception)
                {
                    DBG.ERROR(exception.ToString());
                }
                try
                {
                    // Reads the AnonymousID registry value, falling back to a newly generated GUID
                    // string, and tags the report description with it.
                    string str = (string) RegistryConfigInfo.Instance.GetValue("AnonymousID", Guid.NewGuid().ToString());
                    Cursor.Current = Cursors.WaitCursor;
                    ErrorReport report = form.Report;
                    report.Project = "Configuration";
                    report.Area = "AutoSync";
                    report.Description = "Config " + str;
                    report.Submit();
                    Cursor.Current = Cursors.Default;
                }
                catch (Exception exception2)
                {
                    DBG.ERROR("Failed to submit config info: " + exception2.ToString());
                }
            }
        }

        private void Confirm_PageEnter(object sender, PageEventArgs e)
        {
            ConfigWizard parentForm = base.ParentForm as ConfigWizard;
            // Resets the wizard's step display to 0 on this page.
            parentForm.SetStepNumber(0);
            Hashtable tag = (Hashtable) base.Frame.Tag;
            // Without an instance name, the labels keep their current text.
            if (tag.ContainsKey("provider_instance_name"))
            {
                string str = tag["provider_instance_name"].ToString();
                // For example, instance name "Office" gives the label2 template with {0} as the
                // product name and {1} as "Office".
                this.label2.Text = string.Format(this.mPlanLabel, this.mProductName, str);
                this.label3.Text = string.Format(this.label3.Text, this.mProductName);
                this.label4.Text = string.Format(this.label4.Text, this.mProductName);
            }
            this.mProviderConfigPanelContainer = (Galvilix.EvriMex.UI.ProviderConfigPanelContainer) tag["config_panel_container"];
        }
    }
}
