using System;
using System.Drawing;
using System.Windows.Forms;

namespace Galvilix.BMU.Configuration
{
	/// <summary>
	/// Tells the user why a plan or Sharing Circle name cannot be used (SelectProviderType2).
	/// </summary>
	public class DuplicateShareDlg : Form
	{
		private Label mMessageLabel;
		private Button mOKButton;

		public DuplicateShareDlg(string message)
		{
			InitializeComponent();
			mMessageLabel.Text = message;
		}

		private void InitializeComponent()
		{
			this.mMessageLabel = new Label();
			this.mOKButton = new Button();
			this.SuspendLayout();
			this.mMessageLabel.Location = new Point(12, 12);
			this.mMessageLabel.Size = new Size(360, 80);
			this.mMessageLabel.Name = "mMessageLabel";
			this.mOKButton.DialogResult = DialogResult.OK;
			this.mOKButton.Location = new Point(297, 100);
			this.mOKButton.Size = new Size(75, 25);
			this.mOKButton.Name = "mOKButton";
			this.mOKButton.Text = "OK";
			this.AcceptButton = this.mOKButton;
			this.ClientSize = new Size(384, 137);
			this.Controls.Add(this.mMessageLabel);
			this.Controls.Add(this.mOKButton);
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "DuplicateShareDlg";
			this.StartPosition = FormStartPosition.CenterParent;
			this.Text = "Sharing Circle";
			this.ResumeLayout(false);
		}
	}
}
