using System;
using System.Drawing;
using System.Windows.Forms;

namespace Galvilix.BMU.Configuration
{
	/// <summary>
	/// Shown by RegisterUser when the account server gives an answer it does not know: the service
	/// cannot be reached or is down for maintenance.
	/// </summary>
	public class MaintenanceMessage : Form
	{
		private Label mMessageLabel;
		private Button mOKButton;

		public MaintenanceMessage()
		{
			InitializeComponent();
		}

		private void InitializeComponent()
		{
			this.mMessageLabel = new Label();
			this.mOKButton = new Button();
			this.SuspendLayout();
			this.mMessageLabel.Location = new Point(12, 12);
			this.mMessageLabel.Size = new Size(360, 60);
			this.mMessageLabel.Name = "mMessageLabel";
			this.mMessageLabel.Text = "The service is not available right now; it may be down for maintenance. Please try again later.";
			this.mOKButton.DialogResult = DialogResult.OK;
			this.mOKButton.Location = new Point(297, 80);
			this.mOKButton.Size = new Size(75, 25);
			this.mOKButton.Name = "mOKButton";
			this.mOKButton.Text = "OK";
			this.AcceptButton = this.mOKButton;
			this.ClientSize = new Size(384, 117);
			this.Controls.Add(this.mMessageLabel);
			this.Controls.Add(this.mOKButton);
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "MaintenanceMessage";
			this.StartPosition = FormStartPosition.CenterParent;
			this.Text = "Service Unavailable";
			this.ResumeLayout(false);
		}
	}
}
