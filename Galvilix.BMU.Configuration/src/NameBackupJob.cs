using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Resources;
using System.Windows.Forms;

using Galvilix.EvriMex.Providers;
using Galvilix.EvriMex.UI;
using Galvilix.Utility;
using Microsoft.Windows.Forms.Navigation;
using XMLSettings;

namespace Galvilix.BMU.Configuration
{
	/// <summary>
	/// Last page of a new plan (after ScheduleBackup, ConfirmSelectionsSync): the user names the
	/// plan, and Done commits it through the provider's configuration panel.
	/// </summary>
	public class NameBackupJob : Page
	{
		private Label mNameLabel;
		private TextBox mNameTextBox;
		private ResourceManager resourcesFormStrings = new ResourceManager("Galvilix.BMU.FormStrings", Assembly.GetExecutingAssembly());

		public NameBackupJob()
		{
			InitializeComponent();
			mTitle = "NAME YOUR PLAN";
			mIsLastPage = true;
		}

		public string JobName
		{
			get { return mNameTextBox.Text.Trim(); }
		}

		private void NameBackupJob_PageEnter(object sender, PageEventArgs e)
		{
			ConfigWizard wizard = this.ParentForm as ConfigWizard;
			if (wizard != null)
			{
				wizard.SetStepNumber(3);
			}
			Hashtable ruleConfig = (Hashtable)Frame.Tag;
			if (mNameTextBox.Text.Length == 0 && ruleConfig["provider_instance_name"] != null)
			{
				mNameTextBox.Text = (string)ruleConfig["provider_instance_name"];
			}
		}

		/// <summary>
		/// Refuses an empty name and the name of a plan that exists, then commits the plan.
		/// </summary>
		public override bool GoNextPage()
		{
			Hashtable ruleConfig = (Hashtable)Frame.Tag;
			if (JobName.Length == 0)
			{
				MessageBox.Show(this, "Please provide a name for your plan.", Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
				return false;
			}
			if (PlanExists(JobName))
			{
				new DuplicateShareDlg(string.Format(resourcesFormStrings.GetString("MessageBoxSharePlan.Text"), JobName)).ShowDialog(this);
				return false;
			}

			Settings settings = (Settings)ruleConfig["provider_instance_settings"];
			settings.SaveSettingStr("Instance", "User Name", JobName);
			ruleConfig["provider_instance_name"] = JobName;

			ProviderConfigPanelContainer container = (ProviderConfigPanelContainer)ruleConfig["config_panel_container"];
			bool committed = false;
			try
			{
				container.SetJobName(JobName);
				committed = container.CommitConfiguration(settings, (RuleTask)ruleConfig["task"]);
			}
			catch (Exception ex)
			{
				DBG.ERROR("NameBackupJob::GoNextPage() - " + ex.ToString());
			}
			if (!committed)
			{
				MessageBox.Show(this,
					string.Format(resourcesFormStrings.GetString("MessageBoxSettingError.Text"),
						Branding.Instance.GetName(Branding.NameType.CompanyName), Branding.Instance.GetName(Branding.URLType.SupportURL)),
					resourcesFormStrings.GetString("MessageBoxSettingErrorCaption.Text"), MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
			return committed;
		}

		/// <summary>
		/// True when a plan in the instance folder has this name (case ignored).
		/// </summary>
		private static bool PlanExists(string name)
		{
			string instanceDir = ConfigManager.Instance.InstanceDir;
			if (!Directory.Exists(instanceDir))
			{
				return false;
			}
			foreach (string file in Directory.GetFiles(instanceDir, "*.xml", SearchOption.AllDirectories))
			{
				if (string.Compare(new Settings(string.Empty, file).GetSettingStr("Instance", "User Name", string.Empty), name, true) == 0)
				{
					return true;
				}
			}
			return false;
		}

		private void InitializeComponent()
		{
			this.mNameLabel = new Label();
			this.mNameTextBox = new TextBox();
			this.SuspendLayout();
			this.mNameLabel.Location = new Point(24, 40);
			this.mNameLabel.Size = new Size(480, 20);
			this.mNameLabel.Name = "mNameLabel";
			this.mNameLabel.Text = "Give this plan a name you will recognize:";
			this.mNameTextBox.Location = new Point(24, 64);
			this.mNameTextBox.Size = new Size(360, 20);
			this.mNameTextBox.MaxLength = 64;
			this.mNameTextBox.Name = "mNameTextBox";
			this.BackColor = Color.WhiteSmoke;
			this.Controls.Add(this.mNameLabel);
			this.Controls.Add(this.mNameTextBox);
			this.Name = "NameBackupJob";
			this.Size = new Size(544, 376);
			this.PageEnter += new PageEventHandler(this.NameBackupJob_PageEnter);
			this.ResumeLayout(false);
		}
	}
}
