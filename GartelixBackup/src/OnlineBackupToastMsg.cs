/*
 * Shows a topmost popup in the lower-right corner of the working area under the cursor, offering a
 * one-click online backup of photos, financial files and music. The constructor sets the UI
 * culture from branding, builds the controls, restyles them and positions the window. When the
 * button is clicked it requires at least one ticked category and a signed-in user, running the
 * shell's login wizard if there is none. It then builds processing rules and a task definition for
 * the shell. Every close, including after a backup, saves the show-at-startup checkbox.
 */
using System;
using System.Collections;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using System.Threading;
using System.Resources;
using System.Globalization;
using System.Reflection;

using Galvilix.EvriMex;
using Galvilix.EvriMex.DataAccess;
using Galvilix.Utility;

namespace Galvilix.BMU.Tools
{
	/// <summary>
	/// Summary description for OnlineBackupToastMsg.
	/// </summary>
	public class OnlineBackupToastMsg : FadingForm
	{
		/// <summary>
		/// GetString is called without a culture, so it follows the thread's CurrentUICulture,
		/// which the constructor sets to ci.
		/// </summary>
		ResourceManager resourcesFormStrings = new ResourceManager("Galvilix.BMU.Tools.FormStrings",Assembly.GetExecutingAssembly());
		/// <summary>
		/// The culture comes from the branding language with user overrides turned off.
		/// </summary>
		CultureInfo ci = new CultureInfo(Branding.Instance.Language, false);
		private BMUMonitorShell mShell;
		private string mProductName;
		private string mAbbrCompanyName;
		private System.ComponentModel.IContainer components;
		public System.Windows.Forms.PictureBox PicBox;
		private System.Windows.Forms.CheckBox mPhotosCheckBox;
		private System.Windows.Forms.CheckBox mFinancialFilesCheckBox;
		private System.Windows.Forms.CheckBox mMusicCheckBox;
		private System.Windows.Forms.CheckBox mShowAtStartUpCheckBox;
		private System.Windows.Forms.Label mBoldLabel;
		private System.Windows.Forms.Label mDescLabel;
		private Galvilix.Utility.CustomButton mBackupOnlineBtn;

		public OnlineBackupToastMsg(BMUMonitorShell shell)
		{
			
			// The culture must be set before InitializeComponent so ApplyResources loads the
			// localized texts and layout. DoBranding then restyles controls that now exist, and
			// UpdateLocation needs the final Width and Height.
			Thread.CurrentThread.CurrentUICulture = ci;
			InitializeComponent();
			this.mShell = shell;
			DoBranding();
			UpdateLocation();

			WindowLifetime=10000;//10 seconds
		}
		#region branding

		private void DoBranding()
		{
			Branding brnd = Branding.Instance;
			brnd.SetFont(this);

			this.mProductName = brnd.GetName(Branding.NameType.ProductName);
			
			this.Text = mProductName;

			mAbbrCompanyName = brnd.GetName(Branding.NameType.AbbrCompanyName);

			brnd.SetWindowIcon(this);

			bool bIsSet = brnd.SetWindowBackground(this);
			
			if (bIsSet)
			{
				brnd.SetRegularTextColor(mBoldLabel);
				brnd.SetRegularTextColor(mDescLabel);
				brnd.SetRegularTextColor(mPhotosCheckBox);
				brnd.SetRegularTextColor(mFinancialFilesCheckBox);
				brnd.SetRegularTextColor(mMusicCheckBox);
				brnd.SetRegularTextColor(mShowAtStartUpCheckBox);
				
			}

			mBackupOnlineBtn.SetButtonStyle(CustomButton.ButtonStyle.Action);
		}
		#endregion

		#region class private methods
		private void UpdateLocation()
		{
			// The working area excludes the taskbar. For example, with Right 1920, Bottom 1040 and
			// a 300x200 form, the window goes to (1620, 840).
			Rectangle workingArea = Screen.GetWorkingArea(Cursor.Position);
			this.SetDesktopLocation(workingArea.Right - this.Width, workingArea.Bottom - this.Height);
		}
		#endregion

