using System;
using System.Drawing;
using System.Windows.Forms;
using System.Resources;
using Galvilix.Utility;

namespace Galvilix.BMU.Tools
{
	/// <summary>
	/// Summary description for AboutBox.
	/// </summary>
	public class AboutBox : System.Windows.Forms.Form
	{
        private ResourceManager resourcesFormStrings = new ResourceManager("Galvilix.BMU.Tools.FormStrings", System.Reflection.Assembly.GetExecutingAssembly());
        private CustomButton mOKBtn;
        private Label mProductName;
        private Label mCopyright;
        private Label mVersion;
        private Label mConfigID;
        private PictureBox mLogoPic;
        private PictureBox mPoweredByGartelixPic;

        private System.ComponentModel.Container components = null;

		public AboutBox()
		{
			InitializeComponent();
            // This must follow InitializeComponent because it styles and overwrites the labels and
            // images created there.
            DoBranding();
            mVersion.Text = string.Format(this.resourcesFormStrings.GetString("AboutMessageVersion.Text"), VersionInfo.GetBuildVersion());
            // If no AnonymousID is found, a new random GUID is used as the fallback. The cast
            // assumes the stored value is a string.
            string configID = (string)RegistryConfigInfo.Instance.GetValue("AnonymousID", Guid.NewGuid().ToString());
            mConfigID.Text = string.Format(this.resourcesFormStrings.GetString("AboutMessageConfigId.Text"), configID);
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

        /// <summary>
        /// Brand window
        /// </summary>
        private void DoBranding()
        {
            Branding brand = Branding.Instance;
            brand.SetFont(this);
            brand.SetWindowName(this, Branding.NameType.ProductName);
            brand.SetWindowIcon(this);
            bool backgroundSet = brand.SetWindowBackground(this);
            // Label text colours change only when a branded background was actually applied.
            if (backgroundSet)
            {
                brand.SetRegularTextColor(this.mProductName);
                brand.SetRegularTextColor(this.mCopyright);
                brand.SetRegularTextColor(this.mVersion);
                brand.SetRegularTextColor(this.mConfigID);
            }
            brand.SetImage(this.mLogoPic);
            brand.SetImage(this.mPoweredByGartelixPic, Branding.ImageType.FooterOEMImage);
            // The chained assignment gives the window title and the product label the same product
            // name.
            this.Text = this.mProductName.Text = brand.GetName(Branding.NameType.ProductName);
            // The cloud-services name goes on a second line of the same label.
            this.mProductName.Text += "\n" + brand.GetName(Branding.NameType.CloudServices);
            this.mCopyright.Text = brand.GetName(Branding.NameType.Copyright);
            this.mOKBtn.SetButtonStyle(CustomButton.ButtonStyle.OK);
        }

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AboutBox));
            this.mOKBtn = new Galvilix.Utility.CustomButton();
            this.mProductName = new System.Windows.Forms.Label();
            this.mCopyright = new System.Windows.Forms.Label();
            this.mVersion = new System.Windows.Forms.Label();
            this.mConfigID = new System.Windows.Forms.Label();
            this.mLogoPic = new System.Windows.Forms.PictureBox();
            this.mPoweredByGartelixPic = new System.Windows.Forms.PictureBox();
            ((System.ComponentModel.ISupportInitialize)(this.mLogoPic)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.mPoweredByGartelixPic)).BeginInit();
            this.SuspendLayout();
            // 
            // mOKBtn
            // 
            resources.ApplyResources(this.mOKBtn, "mOKBtn");
            this.mOKBtn.BackColor = System.Drawing.Color.Transparent;
            this.mOKBtn.ClickImage = ((System.Drawing.Image)(resources.GetObject("mOKBtn.ClickImage")));
            this.mOKBtn.CornerRadius = default(Galvilix.Utility.CustomButton.ButtonCornerType);
            this.mOKBtn.Cursor = System.Windows.Forms.Cursors.Hand;
            this.mOKBtn.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.mOKBtn.DisableImage = ((System.Drawing.Image)(resources.GetObject("mOKBtn.DisableImage")));
            this.mOKBtn.ForeColor = System.Drawing.Color.Black;
            this.mOKBtn.HoverImage = ((System.Drawing.Image)(resources.GetObject("mOKBtn.HoverImage")));
            this.mOKBtn.Name = "mOKBtn";
            this.mOKBtn.NormalImage = ((System.Drawing.Image)(resources.GetObject("mOKBtn.NormalImage")));
            this.mOKBtn.ShieldIcon = false;
            this.mOKBtn.Click += new System.EventHandler(this.mOKBtn_Click);
            // 
            // mProductName
            // 
            this.mProductName.BackColor = System.Drawing.Color.Transparent;
            resources.ApplyResources(this.mProductName, "mProductName");
            this.mProductName.Name = "mProductName";
            // 
            // mCopyright
            // 
            resources.ApplyResources(this.mCopyright, "mCopyright");
            this.mCopyright.BackColor = System.Drawing.Color.Transparent;
            this.mCopyright.Name = "mCopyright";
            // 
            // mVersion
            // 
            resources.ApplyResources(this.mVersion, "mVersion");
            this.mVersion.BackColor = System.Drawing.Color.Transparent;
            this.mVersion.Name = "mVersion";
            // 
            // mConfigID
            // 
            this.mConfigID.BackColor = System.Drawing.Color.Transparent;
            resources.ApplyResources(this.mConfigID, "mConfigID");
            this.mConfigID.Name = "mConfigID";
            // 
            // mLogoPic
            // 
            this.mLogoPic.BackColor = System.Drawing.Color.Transparent;
            resources.ApplyResources(this.mLogoPic, "mLogoPic");
            this.mLogoPic.Name = "mLogoPic";
            this.mLogoPic.TabStop = false;
            // 
            // mPoweredByGartelixPic
            // 
            resources.ApplyResources(this.mPoweredByGartelixPic, "mPoweredByGartelixPic");
            this.mPoweredByGartelixPic.BackColor = System.Drawing.Color.Transparent;
            this.mPoweredByGartelixPic.Name = "mPoweredByGartelixPic";
            this.mPoweredByGartelixPic.TabStop = false;
            // 
            // AboutBox
            // 
            this.AcceptButton = this.mOKBtn;
            this.BackColor = System.Drawing.Color.WhiteSmoke;
            this.CancelButton = this.mOKBtn;
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this.mPoweredByGartelixPic);
            this.Controls.Add(this.mLogoPic);
            this.Controls.Add(this.mConfigID);
            this.Controls.Add(this.mVersion);
            this.Controls.Add(this.mCopyright);
            this.Controls.Add(this.mProductName);
            this.Controls.Add(this.mOKBtn);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "AboutBox";
            this.ShowInTaskbar = false;
            ((System.ComponentModel.ISupportInitialize)(this.mLogoPic)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.mPoweredByGartelixPic)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

		#endregion

        /// <summary>
        /// Close the form
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void mOKBtn_Click(object sender, EventArgs e)
        {
            this.Close();
        }
    }
}
