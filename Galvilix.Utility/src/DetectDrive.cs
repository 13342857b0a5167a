/*
 * A fixed-size dialog that shows a branded prompt with OK and Cancel buttons; either button sets
 * DialogResult before closing, so the caller of ShowDialog reads OK or Cancel. Each constructor
 * sets the UI culture, builds the controls from localized resources and then applies branding.
 * Branding replaces the placeholders in the loaded texts with names taken from Branding.
 */
using System;
using System.Threading;
using System.Globalization;
using System.Resources;
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;

namespace Galvilix.Utility
{
	public class DetectDrive : System.Windows.Forms.Form
	{
		private ResourceManager resourcesFormStrings = new ResourceManager("Galvilix.Utility.FormStrings",System.Reflection.Assembly.GetExecutingAssembly());
		/// <summary>
		/// Field initializers run before either constructor body, so ci already holds the Branding
		/// language when the constructors assign it to the thread.
		/// </summary>
		private CultureInfo ci = new CultureInfo(Branding.Instance.Language, false);
		private Branding.NameType mNameType = Branding.NameType.AutoBackup;
		private string mAbbrCompanyName = string.Empty;
		private string mProductName = string.Empty;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
		private Galvilix.Utility.CustomButton mOKButton;
		private System.Windows.Forms.Label mDescLabel;
		private System.Windows.Forms.PictureBox mLogoPic;
		private Galvilix.Utility.CustomButton mCancelButton;

		/// <summary>
		/// The UI culture must be set before InitializeComponent, because ApplyResources reads the
		/// current UI culture when it loads the localized texts and layout.
		/// </summary>
		public DetectDrive()
		{
			// set the culture
			Thread.CurrentThread.CurrentUICulture = ci;
			
			// Required for designer support
			InitializeComponent();
			
			// Branding
			DoBranding();
		}
		

		/// <summary>
		/// The name type is stored after InitializeComponent but before DoBranding, which reads it
		/// to choose the images and the product name. The parameterless constructor keeps
		/// AutoBackup.
		/// </summary>
		public DetectDrive(Branding.NameType nType)
		{
			// set the culture
			Thread.CurrentThread.CurrentUICulture = ci;
			
			// Required for designer support
			InitializeComponent();

			// Store the name type
			mNameType = nType;

			// Do branding
			DoBranding();
		}


		private void DoBranding()
		{
			Branding B = Branding.Instance;
			
			// Set the Font
			B.SetFont(this);
			
			// Set icon and image
			Icon formIcon;
			Bitmap formLogo;
			// Only AutoSync passes its own icon and bitmap from FormStrings to Branding; every
			// other name type uses the Branding calls without them.
			if (mNameType == Branding.NameType.AutoSync)
			{
				formIcon = (Icon)resourcesFormStrings.GetObject("AutoSyncIcon.Image");
				B.SetWindowIcon(this, Branding.IconType.AutoSyncIcon, formIcon);
				
				formLogo = (Bitmap)resourcesFormStrings.GetObject("AutoSync48.Image");
				B.SetImage(mLogoPic, Branding.ImageType.AutoSyncImage, formLogo);
			}
			else
			{
				B.SetWindowIcon(this);
				B.SetImage(mLogoPic);
			}

			bool HasBackground = B.SetWindowBackground(this);
			// The label text colour changes only when SetWindowBackground reports that it applied
			// a background.
			if (HasBackground == true)
			{
				B.SetRegularTextColor(mDescLabel);
			}

			// Get product details
			mProductName = B.GetName(mNameType);
			mAbbrCompanyName = B.GetName(Branding.NameType.AbbreviatedCompany);
			
			//
			// Note that format string is generic for any product name
			//
			mDescLabel.Text = string.Format(mDescLabel.Text, mAbbrCompanyName, mProductName);
			// The OK button and the window title receive only the abbreviated company name, as
			// {0}; a localized text that uses {1} here would make string.Format throw a
			// FormatException.
			mOKButton.Text = string.Format(mOKButton.Text, mAbbrCompanyName);
			this.Text = string.Format(this.Text, mAbbrCompanyName);
			mOKButton.SetButtonStyle(CustomButton.ButtonStyle.Regular);
			mCancelButton.SetButtonStyle(CustomButton.ButtonStyle.Regular);

			OSVersion.OSType type = OSVersion.GetOSVersion();
			if (type == OSVersion.OSType.WindowsVista)
			{
				mOKButton.ShieldIcon = true;
			}
			// End Branding
		}
		
