using System;
using System.Windows.Forms;
using Galvilix.Utility;

namespace Galvilix.EvriMex
{
	/// <summary>
	/// Lets the user pick one of the online accounts that share an e-mail address. After OK the
	/// chosen user name is in mUser.
	/// </summary>
	public class UserAccountsDlg : System.Windows.Forms.Form
	{
		public string mUser = string.Empty;

		private System.Windows.Forms.Label mDescriptionLabel;
		private System.Windows.Forms.ListBox mAccountsListBox;
		private System.Windows.Forms.Button mOKButton;
		private System.Windows.Forms.Button mCancelButton;

		public UserAccountsDlg(string[] users)
		{
			InitializeComponent();
			mAccountsListBox.Items.AddRange(users);
			if (users.Length > 0)
			{
				mAccountsListBox.SelectedIndex = 0;
			}
			Branding.Instance.SetWindowIcon(this);
			Branding.Instance.SetButton(mOKButton);
			Branding.Instance.SetButton(mCancelButton);
		}

		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(UserAccountsDlg));
			this.mDescriptionLabel = new System.Windows.Forms.Label();
			this.mAccountsListBox = new System.Windows.Forms.ListBox();
			this.mOKButton = new System.Windows.Forms.Button();
			this.mCancelButton = new System.Windows.Forms.Button();
			this.SuspendLayout();
			resources.ApplyResources(this.mDescriptionLabel, "mDescriptionLabel");
			this.mDescriptionLabel.Name = "mDescriptionLabel";
			resources.ApplyResources(this.mAccountsListBox, "mAccountsListBox");
			this.mAccountsListBox.Name = "mAccountsListBox";
			this.mAccountsListBox.DoubleClick += new System.EventHandler(this.mOKButton_Click);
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
			this.Controls.Add(this.mAccountsListBox);
			this.Controls.Add(this.mOKButton);
			this.Controls.Add(this.mCancelButton);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "UserAccountsDlg";
			this.ResumeLayout(false);
		}

		private void mOKButton_Click(object sender, System.EventArgs e)
		{
			if (mAccountsListBox.SelectedItem == null)
			{
				return;
			}
			mUser = (string)mAccountsListBox.SelectedItem;
			DialogResult = DialogResult.OK;
			Close();
		}
	}
}
