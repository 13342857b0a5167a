/*
 * A yes/no prompt form. The constructor sets the thread UI culture, loads the localized resources,
 * puts the product name into the title and label, and then applies the branding styles. Callers
 * can replace the label text through Message and dock the form in a corner with UpdateLocation.
 * Each button sets DialogResult to Yes or No and closes the form.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Threading;
using System.Globalization;

using Galvilix.Utility;

namespace Galvilix.EvriMex.UI
{
	public class StartBackgroundServiceDlg : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label label1;
		private Galvilix.Utility.CustomButton mYesButton;
		private Galvilix.Utility.CustomButton mNoButton;
		private System.ComponentModel.Container components = null;
		private PictureBox mLogoPic;
		
		/// <summary>
		/// The setter replaces the whole label text, so a value set here gets no product-name
		/// formatting.
		/// </summary>
		public string Message
		{
			get { return label1.Text; }
			set { label1.Text = value; }
		}


		public StartBackgroundServiceDlg()
		{
			// Must run before InitializeComponent so the resource manager loads the localized
			// strings. It changes the culture of the whole calling thread, not just this form.
			Thread.CurrentThread.CurrentUICulture = new CultureInfo(Branding.Instance.Language, false);

			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			string name = Branding.Instance.GetName(Branding.NameType.MediumName);
			// The localized title and label texts are format strings holding the product name. A
			// stray brace in a translation throws FormatException.
			this.Text = string.Format(this.Text, name);
			label1.Text = string.Format(label1.Text, name);

			DoBranding();
		}


		private void DoBranding() 
		{
			Branding branding = Branding.Instance;
			branding.SetFont(this);
			branding.SetWindowIcon(this);
			bool vWhiteBG = branding.SetWindowBackground(this);
			if (vWhiteBG)
			{
				branding.SetRegularTextColor(label1);
			}
			branding.SetImage(mLogoPic);
			// The buttons are restyled after the window background has been set.
			mYesButton.SetButtonStyle(CustomButton.ButtonStyle.Regular);
			mNoButton.SetButtonStyle(CustomButton.ButtonStyle.Regular);

			OSVersion.OSType osType = OSVersion.GetOSVersion();
			// Only an exact Vista match gets the shield.
			if (osType == OSVersion.OSType.Vista)
			{
				mYesButton.ShieldIcon = true;				
			}
		}

		/// <summary>
		/// The form goes to the bottom-right of the working area on the screen that holds the
		/// cursor, which may not be the screen the form is on. Call this again after any resize.
		/// </summary>
		public void UpdateLocation()
		{
			Rectangle rectScr = Screen.GetWorkingArea(Cursor.Position);
			// Uses the current size. Example: working area 1920x1040 at 0,0 and form 400x200 gives
			// location 1520,840.
			this.SetDesktopLocation(rectScr.Right - this.Width, rectScr.Bottom - this.Height);
		}


		private void mYesButton_Click(object sender, System.EventArgs e)
		{
			// On a modal form, setting DialogResult already ends the dialog. Close also ends a
			// modeless one.
			this.DialogResult = DialogResult.Yes;
			this.Close();
		}

		private void mNoButton_Click(object sender, System.EventArgs e)
		{
			this.DialogResult = DialogResult.No;
			this.Close();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Managed components are released only when disposing is true. On the finalizer path
			// only the base cleanup runs.
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(StartBackgroundServiceDlg));
			this.label1 = new System.Windows.Forms.Label();
			this.mLogoPic = new System.Windows.Forms.PictureBox();
			this.mNoButton = new Galvilix.Utility.CustomButton();
			this.mYesButton = new Galvilix.Utility.CustomButton();
			((System.ComponentModel.ISupportInitialize)(this.mLogoPic)).BeginInit();
			this.SuspendLayout();
			// 
			// label1
			// 
			resources.ApplyResources(this.label1, "label1");
			this.label1.Name = "label1";
			// 
			// mLogoPic
			// 
			this.mLogoPic.BackColor = System.Drawing.Color.Transparent;
			resources.ApplyResources(this.mLogoPic, "mLogoPic");
			this.mLogoPic.Name = "mLogoPic";
			this.mLogoPic.TabStop = false;
			// 
			// mNoButton
			// 
			this.mNoButton.BackColor = System.Drawing.Color.Transparent;
			this.mNoButton.ClickImage = ((System.Drawing.Image)(resources.GetObject("mNoButton.ClickImage")));
			this.mNoButton.CornerRadius = 0;
			this.mNoButton.Cursor = System.Windows.Forms.Cursors.Hand;
			this.mNoButton.DialogResult = System.Windows.Forms.DialogResult.No;
			this.mNoButton.DisableImage = ((System.Drawing.Image)(resources.GetObject("mNoButton.DisableImage")));
			resources.ApplyResources(this.mNoButton, "mNoButton");
			this.mNoButton.ForeColor = System.Drawing.Color.Black;
			this.mNoButton.HoverImage = ((System.Drawing.Image)(resources.GetObject("mNoButton.HoverImage")));
			this.mNoButton.Name = "mNoButton";
			this.mNoButton.NormalImage = ((System.Drawing.Image)(resources.GetObject("mNoButton.NormalImage")));
			this.mNoButton.ShieldIcon = false;
			this.mNoButton.Click += new System.EventHandler(this.mNoButton_Click);
			// 
			// mYesButton
			// 
			this.mYesButton.BackColor = System.Drawing.Color.Transparent;
			this.mYesButton.ClickImage = ((System.Drawing.Image)(resources.GetObject("mYesButton.ClickImage")));
			this.mYesButton.CornerRadius = 0;
			this.mYesButton.Cursor = System.Windows.Forms.Cursors.Hand;
			this.mYesButton.DialogResult = System.Windows.Forms.DialogResult.Yes;
			this.mYesButton.DisableImage = ((System.Drawing.Image)(resources.GetObject("mYesButton.DisableImage")));
			resources.ApplyResources(this.mYesButton, "mYesButton");
			this.mYesButton.ForeColor = System.Drawing.Color.Black;
			this.mYesButton.HoverImage = ((System.Drawing.Image)(resources.GetObject("mYesButton.HoverImage")));
			this.mYesButton.Name = "mYesButton";
			this.mYesButton.NormalImage = ((System.Drawing.Image)(resources.GetObject("mYesButton.NormalImage")));
			this.mYesButton.ShieldIcon = false;
			this.mYesButton.Click += new System.EventHandler(this.mYesButton_Click);
			// 
			// StartBackgroundServiceDlg
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackColor = System.Drawing.Color.White;
			this.Controls.Add(this.mLogoPic);
			this.Controls.Add(this.mNoButton);
			this.Controls.Add(this.mYesButton);
			this.Controls.Add(this.label1);
			this.ForeColor = System.Drawing.Color.Black;
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "StartBackgroundServiceDlg";
			((System.ComponentModel.ISupportInitialize)(this.mLogoPic)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion
	}
}