		private void mCancelButton_Click(object sender, System.EventArgs e)
		{
			this.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.Close();
		}

		private void mOKButton_Click(object sender, System.EventArgs e)
		{
			this.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.Close();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DetectDrive));
			this.mDescLabel = new System.Windows.Forms.Label();
			this.mLogoPic = new System.Windows.Forms.PictureBox();
			this.mCancelButton = new Galvilix.Utility.CustomButton();
			this.mOKButton = new Galvilix.Utility.CustomButton();
			((System.ComponentModel.ISupportInitialize)(this.mLogoPic)).BeginInit();
			this.SuspendLayout();
			// 
			// mDescLabel
			// 
            resources.ApplyResources(this.mDescLabel, "mDescLabel");
			this.mDescLabel.Name = "mDescLabel";
			// 
			// m_LogoPic
			// 
			this.mLogoPic.BackColor = System.Drawing.Color.Transparent;
			this.mLogoPic.ErrorImage = null;
            resources.ApplyResources(this.mLogoPic, "mLogoPic");
			this.mLogoPic.InitialImage = null;
			this.mLogoPic.Name = "mLogoPic";
			this.mLogoPic.TabStop = false;
			// 
			// m_CancelButton
            // 
            resources.ApplyResources(this.mCancelButton, "mCancelButton");
			this.mCancelButton.BackColor = System.Drawing.Color.Transparent;
            this.mCancelButton.ClickImage = ((System.Drawing.Image)(resources.GetObject("mCancelButton.ClickImage")));
			this.mCancelButton.CornerRadius = 0;
			this.mCancelButton.Cursor = System.Windows.Forms.Cursors.Hand;
            this.mCancelButton.DisableImage = ((System.Drawing.Image)(resources.GetObject("mCancelButton.DisableImage")));
            this.mCancelButton.ForeColor = System.Drawing.Color.Black;
            this.mCancelButton.HoverImage = ((System.Drawing.Image)(resources.GetObject("mCancelButton.HoverImage")));
			this.mCancelButton.Name = "mCancelButton";
            this.mCancelButton.NormalImage = ((System.Drawing.Image)(resources.GetObject("mCancelButton.NormalImage")));
			this.mCancelButton.ShieldIcon = false;
			this.mCancelButton.TabStop = false;
			this.mCancelButton.Click += new System.EventHandler(this.mCancelButton_Click);
			// 
			// m_OKButton
			//
            resources.ApplyResources(this.mOKButton, "mOKButton");
			this.mOKButton.BackColor = System.Drawing.Color.Transparent;
            this.mOKButton.ClickImage = ((System.Drawing.Image)(resources.GetObject("mOKButton.ClickImage")));
			this.mOKButton.CornerRadius = 0;
			this.mOKButton.Cursor = System.Windows.Forms.Cursors.Hand;
            this.mOKButton.DisableImage = ((System.Drawing.Image)(resources.GetObject("mOKButton.DisableImage")));
            this.mOKButton.ForeColor = System.Drawing.Color.Black;
            this.mOKButton.HoverImage = ((System.Drawing.Image)(resources.GetObject("mOKButton.HoverImage")));
			this.mOKButton.Name = "mOKButton";
            this.mOKButton.NormalImage = ((System.Drawing.Image)(resources.GetObject("mOKButton.NormalImage")));
			this.mOKButton.ShieldIcon = true;
			this.mOKButton.TabStop = false;
			this.mOKButton.Click += new System.EventHandler(this.mOKButton_Click);
			// 
			// DetectDrive
			//
            resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.mCancelButton);
			this.Controls.Add(this.mLogoPic);
			this.Controls.Add(this.mDescLabel);
			this.Controls.Add(this.mOKButton);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "DetectDrive";
			((System.ComponentModel.ISupportInitialize)(this.mLogoPic)).EndInit();
			this.ResumeLayout(false);
		}
		#endregion
	}
}
