/*
 * A modal form that asks the user for an email address and how they use the product, then
 * registers the product through the IRegisterExternalDevice it is given. The constructors set the
 * thread's UI culture, build the controls, and then call DoBranding, which fills the product and
 * company names into the control texts. When OK is clicked, the handler checks the address and
 * calls RegisterProduct. It then sets DialogResult and closes the form. The caller can read the
 * entered values afterwards through the Get methods.
 */
using System;
using System.Globalization;
using System.Resources;
using System.Reflection;
using System.Threading;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Data;
using System.Windows.Forms;

namespace Galvilix.Utility
{
	/// <summary>
	/// Form that registers the product with the user's email address.
	/// </summary>
	public class AutoRegisterEmailForm : System.Windows.Forms.Form
	{
		/// <summary>
		/// These strings are used for the branding information.
		/// </summary>
		private string mProductName;
		/// <summary>
		/// Filled by DoBranding and used later for the update checkbox text and the warning shown
		/// when updates are requested without an address.
		/// </summary>
		private string mCompanyName;

		/// <summary>
		/// This interface allows registration of different files.
		/// AutoRegisterEmailForm is a general class, and
		/// mRegisterExternalDevice is specific to the product.
		/// </summary>
		private IRegisterExternalDevice mRegisterExternalDevice;

		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.PictureBox mLogoPic;
		private System.Windows.Forms.CheckBox mUpdate;
		private System.Windows.Forms.TextBox mEmailAddr;
		private System.Windows.Forms.CheckBox mBusinessUse;
		private System.Windows.Forms.CheckBox mPersonalUse;
		private System.Windows.Forms.LinkLabel mPrivacyLink;
		private System.Windows.Forms.Label mEmailAddrLabel;
		private CustomButton mOKButton;
		private System.Windows.Forms.Label mRegisterLabel;
		private System.Windows.Forms.Label mVerifyLabel;
		private System.Windows.Forms.TextBox mVerifyEmailAddress;

        /// <summary>
        /// Supplies the validation and error message strings, and the AutoSync icon and logo image
        /// used by DoBranding.
        /// </summary>
        private ResourceManager resourcesFormStrings = new ResourceManager("Galvilix.Utility.FormStrings",
                                                                            Assembly.GetExecutingAssembly());

        /// <summary>
        /// Field initializers run before either constructor body, so this culture already exists
        /// when the constructors assign it. Passing false means user overrides of the culture's
        /// settings are not used.
        /// </summary>
        CultureInfo ci = new CultureInfo(Branding.Instance.Language, false);

		/// <summary>
		/// Set mNameType to AutoSync or AutoBackup by default in the
		/// constructor.
		/// </summary>

		Branding.NameType mNameType = Branding.NameType.AutoBackup;

		/// <summary>
		/// This mOem value is only used to collect marketing information.
		/// </summary>
		private string mOem = "vendor";

		/// <summary>
		/// Constructor for AutoBackup.
		/// </summary>
        public AutoRegisterEmailForm(IRegisterExternalDevice registerExternalDevice, string oem)
        {
            // This must come before InitializeComponent so ApplyResources loads the localized
            // texts. It changes the UI culture of the whole calling thread, not just this form.
            Thread.CurrentThread.CurrentUICulture = ci;
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();

            mRegisterExternalDevice = registerExternalDevice;
            mOem = oem;

            // This has to run after InitializeComponent, because DoBranding formats control texts
            // that InitializeComponent loads.
            DoBranding();
        }

        /// <summary>
        /// Constructor that sets the NameType.  For example, AutoBackup or
        /// AutoSync.
        /// </summary>
        public AutoRegisterEmailForm(Branding.NameType nType,
                                     IRegisterExternalDevice registerExternalDevice, 
                                     string oem)
        {
            Thread.CurrentThread.CurrentUICulture = ci;
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();

            // mNameType must be set before DoBranding, which uses it to choose the icon, the logo
            // and the product name.
            mNameType = nType;
            mRegisterExternalDevice = registerExternalDevice;
            mOem = oem;

            DoBranding();
        }

