/*
 * Shows the first page of a configuration wizard, with a branded welcome image and the wizard's
 * step indicator reset to 0. Moving forward checks for a Preconfig.xml file in the configuration
 * folder. If the file exists, it is loaded into the Hashtable held in Frame.Tag, which pages share
 * through the frame. The wizard then navigates to SelectProviderType2.
 */
using System;
using System.Collections;
using System.Configuration;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.Reflection;
using System.Threading;
using System.Resources;
using System.IO;
using XMLSettings;
using Microsoft.Win32;
using Microsoft.Windows.Forms.Navigation;
using Galvilix.Utility;

namespace Galvilix.BMU.Configuration   
{
	[System.Security.Permissions.PermissionSet(System.Security.Permissions.SecurityAction.InheritanceDemand,Name="FullTrust")]
	[System.Security.Permissions.PermissionSet(System.Security.Permissions.SecurityAction.LinkDemand,Name="FullTrust")]
	public class PhotoWelcome : Page
	{
		private ResourceManager resourcesFormStrings = new ResourceManager("Galvilix.BMU.FormStrings", Assembly.GetExecutingAssembly() );
		private PictureBox pictureBox1;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// Creates an instance of the PhotoWelcome class.
		/// </summary>
		public PhotoWelcome( )
		{
			//
			// Required for Windows Form Designer support
			//
            Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo(ConfigurationManager.AppSettings["CurrentUICulture"]);
			// The thread's UI culture is set first so that the ApplyResources calls inside
			// InitializeComponent load resources for that culture. DoBranding must run after
			// InitializeComponent because it writes into pictureBox1, which InitializeComponent
			// creates.
			InitializeComponent();
            DoBranding();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
            // The IsDisposed guard makes repeated calls do nothing. The finally block runs
            // base.Dispose even if components.Dispose throws. Exceptions from base.Dispose are
            // logged and not rethrown.
            if (!this.IsDisposed)
            {
                try
                {
                    if (disposing)
                    {
                        if (components != null)
                        {
                            components.Dispose();
                        }
                    }
                } 
                finally
                {
                    try
                    {
                        base.Dispose(disposing);
                    }
                    catch (Exception e1)
                    {
                        Galvilix.Utility.DBG.ERROR(e1.ToString());
                    }
                }
            }
		}

		#region Component Designer generated code

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PhotoWelcome));
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // pictureBox1
            // 
            this.pictureBox1.ErrorImage = null;
            resources.ApplyResources(this.pictureBox1, "pictureBox1");
            this.pictureBox1.InitialImage = null;
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.TabStop = false;
            // 
            // PhotoWelcome
            // 
            this.BackColor = System.Drawing.SystemColors.Window;
            this.Controls.Add(this.pictureBox1);
            this.Name = "PhotoWelcome";
            this.ScrollBars = System.Windows.Forms.ScrollBars.None;
            resources.ApplyResources(this, "$this");
            this.PageEnter += new Microsoft.Windows.Forms.Navigation.PageEventHandler(this.PhotoWelcome_PageEnter);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);
        }
		#endregion

        /// <summary>
        /// Applies the Branding singleton's font to the page. If Branding supplies a welcome-page
        /// bitmap, it replaces the image the designer set; a null result leaves the designer image
        /// in place.
        /// </summary>
        private void DoBranding()
        {
            Branding b = Galvilix.Utility.Branding.Instance;

            b.SetFont(this);

            Bitmap bm = b.GetImage(Branding.ImageType.WELCOME_PAGE);
            if (bm != null)
            {
                pictureBox1.Image = null;
                pictureBox1.Image = bm;
            }
        }

        public override bool GoNextPage()
        {
            if (this.IsDisposed)
                throw new System.ObjectDisposedException("Object Disposed");


            XMLSettings.Settings preconfig = null;


            // Frame.Tag carries one Hashtable across the wizard's pages, so a value stored here
            // can be read by later pages.
            Hashtable ht = (Hashtable)(Frame.Tag);
            // When Preconfig.xml is absent, preconfig stays null and the "preconfig" key is not
            // written, so any value stored earlier under that key is left unchanged.
            if (File.Exists(ConfigManager.Instance.PathToConfig("Preconfig.xml")))
            {
                preconfig= new Settings("",
                                          ConfigManager.Instance.PathToConfig("Preconfig.xml"));
                ht["preconfig"] = preconfig;
            }

            if (null != preconfig && null != preconfig.GetSettingStr("Provider", "Type", null))
            {
                throw new System.NotImplementedException("preconfig");
            }
            else
            {
                Page p = new SelectProviderType2();

                // Navigation goes by page type through Go. The method then returns true.
                Go(typeof(SelectProviderType2));
            }


            return true;
        }

        /// <summary>
        /// Runs each time the page is shown and sets the parent ConfigWizard's step indicator to 0.
        /// </summary>
        private void PhotoWelcome_PageEnter(object sender, Microsoft.Windows.Forms.Navigation.PageEventArgs e)
        {
            ConfigWizard cw = this.ParentForm as ConfigWizard;
            cw.SetStepNumber(0);  // Station 0
        }
    }

}
