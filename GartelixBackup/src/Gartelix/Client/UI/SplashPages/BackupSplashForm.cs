using System;
using System.Globalization;
using System.Threading;
using System.Windows.Forms;
using Galvilix.Utility;

namespace Gartelix.Client.UI.SplashPages
{
	/// <summary>
	/// The window the monitor shows while it starts: the product, the step it is at and how far
	/// it got. It runs on a thread of its own; CloseForm may be called from any thread.
	/// </summary>
	public class BackupSplashForm : Form
	{
		private CultureInfo ci = new CultureInfo(Branding.Instance.Language, false);
		private PictureBox mLogoPic;
		private Label mProductLabel;
		private Label mStatusLabel;
		private ProgressBar mProgressBar;

		public BackupSplashForm()
		{
			Thread.CurrentThread.CurrentUICulture = ci;
			InitializeComponent();
			DoBranding();
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(BackupSplashForm));
			this.mLogoPic = new System.Windows.Forms.PictureBox();
			this.mProductLabel = new System.Windows.Forms.Label();
			this.mStatusLabel = new System.Windows.Forms.Label();
			this.mProgressBar = new System.Windows.Forms.ProgressBar();
			((System.ComponentModel.ISupportInitialize)(this.mLogoPic)).BeginInit();
			this.SuspendLayout();
			// 
			// mLogoPic
			// 
			resources.ApplyResources(this.mLogoPic, "mLogoPic");
			this.mLogoPic.Name = "mLogoPic";
			this.mLogoPic.TabStop = false;
			// 
			// mProductLabel
			// 
			resources.ApplyResources(this.mProductLabel, "mProductLabel");
			this.mProductLabel.Name = "mProductLabel";
			// 
			// mStatusLabel
			// 
			resources.ApplyResources(this.mStatusLabel, "mStatusLabel");
			this.mStatusLabel.Name = "mStatusLabel";
			// 
			// mProgressBar
			// 
			resources.ApplyResources(this.mProgressBar, "mProgressBar");
			this.mProgressBar.Name = "mProgressBar";
			// 
			// BackupSplashForm
			// 
			resources.ApplyResources(this, "$this");
			this.BackColor = System.Drawing.Color.White;
			this.Controls.Add(this.mLogoPic);
			this.Controls.Add(this.mProductLabel);
			this.Controls.Add(this.mStatusLabel);
			this.Controls.Add(this.mProgressBar);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			this.Name = "BackupSplashForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.TopMost = true;
			((System.ComponentModel.ISupportInitialize)(this.mLogoPic)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion

		private void DoBranding()
		{
			Branding b = Branding.Instance;
			b.SetFont(this);
			b.SetImage(mLogoPic, Branding.ImageType.SplashImage);
			Text = mProductLabel.Text = b.GetName(Branding.NameType.ProductFullName);
		}

		public void OnSetStatusMessage(string message, int current, int total)
		{
			mStatusLabel.Text = message;
			OnSetPercentage(current, total);
		}

		public void OnSetPercentage(int current, int total)
		{
			mProgressBar.Maximum = total;
			mProgressBar.Value = Math.Min(current, total);
		}

		public void CloseForm()
		{
			if (InvokeRequired)
			{
				BeginInvoke(new MethodInvoker(Close));
			}
			else
			{
				Close();
			}
		}
	}
}
