using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;

using Galvilix.EvriMex;
using Galvilix.EvriMex.Utility;

namespace Galvilix.BMU.Login
{
	/// <summary>
	/// Signs the user in to the online account: user name and password go through
	/// RegisterUser.Login, which verifies them with the online service and stores the account.
	/// </summary>
	public class LoginWizard : Form
	{
		private TextBox mUserNameTextBox = new TextBox();
		private TextBox mPasswordTextBox = new TextBox();
		private Label mErrorLabel = new Label();

		public LoginWizard()
		{
			Text = "Sign in";
			ClientSize = new Size(320, 150);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			StartPosition = FormStartPosition.CenterScreen;
			MaximizeBox = MinimizeBox = false;
			mPasswordTextBox.PasswordChar = '*';
			mErrorLabel.ForeColor = Color.Red;
			Button signIn = new Button(), cancel = new Button();
			signIn.Text = "Sign in";
			cancel.Text = "Cancel";
			cancel.DialogResult = DialogResult.Cancel;
			signIn.Click += new EventHandler(mSignInButton_Click);
			AcceptButton = signIn;
			CancelButton = cancel;
			Control[] controls = { new Label(), mUserNameTextBox, new Label(), mPasswordTextBox, mErrorLabel, signIn, cancel };
			controls[0].Text = "User name:";
			controls[2].Text = "Password:";
			Rectangle[] bounds = { new Rectangle(12, 14, 90, 20), new Rectangle(104, 12, 204, 20), new Rectangle(12, 44, 90, 20),
				new Rectangle(104, 42, 204, 20), new Rectangle(12, 72, 296, 36), new Rectangle(152, 114, 75, 25), new Rectangle(233, 114, 75, 25) };
			for (int i = 0; i < controls.Length; i++)
			{
				controls[i].Bounds = bounds[i];
				Controls.Add(controls[i]);
			}
		}

		/// <summary>
		/// Shows the sign-in window; OK means the user is signed in.
		/// </summary>
		public DialogResult RunWizard(Hashtable ruleConfig)
		{
			return ShowDialog();
		}

		private void mSignInButton_Click(object sender, EventArgs e)
		{
			mErrorLabel.Text = string.Empty;
			Cursor.Current = Cursors.WaitCursor;
			if (RegisterUser.Login(this, mUserNameTextBox, mPasswordTextBox, HttpConnect.MAX_RETRIES, new SetErrorDelegate(SetError)))
			{
				DialogResult = DialogResult.OK;
			}
			Cursor.Current = Cursors.Default;
		}

		private void SetError(Control userControl, string errorCode, string errorMessage, object optionalData)
		{
			mErrorLabel.Text = errorMessage;
			userControl.Focus();
		}
	}
}
