using System;
using System.Drawing;
using System.Windows.Forms;

namespace Galvilix.BMU.Configuration
{
	/// <summary>
	/// Shows why a sign-in failed (RegisterUser). OK asks for the offered help (reset the password,
	/// send the verification link again); Cancel goes back to the sign-in form.
	/// </summary>
	public class LoginFailedForm : Form
	{
		private Label mMessageLabel;
		private Button mOKButton;
		private Button mCancelButton;

		public LoginFailedForm(string message)
		{
			InitializeComponent();
			mMessageLabel.Text = message;
		}

		private void InitializeComponent()
		{
			this.mMessageLabel = new Label();
			this.mOKButton = new Button();
			this.mCancelButton = new Button();
			this.SuspendLayout();
			this.mMessageLabel.Location = new Point(12, 12);
			this.mMessageLabel.Size = new Size(400, 100);
			this.mMessageLabel.Name = "mMessageLabel";
			this.mOKButton.DialogResult = DialogResult.OK;
			this.mOKButton.Location = new Point(232, 120);
			this.mOKButton.Size = new Size(90, 25);
			this.mOKButton.Name = "mOKButton";
			this.mOKButton.Text = "OK";
			this.mCancelButton.DialogResult = DialogResult.Cancel;
			this.mCancelButton.Location = new Point(328, 120);
			this.mCancelButton.Size = new Size(84, 25);
			this.mCancelButton.Name = "mCancelButton";
			this.mCancelButton.Text = "Cancel";
			this.AcceptButton = this.mOKButton;
			this.CancelButton = this.mCancelButton;
			this.ClientSize = new Size(424, 157);
			this.Controls.Add(this.mMessageLabel);
			this.Controls.Add(this.mOKButton);
			this.Controls.Add(this.mCancelButton);
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "LoginFailedForm";
			this.StartPosition = FormStartPosition.CenterParent;
			this.Text = "Sign In Failed";
			this.ResumeLayout(false);
		}
	}
}
