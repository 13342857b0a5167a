/*
 * Shows a dialog where the user types a product key into six boxes, checks it against the
 * publisher key with eSellerateWebHelper, and returns it through SerialNumber with
 * DialogResult.OK. The constructor sets the UI culture, builds the controls from localized
 * resources, and then applies branding, which fills {0} placeholders in the loaded texts with the
 * provider name. Typing enables OK and moves focus between boxes. OK joins the boxes and validates
 * the key, then either closes or shows an error and blocks the next close through mCancelClosing,
 * which the FormClosing handler consumes.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Globalization;
using System.Threading;
using System.Windows.Forms;
using System.Security;

namespace Galvilix.Utility
{
    public class RegisterOnlineEmailForm : Form
    {
        /// <summary>
        /// Set when a key is rejected so that the next FormClosing is cancelled; the handler clears
        /// it again, so only that single close attempt is blocked.
        /// </summary>
        private bool mCancelClosing = false;

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.PictureBox mLogoPic;
        private System.Windows.Forms.TextBox mSerialTextBox6;
        private System.Windows.Forms.TextBox mSerialTextBox5;
        private System.Windows.Forms.TextBox mSerialTextBox4;
        private System.Windows.Forms.TextBox mSerialTextBox3;
        private System.Windows.Forms.TextBox mSerialTextBox1;
        private System.Windows.Forms.TextBox mSerialTextBox2;
        private System.Windows.Forms.Label mNoteLabel;
        private System.Windows.Forms.Label mRegisterLabel;
        private System.Windows.Forms.LinkLabel mPrivacyLink;
        private CustomButton mCancelButton;
        private CustomButton mOKButton;

        /// <summary>
        /// Looks up message box captions and texts by key, such as MessageBoxInvalidSerialNo.Text,
        /// from the FormStrings resources in this assembly.
        /// </summary>
        private System.Resources.ResourceManager resourcesFormStrings = new System.Resources.ResourceManager("Galvilix.Utility.FormStrings", System.Reflection.Assembly.GetExecutingAssembly());
        /// <summary>
        /// Culture built from the branding language; the constructor puts it on the thread before
        /// any resources are loaded.
        /// </summary>
        private CultureInfo ci = new System.Globalization.CultureInfo(Branding.Instance.Language, false);

        private string mPublisherKey = string.Empty;

        /// <summary>
        /// Holds the key as last validated. It is the accepted key only when the dialog ends with
        /// DialogResult.OK; after a rejected attempt it still holds the rejected text.
        /// </summary>
        private string mSerialNumber = string.Empty;
        public string SerialNumber
        {
            get { return mSerialNumber; }
        }

        public RegisterOnlineEmailForm(string publisherKey)
        {
            // Must come before InitializeComponent, because ApplyResources picks the localized
            // text and layout for the thread's current UI culture.
            Thread.CurrentThread.CurrentUICulture = ci;
            InitializeComponent();

            // Runs after InitializeComponent because it formats texts that the designer code has
            // just loaded.
            DoBranding();

            mPublisherKey = publisherKey;

            // OK stays disabled until mSerialTextBox_TextChanged sees at least one character in
            // any box.
            mOKButton.SetEnabled(false);
        }

        private void DoBranding()
        {
            Branding branding = Branding.Instance;

            // Window Icon
            branding.SetWindowIcon(this);

            // Logo
            branding.SetImage(mLogoPic, Branding.ImageType.AutoBackupImage);

			// Background
			bool success = branding.SetWindowBackground(this);
			// Label colours change only when a branded background was applied, so the default
			// colours stay on the default background.
			if (success)
			{
				branding.SetRegularTextColor(mRegisterLabel);
				branding.SetRegularTextColor(mNoteLabel);
			}

            // Text
            string provider = branding.GetName(Branding.ProviderType.Online);
            // The resource text holds a {0} placeholder that receives the provider name.
            mRegisterLabel.Text = string.Format(mRegisterLabel.Text, provider);

            // Upper-cases only the first character for the window title; a provider of online
            // gives Online, while the label keeps the name as returned.
            string name = provider[0].ToString().ToUpper();
            name += provider.Substring(1);
            this.Text = string.Format(this.Text, name);

            // Buttons
            mOKButton.SetButtonStyle(CustomButton.ButtonStyle.Regular);
            mCancelButton.SetButtonStyle(CustomButton.ButtonStyle.Regular);

            // Links
            Color linkColor = branding.GetColor(Branding.ColorType.LinkColor);
            // Color.Empty means the branding has no link colour, so the designer colour is kept.
            if (linkColor != Color.Empty)
            {
                mPrivacyLink.LinkColor = linkColor;
            }
        }

        public Image LogoImage
        {
            set { this.mLogoPic.Image = value; }
        }

        private void mCancelButton_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.Cancel;
            this.Close();
        }

        private void mOKButton_Click(object sender, EventArgs e)
        {
            bool isValid = false;
            
            this.mSerialNumber = ConstructSerialNumberFromInput();

            if (this.mSerialNumber.Length > 0)
            {
                // The key is checked first exactly as typed, then once more upper-cased, so input
                // ab12 passes if AB12 is valid; the upper-cased form is what SerialNumber then
                // returns.
                if (eSellerateWebHelper.ValidateSerialNumber(this.mSerialNumber, string.Empty, string.Empty, mPublisherKey))
                {
                    isValid = true;
                }
                else
                {
                    this.mSerialNumber = this.mSerialNumber.ToUpper();
                    if (eSellerateWebHelper.ValidateSerialNumber(this.mSerialNumber, string.Empty, string.Empty, mPublisherKey))
                    {
                        isValid = true;
                    }
                }
            }

            if (!isValid)
            {
                DBG.ERROR("### Register0nlineEmailForm::mOKButton_Click() - Invalid product key entered");

                MsgBox.ShowMsg(this, resourcesFormStrings.GetString("MessageBoxInvalidSerialNoCaption.Text"), resourcesFormStrings.GetString("MessageBoxInvalidSerialNo.Text"), MsgBox.MsgIcons.Hand, MsgBox.MsgButtons.OK);

                // Blocks the close that may follow this click, so the user can retry in the same
                // dialog.
                this.mCancelClosing = true;

                // Puts the caret back in the first box with its text selected, so new typing
                // replaces it.
                this.mSerialTextBox1.Focus();
                this.mSerialTextBox1.SelectAll();

                return;
            }

            this.DialogResult = DialogResult.OK;
            this.Close();
        }

        private void Register_Closing(object sender, CancelEventArgs e)
        {
            if (mCancelClosing)
            {
                e.Cancel = true;
                mCancelClosing = false;
            }
        }

        private void mSerialTextBox_TextChanged(object sender, EventArgs e)
        {
            int count = this.mSerialTextBox1.Text.Length + this.mSerialTextBox2.Text.Length + this.mSerialTextBox3.Text.Length + this.mSerialTextBox4.Text.Length + this.mSerialTextBox5.Text.Length + this.mSerialTextBox6.Text.Length;
            // Any single character in any box enables OK; full validation waits for the click.
            if (count >= 1)
            {
                this.mOKButton.SetEnabled(true);
            }
            else
            {
                this.mOKButton.SetEnabled(false);
            }

            TextBox currentText = (TextBox)sender;
            // Once a box reaches its MaxLength, focus jumps forward along the tab stops and wraps
            // at the end, so a key can be typed in one stream.
            if (currentText.Text.Length == currentText.MaxLength)
            {
                this.SelectNextControl(currentText, true, true, true, true);
            }
        }

        private void mPrivacyLink_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            Landing.DoRedirectLanding(Landing.PageType.privacy);
        }

        private string ConstructSerialNumberFromInput()
        {
            StringBuilder serialNumber = new StringBuilder();
            // Joins the six boxes in the order 1 to 6 with hyphens, whatever order the controls
            // were added in. An empty box still leaves its hyphens, so input with every box empty
            // gives -----.
            serialNumber.AppendFormat("{0}-{1}-{2}-{3}-{4}-{5}", this.mSerialTextBox1.Text, this.mSerialTextBox2.Text, this.mSerialTextBox3.Text, this.mSerialTextBox4.Text, this.mSerialTextBox5.Text, this.mSerialTextBox6.Text);

            return serialNumber.ToString();
        }

        private void RegisterOnlineEmailForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // This is the handler wired to FormClosing in InitializeComponent; it consumes
            // mCancelClosing, so only one close is cancelled.
            if (mCancelClosing)
            {
                e.Cancel = true;
                mCancelClosing = false;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Designer layout: ApplyResources sets each control's localized properties such as text
        /// and position, and all six key boxes share mSerialTextBox_TextChanged.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(RegisterOnlineEmailForm));
            this.mLogoPic = new System.Windows.Forms.PictureBox();
            this.mSerialTextBox6 = new System.Windows.Forms.TextBox();
            this.mSerialTextBox5 = new System.Windows.Forms.TextBox();
            this.mSerialTextBox4 = new System.Windows.Forms.TextBox();
            this.mSerialTextBox3 = new System.Windows.Forms.TextBox();
            this.mSerialTextBox1 = new System.Windows.Forms.TextBox();
            this.mSerialTextBox2 = new System.Windows.Forms.TextBox();
            this.mNoteLabel = new System.Windows.Forms.Label();
            this.mRegisterLabel = new System.Windows.Forms.Label();
            this.mPrivacyLink = new System.Windows.Forms.LinkLabel();
            this.mCancelButton = new CustomButton();
            this.mOKButton = new CustomButton();
            ((System.ComponentModel.ISupportInitialize)(this.mLogoPic)).BeginInit();
            this.SuspendLayout();
            // 
            // mLogoPic
            // 
            this.mLogoPic.BackColor = System.Drawing.Color.Transparent;
            this.mLogoPic.ErrorImage = null;
            resources.ApplyResources(this.mLogoPic, "mLogoPic");
            this.mLogoPic.InitialImage = null;
            this.mLogoPic.Name = "mLogoPic";
            this.mLogoPic.TabStop = false;
            // 
            // mSerialTextBox6
            // 
            resources.ApplyResources(this.mSerialTextBox6, "mSerialTextBox6");
            this.mSerialTextBox6.Name = "mSerialTextBox6";
            this.mSerialTextBox6.TextChanged += new System.EventHandler(this.mSerialTextBox_TextChanged);
            // 
            // mSerialTextBox5
            // 
            resources.ApplyResources(this.mSerialTextBox5, "mSerialTextBox5");
            this.mSerialTextBox5.Name = "mSerialTextBox5";
            this.mSerialTextBox5.TextChanged += new System.EventHandler(this.mSerialTextBox_TextChanged);
            // 
            // mSerialTextBox4
            // 
            resources.ApplyResources(this.mSerialTextBox4, "mSerialTextBox4");
            this.mSerialTextBox4.Name = "mSerialTextBox4";
            this.mSerialTextBox4.TextChanged += new System.EventHandler(this.mSerialTextBox_TextChanged);
            // 
            // mSerialTextBox3
            // 
            resources.ApplyResources(this.mSerialTextBox3, "mSerialTextBox3");
            this.mSerialTextBox3.Name = "mSerialTextBox3";
            this.mSerialTextBox3.TextChanged += new System.EventHandler(this.mSerialTextBox_TextChanged);
            // 
            // mSerialTextBox1
            // 
            resources.ApplyResources(this.mSerialTextBox1, "mSerialTextBox1");
            this.mSerialTextBox1.Name = "mSerialTextBox1";
            this.mSerialTextBox1.TextChanged += new System.EventHandler(this.mSerialTextBox_TextChanged);
            // 
            // mSerialTextBox2
            // 
            resources.ApplyResources(this.mSerialTextBox2, "mSerialTextBox2");
            this.mSerialTextBox2.Name = "mSerialTextBox2";
            this.mSerialTextBox2.TextChanged += new System.EventHandler(this.mSerialTextBox_TextChanged);
            // 
            // mNoteLabel
            // 
            this.mNoteLabel.BackColor = System.Drawing.Color.Transparent;
            resources.ApplyResources(this.mNoteLabel, "mNoteLabel");
            this.mNoteLabel.Name = "mNoteLabel";
            // 
            // mRegisterLabel
            // 
            resources.ApplyResources(this.mRegisterLabel, "mRegisterLabel");
            this.mRegisterLabel.BackColor = System.Drawing.Color.Transparent;
            this.mRegisterLabel.Name = "mRegisterLabel";
            // 
            // mPrivacyLink
            // 
            this.mPrivacyLink.BackColor = System.Drawing.Color.Transparent;
            resources.ApplyResources(this.mPrivacyLink, "mPrivacyLink");
            this.mPrivacyLink.Name = "mPrivacyLink";
            this.mPrivacyLink.TabStop = true;
            this.mPrivacyLink.UseCompatibleTextRendering = true;
            this.mPrivacyLink.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.mPrivacyLink_LinkClicked);
            // 
            // mCancelButton
            // 
            this.mCancelButton.BackColor = System.Drawing.Color.Transparent;
            this.mCancelButton.ClickImage = ((System.Drawing.Image)(resources.GetObject("mCancelButton.ClickImage")));
            this.mCancelButton.CornerRadius = 0;
            this.mCancelButton.Cursor = System.Windows.Forms.Cursors.Hand;
            this.mCancelButton.DisableImage = ((System.Drawing.Image)(resources.GetObject("mCancelButton.DisableImage")));
            resources.ApplyResources(this.mCancelButton, "mCancelButton");
            this.mCancelButton.ForeColor = System.Drawing.Color.Black;
            this.mCancelButton.HoverImage = ((System.Drawing.Image)(resources.GetObject("mCancelButton.HoverImage")));
            this.mCancelButton.Name = "mCancelButton";
            this.mCancelButton.NormalImage = ((System.Drawing.Image)(resources.GetObject("mCancelButton.NormalImage")));
            this.mCancelButton.ShieldIcon = false;
            this.mCancelButton.Click += new System.EventHandler(this.mCancelButton_Click);
            // 
            // mOKButton
            // 
            this.mOKButton.BackColor = System.Drawing.Color.Transparent;
            this.mOKButton.ClickImage = ((System.Drawing.Image)(resources.GetObject("mOKButton.ClickImage")));
            this.mOKButton.CornerRadius = 0;
            this.mOKButton.Cursor = System.Windows.Forms.Cursors.Hand;
            this.mOKButton.DisableImage = ((System.Drawing.Image)(resources.GetObject("mOKButton.DisableImage")));
            resources.ApplyResources(this.mOKButton, "mOKButton");
            this.mOKButton.ForeColor = System.Drawing.Color.Black;
            this.mOKButton.HoverImage = ((System.Drawing.Image)(resources.GetObject("mOKButton.HoverImage")));
            this.mOKButton.Name = "mOKButton";
            this.mOKButton.NormalImage = ((System.Drawing.Image)(resources.GetObject("mOKButton.NormalImage")));
            this.mOKButton.ShieldIcon = false;
            this.mOKButton.Click += new System.EventHandler(this.mOKButton_Click);
            // 
            // RegisterOnlineEmailForm
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.mPrivacyLink);
            this.Controls.Add(this.mCancelButton);
            this.Controls.Add(this.mOKButton);
            this.Controls.Add(this.mLogoPic);
            this.Controls.Add(this.mSerialTextBox6);
            this.Controls.Add(this.mSerialTextBox5);
            this.Controls.Add(this.mSerialTextBox4);
            this.Controls.Add(this.mSerialTextBox3);
            this.Controls.Add(this.mSerialTextBox1);
            this.Controls.Add(this.mSerialTextBox2);
            this.Controls.Add(this.mNoteLabel);
            this.Controls.Add(this.mRegisterLabel);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "RegisterOnlineEmailForm";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.RegisterOnlineEmailForm_FormClosing);
            ((System.ComponentModel.ISupportInitialize)(this.mLogoPic)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
    }
}
