using System;
using System.Windows.Forms;
using Galvilix.Utility;
using Galvilix.EvriMex.Providers;

namespace Galvilix.EvriMex.UI
{
	/// <summary>
	/// Offers the backup plans already stored at a destination. Built from plan names, OK gives the
	/// picked name in JobName, or an empty JobName when the new plan keeps its own name. Built from
	/// JobInfo records, OK gives the picked plan in Job. With no plans to offer, the form only
	/// tells the user so.
	/// </summary>
	public class SelectStoreJobForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label mDescriptionLabel;
		private System.Windows.Forms.ListBox mJobsListBox;
		private System.Windows.Forms.Button mOKButton;
		private System.Windows.Forms.Button mCancelButton;

		private JobInfo[] mJobs;
		private string mJobName = string.Empty;
		private JobInfo mJob;

		public string JobName
		{
			get { return mJobName; }
		}

		public JobInfo Job
		{
			get { return mJob; }
		}

		/// <summary>
		/// The first line keeps the new plan's own name; the others join an existing plan.
		/// </summary>
		public SelectStoreJobForm(string[] jobNames, string instanceName)
		{
			InitializeComponent();
			mDescriptionLabel.Text = "This destination already holds backups. Choose a backup to continue, or keep a new backup of its own:";
			mJobsListBox.Items.Add(string.Format("Start a new backup named \"{0}\"", instanceName));
			mJobsListBox.Items.AddRange(jobNames);
			mJobsListBox.SelectedIndex = 0;
			DoBranding();
		}

		public SelectStoreJobForm(JobInfo[] jobs, RuleTask task)
		{
			InitializeComponent();
			mJobs = (jobs == null) ? new JobInfo[0] : jobs;
			foreach (JobInfo job in mJobs)
			{
				mJobsListBox.Items.Add(job.IsEncrypted ? job.Name + " (encrypted)" : job.Name);
			}
			if (mJobs.Length > 0)
			{
				mDescriptionLabel.Text = "These backups are stored at the destination and not used by any backup plan. Choose the backup to reattach:";
				mJobsListBox.SelectedIndex = 0;
			}
			else
			{
				mDescriptionLabel.Text = "No backup at this destination can be reattached: there is none, or every one is in use by a backup plan.";
				mOKButton.Enabled = false;
			}
			DoBranding();
		}

		private void DoBranding()
		{
			Branding branding = Branding.Instance;
			branding.SetWindowIcon(this);
			branding.SetButton(mOKButton);
			branding.SetButton(mCancelButton);
		}

		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SelectStoreJobForm));
			this.mDescriptionLabel = new System.Windows.Forms.Label();
			this.mJobsListBox = new System.Windows.Forms.ListBox();
			this.mOKButton = new System.Windows.Forms.Button();
			this.mCancelButton = new System.Windows.Forms.Button();
			this.SuspendLayout();
			resources.ApplyResources(this.mDescriptionLabel, "mDescriptionLabel");
			this.mDescriptionLabel.Name = "mDescriptionLabel";
			resources.ApplyResources(this.mJobsListBox, "mJobsListBox");
			this.mJobsListBox.Name = "mJobsListBox";
			resources.ApplyResources(this.mOKButton, "mOKButton");
			this.mOKButton.Name = "mOKButton";
			this.mOKButton.Click += new System.EventHandler(this.mOKButton_Click);
			this.mCancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			resources.ApplyResources(this.mCancelButton, "mCancelButton");
			this.mCancelButton.Name = "mCancelButton";
			this.AcceptButton = this.mOKButton;
			this.CancelButton = this.mCancelButton;
			resources.ApplyResources(this, "$this");
			this.Controls.Add(this.mDescriptionLabel);
			this.Controls.Add(this.mJobsListBox);
			this.Controls.Add(this.mOKButton);
			this.Controls.Add(this.mCancelButton);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "SelectStoreJobForm";
			this.ResumeLayout(false);
		}

		private void mOKButton_Click(object sender, System.EventArgs e)
		{
			int index = mJobsListBox.SelectedIndex;
			if (index < 0)
			{
				return;
			}
			if (mJobs != null)
			{
				mJob = mJobs[index];
			}
			else if (index > 0)
			{
				mJobName = (string)mJobsListBox.Items[index];
			}
			DialogResult = DialogResult.OK;
			Close();
		}
	}
}
