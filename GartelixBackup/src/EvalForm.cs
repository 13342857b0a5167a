/*
 * Shows the evaluation-version dialog. It offers a free trial, product key entry, purchase or
 * drive detection, and each button passes the choice to the BMUMonitorShell given to the
 * constructor. The constructor sets the thread UI culture from the CurrentUICulture app setting,
 * loads the designer layout, and then runs DoBranding and SetExpiredPeriod in that order.
 * DoBranding fills placeholders in the loaded texts with branded names, and SetExpiredPeriod
 * writes the remaining-days banner. Public setters let a caller replace label texts, fonts, the
 * center button caption and its type. HideAutoDetect removes the detection row and pulls the rest
 * of the layout up.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Reflection;
using System.Resources;
using System.Globalization;
using System.Threading;
using Galvilix.Utility;

namespace Galvilix.BMU.Tools
{
	public class EvalForm : System.Windows.Forms.Form
	{
		private BMUMonitorShell mShell;
		/// <summary>
		/// Looks up the FormStrings table in this assembly; GetString without a culture argument
		/// resolves against the thread UI culture that the constructor sets.
		/// </summary>
		private ResourceManager resourcesFormStrings = new ResourceManager("Galvilix.BMU.Tools.FormStrings", Assembly.GetExecutingAssembly());
		/// <summary>
		/// Built from the CurrentUICulture app setting during field initialization, so it already
		/// exists when the constructor body assigns it to the thread.
		/// </summary>
		private CultureInfo ci = new CultureInfo(System.Configuration.ConfigurationManager.AppSettings["CurrentUICulture"]);
		private string mProductName;
		private string mCompany;
		/// <summary>
		/// Decides whether the center button first asks for an email; starts as the free-trial case
		/// and can be changed through CenterButtonType.
		/// </summary>
		private ButtonType mCenterButtonType = ButtonType.UseFreeTial;

		private System.Windows.Forms.Label mThankYouLabel;
		private System.Windows.Forms.Label mNoticeDisplayLabel;
		private System.Windows.Forms.Label mEvaluationVersionLabel;
		private System.Windows.Forms.Button mBuyNowBtn;
		private System.Windows.Forms.Button mEnterSerialBtn;
		private System.Windows.Forms.PictureBox mLogoPic;
		private System.Windows.Forms.Label mBuyNowOrUseTrialLabel;
		private System.Windows.Forms.Label mEnterProductKeyLabel;
		private System.Windows.Forms.Button mCenterBtn;
		private System.Windows.Forms.Button mDetectDriveButton;
		private System.Windows.Forms.Label mAutoDetectLabel;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public EvalForm(BMUMonitorShell shell)
		{
			// Must come before InitializeComponent, because ApplyResources picks culture-specific
			// texts and layout using the thread UI culture.
			Thread.CurrentThread.CurrentUICulture = ci;
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			mShell = shell;
			// DoBranding runs after InitializeComponent because it formats the texts that the
			// designer resources just loaded.
			DoBranding();
			SetExpiredPeriod();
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

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(EvalForm));
			this.mThankYouLabel = new System.Windows.Forms.Label();
			this.mEnterProductKeyLabel = new System.Windows.Forms.Label();
			this.mBuyNowOrUseTrialLabel = new System.Windows.Forms.Label();
			this.mNoticeDisplayLabel = new System.Windows.Forms.Label();
			this.mEvaluationVersionLabel = new System.Windows.Forms.Label();
			this.mBuyNowBtn = new System.Windows.Forms.Button();
			this.mEnterSerialBtn = new System.Windows.Forms.Button();
			this.mLogoPic = new System.Windows.Forms.PictureBox();
			this.mCenterBtn = new System.Windows.Forms.Button();
			this.mDetectDriveButton = new System.Windows.Forms.Button();
			this.mAutoDetectLabel = new System.Windows.Forms.Label();
			((System.ComponentModel.ISupportInitialize)(this.mLogoPic)).BeginInit();
			this.SuspendLayout();
			// 
			// mThankYouLabel
			// 
			this.mThankYouLabel.BackColor = System.Drawing.Color.Transparent;
			resources.ApplyResources(this.mThankYouLabel, "mThankYouLabel");
			this.mThankYouLabel.ForeColor = System.Drawing.SystemColors.WindowText;
			this.mThankYouLabel.Name = "mThankYouLabel";
			// 
			// mEnterProductKeyLabel
			// 
			this.mEnterProductKeyLabel.BackColor = System.Drawing.Color.Transparent;
			resources.ApplyResources(this.mEnterProductKeyLabel, "mEnterProductKeyLabel");
			this.mEnterProductKeyLabel.Name = "mEnterProductKeyLabel";
			// 
			// mBuyNowOrUseTrialLabel
			// 
			this.mBuyNowOrUseTrialLabel.BackColor = System.Drawing.Color.Transparent;
			resources.ApplyResources(this.mBuyNowOrUseTrialLabel, "mBuyNowOrUseTrialLabel");
			this.mBuyNowOrUseTrialLabel.Name = "mBuyNowOrUseTrialLabel";
			// 
			// mNoticeDisplayLabel
			// 
			this.mNoticeDisplayLabel.BackColor = System.Drawing.Color.Transparent;
			resources.ApplyResources(this.mNoticeDisplayLabel, "mNoticeDisplayLabel");
			this.mNoticeDisplayLabel.ForeColor = System.Drawing.SystemColors.GrayText;
			this.mNoticeDisplayLabel.Name = "mNoticeDisplayLabel";
			// 
			// mEvaluationVersionLabel
			// 
			this.mEvaluationVersionLabel.BackColor = System.Drawing.Color.FromArgb(80, 204, 0);
			resources.ApplyResources(this.mEvaluationVersionLabel, "mEvaluationVersionLabel");
			this.mEvaluationVersionLabel.ForeColor = System.Drawing.Color.White;
			this.mEvaluationVersionLabel.Name = "mEvaluationVersionLabel";
			// 
			// mBuyNowBtn
			// 
			this.mBuyNowBtn.BackColor = System.Drawing.SystemColors.Control;
			this.mBuyNowBtn.Cursor = System.Windows.Forms.Cursors.Hand;
			this.mBuyNowBtn.FlatAppearance.BorderSize = 0;
			resources.ApplyResources(this.mBuyNowBtn, "mBuyNowBtn");
			this.mBuyNowBtn.Name = "mBuyNowBtn";
			this.mBuyNowBtn.UseVisualStyleBackColor = false;
			this.mBuyNowBtn.Click += new System.EventHandler(this.mBuyNowBtn_Click);
			// 
			// mEnterSerialBtn
			// 
			this.mEnterSerialBtn.BackColor = System.Drawing.SystemColors.Control;
			this.mEnterSerialBtn.Cursor = System.Windows.Forms.Cursors.Hand;
			this.mEnterSerialBtn.FlatAppearance.BorderSize = 0;
			resources.ApplyResources(this.mEnterSerialBtn, "mEnterSerialBtn");
			this.mEnterSerialBtn.Name = "mEnterSerialBtn";
			this.mEnterSerialBtn.UseVisualStyleBackColor = false;
			this.mEnterSerialBtn.Click += new System.EventHandler(this.mEnterSerialBtn_Click);
			// 
			// mLogoPic
			// 
			this.mLogoPic.BackColor = System.Drawing.Color.Transparent;
			resources.ApplyResources(this.mLogoPic, "mLogoPic");
			this.mLogoPic.Name = "mLogoPic";
			this.mLogoPic.TabStop = false;
			// 
			// mCenterBtn
			// 
			this.mCenterBtn.BackColor = System.Drawing.SystemColors.Control;
			this.mCenterBtn.Cursor = System.Windows.Forms.Cursors.Hand;
			this.mCenterBtn.FlatAppearance.BorderSize = 0;
			resources.ApplyResources(this.mCenterBtn, "mCenterBtn");
			this.mCenterBtn.Name = "mCenterBtn";
			this.mCenterBtn.UseVisualStyleBackColor = false;
			this.mCenterBtn.Click += new System.EventHandler(this.mCenterBtn_Click);
			// 
			// mDetectDriveButton
			// 
			this.mDetectDriveButton.BackColor = System.Drawing.SystemColors.Control;
			this.mDetectDriveButton.Cursor = System.Windows.Forms.Cursors.Hand;
			resources.ApplyResources(this.mDetectDriveButton, "mDetectDriveButton");
			this.mDetectDriveButton.Name = "mDetectDriveButton";
			this.mDetectDriveButton.UseVisualStyleBackColor = false;
			this.mDetectDriveButton.Click += new System.EventHandler(this.mDetectDriveButton_Click);
			// 
			// mAutoDetectLabel
			// 
			this.mAutoDetectLabel.BackColor = System.Drawing.Color.Transparent;
			resources.ApplyResources(this.mAutoDetectLabel, "mAutoDetectLabel");
			this.mAutoDetectLabel.Name = "mAutoDetectLabel";
			// 
			// EvalForm
			// 
			this.AcceptButton = this.mCenterBtn;
			resources.ApplyResources(this, "$this");
			this.BackColor = System.Drawing.Color.WhiteSmoke;
			this.Controls.Add(this.mAutoDetectLabel);
			this.Controls.Add(this.mDetectDriveButton);
			this.Controls.Add(this.mCenterBtn);
			this.Controls.Add(this.mLogoPic);
			this.Controls.Add(this.mEnterSerialBtn);
			this.Controls.Add(this.mBuyNowBtn);
			this.Controls.Add(this.mEvaluationVersionLabel);
			this.Controls.Add(this.mNoticeDisplayLabel);
			this.Controls.Add(this.mBuyNowOrUseTrialLabel);
			this.Controls.Add(this.mEnterProductKeyLabel);
			this.Controls.Add(this.mThankYouLabel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "EvalForm";
			((System.ComponentModel.ISupportInitialize)(this.mLogoPic)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Applies the branding singleton to font, icon, background, logo and buttons, and fills
		/// format placeholders in localized texts with the monitor product name and the company
		/// name. Regular text colors are applied only when the window background was recolored, and
		/// the banner text color only when the banner back color was set, so text stays paired with
		/// its background.
		/// </summary>
		private void DoBranding()
		{
			Branding branding = Branding.Instance;
			branding.SetFont(this); 
			branding.SetWindowIcon(this);

			bool bColored = branding.SetWindowBackground(this);
			if (bColored)
			{
				branding.SetRegularTextColor(mThankYouLabel);
				branding.SetRegularTextColor(mAutoDetectLabel);			
				branding.SetRegularTextColor(mEnterProductKeyLabel);
				branding.SetRegularTextColor(mBuyNowOrUseTrialLabel);
				branding.SetRegularTextColor(mNoticeDisplayLabel);
			}
			branding.SetImage(mLogoPic);

			mProductName = branding.GetName(Branding.NameType.Monitor);
			Text = string.Format(Text, mProductName);
			mThankYouLabel.Text = string.Format(mThankYouLabel.Text, mProductName);
			mBuyNowOrUseTrialLabel.Text = string.Format(mBuyNowOrUseTrialLabel.Text, mProductName);

			mCompany = branding.GetName(Branding.NameType.Company);
			// The auto-detect text takes two arguments: {0} is the product name and {1} the
			// company name.
			mAutoDetectLabel.Text = string.Format(mAutoDetectLabel.Text, mProductName, mCompany);
			mDetectDriveButton.Text = string.Format(mDetectDriveButton.Text, mCompany);

			// The product key label is formatted twice. The first pass puts the company name in
			// {0}. If branding returns an empty EvalForm1 text, the result is formatted again with
			// the product name, which only finds a placeholder if the first pass left one, such as
			// an escaped {{0}} turned into {0}.
			mEnterProductKeyLabel.Text = string.Format(mEnterProductKeyLabel.Text, mCompany);
			string label = branding.GetValue(Branding.TextType.EvalForm1);			
			if (label == string.Empty)
			{
				label = string.Format(mEnterProductKeyLabel.Text, mProductName);
			}
			mEnterProductKeyLabel.Text = label;
		
			bColored = branding.SetBackColor(mEvaluationVersionLabel, Branding.ColorType.EvalBanner);
			if (bColored)
			{
				branding.SetTextColor(mEvaluationVersionLabel, Branding.ColorType.EvalBannerText);
			}

			branding.SetButton(mDetectDriveButton);
			branding.SetButton(mEnterSerialBtn);
			branding.SetButton(mBuyNowBtn);
			branding.SetButton(mCenterBtn);

			// Only the Vista OS type adds the shield icon to the detect button; other types leave
			// it plain.
			OSVersion.OSType os = OSVersion.GetOSVersion();
			if (os == OSVersion.OSType.Vista)
			{
				branding.AddShieldIcon(mDetectDriveButton);
			}

			// Reads OEM from the ProductInfo section of the App config; the comparison is
			// case-insensitive, and a match hides the notice label.
			string oem = ConfigManager.Instance.GetSettingStr(ConfigManager.ConfigFile.App,
				"ProductInfo", "OEM", null);
			if (oem.ToLower().Equals("wd"))
			{
				mNoticeDisplayLabel.Visible = false;
			}
		}

		/// <summary>
		/// Only UseFreeTial is tested in mCenterBtn_Click; every other value goes straight to
		/// showing the monitor.
		/// </summary>
		public enum ButtonType
		{
			UseFreeTial,
			ExpiredTrial,
			EnterProductKey,
			BuyNow
		}

		public ButtonType CenterButtonType
		{
			get { return mCenterButtonType; }
			set { mCenterButtonType=value; }
		}

		/// <summary>
		/// Closes only when the shell returns true; otherwise the dialog stays open for another
		/// choice.
		/// </summary>
		private void mBuyNowBtn_Click(object sender, System.EventArgs e)
		{
			if (mShell.DoPurchase())
			{
				Close();
			}
		}

		/// <summary>
		/// Whatever the button type, this ends by showing the backup monitor and closing. Only in
		/// the free-trial case does it first read EmailSent from the registry and ask for an email
		/// when nothing is stored.
		/// </summary>
		private void mCenterBtn_Click(object sender, System.EventArgs e)
		{
			if (mCenterButtonType == ButtonType.UseFreeTial)
			{
				// if user already requested free trial, but closed the dialog box,
				// don't prompt for email again                        
				string email_sent = (string)RegistryConfigInfo.Instance.GetValue("EmailSent", string.Empty);
				if (email_sent == string.Empty)
				{
					DBG.INFO("EvalForm::mCenterBtn_Click() - Free trial, prompt user for email address");
					mShell.ShowRegisterEmailForm(false);
				}
				else
				{
					DBG.INFO("EvalForm::mCenterBtn_Click() - Email already sent for free trial - " + email_sent);
				}
			}
			mShell.ShowBackupMonitor();
			Close();
		}

		/// <summary>
		/// As with purchase, the form closes only on a true result from registration.
		/// </summary>
		private void mEnterSerialBtn_Click(object sender, System.EventArgs e)
		{
			if( mShell.DoRegister())
			{
				Close();
			}
		}

		/// <summary>
		/// The form closes only if the shell's device registration call returns true.
		/// </summary>
		private void mDetectDriveButton_Click(object sender, System.EventArgs e)
		{
			if (mShell.RegisterWDExternalDevice(true, false))
			{
				Close();
			}
		}

		/// <summary>
		/// Sets the auto-detect text and rebuilds its font at 9 points, or 16 when largeFont is
		/// set, keeping family and style; a new Font is needed because Font.Size is read-only.
		/// </summary>
		public void SetDetectLabel(string text, bool largeFont)
		{
			mAutoDetectLabel.Text = text;
			float size = 9;
			if (largeFont)
			{
				size = 16;
			}
			mAutoDetectLabel.Font = new Font(mAutoDetectLabel.Font.Name, size, mAutoDetectLabel.Font.Style);
		}

		/// <summary>
		/// Same pattern for the product key label, with 11 points as the normal size.
		/// </summary>
		public void SetLabel1(string text, bool largeFont)
		{
			mEnterProductKeyLabel.Text = text;
			float size = 11;
			if (largeFont)
			{
				size = 16;
			}
			mEnterProductKeyLabel.Font = new Font(mEnterProductKeyLabel.Font.Name, size, mEnterProductKeyLabel.Font.Style);
		}

		/// <summary>
		/// Same pattern for the buy/trial label: 11 points, or 16 when large.
		/// </summary>
		public void SetLabel2(string text, bool largeFont)
		{
			mBuyNowOrUseTrialLabel.Text = text;
			float size = 11;
			if (largeFont)
			{
				size = 16;
			}
			mBuyNowOrUseTrialLabel.Font = new Font(mBuyNowOrUseTrialLabel.Font.Name, size, mBuyNowOrUseTrialLabel.Font.Style);
		}

		public void SetThankYouLabel(string text)
		{
			mThankYouLabel.Text = text;
		}

		/// <summary>
		/// Hides the detection label and button, moves every control below them up by the gap
		/// between the detection label and the key label, and shrinks the form by the same gap.
		/// Example: detection label at Y=100 and key label at Y=160 give change=60, so the key
		/// label lands at 100 and the form loses 60 pixels. A second call computes change=0,
		/// because both labels now share a Y, and so moves nothing.
		/// </summary>
		public void HideAutoDetect()
		{
			mAutoDetectLabel.Visible = mDetectDriveButton.Visible = false;
			int change = mEnterProductKeyLabel.Location.Y - mAutoDetectLabel.Location.Y;
			mEnterProductKeyLabel.Location = new Point(mEnterProductKeyLabel.Location.X, mEnterProductKeyLabel.Location.Y - change);
			mEnterSerialBtn.Location = new Point(mEnterSerialBtn.Location.X, mEnterSerialBtn.Location.Y - change);
			mBuyNowOrUseTrialLabel.Location = new Point(mBuyNowOrUseTrialLabel.Location.X, mBuyNowOrUseTrialLabel.Location.Y - change);
			mBuyNowBtn.Location = new Point(mBuyNowBtn.Location.X, mBuyNowBtn.Location.Y - change);
			mCenterBtn.Location = new Point(mCenterBtn.Location.X, mCenterBtn.Location.Y - change);
			mEvaluationVersionLabel.Location = new Point(mEvaluationVersionLabel.Location.X, mEvaluationVersionLabel.Location.Y - change);
			mNoticeDisplayLabel.Location = new Point(mNoticeDisplayLabel.Location.X, mNoticeDisplayLabel.Location.Y - change);
			Height -= change;
		}

		public void SetCenterButton(string text)
		{
			mCenterBtn.Text = text;
		}

		/// <summary>
		/// Set this label every time monitor opens the form to display the number of days the user has left.
		/// </summary>
		private void SetExpiredPeriod()
		{
			// Negative remaining time is clamped to 0. Either zero days or TimeBomb.Expired()
			// selects the expired text. TimeSpan.Days truncates, so 0 days 5 hours counts as
			// expired and 1 day 23 hours shows as 1. Otherwise the singular word is used below 2
			// (1 gives Day.Text, 5 gives Days.Text), passed with the count as the two format
			// arguments.
			TimeSpan ts = TimeBomb.RemainingTime();
			int days = ts.Days;
			if (days < 0) days = 0;
			if (days==0 || TimeBomb.Expired())
			{
				mEvaluationVersionLabel.Text = string.Format(resourcesFormStrings.GetString(@"EvaluationPeriodExpired.Text"));
			}
			else
			{
				string s = days < 2 ? resourcesFormStrings.GetString(@"Day.Text") : resourcesFormStrings.GetString(@"Days.Text");
				mEvaluationVersionLabel.Text = string.Format(resourcesFormStrings.GetString(@"EvaluationPeriodRemaining.Text"), days, s);
			}
			DBG.INFO("EvalForm::SetExpiredPeriod() - " + days + " days remaining");
		}
	}
}
