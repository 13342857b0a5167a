using System;
using System.Drawing;
using System.Resources;
using System.Windows.Forms;

namespace ElneRel
{
	/// <summary>
	/// Asks whether to install the new version now or to be reminded later. Closing the window
	/// without a choice counts as remind later.
	/// </summary>
	public class UpdateForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label  mMessageLabel;
		private System.Windows.Forms.Button mInstallButton;
		private System.Windows.Forms.Button mRemindLaterButton;
		private ResourceManager resources = new ResourceManager(typeof(UpdateForm));
		private bool mRemindLater = true;

		public UpdateForm()
		{
			InitializeComponent();
		}

		/// <summary>
		/// An update that is not downloaded here names the page it is downloaded from.
		/// </summary>
		public UpdateForm(bool directDownload, string url) : this()
		{
			if (!directDownload)
				mMessageLabel.Text = String.Format(resources.GetString("DownloadPage.Text"), url);
		}

		public bool RemindLater
		{
			get { return mRemindLater; }
		}

		private void InitializeComponent()
		{
			this.mMessageLabel = new System.Windows.Forms.Label();
			this.mInstallButton = new System.Windows.Forms.Button();
			this.mRemindLaterButton = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// mMessageLabel
			// 
			this.mMessageLabel.Location = new System.Drawing.Point(12, 12);
			this.mMessageLabel.Name = "mMessageLabel";
			this.mMessageLabel.Size = new System.Drawing.Size(376, 60);
			this.mMessageLabel.Text = resources.GetString("mMessageLabel.Text");
			// 
			// mInstallButton
			// 
			this.mInstallButton.Location = new System.Drawing.Point(152, 84);
			this.mInstallButton.Name = "mInstallButton";
			this.mInstallButton.Size = new System.Drawing.Size(110, 28);
			this.mInstallButton.Text = resources.GetString("mInstallButton.Text");
			this.mInstallButton.Click += new System.EventHandler(this.mInstallButton_Click);
			// 
			// mRemindLaterButton
			// 
			this.mRemindLaterButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.mRemindLaterButton.Location = new System.Drawing.Point(270, 84);
			this.mRemindLaterButton.Name = "mRemindLaterButton";
			this.mRemindLaterButton.Size = new System.Drawing.Size(118, 28);
			this.mRemindLaterButton.Text = resources.GetString("mRemindLaterButton.Text");
			// 
			// UpdateForm
			// 
			this.AcceptButton = this.mInstallButton;
			this.CancelButton = this.mRemindLaterButton;
			this.ClientSize = new System.Drawing.Size(400, 124);
			this.Controls.Add(this.mMessageLabel);
			this.Controls.Add(this.mInstallButton);
			this.Controls.Add(this.mRemindLaterButton);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "UpdateForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = resources.GetString("$this.Text");
			this.ResumeLayout(false);
		}

		private void mInstallButton_Click(object sender, System.EventArgs e)
		{
			mRemindLater = false;
			this.DialogResult = DialogResult.OK;
		}
	}
}