		/// <summary>
		/// The label, title and checkbox texts from resources are used as format strings with a {0}
		/// placeholder. For example, "Register {0}" becomes "Register " followed by the product
		/// name. A second call would find no placeholder left, so this runs once per form.
		/// </summary>
		private void DoBranding()
		{
            Branding b = Branding.Instance;

            b.SetFont(this);

            // For AutoSync, the icon and the 48-pixel image from FormStrings are passed to
            // Branding; other name types use Branding's own defaults.
            if (mNameType == Branding.NameType.AutoSync)
            {
                System.Drawing.Icon icon;
                icon = ((System.Drawing.Icon)(this.resourcesFormStrings.GetObject("AutoSyncIcon.Image")));
                b.SetWindowIcon(this, Branding.IconType.AutoSyncIcon, icon);

                System.Drawing.Bitmap mLogoPicImage;
                mLogoPicImage = ((System.Drawing.Bitmap)(this.resourcesFormStrings.GetObject("AutoSync48.Image")));
                b.SetImage(mLogoPic, Branding.ImageType.AutoSyncImage, mLogoPicImage);
            }
            else
            {
                b.SetWindowIcon(this);
                b.SetImage(mLogoPic);              
            }

            // Text colors are changed only when SetWindowBackground returns true; otherwise the
            // controls keep their designer colors.
            if (b.SetWindowBackground(this))
            {
                b.SetRegularTextColor(mRegisterLabel);
                b.SetRegularTextColor(mEmailAddrLabel);
                b.SetRegularTextColor(mPersonalUse);
                b.SetRegularTextColor(mBusinessUse);
                b.SetRegularTextColor(mUpdate);
                b.SetRegularTextColor(mVerifyLabel);
            }
            
            mProductName = b.GetName(this.mNameType);
            String labelText = String.Format(this.mRegisterLabel.Text, mProductName);
            mRegisterLabel.Text = labelText;
            this.Text = String.Format(this.Text, mProductName);

            mCompanyName = b.GetName(Branding.NameType.Company);

            mUpdate.Text = String.Format(this.mUpdate.Text, mCompanyName);

            mOKButton.SetButtonStyle(CustomButton.ButtonStyle.Regular);

            b.SetLinkColor(mPrivacyLink, Branding.ColorType.LinkColor);
		}

		/// <summary>
		/// GetEmailAddress is used to get the email address typed in by
		/// the user.
		/// </summary>
		public string GetEmailAddress()
		{
			// Returns the raw text. It is checked only inside the OK handler, so the value may be
			// empty.
			return mEmailAddr.Text;
		}

		/// <summary>
		/// GetPersonalUse is used to get the checkbox value for Personal Use
		/// </summary>
		public bool GetPersonalUse()
		{
			return mPersonalUse.Checked;
		}

		/// <summary>
		/// GetBusinessUse is used to get the checkbox value for Business Use
		/// </summary>
		public bool GetBusinessUse()
		{
			return mBusinessUse.Checked;
		}

		/// <summary>
		/// GetUpdateInformation is used to get the checkbox value for what the
		/// product can do for you.
		/// </summary>
		public bool GetUpdateInformation()
		{
			return mUpdate.Checked;
		}
		
		/// <summary>
		/// Handles changes to the email address.
		/// </summary>
		private void mEmailAddr_TextChanged(object sender, System.EventArgs e)
		{
		}

		/// <summary>
		/// Cancel, close the form.
		/// </summary>
		private void mCancelButton_Click(object sender, System.EventArgs e)
		{
			// Return value
			this.DialogResult = DialogResult.Cancel;

			this.Close();
		}

