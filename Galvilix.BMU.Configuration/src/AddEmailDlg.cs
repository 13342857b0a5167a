using System;
using System.Drawing;
using System.Windows.Forms;

namespace Galvilix.BMU.Configuration
{
	/// <summary>
	/// Asks for one or more e-mail addresses to invite (InvitationList, InvitationDlg); several
	/// addresses are separated by commas.
	/// </summary>
	public class AddEmailDlg : Form
	{
		private Label mEmailLabel;
		private TextBox mEmailTextBox;
		private Button mOKButton;
		private Button mCancelButton;

		public AddEmailDlg()
		{
			InitializeComponent();
		}

		/// <summary>
		/// The addresses as typed, without spaces.
		/// </summary>
		public string Email
		{
			get { return mEmailTextBox.Text.Replace(" ", string.Empty); }
		}

		private void InitializeComponent()
		{
			this.mEmailLabel = new Label();
			this.mEmailTextBox = new TextBox();
			this.mOKButton = new Button();
			this.mCancelButton = new Button();
			this.SuspendLayout();
			this.mEmailLabel.Location = new Point(12, 12);
			this.mEmailLabel.Size = new Size(360, 18);
			this.mEmailLabel.Name = "mEmailLabel";
			this.mEmailLabel.Text = "E-mail address (separate several addresses with commas):";
			this.mEmailTextBox.Location = new Point(12, 34);
			this.mEmailTextBox.Size = new Size(360, 20);
			this.mEmailTextBox.Name = "mEmailTextBox";
			this.mOKButton.DialogResult = DialogResult.OK;
			this.mOKButton.Location = new Point(216, 66);
			this.mOKButton.Size = new Size(75, 25);
			this.mOKButton.Name = "mOKButton";
			this.mOKButton.Text = "Add";
			this.mCancelButton.DialogResult = DialogResult.Cancel;
			this.mCancelButton.Location = new Point(297, 66);
			this.mCancelButton.Size = new Size(75, 25);
			this.mCancelButton.Name = "mCancelButton";
			this.mCancelButton.Text = "Cancel";
			this.AcceptButton = this.mOKButton;
			this.CancelButton = this.mCancelButton;
			this.ClientSize = new Size(384, 103);
			this.Controls.Add(this.mEmailLabel);
			this.Controls.Add(this.mEmailTextBox);
			this.Controls.Add(this.mOKButton);
			this.Controls.Add(this.mCancelButton);
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "AddEmailDlg";
			this.StartPosition = FormStartPosition.CenterParent;
			this.Text = "Add E-mail";
			this.ResumeLayout(false);
		}
	}
}
