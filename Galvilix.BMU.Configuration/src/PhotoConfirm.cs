/*
 * The last page of a configuration wizard, which commits the provider instance settings when the
 * user leaves it. All pages share a Hashtable kept in Frame.Tag. When the page is entered, it
 * fills placeholders in its labels from that table and takes the config panel container stored
 * there. GoNextPage then commits through that container. If the check box is ticked, it also
 * submits a report with the current and previous configuration and the rules, and it logs every
 * entry in the table. Strings from branding, loaded in the constructor, fill the error message
 * text.
 */
using System;
using System.Data;
using System.Drawing;
using System.Collections;
using System.Windows.Forms;
using System.ComponentModel;
using System.Security.Permissions;
using System.Configuration;
using System.Threading;
using System.Resources;
using System.Reflection;
using System.Globalization;

using Galvilix;
using Galvilix.Utility;
using Galvilix.EvriMex;
using Galvilix.EvriMex.UI;
using Galvilix.EvriMex.Providers;
using Galvilix.EvriMex.DataAccess;
using Microsoft.Windows.Forms.Navigation;
using XMLSettings;

namespace Galvilix.BMU.Configuration
{
	/// <summary>
	/// Final wizard page confirming that the provider configuration is complete.
	/// </summary>
	/// <remarks>
	/// Leaving the page commits the provider instance configuration.
	/// </remarks>
    [PermissionSet(SecurityAction.LinkDemand, Name = "FullTrust")]
    [PermissionSet(SecurityAction.InheritanceDemand, Name = "FullTrust")]
    public class PhotoConfirm : Page
    {
        /// <summary>
        /// Filled by DoBranding. The company name and support link are the format arguments of the
        /// settings error message.
        /// </summary>
        private string mProductName;
        private string mCompanyName;
        private string mTechSupportInfo;
        /// <summary>
        /// Assigned only in PhotoConfirm_PageEnter. If GoNextPage runs before that, the null
        /// reference is caught there, and the user sees the settings error message.
        /// </summary>
        private ProviderConfigPanelContainer mProviderConfigPanelContainer;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.CheckBox mSendInfoCheckBox;
		/// <summary>
		/// Reads message and caption strings. GoNextPage replaces it with a new instance of the
		/// same resources.
		/// </summary>
		private ResourceManager resourcesFormStrings = new ResourceManager("Galvilix.BMU.FormStrings", Assembly.GetExecutingAssembly());

		#region " Windows Form Designer generated code "
		private System.ComponentModel.Container components = null; //Required by the Windows Form Designer

		/// <summary>
		/// Initializes a new instance of the PhotoConfirm class.
		/// </summary>
		public PhotoConfirm() {
			// The culture is set before InitializeComponent so that ApplyResources loads the
			// labels' text for the configured UI culture.
			Thread.CurrentThread.CurrentUICulture = new CultureInfo(ConfigurationManager.AppSettings["CurrentUICulture"]);
			
			//This call is required by the Win Form Designer.
			InitializeComponent();
			// Branding must come after InitializeComponent because it recolours the labels that
			// InitializeComponent creates.
			DoBranding();
			// Inherited flag that marks this page as the wizard's final page.
			mIsLastPage = true;
		}

		/// <summary>
		/// Dispose processing.
		/// </summary>
		/// <param name="disposing">
		/// Disposing flag.
		/// </param>
		/// <remarks>
		/// Clean  up any resources being used.
		/// </remarks>
		protected override void Dispose(bool disposing) {
			// Because of this check, a second Dispose call does nothing.
			if (!this.IsDisposed) {
				try {
					if (disposing) {
						if (components != null) {
							components.Dispose();
						}
					}
				} finally {
					// Errors from the base class dispose are logged, not rethrown.
					try {
						base.Dispose(disposing);
					} catch(Exception ex) {
                        DBG.ERROR(ex.ToString());
					}
				}
			}
		}