		/// <summary>
		/// Register, and close the form.
		/// </summary>
		private void mOKButton_Click(object sender, System.EventArgs e)
		{
            // Verify and Email Address don't match
            if (mEmailAddr.Text != String.Empty)
            {
                if (!mEmailAddr.Text.Equals(mVerifyEmailAddress.Text))
                {
                    MsgBox.ShowMsg(this, resourcesFormStrings.GetString("MatchEmailsTitle.Text"),
                                   resourcesFormStrings.GetString("MatchEmails.Text"),
                                   MsgBox.MsgIcons.Warning, MsgBox.MsgButtons.OK);

                    return;
                }
                else if (!ValidateEmail.isValid(mEmailAddr.Text))
                {
                    // Reached only when both fields match; the format rules are those of
                    // ValidateEmail.isValid.
                    MsgBox.ShowMsg(this, resourcesFormStrings.GetString("ValidEmailsTitle.Text"),
                                   resourcesFormStrings.GetString("ValidEmails.Text"),
                                   MsgBox.MsgIcons.Warning, MsgBox.MsgButtons.OK);

                    return;
                }
            }

            // An empty address is accepted unless updates are requested. The designer checks
            // mUpdate by default, so a blank form with default settings stops here.
            if (mUpdate.Checked && mEmailAddr.Text == String.Empty)
            {
                DBG.INFO("RegisterEmailForm::mOKButton_Click() - Update checked.  No email address entered.");

                MsgBox.ShowMsg(this, resourcesFormStrings.GetString("MessageBoxEmailUpdatesCaption.Text"),
                               String.Format(this.resourcesFormStrings.GetString("MessageBoxEmailUpdates.Text"),
                               mCompanyName),                               
                               MsgBox.MsgIcons.Hand, MsgBox.MsgButtons.OK);

                // Focus returns to the address box with its text selected, so the user can retype
                // it directly.
                mEmailAddr.Focus();
                mEmailAddr.SelectAll();
                return;
            }

            // The address may be empty at this point if mUpdate is unchecked. mOem comes from the
            // constructor, or is "vendor" if it was never set.
            if (!mRegisterExternalDevice.RegisterProduct(mEmailAddr.Text,
						mPersonalUse.Checked, 
						mBusinessUse.Checked,
						mUpdate.Checked,
						mOem))
			{
				// The text returned by the device implementation becomes the body of the warning
				// message.
				string strRegisterError = mRegisterExternalDevice.GetRegisterError();

				MsgBox.ShowMsg(this, resourcesFormStrings.GetString("RegistrationProblemTitle.Text"),
			                    strRegisterError,
								MsgBox.MsgIcons.Warning, 
								MsgBox.MsgButtons.OK);										

				// A failed registration still closes the form, with the same DialogResult as
				// cancelling.
				this.DialogResult = DialogResult.Cancel;
			}
			else
			{
				this.DialogResult = DialogResult.OK;
			}

			// Reached after both success and failure; only the validation paths above keep the
			// form open.
			this.Close();
		}

		private void mPrivacyLink_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
            Landing.DoRedirectLanding(Landing.PageType.privacy);
		}

