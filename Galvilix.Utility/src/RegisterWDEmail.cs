/*
 * A modal Windows Forms dialog that collects an optional e-mail address, personal/business use
 * flags and an update opt-in, then registers the product through the supplied
 * IRegisterExternalDevice. Each constructor sets the thread UI culture, builds the controls,
 * stores its arguments and then calls DoBranding. DoBranding applies icons, logo, colors and
 * product/company names from the Branding singleton. The OK handler validates the address and
 * calls RegisterProduct, and the result decides the DialogResult. After the dialog closes, callers
 * can read the user's choices through the Get methods.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Resources;
using System.Reflection;
using System.Configuration;
using System.Threading;

namespace Galvilix.Utility
{
	/// <summary>
	/// Summary description for RegisterWDEmail.
	/// </summary>
	public class RegisterWDEmail : System.Windows.Forms.Form
	{
		private System.Resources.ResourceManager resourcesFormStrings = new System.Resources.ResourceManager("Galvilix.Utility.FormStrings", Assembly.GetExecutingAssembly());
		/// <summary>
		/// Built from the CurrentUICulture app setting when the form is constructed; if the key is
		/// absent, new CultureInfo(null) throws ArgumentNullException.
		/// </summary>
		private System.Globalization.CultureInfo ci = new CultureInfo(ConfigurationManager.AppSettings["CurrentUICulture"]);
		private Branding.NameType mNameType = Branding.NameType.AutoBackup;
		private string mProductName;
		private string mCompanyName;
		private IRegisterExternalDevice mRegisterExternalDevice;
		private string mOem = "wd";

		private System.Windows.Forms.PictureBox mLogoPic;
		private System.Windows.Forms.CheckBox mUpdate;
		private System.Windows.Forms.TextBox mEmailAddr;
		private System.Windows.Forms.CheckBox mBusinessUse;
		private System.Windows.Forms.CheckBox mPersonalUse;
		private System.Windows.Forms.LinkLabel mPrivacyLink;
		private System.Windows.Forms.Label mEmailAddrLabel;
		private System.Windows.Forms.Button mOKButton;
		private System.Windows.Forms.Label mRegisterLabel;
		private System.Windows.Forms.TextBox mVerifyEmailAddress;
		private System.Windows.Forms.Label mVerifyLabel;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public RegisterWDEmail(IRegisterExternalDevice registerExternalDevice, string oem)
		{
			// The culture is set before InitializeComponent so that ApplyResources loads the
			// localized texts for that culture.
			Thread.CurrentThread.CurrentUICulture = ci;
			InitializeComponent();
			mRegisterExternalDevice = registerExternalDevice;
			mOem = oem;
			// DoBranding must follow InitializeComponent, because it formats the label and title
			// texts the designer has just loaded.
			DoBranding();
		}

		public RegisterWDEmail(Branding.NameType nType, IRegisterExternalDevice registerExternalDevice, string oem)
		{
			Thread.CurrentThread.CurrentUICulture = ci;
			InitializeComponent();
			mNameType = nType;
			mRegisterExternalDevice = registerExternalDevice;
			mOem = oem;
			DoBranding();
		}
		
		/// <summary>
		/// Runs once per form, since string.Format replaces the {0} placeholders. For example, a
		/// label "Register {0}" with product name "X" becomes "Register X", and a second call would
		/// find no placeholder left.
		/// </summary>
		private void DoBranding()
		{
			Branding b = Branding.Instance;

			// set the font
			b.SetFont(this);

			// set the graphics
			if(mNameType == Branding.NameType.AutoSync)
			{
				// Only AutoSync gets its own icon and logo from FormStrings; every other name type
				// uses the Branding defaults.
				Icon i = (Icon)resourcesFormStrings.GetObject("AutoSyncIcon.Image");
				b.SetWindowIcon(this, Branding.IconType.AutoSyncIcon, i);
				Bitmap logoBmp = (Bitmap)resourcesFormStrings.GetObject("AutoSync48.Image");
				b.SetImage(mLogoPic, Branding.ImageType.AutoSyncImage, logoBmp);
			}
			else 
			{
				b.SetWindowIcon(this);
				b.SetImage(mLogoPic);
			}

			// set the background
			bool setColors = b.SetWindowBackground(this);
			// Label and checkbox text colors are changed only when a branded background was
			// applied.
			if(setColors == true)
			{
				b.SetRegularTextColor(mRegisterLabel);
				b.SetRegularTextColor(mEmailAddrLabel);
				b.SetRegularTextColor(mPersonalUse);
				b.SetRegularTextColor(mBusinessUse);
				b.SetRegularTextColor(mUpdate);
				b.SetRegularTextColor(mVerifyLabel);
			}

			b.SetButton(mOKButton);

			// set the product name
			mProductName = b.GetName(mNameType);
			string rLabel = string.Format(mRegisterLabel.Text, mProductName);
			mRegisterLabel.Text = rLabel;
			this.Text = string.Format(this.Text, mProductName);

			// set the company name
			mCompanyName = b.GetName(Branding.NameType.Company);
			// The update checkbox text takes the company name in its {0} slot.
			mUpdate.Text = string.Format(mUpdate.Text, mCompanyName);

			// set link color
			Color linkcolor = b.GetColor(Branding.ColorType.LinkColor);
			// Color.Empty means no branded link color, so the designer color stays.
			if(linkcolor != Color.Empty)
			{
				mPrivacyLink.LinkColor = linkcolor;
			}
		}

		/// <summary>
		/// These getters read the control state directly and are meant to be called after the
		/// dialog has closed.
		/// </summary>
		public string GetEmailAddress()
		{
			return mEmailAddr.Text;
		}

		public bool GetPersonalUse()
		{
			return mPersonalUse.Checked;
		}

		public bool GetBusinessUse()
		{
			return mBusinessUse.Checked;
		}

		public bool GetUpdateInformation()
		{
			return mUpdate.Checked;
		}

		private void mEmailAddr_TextChanged(object sender, System.EventArgs e)
		{
		}

		/// <summary>
		/// An empty address skips both checks, and registration still proceeds with an empty
		/// string.
		/// </summary>
		private void mOKButton_Click(object sender, System.EventArgs e)
		{
			/// check that email fields have entries and match
			if(!mEmailAddr.Text.Equals(string.Empty))
			{
				// The match is an exact comparison of the untrimmed texts, so a trailing space in
				// only one box counts as a mismatch.
				if(!mEmailAddr.Text.Equals(mVerifyEmailAddress.Text))
				{
					MessageBox.Show(resourcesFormStrings.GetString("MatchEmails.Text"), resourcesFormStrings.GetString("MatchEmailsTitle.Text"));
					return;
				}

				/// if email address is empty, it is okay
				/// if email address, then it must be valid
				string strRegEx = "^([a-zA-Z0-9_\\-\\.]+)@((\\[[0-9]{1,3}" +
					"\\.[0-9]{1,3}\\.[0-9]{1,3}\\.)|(([a-zA-Z0-9\\-]+\\" +
					".)+))([a-zA-Z]{2,4}|[0-9]{1,3})(\\]?)$";

				// check email address
				Match m = Regex.Match(mEmailAddr.Text.Trim(), strRegEx, RegexOptions.IgnoreCase);

				// check trimed address against regular expression
				if(!m.Success)
				{
					// The trimmed address must have a local part of letters, digits, '_', '-' or
					// '.', followed by '@', then either dotted domain labels or a bracketed
					// three-octet prefix, and end in a 2–4 letter or 1–3 digit suffix. On failure,
					// as on a mismatch, DialogResult is left unset and the form stays open for
					// correction.
					MessageBox.Show(resourcesFormStrings.GetString("ValidEmails.Text"), resourcesFormStrings.GetString("ValidEmailsTitle.Text"));
					return;
				}
			}

			// if all is valid, try to register

			if(mRegisterExternalDevice.RegisterProduct(mEmailAddr.Text, mPersonalUse.Checked, mBusinessUse.Checked, mUpdate.Checked, mOem))
			{
				// Setting DialogResult closes the modal form.
				this.DialogResult = DialogResult.OK;
			}
			else
			{
				// The failure message comes from the registrar itself, and Cancel then closes the
				// form.
				string error = mRegisterExternalDevice.GetRegisterError();
				MessageBox.Show(error, resourcesFormStrings.GetString("RegistrationProblemTitle.Text"));
				this.DialogResult = DialogResult.Cancel;
			}
		}

		private void mPrivacyLink_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
		{
			Landing.DoRedirectLanding(Landing.PageType.privacy);
		}

		private void mEmailExplanationLink_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
		{
			// The explanation text is a format string that receives the product name set in
			// DoBranding.
			MessageBoxWithLinkLabel message = new MessageBoxWithLinkLabel(resourcesFormStrings.GetString("EmailExplanationTitle.Text"),
				string.Format(resourcesFormStrings.GetString("EmailExplanation.Text"), mProductName),
				null, null, null);
			message.ShowDialog(this);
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
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(RegisterWDEmail));
			this.mLogoPic = new System.Windows.Forms.PictureBox();
			this.mUpdate = new System.Windows.Forms.CheckBox();
			this.mEmailAddr = new System.Windows.Forms.TextBox();
			this.mBusinessUse = new System.Windows.Forms.CheckBox();
			this.mPersonalUse = new System.Windows.Forms.CheckBox();
			this.mPrivacyLink = new System.Windows.Forms.LinkLabel();
			this.mEmailAddrLabel = new System.Windows.Forms.Label();
			this.mOKButton = new System.Windows.Forms.Button();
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
			this.mOKButton.BackColor = System.Drawing.SystemColors.Control;
			this.mOKButton.Cursor = System.Windows.Forms.Cursors.Hand;
			this.mOKButton.FlatAppearance.BorderSize = 0;
			this.mOKButton.Name = "mOKButton";
			this.mOKButton.UseVisualStyleBackColor = false;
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
			// RegisterWDEmail
			// 
			this.AcceptButton = this.mOKButton;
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
			this.Name = "RegisterWDEmail";
			((System.ComponentModel.ISupportInitialize)(this.mLogoPic)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion
	}
}
