/*
 * Shows a fixed-size dialog where the user picks one action from a set of radio buttons, then
 * closes with OK or Cancel through the form's DialogResult. The constructor sets the UI culture
 * from app settings, builds the controls from localized resources, and then applies branding and
 * fills placeholders in the loaded texts. A caller can set EnableMIBOption before showing the
 * dialog, and reads SelectedAction after it closes.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Resources;
using System.Reflection;

namespace Galvilix.EvriMex.UI
{
	/// <summary>
	/// Summary description for OutOfSpaceForm.
	/// </summary>
	public class OutOfSpaceForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.PictureBox mLogoPic;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Button mOKButton;
		private System.Windows.Forms.Button mCancelButton;
		private System.Windows.Forms.RadioButton mQuickPickRadioButton;
		private System.Windows.Forms.RadioButton mConfigDestinationRadioButton;
		private System.Windows.Forms.RadioButton mCleanUpRadioButton;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components;
		private System.Windows.Forms.RadioButton radioButton1;
		private System.Windows.Forms.RadioButton mBuySpaceRadioButton;
		private System.Windows.Forms.LinkLabel mHelpLinkLabel;

		private ResourceManager resourcesFormStrings = new ResourceManager("Galvilix.BMU.Tools.FormStrings",System.Reflection.Assembly.GetExecutingAssembly());

		public OutOfSpaceForm()
		{
			// Set the current culture from the xml configuration file.
			System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo(System.Configuration.ConfigurationManager.AppSettings["CurrentUICulture"]);
			
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			// This must follow InitializeComponent, because it formats the resource-loaded texts
			// of label1 and mBuySpaceRadioButton, which must already hold their {0} placeholders.
			DoBranding();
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
			// Any exception from the base dispose is logged instead of being passed to the caller.
			try {
				base.Dispose( disposing );
			} catch(Exception wEx) {
				Galvilix.Utility.DBG.ERROR(wEx.ToString());
			}

		}

		///<summary>
		///Customise the form to uses the skin data.
		///</summary>
		private void DoBranding()
		{
			Galvilix.Utility.Branding wBranding = Galvilix.Utility.Branding.Instance;
			wBranding.SetWindowIcon(this);
			
			//Check for skinning and set the color accordingly
			bool vSkinned = wBranding.SetWindowBackground(this);
			// Text colors are changed only when a skin background was applied, so unskinned forms
			// keep the designer colors.
			if (vSkinned)
			{
				wBranding.SetRegularTextColor(label1);
				wBranding.SetRegularTextColor(label2);
				wBranding.SetRegularTextColor(this.mBuySpaceRadioButton);
				wBranding.SetRegularTextColor(this.mCleanUpRadioButton);
				wBranding.SetRegularTextColor(this.mQuickPickRadioButton);
				wBranding.SetRegularTextColor(this.mConfigDestinationRadioButton);
				wBranding.SetRegularTextColor(this.radioButton1);
			}

			wBranding.SetImage(mLogoPic);

			wBranding.SetButton(mCancelButton);
			wBranding.SetButton(mOKButton);

			// Look for and replace any tokens 

			string wProviderName = wBranding.GetName(Galvilix.Utility.Branding.ProviderType.Storage);
			// The localized text serves as the format string. A text without {0} stays unchanged,
			// but a stray brace makes String.Format throw FormatException.
			mBuySpaceRadioButton.Text = String.Format(mBuySpaceRadioButton.Text, wProviderName);

			string wProductName = string.Empty;
			// The comparison is exact and case-sensitive. Any value other than "Sync", null
			// included, picks the backup service name.
			if (Galvilix.Utility.ConfigManager.Instance.ProductType == "Sync")
			{
				wProductName = wBranding.GetName(Galvilix.Utility.Branding.NameType.SyncWinServiceName);
			}
			else
			{
				wProductName = wBranding.GetName(Galvilix.Utility.Branding.NameType.BackupWinServiceName);
			}
			label1.Text = String.Format(label1.Text, wProductName);

			Color wLinkLabelColor = wBranding.GetColor(Galvilix.Utility.Branding.ColorType.HyperLink);
			// Color.Empty means no hyperlink color is configured, and the link keeps its designer
			// color.
			if (wLinkLabelColor != Color.Empty)
			{
				this.mHelpLinkLabel.LinkColor = wLinkLabelColor;
			}
		}

		
		#region InitializeComponent
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(OutOfSpaceForm));
			this.label1 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.mQuickPickRadioButton = new System.Windows.Forms.RadioButton();
			this.mConfigDestinationRadioButton = new System.Windows.Forms.RadioButton();
			this.mCleanUpRadioButton = new System.Windows.Forms.RadioButton();
			this.mOKButton = new System.Windows.Forms.Button();
			this.mCancelButton = new System.Windows.Forms.Button();
			this.mHelpLinkLabel = new System.Windows.Forms.LinkLabel();
			this.radioButton1 = new System.Windows.Forms.RadioButton();
			this.mBuySpaceRadioButton = new System.Windows.Forms.RadioButton();
			this.mLogoPic = new System.Windows.Forms.PictureBox();
			((System.ComponentModel.ISupportInitialize)(this.mLogoPic)).BeginInit();
			this.SuspendLayout();
			this.label1.BackColor = System.Drawing.Color.Transparent;
			resources.ApplyResources(this.label1, "label1");
			this.label1.Name = "label1";
			this.label2.BackColor = System.Drawing.Color.Transparent;
			resources.ApplyResources(this.label2, "label2");
			this.label2.Name = "label2";
			this.mQuickPickRadioButton.BackColor = System.Drawing.Color.Transparent;
			resources.ApplyResources(this.mQuickPickRadioButton, "mQuickPickRadioButton");
			this.mQuickPickRadioButton.Name = "mQuickPickRadioButton";
			this.mQuickPickRadioButton.UseVisualStyleBackColor = false;
			this.mConfigDestinationRadioButton.BackColor = System.Drawing.Color.Transparent;
			resources.ApplyResources(this.mConfigDestinationRadioButton, "mConfigDestinationRadioButton");
			this.mConfigDestinationRadioButton.Name = "mConfigDestinationRadioButton";
			this.mConfigDestinationRadioButton.UseVisualStyleBackColor = false;
			this.mCleanUpRadioButton.BackColor = System.Drawing.Color.Transparent;
			this.mCleanUpRadioButton.Checked = true;
			resources.ApplyResources(this.mCleanUpRadioButton, "mCleanUpRadioButton");
			this.mCleanUpRadioButton.Name = "mCleanUpRadioButton";
			this.mCleanUpRadioButton.TabStop = true;
			this.mCleanUpRadioButton.UseVisualStyleBackColor = false;
			this.mOKButton.BackColor = System.Drawing.SystemColors.Control;
			this.mOKButton.Cursor = System.Windows.Forms.Cursors.Hand;
			this.mOKButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.mOKButton.FlatAppearance.BorderSize = 0;
			resources.ApplyResources(this.mOKButton, "mOKButton");
			this.mOKButton.Name = "mOKButton";
			this.mOKButton.UseVisualStyleBackColor = false;
			this.mCancelButton.BackColor = System.Drawing.SystemColors.Control;
			this.mCancelButton.Cursor = System.Windows.Forms.Cursors.Hand;
			this.mCancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.mCancelButton.FlatAppearance.BorderSize = 0;
			resources.ApplyResources(this.mCancelButton, "mCancelButton");
			this.mCancelButton.Name = "mCancelButton";
			this.mCancelButton.UseVisualStyleBackColor = false;
			resources.ApplyResources(this.mHelpLinkLabel, "mHelpLinkLabel");
			this.mHelpLinkLabel.BackColor = System.Drawing.Color.Transparent;
			this.mHelpLinkLabel.Name = "mHelpLinkLabel";
			this.mHelpLinkLabel.TabStop = true;
			this.mHelpLinkLabel.Click += new System.EventHandler(this.mHelpLinkLabel_Click);
			this.radioButton1.BackColor = System.Drawing.Color.Transparent;
			resources.ApplyResources(this.radioButton1, "radioButton1");
			this.radioButton1.Name = "radioButton1";
			this.radioButton1.UseVisualStyleBackColor = false;
			this.mBuySpaceRadioButton.BackColor = System.Drawing.Color.Transparent;
			resources.ApplyResources(this.mBuySpaceRadioButton, "mBuySpaceRadioButton");
			this.mBuySpaceRadioButton.Name = "mBuySpaceRadioButton";
			this.mBuySpaceRadioButton.UseVisualStyleBackColor = false;
			this.mLogoPic.BackColor = System.Drawing.Color.Transparent;
			resources.ApplyResources(this.mLogoPic, "mLogoPic");
			this.mLogoPic.Name = "mLogoPic";
			this.mLogoPic.TabStop = false;
			this.AcceptButton = this.mOKButton;
			resources.ApplyResources(this, "$this");
			this.BackColor = System.Drawing.Color.WhiteSmoke;
			this.CancelButton = this.mCancelButton;
			this.Controls.Add(this.mLogoPic);
			this.Controls.Add(this.mHelpLinkLabel);
			this.Controls.Add(this.mCancelButton);
			this.Controls.Add(this.mOKButton);
			this.Controls.Add(this.mQuickPickRadioButton);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.mConfigDestinationRadioButton);
			this.Controls.Add(this.mCleanUpRadioButton);
			this.Controls.Add(this.radioButton1);
			this.Controls.Add(this.mBuySpaceRadioButton);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "OutOfSpaceForm";
			((System.ComponentModel.ISupportInitialize)(this.mLogoPic)).EndInit();
			this.ResumeLayout(false);
		}
		#endregion InitializeComponent

		public enum Action
		{
			None, CleanUp, ConfigDestination, QuickPick, BuySpace
		}

		public bool EnableMIBOption 
		{
			get { return mBuySpaceRadioButton.Visible; }
			// Checking a radio button clears its checked siblings in the same container. With
			// false the option is hidden and unchecked, and clean-up becomes the selection so the
			// dialog still has a choice.
			set { 
				mBuySpaceRadioButton.Visible = value; 
				mBuySpaceRadioButton.Checked = value; 
				// If the MBU option is made available by default select it.
				if (!value) 
				{
					mCleanUpRadioButton.Checked = true;			
				}
			}
		}

		public Action SelectedAction 
		{
			get 
			{ 
				// The buttons are tested in a fixed order, so the first checked one wins.
				// radioButton1 has no branch, so if it is the checked one the result is None.
				if (mBuySpaceRadioButton.Checked) 
				{
					return Action.BuySpace;
				}
				else if (mQuickPickRadioButton.Checked) 
				{
					return Action.QuickPick;
				}
				else if (mConfigDestinationRadioButton.Checked) 
				{
					return Action.ConfigDestination;
				}
				else if (mCleanUpRadioButton.Checked) 
				{
					return Action.CleanUp;
				}
				else 
				{
					return Action.None;
				}
			}
		}
		/// <summary>
		/// Title Bar Hyperlink.
		/// </summary>
		private void mHelpLinkLabel_Click(object sender, System.EventArgs e)
		{
			// Opens the help file named by CheapHelp.GetHelpFileName.
			Galvilix.Utility.CheapHelp.ShowHelp(Galvilix.Utility.CheapHelp.GetHelpFileName());
		}
	}
}