		private void mEmailExplanationLink_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			// mProductName holds the branded name set in DoBranding, which fills the {0} in the
			// explanation text.
			MsgBox.ShowMsg(this, resourcesFormStrings.GetString("EmailExplanationTitle.Text"), 
                            String.Format(this.resourcesFormStrings.GetString("EmailExplanation.Text"), mProductName), 
							MsgBox.MsgIcons.Info, MsgBox.MsgButtons.OK);
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Managed components are disposed only when called from Dispose(), not from a
			// finalizer.
			if( disposing )
			{
				if(components != null)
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
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AutoRegisterEmailForm));
			this.mLogoPic = new System.Windows.Forms.PictureBox();
			this.mUpdate = new System.Windows.Forms.CheckBox();
			this.mEmailAddr = new System.Windows.Forms.TextBox();
			this.mBusinessUse = new System.Windows.Forms.CheckBox();
			this.mPersonalUse = new System.Windows.Forms.CheckBox();
			this.mPrivacyLink = new System.Windows.Forms.LinkLabel();
			this.mEmailAddrLabel = new System.Windows.Forms.Label();
			this.mOKButton = new CustomButton();
			this.mRegisterLabel = new System.Windows.Forms.Label();
			this.mVerifyEmailAddress = new System.Windows.Forms.TextBox();
			this.mVerifyLabel = new System.Windows.Forms.Label();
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
			// mUpdate
			// 
			this.mUpdate.BackColor = System.Drawing.Color.Transparent;
			this.mUpdate.Checked = true;
			this.mUpdate.CheckState = System.Windows.Forms.CheckState.Checked;
			resources.ApplyResources(this.mUpdate, "mUpdate");
			this.mUpdate.Name = "mUpdate";
			this.mUpdate.UseVisualStyleBackColor = false;
			// 
			// mEmailAddr
			// 
			resources.ApplyResources(this.mEmailAddr, "mEmailAddr");
			this.mEmailAddr.Name = "mEmailAddr";
			this.mEmailAddr.TextChanged += new System.EventHandler(this.mEmailAddr_TextChanged);
			// 
			// mBusinessUse
			// 
			this.mBusinessUse.BackColor = System.Drawing.Color.Transparent;
			resources.ApplyResources(this.mBusinessUse, "mBusinessUse");
			this.mBusinessUse.Name = "mBusinessUse";
			this.mBusinessUse.UseVisualStyleBackColor = false;
			// 
			// mPersonalUse
			// 
			this.mPersonalUse.BackColor = System.Drawing.Color.Transparent;
			resources.ApplyResources(this.mPersonalUse, "mPersonalUse");
			this.mPersonalUse.Name = "mPersonalUse";
			this.mPersonalUse.UseVisualStyleBackColor = false;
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
			// mEmailAddrLabel
			// 
			this.mEmailAddrLabel.BackColor = System.Drawing.Color.Transparent;
			resources.ApplyResources(this.mEmailAddrLabel, "mEmailAddrLabel");
			this.mEmailAddrLabel.Name = "mEmailAddrLabel";
			// 
			// mOKButton
			// 
			resources.ApplyResources(this.mOKButton, "mOKButton");
			this.mOKButton.Cursor = System.Windows.Forms.Cursors.Hand;
			this.mOKButton.Name = "mOKButton";
			this.mOKButton.ShieldIcon = false;
			this.mOKButton.TabStop = true;
			this.mOKButton.Click += new System.EventHandler(this.mOKButton_Click);
			// 
			// mRegisterLabel
			// 
			this.mRegisterLabel.BackColor = System.Drawing.Color.Transparent;
			resources.ApplyResources(this.mRegisterLabel, "mRegisterLabel");
			this.mRegisterLabel.Name = "mRegisterLabel";
			// 
			// mVerifyEmailAddress
			// 
			resources.ApplyResources(this.mVerifyEmailAddress, "mVerifyEmailAddress");
			this.mVerifyEmailAddress.Name = "mVerifyEmailAddress";
			// 
			// mVerifyLabel
			// 
			this.mVerifyLabel.BackColor = System.Drawing.Color.Transparent;
			resources.ApplyResources(this.mVerifyLabel, "mVerifyLabel");
			this.mVerifyLabel.Name = "mVerifyLabel";
			// 
			// AutoRegisterEmailForm
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ControlBox = false;
			this.Controls.Add(this.mVerifyEmailAddress);
			this.Controls.Add(this.mVerifyLabel);
			this.Controls.Add(this.mLogoPic);
			this.Controls.Add(this.mUpdate);
			this.Controls.Add(this.mEmailAddr);
			this.Controls.Add(this.mBusinessUse);
			this.Controls.Add(this.mPersonalUse);
			this.Controls.Add(this.mPrivacyLink);
			this.Controls.Add(this.mEmailAddrLabel);
			this.Controls.Add(this.mOKButton);
			this.Controls.Add(this.mRegisterLabel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
			this.Name = "RegisterVendorEmail";
			((System.ComponentModel.ISupportInitialize)(this.mLogoPic)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion
	}
}
