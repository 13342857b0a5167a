using System;
using System.Windows.Forms;

namespace Galvilix.EvriMex.UI
{
	/// <summary>
	/// AskPassword with a second box: the new encryption password is typed twice. The caller
	/// reads the public Password box after the dialog returns OK.
	/// </summary>
	public class SetPasswordDialog : AskPassword
	{
		private System.Windows.Forms.TextBox mConfirmTextBox;

		public SetPasswordDialog()
		{
			// The confirmation box goes under the password box; the buttons and the form move
			// down by one row.
			int row = 28;
			mConfirmTextBox = new System.Windows.Forms.TextBox();
			mConfirmTextBox.Location = new System.Drawing.Point(Password.Left, Password.Top + row);
			mConfirmTextBox.Size = Password.Size;
			mConfirmTextBox.PasswordChar = Password.PasswordChar;
			mConfirmTextBox.Name = "mConfirmTextBox";
			foreach (Control control in Controls)
			{
				if (control is Button)
				{
					control.Top += row;
				}
			}
			Controls.Add(mConfirmTextBox);
			mConfirmTextBox.TabIndex = Password.TabIndex + 1;
			ClientSize = new System.Drawing.Size(ClientSize.Width, ClientSize.Height + row);
			Text = "Set Password";
			label2.Text = "Choose the password that encrypts this backup, and type it again below. You need it to restore your files.";
		}

		/// <summary>
		/// Runs after AskPassword's check, which keeps the dialog open for a password shorter
		/// than four characters; two different entries keep it open too.
		/// </summary>
		protected override bool PasswordConfirmed()
		{
			if (Password.Text == mConfirmTextBox.Text)
			{
				return true;
			}
			MessageBox.Show(this, "The two passwords are not the same. Please type them again.", Text,
				MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
			return false;
		}
	}
}
