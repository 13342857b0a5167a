/*
 * Shows a modal dialog where the user enters a subject, a problem description and an optional
 * e-mail, and copies them into an ErrorReport when Send is accepted. Both construction paths set
 * the thread UI culture, build the controls, apply branding, create the report and set the report
 * link's clickable area. The link previews the report text, Send validates the fields and closes
 * with OK, and the Don't Send button closes with Cancel. The caller then reads Report, and may add
 * fields to the report beforehand with AddInfo.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Data;
using System.Windows.Forms;
using System.Threading;
using System.Configuration;
using System.Reflection;
using System.Security.Permissions;
using System.Resources;
using System.Globalization;

namespace Galvilix.Utility
{
    /// <summary>
    /// Code access security requires both direct callers and subclasses to hold full trust.
    /// </summary>
    [
    PermissionSet(SecurityAction.LinkDemand, Name = "FullTrust"),
    PermissionSet(SecurityAction.InheritanceDemand, Name = "FullTrust")
    ]
    public class FeedbackForm : System.Windows.Forms.Form
    {
        ErrorReport mErrorReport;
        string mProductName;
        string mCompanyName;
        /// <summary>
        /// Culture comes from the CurrentCulture app setting and is built with user overrides
        /// turned off.
        /// </summary>
        CultureInfo ci = new CultureInfo(ConfigurationManager.AppSettings["CurrentCulture"], false);
        ResourceManager resourcesFormStrings = new System.Resources.ResourceManager("Galvilix.Utility.FormStrings", System.Reflection.Assembly.GetExecutingAssembly()); 

        /// <summary>
        /// Setting this replaces the report the constructor built, including its post URL, project
        /// and area.
        /// </summary>
        public ErrorReport Report
        {
            get { return mErrorReport; }
            set { mErrorReport = value; }
        }
        public FeedbackForm()
        {
            // changed culture to localize prompt messages for Send form
            Thread.CurrentThread.CurrentUICulture = ci;
            // Runs after the UI culture is set because ComponentResourceManager applies the
            // resources for the current UI culture to each control.
            InitializeComponent();
            mEmailTextBox.Text = ConfigManager.Instance.ClientEmail;
            // Must follow InitializeComponent, since it formats the loaded texts of the title and
            // mLabel1 and sets images on controls created there.
            DoBranding();
            //We create an error report here, with the title of today's date/time. Users may type the report in themselves, and send it using the 
            //link at the bottom of the form.
            mErrorReport = new ErrorReport("User Feedback " + DateTime.Now);
            
            mErrorReport.PostUrl= ConfigurationManager.AppSettings["ErrorReportURL"];
            mErrorReport.Project= ConfigurationManager.AppSettings["FB_Suggestions_Project"];
            mErrorReport.Area = ConfigurationManager.AppSettings["FB_Suggestions_Area"];

			mErrorReport.ForceNewBug = true;
            
            // Runs after InitializeComponent so the link label already holds its localized text.
            FixReportLink();
          
        }
        /// <summary>
        /// Builds a crash report instead of a feedback report, and a null s uses ErrorReport's
        /// parameterless constructor.
        /// </summary>
        public FeedbackForm(string s)
        {
            Init(s);
        }
        /// <summary>
        /// Unlike the parameterless constructor, the project and area here are fixed strings rather
        /// than app settings.
        /// </summary>
        public void Init(string s)
        {
            
            // changed culture to localize prompt messages for Send form
            Thread.CurrentThread.CurrentUICulture = ci;
            InitializeComponent();
            DoBranding();
            if (s != null)
            {
                mErrorReport = new ErrorReport(s);
            }
            else
            {
                mErrorReport = new ErrorReport();
            }

            mErrorReport.PostUrl = ConfigurationManager.AppSettings["ErrorReportURL"];
            mErrorReport.Project = "Crash Report";
            mErrorReport.Area = "Gartelix Send Windows";

            mEmailTextBox.Text = ConfigManager.Instance.ClientEmail;                     

            mErrorReport.ForceNewBug = true;
            FixReportLink();
        }
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();

            base.Dispose(disposing);
        }
        private void DoBranding()
        {
            Branding brand = Branding.Instance;

            // Only the exact, case-sensitive value "Sync" picks the sync icon, name and logo, and
            // any other value, null included, takes the default branch.
            if (ConfigManager.Instance.ProductType == "Sync")
            {
                Icon syncIcon = (Icon)resourcesFormStrings.GetObject("AutoSyncIcon.Image"); 
                brand.SetWindowIcon(this, Branding.IconType.AutoSyncIcon, syncIcon);
                mProductName = brand.GetName(Branding.NameType.AutoSync);
            }
            else
            {
                brand.SetWindowIcon(this);
                mProductName = brand.GetName(Branding.NameType.Send);
            }

            bool br = brand.SetWindowBackground(this);
            // Text colors follow the brand only when SetWindowBackground returned true, and
            // otherwise the designer colors stay.
            if (br)
            {
                brand.SetRegularTextColor(this.label1);
                brand.SetRegularTextColor(this.label5);
                brand.SetRegularTextColor(this.mLabel1);
                brand.SetRegularTextColor(this.mLabel3);
                brand.SetRegularTextColor(this.mReportLinkLabel);
            }

            // background panels
           brand.SetImage(this.panel1, Branding.ImageType.TopPanelImage);

            // other background images
            if (ConfigManager.Instance.ProductType == "Sync")
            {
                brand.SetAppLogo(this.pictureBox1, Branding.ImageType.AutoSyncLogo);
            }
            else
            {
                brand.SetAppLogo(this.pictureBox1);
            }
            brand.SetImage(this.mPoweredByGartelixPic, Branding.ImageType.PoweredByGartelixImage);
          
            // Replaces each {0} in the resource text of the title with the product name, and
            // mLabel1 gets the company name the same way.
            this.Text = String.Format(this.Text, this.mProductName);
            mCompanyName = brand.GetName(Branding.NameType.Company);
            mLabel1.Text = String.Format(this.mLabel1.Text, mCompanyName);
            // Color.Empty means the brand gives no link color, so the designer default is kept.
            Color slColor = brand.GetColor(Branding.ColorType.LinkColor);
            if (slColor != Color.Empty)
                this.mReportLinkLabel.LinkColor = slColor;
        }

        /// <summary>
        /// Copies the current description and e-mail into the report so the preview matches what
        /// was typed, while the subject is copied only on Send.
        /// </summary>
        private void mReportLinkLabel_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
        {
            mErrorReport.ProblemDescription = mProblemDescriptionTextBox.Text;
            mErrorReport.UserEmail = mEmailTextBox.Text;

            GenericTextForm viewer = new GenericTextForm();
            viewer.Text = String.Format(resourcesFormStrings.GetString("FeedbackForm.Text"), mProductName);
            viewer.Message = mErrorReport.ToString();
            viewer.ShowDialog(this);
        }
        private System.Windows.Forms.TextBox mEmailTextBox;
        private System.Windows.Forms.TextBox mProblemDescriptionTextBox;
        private System.Windows.Forms.LinkLabel mReportLinkLabel;
        private System.Windows.Forms.Label mLabel1;

        private void mSendButton_Click(object sender, System.EventArgs e)
        {
            //If the Subject and Problem Description textboxes are empty, we want to show a dialog box to tell the user they need to fill the form in. 
            //else, if there is data inside the fields, we want to get the information inside and pass it onto submit it to the server

            if ((mSubjectTextBox.Text.Trim().Length == 0) || (mProblemDescriptionTextBox.Text.Trim().Length == 0))
            {
                // Reached when either field is empty after trimming, so a subject of only spaces
                // is rejected and the dialog stays open.
                MessageBox.Show("We can not process your request because some of the required fields marked with '*' are empty. Please fill in the required fields and try again.", "Send Feedback", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            }
            else
            {
                // A valid e-mail accepts the form, and setting DialogResult on a modally shown
                // form closes it, so the caller gets OK with the report filled.
                if (ValidateEmail.isValid(mEmailTextBox.Text))
                {
                    if (mSubjectTextBox.Text.Length > 0)
                        mErrorReport.UserDescription = mSubjectTextBox.Text;

                    mErrorReport.ProblemDescription = mProblemDescriptionTextBox.Text;
                    mErrorReport.UserEmail = mEmailTextBox.Text;
                    DialogResult = DialogResult.OK;
                }
                else
                {
                    // An empty e-mail is allowed and the report is accepted without UserEmail, but
                    // a box holding only spaces is not empty, so if ValidateEmail rejects it the
                    // format warning appears instead.
                    if (string.IsNullOrEmpty(mEmailTextBox.Text))
                    {
                        if (mSubjectTextBox.Text.Length > 0)
                            mErrorReport.UserDescription = mSubjectTextBox.Text;
                        
                        mErrorReport.ProblemDescription = mProblemDescriptionTextBox.Text;
                        DialogResult = DialogResult.OK;
                    }
                    else
                    {
                        MessageBox.Show("Your E-mail format is incorrect. Please try again.", "Incorrect Email Address", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                        // The dialog stays open with the e-mail box focused for correction.
                        mEmailTextBox.Focus();
                    }
                }
            }

        }

        private void mDontSendButton_Click(object sender, System.EventArgs e)
        {
            // The designer also makes this button the CancelButton with DialogResult Cancel, so
            // Esc closes the dialog the same way.
            DialogResult = DialogResult.Cancel;
        }

        private System.Windows.Forms.Label mLabel3;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Panel panel1;
        private PictureBox pictureBox1;
        private System.Windows.Forms.Button mDontSendButton;
        private System.Windows.Forms.TextBox mSubjectTextBox;
        private System.Windows.Forms.PictureBox mPoweredByGartelixPic;
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components = null;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Button mSendButton;

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.mEmailTextBox = new System.Windows.Forms.TextBox();
            this.mProblemDescriptionTextBox = new System.Windows.Forms.TextBox();
            this.mReportLinkLabel = new System.Windows.Forms.LinkLabel();
            this.mLabel1 = new System.Windows.Forms.Label();
            this.panel1 = new System.Windows.Forms.Panel();
            this.mPoweredByGartelixPic = new System.Windows.Forms.PictureBox();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.mDontSendButton = new System.Windows.Forms.Button();
            this.mLabel3 = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.mSubjectTextBox = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.mSendButton = new System.Windows.Forms.Button();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FeedbackForm));
            this.panel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.mPoweredByGartelixPic)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // mEmailTextBox
            // 
            resources.ApplyResources(this.mEmailTextBox, "mEmailTextBox");
            this.mEmailTextBox.Name = "mEmailTextBox";
            // 
            // mProblemDescriptionTextBox
            // 
            this.mProblemDescriptionTextBox.AcceptsReturn = true;
            this.mProblemDescriptionTextBox.AcceptsTab = true;
            resources.ApplyResources(this.mProblemDescriptionTextBox, "mProblemDescriptionTextBox");
            this.mProblemDescriptionTextBox.Name = "mProblemDescriptionTextBox";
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
            // mLabel1
            // 
            resources.ApplyResources(this.mLabel1, "mLabel1");
            this.mLabel1.BackColor = System.Drawing.Color.Transparent;
            this.mLabel1.Name = "mLabel1";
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
            // mLabel3
            // 
            resources.ApplyResources(this.mLabel3, "mLabel3");
            this.mLabel3.BackColor = System.Drawing.Color.Transparent;
            this.mLabel3.Name = "mLabel3";
            // 
            // label5
            // 
            resources.ApplyResources(this.label5, "label5");
            this.label5.BackColor = System.Drawing.Color.Transparent;
            this.label5.Name = "label5";
            // 
            // label1
            // 
            this.label1.BackColor = System.Drawing.Color.Transparent;
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // mSubjectTextBox
            // 
            this.mSubjectTextBox.AcceptsReturn = true;
            resources.ApplyResources(this.mSubjectTextBox, "mSubjectTextBox");
            this.mSubjectTextBox.Name = "mSubjectTextBox";
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // mSendButton
            // 
            resources.ApplyResources(this.mSendButton, "mSendButton");
            this.mSendButton.Cursor = System.Windows.Forms.Cursors.Hand;
            this.mSendButton.Name = "mSendButton";
            this.mSendButton.UseVisualStyleBackColor = true;
            this.mSendButton.Click += new System.EventHandler(this.mSendButton_Click);
            // 
            // FeedbackForm
            // 
            resources.ApplyResources(this, "$this");
            this.BackColor = System.Drawing.Color.WhiteSmoke;
            this.CancelButton = this.mDontSendButton;
            this.Controls.Add(this.mSendButton);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.mLabel1);
            this.Controls.Add(this.mSubjectTextBox);
            this.Controls.Add(this.mEmailTextBox);
            this.Controls.Add(this.mProblemDescriptionTextBox);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.mReportLinkLabel);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.mDontSendButton);
            this.Controls.Add(this.mLabel3);
            this.Controls.Add(this.label1);
            this.Name = "FeedbackForm";
            this.panel1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.mPoweredByGartelixPic)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
        /// <summary>
        /// Forwards to the current report, and a later Report assignment discards what was added
        /// here.
        /// </summary>
        public void AddInfo(string field, string info)
        {
            mErrorReport.AddInfo(field, info);
        }
		private void FixReportLink()
		{
			// Use a name for the link (Report This Problem); if it is clicked on, the error report
			// is displayed in a dialog box.
			string s = mReportLinkLabel.Text;
			if (s != null)
			{
				// The clickable part starts just after the last comma, and with no comma
				// LastIndexOf gives -1, so it starts at 0. For "Click here, Report" the comma is
				// at index 10 and the link starts at 11.
				int index = s.LastIndexOf(',') + 1;
				mReportLinkLabel.LinkArea = new LinkArea(index, s.Length);
			}
		}
	}
}
