/*
 * Shows a balloon alert that says a newer version exists or that a version is missing, with a link
 * to follow. The constructor sets the UI culture from app settings before building the controls,
 * then applies branding, which also fixes the product name from the form's Text. Callers set
 * Version, Description and URL before the form loads. Load builds the label text from those
 * values, and clicking the link opens URL, or the update landing page when no URL is set, then
 * closes the balloon.
 */
using System;
using System.Threading;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Reflection;
using System.Configuration;
using System.Globalization;
using System.Resources;
using System.Data.OleDb;
using System.Data;
using System.Management;
using System.Text;
using DevComponents.DotNetBar;

namespace Galvilix.Utility
{
	public class UpdateAlertForm : Balloon
	{
        /// <summary>
        /// Strings and images for this form, looked up in the current UI culture each time one is
        /// requested.
        /// </summary>
        private ResourceManager resourcesFormStrings = new ResourceManager("Galvilix.Utility.FormStrings", Assembly.GetExecutingAssembly());
		private string mDescription;
		private string mVersion;
		private string mUrl;
		private string mProductName;
		private LinkLabel linkLabel1;
		private Label label1;
		private Container components;
		private PictureBox mLogoPic;

		/// <summary>
		/// An empty value is ignored, so any earlier description stays in place.
		/// </summary>
		public string Description
		{
			get { return mDescription; }
			set
			{
				if (value.Length > 0)
				{
					mDescription = value;
				}
			}
		}

		/// <summary>
		/// A null or empty value leaves the earlier URL in place, so the landing page is used only
		/// when no URL was ever set.
		/// </summary>
		public string URL
		{
			get { return mUrl; }
			set
			{
				if (value != null && value != String.Empty)
				{
					mUrl = value;
				}
			}
		}

		public string Version
		{
			get { return mVersion;  }
			set {  mVersion = value;  }
		}