		private void InitializeComponent() {
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PhotoConfirm));
			this.label2 = new System.Windows.Forms.Label();
			this.label3 = new System.Windows.Forms.Label();
			this.label4 = new System.Windows.Forms.Label();
			this.label5 = new System.Windows.Forms.Label();
			this.label6 = new System.Windows.Forms.Label();
			this.mSendInfoCheckBox = new System.Windows.Forms.CheckBox();
			this.SuspendLayout();
			// 
			// label2
			// 
			this.label2.BackColor = System.Drawing.Color.Transparent;
			resources.ApplyResources(this.label2, "label2");
			this.label2.ForeColor = System.Drawing.SystemColors.WindowText;
			this.label2.Name = "label2";
			// 
			// label3
			// 
			this.label3.BackColor = System.Drawing.Color.Transparent;
			resources.ApplyResources(this.label3, "label3");
			this.label3.Name = "label3";
			// 
			// label4
			// 
			this.label4.BackColor = System.Drawing.Color.Transparent;
			resources.ApplyResources(this.label4, "label4");
			this.label4.ForeColor = System.Drawing.SystemColors.WindowText;
			this.label4.Name = "label4";
			// 
			// label5
			// 
			this.label5.BackColor = System.Drawing.Color.Transparent;
			resources.ApplyResources(this.label5, "label5");
			this.label5.Name = "label5";
			// 
			// label6
			// 
			this.label6.BackColor = System.Drawing.Color.Transparent;
			resources.ApplyResources(this.label6, "label6");
			this.label6.Name = "label6";
			// 
			// mSendInfoCheckBox
			// 
			this.mSendInfoCheckBox.BackColor = System.Drawing.Color.Transparent;
			this.mSendInfoCheckBox.Checked = true;
			this.mSendInfoCheckBox.CheckState = System.Windows.Forms.CheckState.Checked;
			resources.ApplyResources(this.mSendInfoCheckBox, "mSendInfoCheckBox");
			this.mSendInfoCheckBox.Name = "mSendInfoCheckBox";
			this.mSendInfoCheckBox.UseVisualStyleBackColor = false;
			// 
			// PhotoConfirm
			// 
			this.BackColor = System.Drawing.Color.WhiteSmoke;
			this.Controls.Add(this.mSendInfoCheckBox);
			this.Controls.Add(this.label6);
			this.Controls.Add(this.label5);
			this.Controls.Add(this.label4);
			this.Controls.Add(this.label3);
			this.Controls.Add(this.label2);
			resources.ApplyResources(this, "$this");
			this.Name = "PhotoConfirm";
			this.ScrollBars = System.Windows.Forms.ScrollBars.None;
			this.PageEnter += new Microsoft.Windows.Forms.Navigation.PageEventHandler(this.PhotoConfirm_PageEnter);
			this.ResumeLayout(false);
		}
		#endregion
		/// <summary>
		/// Fonts are always set. The text colours are changed only when a branded background was
		/// applied, which keeps the text readable on that background.
		/// </summary>
		private void DoBranding() {
            Branding branding = Branding.Instance;
			
			branding.SetFont(this);
			bool brandingDone = branding.SetWindowBackground(this);
			if(brandingDone) {
				branding.SetRegularTextColor(label2);
				branding.SetRegularTextColor(label3);
				branding.SetRegularTextColor(label4);
				branding.SetRegularTextColor(label5);
				branding.SetRegularTextColor(label6);
				branding.SetRegularTextColor(mSendInfoCheckBox);
			}
            mProductName = branding.GetName(Branding.NameType.Product);
            // mTitle and mDescription are inherited page fields. The page gets the localized
            // "complete" title and an empty description.
            mTitle = resourcesFormStrings.GetString("ConfigComplete.Text");
			mDescription = "";
			mCompanyName = branding.GetName(Branding.NameType.Company);
            mTechSupportInfo = branding.GetName(Branding.URLType.TechSupport);
		}

		/// <summary>
		/// User process to the next wizard page.
		/// </summary>
		/// <returns>
		/// true if processed successfully, false if error occurs.
		/// </returns>
		/// <exception cref="System.ObjectDisposedException">
		/// If the object is disposed
		/// </exception>
		public override bool GoNextPage() {
			if(this.IsDisposed) {
				throw new ObjectDisposedException("Object Disposed");
			}
			// The shared table carries "provider_instance_settings", "task",
			// "config_panel_container", "configured_rules" and "provider_instance_name" between
			// pages.
			Hashtable settingsTable = (Hashtable)Frame.Tag;
			resourcesFormStrings = new ResourceManager("Galvilix.BMU.FormStrings", Assembly.GetExecutingAssembly());

			// Committing config settings
            Settings instanceSettings = null;
			try {
                instanceSettings = (Settings)settingsTable["provider_instance_settings"];
				// If the commit returns false, the user sees an error naming the company and the
				// support link, and the wizard stays on this page.
				if (!mProviderConfigPanelContainer.CommitConfiguration(instanceSettings, (RuleTask)settingsTable["task"])) {
					MessageBox.Show(
                        this,
						string.Format(resourcesFormStrings.GetString("MessageBoxSettingError.Text"), mCompanyName, mTechSupportInfo),
						resourcesFormStrings.GetString("MessageBoxSettingErrorCaption.Text"),
						MessageBoxButtons.OK,
						MessageBoxIcon.Error);
					return false;
				}
            } catch (Exception ex) {;
                MessageBox.Show(this,
                string.Format(resourcesFormStrings.GetString("MessageBoxSettingError.Text"), mCompanyName, mTechSupportInfo),
                resourcesFormStrings.GetString("MessageBoxSettingErrorCaption.Text"),
                MessageBoxButtons.OK,
                MessageBoxIcon.Error);
                DBG.ERROR(ex.ToString());
                return false;
			}

            // This is reached only after a successful commit, so the report describes settings
            // that were saved.
            if (mSendInfoCheckBox.Checked)
            {
                SendConfigInfo(instanceSettings);
            }

            DBG.INFO("Config:");
            // Convert.ToString turns a null value into an empty string, so every key is logged.
            foreach (string key in settingsTable.Keys)
            {
                DBG.INFO(key + " = " + Convert.ToString(settingsTable[key]));
            }

			return true;
		}

		/// <summary>
		/// Each label's resource text is used as a format string. label2 gets the instance name,
		/// and label3 and label4 get the product name. If no instance name is stored, the labels
		/// are left as they are.
		/// </summary>
		private void PhotoConfirm_PageEnter(object sender, PageEventArgs e) {
            Hashtable settingsTable = (Hashtable)Frame.Tag;
			if(settingsTable.ContainsKey("provider_instance_name")) {
				string instanceName =settingsTable["provider_instance_name"].ToString();
				label2.Text = string.Format(label2.Text, instanceName);
				label3.Text = string.Format(label3.Text, mProductName);
				label4.Text = string.Format(label4.Text, mProductName);
			}
			// Read on every entry, so the page always commits through the container stored by the
			// earlier page.
			mProviderConfigPanelContainer = (ProviderConfigPanelContainer)settingsTable["config_panel_container"];
		}

        /// <summary>
        /// Builds a feedback report and submits it. Errors while gathering information are logged,
        /// and the report is still sent with whatever sections were added before the failure.
        /// </summary>
        private void SendConfigInfo(Settings instanceSettings)
        {
            Hashtable settingsTable = (Hashtable)Frame.Tag;

            FeedbackForm form = new FeedbackForm();
            
            try
            {
                ProviderConfigInfo config = new ProviderConfigInfo(ConfigManager.Instance.InstanceDir);
                form.AddInfo(resourcesFormStrings.GetString("CurrentConfigText.Text"), config.GetCurrentConfigInfo(settingsTable));
                // The previous configuration section is added only when the configuration history
                // holds at least one entry.
                if (config.Count() > 0)
                {
                    form.AddInfo(resourcesFormStrings.GetString("PreviousConfigText.Text"), config.GetPreviousConfigInfo());
                }
                ProcessingRules rules = (ProcessingRules)settingsTable["configured_rules"];
                form.AddInfo(resourcesFormStrings.GetString("RulesText.Text"), rules.GetXml());
            }
            catch (Exception ex)
            {
                DBG.ERROR(ex.ToString());
            }

            // Send Configuration Info
            try
            {
                // Uses the stored anonymous ID, with a fresh GUID as the default value.
                string anonymousID = (string)RegistryConfigInfo.Instance.GetValue("AnonymousID", Guid.NewGuid().ToString());
                Cursor.Current = Cursors.WaitCursor;
                Galvilix.Utility.ErrorReport report = form.Report;
                report.Project = "Configuration";
                report.Area = "AutoBackup";
                report.Description = "Config " + anonymousID;
                // A failed submission is only logged. GoNextPage still returns true.
                report.Submit();
                Cursor.Current = Cursors.Default;
            }
            catch (Exception ex)
            {
                DBG.ERROR("Failed to submit config info: " + ex.ToString());
            }
        }
	}
}