		#region class public methods
		public void Display()
		{
			this.Show();
			Persist();

		}
		#endregion

		#region Event handlers
		private void mBackupOnlineBtn_Click(object sender, EventArgs e)
		{
			// The three category boxes are read here only to check that at least one is ticked;
			// DoOnlineBackup reads them again itself.
			bool bIsPhotosSelected = mPhotosCheckBox.Checked;
			bool bIsFinancialFilesSelected = mFinancialFilesCheckBox.Checked;
			bool bIsMusicSelected = mMusicCheckBox.Checked;

			//Check whether or not user has selected at least one file type, if not, pop up a message		
			if(!bIsPhotosSelected && !bIsFinancialFilesSelected && !bIsMusicSelected)
			{
				string prompt = resourcesFormStrings.GetString("SelectBackupItem.Text");

				MsgBox.ShowMsg(this, mProductName, prompt, MsgBox.MsgIcons.Info, MsgBox.MsgButtons.OK);

				return;
			}

			// A non-empty saved user name counts as an existing online account, so the login
			// wizard is skipped.
			bool bIsUsedBackupOnline = (ConfigManager.Instance.UserName != null) &&  (ConfigManager.Instance.UserName.Length>0);
			if(bIsUsedBackupOnline)
			{
				DoOnlineBackup();

			}
			else
			{				
				// If PromptLogin returns false, no backup is created, but the form still closes
				// below.
				bIsUsedBackupOnline= PromptLogin();
				if(bIsUsedBackupOnline)
				{
					DoOnlineBackup();
				}
			}


			// Closing raises FormClosing, which saves the startup choice on every path except the
			// empty-selection return above.
			Close();

		}

