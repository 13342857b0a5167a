/*
 * Builds an ErrorReport from a message, an exception or nothing, and lets the user add a
 * description and email before closing the dialog. Each constructor goes through Init, which sets
 * the thread's UI culture, builds the controls, applies branding, creates the report, gives it a
 * post URL from the app settings, prefills the email and then adjusts the link area. The Send and
 * Don't Send buttons carry OK and Cancel dialog results, so the dialog closes on either one. Both
 * buttons, and the preview link, first copy the two text boxes into the report, so a caller can
 * read Report once the dialog returns.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Data;
using System.Threading;
using System.Text;
using System.Security.Permissions;
using System.Windows.Forms;
using System.Globalization;
using System.Resources;
using System.Reflection;

namespace Galvilix.Utility
{
    /// <summary>
    /// Summary description for ErrorReportForm.
    /// </summary>
    [PermissionSet(SecurityAction.LinkDemand, Name="FullTrust")]
    [PermissionSet(SecurityAction.InheritanceDemand, Name="FullTrust")]
    public class ErrorReportForm : System.Windows.Forms.Form
    {
        /// <summary>
        /// Built from the "CurrentCulture" app setting with user overrides turned off. A missing
        /// setting passes null to the CultureInfo constructor, which throws while the form is being
        /// created.
        /// </summary>
        private System.Globalization.CultureInfo ci =
            new System.Globalization.CultureInfo(
            System.Configuration.ConfigurationManager.AppSettings["CurrentCulture"],
            false);
        /// <summary>
        /// Looks up the icon and the preview title in the FormStrings resources of this assembly.
        /// </summary>
        private ResourceManager resourcesFormStrings = 
            new ResourceManager(
            "Galvilix.Utility.FormStrings", 
            System.Reflection.Assembly.GetExecutingAssembly());
        /// <summary>
        /// Stays null until Init, which always assigns one of three reports.
        /// </summary>
        private ErrorReport mErrorReport = null;
        /// <summary>
        /// Set in DoBranding. It fills the {0} placeholders and the preview title.
        /// </summary>
        private string      mProductName;
        private string      mCompanyName;
        private System.Windows.Forms.Button mSendButton;
        private System.Windows.Forms.Button mDontSendButton;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Label mLabel1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.TextBox mProblemDescriptionTextBox;
        private System.Windows.Forms.TextBox mEmailTextBox;
        private System.Windows.Forms.Label mLabel2;
        private System.Windows.Forms.Label mLabel3;
        private System.Windows.Forms.LinkLabel mReportLinkLabel;
        private PictureBox pictureBox1;
        private System.Windows.Forms.PictureBox mPoweredByGartelixPic;
        private System.ComponentModel.Container components;

        /// <summary>
        /// ErrorReport.
        /// </summary>
        public ErrorReport Report
        {
            get { return mErrorReport; }
            // A report set here gets the user's text from the handlers below, but it keeps its own
            // PostUrl, because only Init sets that.
            set { mErrorReport = value; }
        }

        #region " Windows Form Designer generated code "

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ErrorReportForm));
            this.mSendButton = new System.Windows.Forms.Button();
            this.mDontSendButton = new System.Windows.Forms.Button();
            this.panel1 = new System.Windows.Forms.Panel();
            this.mPoweredByGartelixPic = new System.Windows.Forms.PictureBox();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.mLabel1 = new System.Windows.Forms.Label();
            this.mLabel2 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.mLabel3 = new System.Windows.Forms.Label();
            this.mReportLinkLabel = new System.Windows.Forms.LinkLabel();
            this.label4 = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.mProblemDescriptionTextBox = new System.Windows.Forms.TextBox();
            this.mEmailTextBox = new System.Windows.Forms.TextBox();
            this.panel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.mPoweredByGartelixPic)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // mSendButton
            // 
            resources.ApplyResources(this.mSendButton, "mSendButton");
            this.mSendButton.BackColor = System.Drawing.SystemColors.Control;
            this.mSendButton.Cursor = System.Windows.Forms.Cursors.Hand;
            this.mSendButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.mSendButton.FlatAppearance.BorderSize = 0;
            this.mSendButton.Name = "mSendButton";
            this.mSendButton.UseVisualStyleBackColor = true;
            this.mSendButton.Click += new System.EventHandler(this.mSendButton_Click);
            // 
            // mDontSendButton
            // 
            resources.ApplyResources(this.mDontSendButton, "mDontSendButton");
            this.mDontSendButton.BackColor = System.Drawing.SystemColors.Control;
            this.mDontSendButton.Cursor = System.Windows.Forms.Cursors.Hand;
            this.mDontSendButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.mDontSendButton.FlatAppearance.BorderSize = 0;
            this.mDontSendButton.Name = "mDontSendButton";
            this.mDontSendButton.UseVisualStyleBackColor = true;
            this.mDontSendButton.Click += new System.EventHandler(this.mDontSendButton_Click);
            // 
            // panel1
            // 
            this.panel1.BackColor = System.Drawing.Color.Transparent;
            resources.ApplyResources(this.panel1, "panel1");
            this.panel1.Controls.Add(this.mPoweredByGartelixPic);
            this.panel1.Controls.Add(this.pictureBox1);
            this.panel1.Name = "panel1";
            // 
            // mPoweredByGartelixPic
            // 
            this.mPoweredByGartelixPic.Image = global::Galvilix.Utility.FormStrings.gartelix_send_plane48x32;
            resources.ApplyResources(this.mPoweredByGartelixPic, "mPoweredByGartelixPic");
            this.mPoweredByGartelixPic.Name = "mPoweredByGartelixPic";
            this.mPoweredByGartelixPic.TabStop = false;
            // 
            // pictureBox1
            // 
            resources.ApplyResources(this.pictureBox1, "pictureBox1");
            this.pictureBox1.ErrorImage = null;
            this.pictureBox1.InitialImage = null;
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.TabStop = false;
            // 
            // mLabel1
            // 
            resources.ApplyResources(this.mLabel1, "mLabel1");
            this.mLabel1.BackColor = System.Drawing.Color.Transparent;
            this.mLabel1.Name = "mLabel1";
            // 
            // mLabel2
            // 
            resources.ApplyResources(this.mLabel2, "mLabel2");
            this.mLabel2.BackColor = System.Drawing.Color.Transparent;
            this.mLabel2.Name = "mLabel2";
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.BackColor = System.Drawing.Color.Transparent;
            this.label2.Name = "label2";
            // 
            // mLabel3
            // 
            resources.ApplyResources(this.mLabel3, "mLabel3");
            this.mLabel3.BackColor = System.Drawing.Color.Transparent;
            this.mLabel3.Name = "mLabel3";
            // 
            // mReportLinkLabel
            // 
            resources.ApplyResources(this.mReportLinkLabel, "mReportLinkLabel");
            this.mReportLinkLabel.BackColor = System.Drawing.Color.Transparent;
            this.mReportLinkLabel.Name = "mReportLinkLabel";
            this.mReportLinkLabel.TabStop = true;
            this.mReportLinkLabel.UseCompatibleTextRendering = true;
            this.mReportLinkLabel.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.mReportLinkLabel_LinkClicked);
            // 
            // label4
            // 
            resources.ApplyResources(this.label4, "label4");
            this.label4.BackColor = System.Drawing.Color.Transparent;
            this.label4.Name = "label4";
            // 
            // label5
            // 
            resources.ApplyResources(this.label5, "label5");
            this.label5.BackColor = System.Drawing.Color.Transparent;
            this.label5.Name = "label5";
            // 
            // mProblemDescriptionTextBox
            // 
            resources.ApplyResources(this.mProblemDescriptionTextBox, "mProblemDescriptionTextBox");
            this.mProblemDescriptionTextBox.Name = "mProblemDescriptionTextBox";
            // 
            // mEmailTextBox
            // 
            resources.ApplyResources(this.mEmailTextBox, "mEmailTextBox");
            this.mEmailTextBox.Name = "mEmailTextBox";
            // 
            // ErrorReportForm
            // 
            resources.ApplyResources(this, "$this");
            this.BackColor = System.Drawing.Color.WhiteSmoke;
            this.CancelButton = this.mDontSendButton;
            this.Controls.Add(this.mLabel3);
            this.Controls.Add(this.mEmailTextBox);
            this.Controls.Add(this.mProblemDescriptionTextBox);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.mSendButton);
            this.Controls.Add(this.mDontSendButton);
            this.Controls.Add(this.mLabel1);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.mReportLinkLabel);
            this.Controls.Add(this.mLabel2);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ErrorReportForm";
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.mPoweredByGartelixPic)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        /// <summary>
        /// The three constructors differ only in the source they pass to Init.
        /// </summary>
        public ErrorReportForm()
        {
            Init(null, null);
        }

        public ErrorReportForm(Exception e)
        {
            Init(null, e);
        }

        public ErrorReportForm(string s)
        {
            Init(s, null);
        }

        public void Init(string s, Exception e)
        {
            // This runs before InitializeComponent so that ApplyResources, which uses the current
            // UI culture, loads the localized texts and layout. The change stays on the calling
            // thread after the form closes.
            Thread.CurrentThread.CurrentUICulture = ci;

            //
            // Required for Windows Form Designer support
            //

            InitializeComponent();

            //
            // Do branding
            //

            DoBranding();

            //
            // Create error report
            //

            if (s != null)
            {
                // A message wins over an exception. Only a direct call to Init can pass both.
                mErrorReport = new ErrorReport(s);
            }
            else if (e != null)
            {
                mErrorReport = new ErrorReport(e);
            }
            else
            {
                mErrorReport = new ErrorReport();
            }

            //
            // POST Url
            //

            mErrorReport.PostUrl = System.Configuration.ConfigurationManager.AppSettings["ErrorReportURL"];

            //
            // Email 
            //

            mEmailTextBox.Text = ConfigManager.Instance.ClientEmail;

            // This must come after InitializeComponent and DoBranding, because it reads the final
            // localized link text.
            FixReportLink();
        }

        #region " Dispose "

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Contained components are disposed only on an explicit Dispose, not during
            // finalization.
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #endregion //Dispose

        #region " Branding "

        /// <summary>
        /// A product type of "Sync" selects the AutoSync icon, name and logo. Every other value
        /// falls back to the Branding defaults.
        /// </summary>
        private void DoBranding()
        {
            Branding branding = Branding.Instance;

            //
            // Add app icon
            //
            if (ConfigManager.Instance.ProductType == "Sync")
            {
                // The cast throws if this resource is not an Icon.
                System.Drawing.Icon appicon = (Icon)resourcesFormStrings.GetObject("AutoSyncIcon.Image");
                branding.SetWindowIcon(this, Branding.IconType.AutoSyncIcon, appicon);
                mProductName = branding.GetName(Branding.NameType.AutoSync); ;
            }
            else
            {
                branding.SetWindowIcon(this);
                mProductName = branding.GetName(Branding.NameType.Send);
            }

            //
            // Background image
            //

            bool brandingSuccess = branding.SetWindowBackground(this);

            //
            // Text color
            //

            if (brandingSuccess == true)
            {
                // Text colors change only when a branded background was applied, so labels keep
                // their default color on the default background.
                branding.SetRegularTextColor(mLabel1);
                branding.SetRegularTextColor(mLabel2);
                branding.SetRegularTextColor(mLabel3);
                branding.SetRegularTextColor(label2);
                branding.SetRegularTextColor(label4);
                branding.SetRegularTextColor(label5);
                branding.SetRegularTextColor(mReportLinkLabel);
            }

            //
            // Top panel image
            //

            branding.SetImage(panel1, Branding.ImageType.TopPanelImage);

            //
            // App Logo
            //
            if (ConfigManager.Instance.ProductType == "Sync")
            {
                branding.SetAppLogo(pictureBox1, Branding.ImageType.AutoSyncLogo);
            }
            else
            {
                branding.SetAppLogo(pictureBox1);
            }

            //
            // Powered by Gartelix
            //
            
            branding.SetImage(mPoweredByGartelixPic, Branding.ImageType.PoweredByGartelixImage);

            //
            // Set title
            //
            
            this.Text = string.Format(this.Text, mProductName);
            // Each localized text is a format string, so a text "{0} stopped" with product name P
            // becomes "P stopped". A stray brace that is not part of a placeholder throws
            // FormatException.
            mLabel1.Text   = string.Format(mLabel1.Text, mProductName); 
            mLabel2.Text   = string.Format(mLabel2.Text, mProductName);
            mLabel3.Text   = string.Format(mLabel3.Text, mProductName);
            // Only label4 uses the company name.
            mCompanyName = branding.GetName(Branding.NameType.Company);
            label4.Text    = string.Format(label4.Text, mCompanyName);

            //
            // Link color
            //

            Color linkColor = branding.GetColor(Branding.ColorType.LinkColor);
            // Color.Empty means branding gives no link color, so the color from the designer
            // stays.
            if (linkColor != Color.Empty)
            {
                mReportLinkLabel.LinkColor = linkColor;
            }
        }

        #endregion

        #region " Report "

        /// <summary>
        /// The report is updated before it is rendered, so the preview shows what the user has
        /// typed so far.
        /// </summary>
        private void mReportLinkLabel_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
        {
            // Update the error report.
            mErrorReport.ProblemDescription = mProblemDescriptionTextBox.Text;
            mErrorReport.UserEmail = mEmailTextBox.Text;

            GenericTextForm textForm = new GenericTextForm();
            // The title comes from the "ErrorReport.Text" resource, with the product name in its
            // {0}.
            textForm.Text = string.Format(resourcesFormStrings.GetString("ErrorReport.Text"), mProductName);
            textForm.Message = mErrorReport.ToString();
            // The preview is modal and owned by this form. It shows the report's ToString output.
            textForm.ShowDialog(this);
        }

        /// <summary>
        /// DialogResult.OK was set in the designer, so the dialog closes after this handler
        /// returns.
        /// </summary>
        private void mSendButton_Click(object sender, System.EventArgs e)
        {
            // Update the error report.
            mErrorReport.ProblemDescription = mProblemDescriptionTextBox.Text;
            mErrorReport.UserEmail = mEmailTextBox.Text;
        }

        /// <summary>
        /// The same copy happens here, so the report holds the user's text even when the dialog
        /// ends with Cancel.
        /// </summary>
        private void mDontSendButton_Click(object sender, System.EventArgs e)
        {
            // Update the error report.
            mErrorReport.ProblemDescription = mProblemDescriptionTextBox.Text;
            mErrorReport.UserEmail = mEmailTextBox.Text;
        }

        public void AddInfo(string field, string info)
        {
            // This throws NullReferenceException if Report has been set to null.
            mErrorReport.AddInfo(field, info);
        }

        private void FixReportLink()
        {
            // Fix the link area (hacky)
            string str = mReportLinkLabel.Text;
            if (str != null)
            {
                // The link starts just after the last comma. For "Details, click here" the comma
                // is at index 7, so linkStart is 8. With no comma, LastIndexOf gives -1 and
                // linkStart is 0. The length argument is the full text length.
                int linkStart = str.LastIndexOf(',') + 1;
                mReportLinkLabel.LinkArea = new System.Windows.Forms.LinkArea(linkStart, str.Length);
            }
        }

        #endregion
    }
}
