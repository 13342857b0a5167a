/*
 * Shows a wizard page that asks whether to reactivate an existing backup plan; the constructor
 * sets mIsLastPage to true. On entry, the page takes the Hashtable shared through Frame.Tag and
 * inserts the plan's instance name into the description. It also picks up the provider config
 * panel container from that Hashtable. On Next, it writes "reactivated" as false and returns at
 * once if the user declined. Otherwise it commits the stored provider settings through the
 * container. On success it marks the plan as reactivated and sets the task to RuleTask.modify. A
 * failed commit or an exception shows a branded error box and keeps the user on the page.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Data;
using System.Windows.Forms;
using System.Reflection;
using System.Threading;
using System.Resources;
using System.Configuration;
using Microsoft.Win32;
using Microsoft.Windows.Forms.Navigation;
using XMLSettings;
using Galvilix.Utility;
using Galvilix.EvriMex;
using Galvilix.EvriMex.UI;
using Galvilix.EvriMex.Providers;


namespace Galvilix.BMU.Configuration   
{
	[System.Security.Permissions.PermissionSet(System.Security.Permissions.SecurityAction.LinkDemand,Name="FullTrust")]
	[System.Security.Permissions.PermissionSet(System.Security.Permissions.SecurityAction.InheritanceDemand,Name="FullTrust")]
	public class ReactivatePrompt : Page
	{
		/// <summary>
		/// The company name and tech-support contact are filled in by DoBranding and used as the
		/// two arguments of the error message format.
		/// </summary>
		string					mCompanyName;
		string					mProductName;
		string					mTechSupportInfo;
        /// <summary>
        /// Set only in ReactivatePrompt_PageEnter, so GoNextPage depends on the page having been
        /// entered first.
        /// </summary>
        System.Collections.Hashtable mRuleConfig;
        private ProviderConfigPanelContainer mProviderConfigPanelContainer;
        private ResourceManager     resourcesFormStrings = new ResourceManager("Galvilix.BMU.FormStrings", Assembly.GetExecutingAssembly());
        Galvilix.Utility.IProgressCallback   progressCallback;
        Galvilix.Utility.ProgressWindow      progressWnd = null;
        bool                   bUserCancelled = false;
        bool                   bReactivateSuccess = false;
        private DevComponents.DotNetBar.PanelEx panelEx1;
        private DevComponents.DotNetBar.PanelEx panelEx2;
        private RadioButton mDoReactivateRadioButton;
        private RadioButton mDontReactivateRadioButton;
        private Label mPromptLabel;
        private Label mDescLabel;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ReactivatePrompt));
            this.panelEx1 = new DevComponents.DotNetBar.PanelEx();
            this.panelEx2 = new DevComponents.DotNetBar.PanelEx();
            this.mPromptLabel = new System.Windows.Forms.Label();
            this.mDontReactivateRadioButton = new System.Windows.Forms.RadioButton();
            this.mDoReactivateRadioButton = new System.Windows.Forms.RadioButton();
            this.mDescLabel = new System.Windows.Forms.Label();
            this.panelEx2.SuspendLayout();
            this.SuspendLayout();
            // 
            // panelEx1
            // 
            resources.ApplyResources(this.panelEx1, "panelEx1");
            this.panelEx1.Name = "panelEx1";
            // 
            // 
            // 
            this.panelEx1.Style.Alignment = System.Drawing.StringAlignment.Center;
            this.panelEx1.Style.BackColor1.Alpha = ((byte)(200));
            this.panelEx1.Style.BackColor1.Color = System.Drawing.Color.Transparent;
            this.panelEx1.Style.BackColor2.Alpha = ((byte)(200));
            this.panelEx1.Style.BackColor2.Color = System.Drawing.Color.Transparent;
            this.panelEx1.Style.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("panelEx1.Style.BackgroundImage")));
            this.panelEx1.Style.BorderColor.ColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.PanelBorder;
            this.panelEx1.Style.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            this.panelEx1.Style.ForeColor.ColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.PanelText;
            this.panelEx1.Style.GradientAngle = 90;
            // 
            // panelEx2
            // 
            // 
            // 
            // 
            this.panelEx2.CanvasColor = System.Drawing.SystemColors.Control;
            this.panelEx2.Controls.Add(this.mPromptLabel);
            this.panelEx2.Controls.Add(this.mDontReactivateRadioButton);
            this.panelEx2.Controls.Add(this.mDoReactivateRadioButton);
            this.panelEx2.Controls.Add(this.mDescLabel);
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
            // mPromptLabel
            // 
            this.mPromptLabel.BackColor = System.Drawing.Color.Transparent;
            resources.ApplyResources(this.mPromptLabel, "mPromptLabel");
            this.mPromptLabel.ForeColor = System.Drawing.Color.Black;
            this.mPromptLabel.Name = "mPromptLabel";
            // 
            // mDontReactivateRadioButton
            // 
            resources.ApplyResources(this.mDontReactivateRadioButton, "mDontReactivateRadioButton");
            this.mDontReactivateRadioButton.Name = "mDontReactivateRadioButton";
            this.mDontReactivateRadioButton.TabStop = true;
            this.mDontReactivateRadioButton.UseVisualStyleBackColor = true;
            // 
            // mDoReactivateRadioButton
            // 
            this.mDoReactivateRadioButton.Checked = true;
            resources.ApplyResources(this.mDoReactivateRadioButton, "mDoReactivateRadioButton");
            this.mDoReactivateRadioButton.Name = "mDoReactivateRadioButton";
            this.mDoReactivateRadioButton.TabStop = true;
            this.mDoReactivateRadioButton.UseVisualStyleBackColor = true;
            // 
            // mDescLabel
            // 
            this.mDescLabel.BackColor = System.Drawing.Color.Transparent;
            resources.ApplyResources(this.mDescLabel, "mDescLabel");
            this.mDescLabel.ForeColor = System.Drawing.Color.Black;
            this.mDescLabel.Name = "mDescLabel";
            // 
            // ReactivatePrompt
            // 
            this.BackColor = System.Drawing.Color.WhiteSmoke;
            this.Controls.Add(this.panelEx2);
            this.Controls.Add(this.panelEx1);
            this.Name = "ReactivatePrompt";
            this.ScrollBars = System.Windows.Forms.ScrollBars.None;
            resources.ApplyResources(this, "$this");
            this.PageEnter += new Microsoft.Windows.Forms.Navigation.PageEventHandler(this.ReactivatePrompt_PageEnter);
            this.panelEx2.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        /// <summary>
        /// Creates an instance of the ReactivatePrompt class.
        /// </summary>
        public ReactivatePrompt()
		{
			//
			// Required for Windows Form Designer support
			//
            Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo(ConfigurationManager.AppSettings["CurrentUICulture"]);
			// The culture is set before InitializeComponent so that resources are applied for that
			// culture. DoBranding follows because it styles controls that InitializeComponent
			// creates.
			InitializeComponent();
            DoBranding();
            this.mIsLastPage = true;
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
            // This uses the same guard as other pages: disposal runs once, base.Dispose always
            // gets a chance to run, and its exceptions are logged.
            if (!this.IsDisposed)
            {
                try
                {
                    if (disposing)
                    {
                        if (components != null)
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
                    catch (Exception e1)
                    {
                        DBG.ERROR("### ReactivatePrompt::Dispose() " + e1.ToString());
                    }
                }
            }
		}

        /// <summary>
        /// Applies font, background and panel image from the Branding singleton. It also caches the
        /// names that the error messages in GoNextPage need.
        /// </summary>
        private void DoBranding()
        {
            Branding b = Branding.Instance;

            b.SetFont(this);
            b.SetWindowBackground(this);
            b.SetPanelImage(this.panelEx1);
            mCompanyName = b.GetName(Branding.NameType.COMPANY);
            mProductName = b.GetName(Branding.NameType.PRODUCT);
            mTechSupportInfo = b.GetName(Branding.URLType.URL_TECH_SUPPORT_CONTACT);
        }

		private void ReactivatePrompt_PageEnter(object sender, Microsoft.Windows.Forms.Navigation.PageEventArgs e)
		{
            ConfigWizard cw = this.ParentForm as ConfigWizard;
            cw.SetStepNumber(0);// Station 0
            // The page title comes from the form-strings resource and is converted to upper case.
            mTitle = resourcesFormStrings.GetString("ReactivateBackupPlan.Text").ToUpper();

            mRuleConfig = (System.Collections.Hashtable)(Frame.Tag);
            if( mRuleConfig.ContainsKey( "provider_instance_name" ) )
            {
                String resumeName = (String)mRuleConfig[ "provider_instance_name" ];
                // The label's current text serves as the format string. For example, a text of
                // "Reactivate {0}?" with the name "Nightly" becomes "Reactivate Nightly?".
                mDescLabel.Text = String.Format( mDescLabel.Text, resumeName );
            }
            
            // The cast yields null if the key is absent; GoNextPage calls through this field when
            // the user chooses to reactivate.
            mProviderConfigPanelContainer = (ProviderConfigPanelContainer)mRuleConfig["config_panel_container"];
		}

        public override bool GoNextPage()
        {
            // The flag is written as false before any branch, so declining, a failed commit or an
            // exception all leave "reactivated" false.
            mRuleConfig["reactivated"] = false;

            if (this.mDontReactivateRadioButton.Checked)
            {
                DBG.INFO("ReactivatePrompt::GoNextPage() - User selected to not reactivate backup plan");
                return true;
            }

            resourcesFormStrings = new ResourceManager("Galvilix.BMU.FormStrings", Assembly.GetExecutingAssembly());

            try
            {
                DBG.INFO("ReactivatePrompt::GoNextPage() - User selected to reactivate backup plan");

                // Set the task rule configuration
                Settings newSettings = (Settings)mRuleConfig["provider_instance_settings"];
                // The stored Settings and RuleTask are handed to the container together. A false
                // result shows the error box and returns false, so the wizard does not advance.
                if (!mProviderConfigPanelContainer.CommitConfiguration(newSettings, (RuleTask)mRuleConfig["task"]))
                {
                    MessageBox.Show(this,
                                    String.Format(resourcesFormStrings.GetString("MessageBoxSettingError.Text"), mCompanyName, mTechSupportInfo),
                                    resourcesFormStrings.GetString("MessageBoxSettingErrorCaption.Text"),
                                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }

                // Both values are written only after a successful commit, so later readers of the
                // Hashtable see the task as RuleTask.modify only once the settings are in place.
                mRuleConfig["reactivated"] = true;
                mRuleConfig["task"] = RuleTask.modify;
            }
            catch (Exception e)
            {
                // Any exception from the commit or from the casts above ends in the same user
                // message as a failed commit. The full exception text goes to the error log.
                MessageBox.Show(this,
                                 String.Format(resourcesFormStrings.GetString("MessageBoxSettingError.Text"), mCompanyName, mTechSupportInfo),
                                 resourcesFormStrings.GetString("MessageBoxSettingErrorCaption.Text"),
                                 MessageBoxButtons.OK, MessageBoxIcon.Error);
                DBG.ERROR("### ReactivatePrompt::GoNextPage() - " + e.ToString());
                return false;
            }

            DBG.INFO("ReactivatePrompt::GoNextPage() - Config:");
            // Every entry of the shared Hashtable is logged after a successful reactivation.
            foreach (string key in mRuleConfig.Keys)
            {
                DBG.INFO("ReactivatePrompt::GoNextPage() - key = " + key + ", value = " + mRuleConfig[key].ToString());
            }

            return true;
        }
    }
}