		private bool PromptLogin()
		{

			// Hiding takes the topmost toast off screen while the wizard and message box run.
			this.Hide();
			// The prompt is shown only when the first wizard run does not end with OK.
			string prompt = String.Format(FormStrings.SignInRequired_Text, mAbbrCompanyName);				

			DBG.INFO("OnlineBackupToastMsg::PromptLogin() - User does not have online account, prompt user");

			DialogResult result = mShell.DoLoginWizard();
			//User chooses to cancel the sign in prompt			
			if(result!= DialogResult.OK)
			{
				DBG.INFO("OnlineBackupToastMsg::PromptLogin() - User cancels prompt");
				// OK from this box counts as a choice to sign in and runs the wizard once more;
				// any other result returns false, with no third chance.
				MsgBox m = new MsgBox(mProductName, prompt, null, null, null, resourcesFormStrings.GetString("SignIn.Text"), resourcesFormStrings.GetString("Close.Text"), null);
				result = m.ShowMsg(this);

				if(result == DialogResult.OK)
				{
					DBG.INFO("OnlineBackupToastMsg::PromptLogin() - User selects to do LoginWizard");					
					result = mShell.DoLoginWizard();					
				}
				else
				{
					return false;
				}

			}

			// True only when the last wizard run ended with OK.
			return (result == DialogResult.OK);
		}
		private void DoOnlineBackup()
		{
			DBG.INFO("OnlineBackupToastMsg::DoOnlineBackup() - User has online account, creating one-click online backup for username " + ConfigManager.Instance.UserName);

			//Get checked item
			bool mPhotosSelected = mPhotosCheckBox.Checked;
			bool mFinancialFilesSelected = mFinancialFilesCheckBox.Checked;
			bool mMusicSelected = mMusicCheckBox.Checked;

			// The plan name starts with the local time stamp, and each ticked category appends "_"
			// plus its localized name in the fixed order photos, financial, music. Photos plus
			// music gives stamp_<Photos.Text>_<Music.Text>.
			string newPlanName = DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss");



			//Create processing rule
			ProcessingRules rules = new ProcessingRules();
			// The default rules are loaded fresh on each click; the changes below are made in
			// memory and passed to the shell through taskDef.
			rules.ReadXml(ConfigManager.Instance.PathToConfig(@"config\DefaultRules.xml"));
			ProcessingRulesHelper.UpdateFilterToProviderRule(rules, true);


			//Prepare for provider instance id;
			Guid instanceID = Guid.NewGuid();
			// The rules and taskDef carry the upper-case string form, while the Guid itself is
			// used for rule lookups.
			string providerInstanceID = instanceID.ToString().ToUpper();

			ProcessingRules newRules = rules;
			// This must run before the lookups below, which match rules by instanceID.
			ProcessingRulesHelper.ReplaceProviderID(newRules, Guid.Empty.ToString(), providerInstanceID);

			//Replace the virtual directories for any directories we know about on this machine.
			ProcessingRulesHelper.ReplaceVirtualDirsWithRealOnes(rules);

			// Rules stay as loaded unless their category is ticked; each ticked category enables
			// one rule, found by instanceID and a fixed rule ID.
			if(mPhotosSelected)
			{

				//Enable the specific rule, for Photos

				ProcessingRules.ProcessingRuleRow pphtrule = ProcessingRulesHelper.GetRuleByRuleId( rules, new RuleMatch(instanceID, new Guid("5DE283E7-7E31-4c19-800A-0EDF9CEE3664")));
				pphtrule.Enabled = true;

				newPlanName = newPlanName + "_" + resourcesFormStrings.GetString("Photos.Text");

				DBG.INFO("OnlineBackupToastMsg::DoOnlineBackup() - User selects to back up Photo");

			}

			if(mFinancialFilesSelected)
			{
				//Enable the specific rule, for Financial files

				ProcessingRules.ProcessingRuleRow fincrule = ProcessingRulesHelper.GetRuleByRuleId( rules, new RuleMatch(instanceID, new Guid("C9C76660-0E60-4549-B310-0D71C586C5F6")));
				fincrule.Enabled = true;

				
				newPlanName = newPlanName + "_" + resourcesFormStrings.GetString("Financial.Text");

				DBG.INFO("OnlineBackupToastMsg::DoOnlineBackup() - User selects to back up Financial Files");
				
			}

			if(mMusicSelected)
			{

				//Enable the specific rule, for Music

				ProcessingRules.ProcessingRuleRow mscrule = ProcessingRulesHelper.GetRuleByRuleId( rules, new RuleMatch(instanceID, new Guid("891FD160-92B3-4c13-BCDB-6688053906FF")));
				mscrule.Enabled = true;

				newPlanName = newPlanName + "_" + resourcesFormStrings.GetString("Music.Text");

				DBG.INFO("OnlineBackupToastMsg::DoOnlineBackup() - User selects to back up Music");
				
			}

			// These three keys are the whole plan description that CreateBackupForOnline receives.
			Hashtable taskDef = new Hashtable();

			taskDef["provider_instance_name"] = newPlanName;
			taskDef["rules"] = rules;
			taskDef["provider_instance_id"] = providerInstanceID;		


			DBG.INFO("OnlineBackupToastMsg::DoOnlineBackup() - Creating online backup for " + newPlanName);
			mShell.CreateBackupForOnline(taskDef);

		}

