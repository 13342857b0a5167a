using System;
using System.Drawing;
using System.Windows.Forms;

namespace Galvilix.EvriMex.UI
{
	/// <summary>
	/// Asks for a new password for a plan's encrypted store, twice; OK is possible only when
	/// both entries are the same and not empty. The caller reads Password.Text.
	/// </summary>
	public class SetPasswordDialog : Form
	{
		public TextBox Password = new TextBox();
		private TextBox mConfirm = new TextBox();
		private Button mOk = new Button();

		public SetPasswordDialog()
		{
			this.Text = "Set Password";
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.StartPosition = FormStartPosition.CenterScreen;
			this.ClientSize = new Size(300, 130);

			Label passwordLabel = new Label();
			passwordLabel.Text = "Password:";
			passwordLabel.SetBounds(12, 15, 90, 20);
			Password.UseSystemPasswordChar = true;
			Password.SetBounds(110, 12, 178, 20);

			Label confirmLabel = new Label();
			confirmLabel.Text = "Confirm:";
			confirmLabel.SetBounds(12, 47, 90, 20);
			mConfirm.UseSystemPasswordChar = true;
			mConfirm.SetBounds(110, 44, 178, 20);

			mOk.Text = "OK";
			mOk.DialogResult = DialogResult.OK;
			mOk.Enabled = false;
			mOk.SetBounds(132, 92, 75, 25);
			Button cancel = new Button();
			cancel.Text = "Cancel";
			cancel.DialogResult = DialogResult.Cancel;
			cancel.SetBounds(213, 92, 75, 25);

			Password.TextChanged += new EventHandler(Entry_TextChanged);
			mConfirm.TextChanged += new EventHandler(Entry_TextChanged);

			this.Controls.AddRange(new Control[] { passwordLabel, Password, confirmLabel, mConfirm, mOk, cancel });
			this.AcceptButton = mOk;
			this.CancelButton = cancel;
		}

		private void Entry_TextChanged(object sender, EventArgs e)
		{
			mOk.Enabled = Password.Text.Length > 0 && Password.Text == mConfirm.Text;
		}
	}
}
