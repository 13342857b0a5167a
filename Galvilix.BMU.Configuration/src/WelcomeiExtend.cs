/*
 * Opening page of the configuration wizard. Branding gives it a title and description built from
 * resource templates with the product name filled in. On Next it loads Preconfig.xml from the
 * config directory when that file exists and stores the result under "preconfig" in the shared
 * Frame.Tag table. It then navigates to SelectProviderType2.
 */
namespace Galvilix.BMU.Configuration
{
    using Microsoft.Win32;
    using Microsoft.Windows.Forms.Navigation;
    using System;
    using System.Collections;
    using System.ComponentModel;
    using System.Configuration;
    using System.Drawing;
    using System.Globalization;
    using System.IO;
    using System.Resources;
    using System.Security.Permissions;
    using System.Threading;
    using System.Windows.Forms;
    using Galvilix.EvriMex;
    using Galvilix.Interop;
    using Galvilix.Utility;
    using XMLSettings;

    [PermissionSet(SecurityAction.LinkDemand, Name="FullTrust"), PermissionSet(SecurityAction.InheritanceDemand, Name="FullTrust")]
    public class WelcomeiExtend : Microsoft.Windows.Forms.Navigation.Page
    {
        private string mProductName;
        private PictureBox pictureBox1;
        private System.Resources.ResourceManager resourcesFormStrings;
        private IContainer components;

        public WelcomeiExtend()
        {
            this.resourcesFormStrings = new System.Resources.ResourceManager("Galvilix.BMU.FormStrings", System.Reflection.Assembly.GetExecutingAssembly());
            this.components = null;
            // Set before InitializeComponent so the resource lookups in InitializeComponent and
            // DoBranding use the configured culture.
            Thread.CurrentThread.CurrentUICulture = new CultureInfo(ConfigurationManager.AppSettings["CurrentUICulture"]);
            this.InitializeComponent();
            this.DoBranding();
        }

        protected override void Dispose(bool disposing)
        {
            // A repeated Dispose call does nothing, and an exception from base disposal is only
            // logged.
            if (!base.IsDisposed)
            {
                try
                {
                    if (disposing && (this.components != null))
                    {
                        this.components.Dispose();
                    }
                }
                finally
                {
                    try
                    {
                        base.Dispose(disposing);
                    }
                    catch (Exception exception)
                    {
                        DBG.ERROR(exception.ToString());
                    }
                }
            }
        }

        private void DoBranding()
        {
            Galvilix.Utility.Branding instance = Galvilix.Utility.Branding.Instance;
            instance.SetFont(this);
            this.mProductName = instance.GetName(Galvilix.Utility.Branding.NameType.ProductName);
            // Both the title and description templates take the product name as {0}.
            this.mTitle = string.Format(this.resourcesFormStrings.GetString("SetupWelcome.Text"), this.mProductName);
            this.mDescription = string.Format(this.resourcesFormStrings.GetString("WizardDesc.Text"), this.mProductName);
        }

        public override bool GoNextPage()
        {
            if (base.IsDisposed)
            {
                throw new ObjectDisposedException("Object Disposed");
            }
            Hashtable tag = (Hashtable) base.Frame.Tag;
            Settings settings = null;
            // The file is only loaded when it exists, so "preconfig" can be absent from the shared
            // table and later pages must allow for that.
            if (System.IO.File.Exists(ConfigManager.Instance.PathToConfig("Preconfig.xml")))
            {
                settings = new Settings("", ConfigManager.Instance.PathToConfig("Preconfig.xml"));
                // Goes into the shared table so that later pages can read the preconfiguration.
                tag["preconfig"] = settings;
            }
            if ((settings != null) && (settings.GetSettingStr("Provider", "Type", null) != null))
            {
                throw new System.NotImplementedException("preconfig");
            }
            Microsoft.Windows.Forms.Navigation.Page page = new SelectProviderType2();
            // Moves the wizard to SelectProviderType2, and returning true reports that the move
            // from this page succeeded.
            base.Go(typeof(SelectProviderType2));
            return true;
        }

        private void InitializeComponent()
        {
            ComponentResourceManager manager = new ComponentResourceManager(typeof(WelcomeiExtend));
            this.pictureBox1 = new PictureBox();
            base.SuspendLayout();
            this.pictureBox1.AccessibleDescription = manager.GetString("pictureBox1.AccessibleDescription");
            this.pictureBox1.AccessibleName = manager.GetString("pictureBox1.AccessibleName");
            this.pictureBox1.Anchor = (AnchorStyles) manager.GetObject("pictureBox1.Anchor");
            this.pictureBox1.BackgroundImage = (Image) manager.GetObject("pictureBox1.BackgroundImage");
            this.pictureBox1.Dock = (DockStyle) manager.GetObject("pictureBox1.Dock");
            this.pictureBox1.Enabled = (bool) manager.GetObject("pictureBox1.Enabled");
            this.pictureBox1.Font = (Font) manager.GetObject("pictureBox1.Font");
            this.pictureBox1.Image = (Image) manager.GetObject("pictureBox1.Image");
            this.pictureBox1.ImeMode = (ImeMode) manager.GetObject("pictureBox1.ImeMode");
            this.pictureBox1.Location = (Point) manager.GetObject("pictureBox1.Location");
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.RightToLeft = (RightToLeft) manager.GetObject("pictureBox1.RightToLeft");
            this.pictureBox1.Size = (Size) manager.GetObject("pictureBox1.Size");
            this.pictureBox1.SizeMode = (PictureBoxSizeMode) manager.GetObject("pictureBox1.SizeMode");
            this.pictureBox1.TabIndex = (int) manager.GetObject("pictureBox1.TabIndex");
            this.pictureBox1.TabStop = false;
            this.pictureBox1.Text = manager.GetString("pictureBox1.Text");
            this.pictureBox1.Visible = (bool) manager.GetObject("pictureBox1.Visible");
            this.AccessibleDescription = manager.GetString("$this.AccessibleDescription");
            this.AccessibleName = manager.GetString("$this.AccessibleName");
            this.AutoScroll = (bool) manager.GetObject("$this.AutoScroll");
            this.AutoScrollMargin = (Size) manager.GetObject("$this.AutoScrollMargin");
            this.AutoScrollMinSize = (Size) manager.GetObject("$this.AutoScrollMinSize");
            this.BackColor = SystemColors.Window;
            this.BackgroundImage = (Image) manager.GetObject("$this.BackgroundImage");
            this.Controls.Add(this.pictureBox1);
            this.Enabled = (bool) manager.GetObject("$this.Enabled");
            this.Font = (Font) manager.GetObject("$this.Font");
            this.ImeMode = (ImeMode) manager.GetObject("$this.ImeMode");
            this.Location = (Point) manager.GetObject("$this.Location");
            this.Name = "WelcomeiExtend";
            this.RightToLeft = (RightToLeft) manager.GetObject("$this.RightToLeft");
            this.ScrollBars = ScrollBars.None;
            this.Size = (Size) manager.GetObject("$this.Size");
            this.Text = manager.GetString("$this.Text");
            base.ResumeLayout(false);
        }
    }
}