		private void OnlineBackupToastMsg_FormClosing(object sender, FormClosingEventArgs e)
		{
			// The box is checked by default in the designer. Its state is stored as the text
			// "True" or "False" under Behavior/ShowOnlineBackupTips.
			bool bIsShownAtStartUp = mShowAtStartUpCheckBox.Checked;

			ConfigManager.Instance.SaveSettingStr(ConfigManager.ConfigFile.UserSettingsXml, "Behavior",  "ShowOnlineBackupTips",  bIsShownAtStartUp.ToString());
			DBG.INFO("OnlineBackupToastMsg::OnlineBackupToastMsg_FormClosing() - User selects to show online backup tip window = " + bIsShownAtStartUp.ToString());
			

		}
		#endregion

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Designer components are released only on explicit disposal, not during finalization.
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
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(OnlineBackupToastMsg));
			this.PicBox = new System.Windows.Forms.PictureBox();
			this.mPhotosCheckBox = new System.Windows.Forms.CheckBox();
			this.mFinancialFilesCheckBox = new System.Windows.Forms.CheckBox();
			this.mMusicCheckBox = new System.Windows.Forms.CheckBox();
			this.mShowAtStartUpCheckBox = new System.Windows.Forms.CheckBox();
			this.mBoldLabel = new System.Windows.Forms.Label();
			this.mDescLabel = new System.Windows.Forms.Label();
			this.mBackupOnlineBtn = new Galvilix.Utility.CustomButton();
			((System.ComponentModel.ISupportInitialize)(this.PicBox)).BeginInit();
			this.SuspendLayout();
			// 
			// PicBox
			// 
			resources.ApplyResources(this.PicBox, "PicBox");
			this.PicBox.Name = "PicBox";
			this.PicBox.TabStop = false;
			// 
			// mPhotosCheckBox
			// 
			resources.ApplyResources(this.mPhotosCheckBox, "mPhotosCheckBox");
			this.mPhotosCheckBox.Name = "mPhotosCheckBox";
			this.mPhotosCheckBox.UseVisualStyleBackColor = true;
			// 
			// mFinancialFilesCheckBox
			// 
			resources.ApplyResources(this.mFinancialFilesCheckBox, "mFinancialFilesCheckBox");
			this.mFinancialFilesCheckBox.Name = "mFinancialFilesCheckBox";
			this.mFinancialFilesCheckBox.UseVisualStyleBackColor = true;
			// 
			// mMusicCheckBox
			// 
			resources.ApplyResources(this.mMusicCheckBox, "mMusicCheckBox");
			this.mMusicCheckBox.Name = "mMusicCheckBox";
			this.mMusicCheckBox.UseVisualStyleBackColor = true;
			// 
			// mShowAtStartUpCheckBox
			// 
			this.mShowAtStartUpCheckBox.Checked = true;
			this.mShowAtStartUpCheckBox.CheckState = System.Windows.Forms.CheckState.Checked;
			resources.ApplyResources(this.mShowAtStartUpCheckBox, "mShowAtStartUpCheckBox");
			this.mShowAtStartUpCheckBox.Name = "mShowAtStartUpCheckBox";
			this.mShowAtStartUpCheckBox.UseVisualStyleBackColor = true;
			// 
			// mBoldLabel
			// 
			this.mBoldLabel.BackColor = System.Drawing.Color.Transparent;
			resources.ApplyResources(this.mBoldLabel, "mBoldLabel");
			this.mBoldLabel.Name = "mBoldLabel";
			// 
			// mDescLabel
			// 
			resources.ApplyResources(this.mDescLabel, "mDescLabel");
			this.mDescLabel.Name = "mDescLabel";
			// 
			// mBackupOnlineBtn
			// 
			resources.ApplyResources(this.mBackupOnlineBtn, "mBackupOnlineBtn");
			this.mBackupOnlineBtn.Cursor = System.Windows.Forms.Cursors.Hand;
			this.mBackupOnlineBtn.Name = "mBackupOnlineBtn";
			this.mBackupOnlineBtn.ShieldIcon = false;
			this.mBackupOnlineBtn.TabStop = true;
			this.mBackupOnlineBtn.Click += new System.EventHandler(this.mBackupOnlineBtn_Click);
			// 
			// OnlineBackupToastMsg
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackColor = System.Drawing.Color.White;
			this.Controls.Add(this.mBackupOnlineBtn);
			this.Controls.Add(this.mDescLabel);
			this.Controls.Add(this.mBoldLabel);
			this.Controls.Add(this.mShowAtStartUpCheckBox);
			this.Controls.Add(this.mMusicCheckBox);
			this.Controls.Add(this.mFinancialFilesCheckBox);
			this.Controls.Add(this.mPhotosCheckBox);
			this.Controls.Add(this.PicBox);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "OnlineBackupToastMsg";
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
			this.TopMost = true;
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.OnlineBackupToastMsg_FormClosing);
			((System.ComponentModel.ISupportInitialize)(this.PicBox)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion

	}
}