		private void InitializeComponent()
		{
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(UpdateAlertForm));
            this.linkLabel1 = new System.Windows.Forms.LinkLabel();
            this.label1 = new System.Windows.Forms.Label();
            this.mLogoPic = new System.Windows.Forms.PictureBox();
            ((System.ComponentModel.ISupportInitialize)(this.mLogoPic)).BeginInit();
            this.SuspendLayout();
            // 
            // linkLabel1
            // 
            this.linkLabel1.BackColor = System.Drawing.Color.Transparent;
            resources.ApplyResources(this.linkLabel1, "linkLabel1");
            this.linkLabel1.Name = "linkLabel1";
            this.linkLabel1.TabStop = true;
            this.linkLabel1.UseCompatibleTextRendering = true;
            this.linkLabel1.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabel1_LinkClicked);
            // 
            // label1
            // 
            this.label1.BackColor = System.Drawing.Color.Transparent;
            resources.ApplyResources(this.label1, "label1");
            this.label1.ForeColor = System.Drawing.Color.Red;
            this.label1.Name = "label1";
            // 
            // mLogoPic
            // 
            this.mLogoPic.BackColor = System.Drawing.Color.Transparent;
            this.mLogoPic.Image = global::Galvilix.Utility.FormStrings.gartelix_send_plane48x32;
            resources.ApplyResources(this.mLogoPic, "mLogoPic");
            this.mLogoPic.Name = "mLogoPic";
            this.mLogoPic.TabStop = false;
            // 
            // UpdateAlertForm
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(207)))), ((int)(((byte)(221)))), ((int)(((byte)(244)))));
            this.BackColor2 = System.Drawing.Color.White;
            this.BorderColor = System.Drawing.Color.Transparent;
            this.CaptionColor = System.Drawing.Color.Black;
            this.CaptionFont = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Bold);
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this.mLogoPic);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.linkLabel1);
            this.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(102)))), ((int)(((byte)(114)))), ((int)(((byte)(196)))));
            this.Name = "UpdateAlertForm";
            this.Style = DevComponents.DotNetBar.eBallonStyle.Alert;
            this.Load += new System.EventHandler(this.UpdateAlertForm_Load);
            ((System.ComponentModel.ISupportInitialize)(this.mLogoPic)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

		}
		public UpdateAlertForm()
		{
            // Must run before InitializeComponent, because ApplyResources picks the localized
            // layout by the current UI culture.
            Thread.CurrentThread.CurrentUICulture = new CultureInfo(ConfigurationManager.AppSettings["CurrentUICulture"]);
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			CaptionText = resourcesFormStrings.GetString("Alert.Text");
			DoBranding();
		}
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			try 
			{
				base.Dispose(disposing);
			}
			catch (Exception e)
			{
				DBG.ERROR(e.ToString());
			}
		}

		private void DoBranding()
		{
			Branding theBranding = Branding.Instance;
			if (ConfigManager.Instance.ProductType == "Sync")
			{
                theBranding.SetWindowIcon(this, Branding.IconType.AutoSyncIcon);
                Bitmap bmp = (Bitmap)resourcesFormStrings.GetObject("AutoSync48.Image");
                theBranding.SetImage(mLogoPic, Branding.ImageType.AutoSyncImage, bmp);
                // The form's Text, loaded from resources, serves as the format string, and the
                // product name fills its {0}.
                mProductName = String.Format(Text, theBranding.GetName(Branding.NameType.AutoSync));
			}
			else
			{
                theBranding.SetWindowIcon(this, Branding.IconType.AutoBackupIcon);
                theBranding.SetImage(mLogoPic);
                mProductName = String.Format(Text, theBranding.GetName(Branding.NameType.AutoShare));
			}
			// The link colours are changed only when branding supplied a back colour for this
			// alert.
			bool bHasColor = theBranding.SetBackColor(this, Branding.ColorType.UpdateAlertBackColor);
			if (bHasColor)
			{
                theBranding.SetTextColor(linkLabel1, Branding.ColorType.UpdateAlertTextColor);
                Color lnkColor = theBranding.GetColor(Branding.ColorType.UpdateAlertLinkColor);
				if (lnkColor != Color.Empty)
				{
					linkLabel1.LinkColor = lnkColor;
				}
			}
		}
		private void linkLabel1_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			try
			{
				// With no URL, the update landing page is opened, and a false result shows an
				// error box instead.
				if (mUrl == null)
				{
					bool bExecuted = Landing.DoRedirectLanding(Landing.PageType.update);
					if(!bExecuted)
					{
						MessageBox.Show(this, resourcesFormStrings.GetString("MessageBoxInvalidWebBrowser.Text"),
                            resourcesFormStrings.GetString("Error.Text"), MessageBoxButtons.OK, MessageBoxIcon.Error);
					}
				}
				else
				{	
                    InternetBrowser.LaunchBrowser(mUrl);
				}
			}
			catch (Exception ex)
			{
				DBG.ERROR(ex.ToString());
			}
			// The balloon closes after every click, including one that hit an error.
			Close();
		}
		
		private void UpdateAlertForm_Load(object sender, EventArgs e)
		{
			UpdateCtrlText();
		}

		/// <summary>
		/// A set version produces the "missing version" message with that version; otherwise the
		/// new-version message uses the product name. A description, if present, is added on a new
		/// line. Calling this again after changing the properties refreshes the label.
		/// </summary>
		public void UpdateCtrlText()
		{
			string strText = String.Empty;
			if (!String.IsNullOrEmpty(mVersion))
			{
				strText = String.Format(resourcesFormStrings.GetString("MissingVersion.Text"), mVersion);
			}
			else 
			{
				strText = String.Format(resourcesFormStrings.GetString("NewVersionAvail.Text"), mProductName);
			}
			if (!String.IsNullOrEmpty(mDescription))
			{
				strText = strText + "\r\n" + mDescription;
			}
			label1.Text = strText;
		}
	}
}
