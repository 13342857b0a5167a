/*
 * Builds a dialog whose tabs are assembled at runtime from one provider instance's Settings, to
 * edit how that instance is shared. The constructor reads the AutoShareTask setting. On SUBSCRIBE
 * it derives an rss share id into the rule hashtable, loads the provider's config panel and builds
 * the download, share and circle tabs. On PUBLISH it builds either an invitations-only tab
 * (selectedTab -1) or the items, circle and members tabs. Every hosted page gets the same rule
 * hashtable as its Frame's Tag, and after the dialog closes the caller reads selectedTabIndex and
 * the exposed page objects.
 */
using System;
using System.Drawing;
using System.Drawing.Text;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.Resources;

using Galvilix.EvriMex.Providers;


using Microsoft.Win32;
using Microsoft.Windows.Forms.Navigation;

using Galvilix.Utility;
using XMLSettings;

using DevComponents.DotNetBar;
using Galvilix.EvriMex;
using Galvilix.EvriMex.DataAccess;

namespace Galvilix.BMU.Configuration
{
	public class EditSharePlan : Office2007Form
	{
		/// <summary>
		/// Set from the tab control only when Done is clicked; Cancel or any other close leaves it
		/// at 0.
		/// </summary>
		public int selectedTabIndex = 0;

		/// <summary>
		/// Compared case-sensitively against "SUBSCRIBE" and "PUBLISH"; any other value builds no
		/// tabs at all.
		/// </summary>
		string mTask;

		Settings mSettings;

		RegisteredProvider mRegisteredProvider;

		/// <summary>
		/// Assigned only on the SUBSCRIBE path and stays null otherwise.
		/// </summary>
		IProviderConfigPanel mConfigPanel;

		ProcessingRules mRules;

		/// <summary>
		/// The same Hashtable object the caller passed in, so keys written here, such as
		/// AutoShareTask and ListShareNames, are visible to the caller afterwards.
		/// </summary>
		Hashtable mRuleConfig;

		string mProviderId;

		TabPage mFeedInformationTabPage;

		public InvitationList mInvitationList;

		Settings mRegisteredProviders;

		public EditSharePlan(int selectedTab, Settings providerSettings, ProcessingRules rules, Hashtable ruleConfig)
		{
			InitializeComponent();

			mRules = rules;

			mSettings = providerSettings;

			mTask = mSettings.GetSettingStr("ProviderSettings", "AutoShareTask", "PUBLISH");

			mProviderId = mSettings.GetSettingStr("ProviderSettings", "InstanceID", Guid.Empty.ToString());

			mRuleConfig = ruleConfig;

			// new Guid throws FormatException if the stored ProviderTypeID is not a valid GUID
			// string; the default, Guid.Empty's string, parses.
			Guid providerTypeId = new Guid(mSettings.GetSettingStr("Instance", "ProviderTypeID", Guid.Empty.ToString()));

			mRegisteredProvider = RegisteredProvider.GetRegisteredProvider(providerTypeId);

			if (mTask.Equals("SUBSCRIBE"))
			{
				mRuleConfig["AutoShareTask"] = AutoShareTask.SUBSCRIBE;

				string shareName = mSettings.GetSettingStr("ProviderSettings", "ShareName", string.Empty);

				string shareOwner = mSettings.GetSettingStr("ProviderSettings", "ShareOwner", string.Empty);

				string rssShareId = string.Empty;

				// Owner and name take priority, e.g. ShareOwner "owner1" and ShareName "photos"
				// give "rss/owner1/photos".
				if (shareName != null && shareName != string.Empty && shareOwner != null && shareOwner != string.Empty)
				{
					rssShareId = string.Format("rss/{0}/{1}",shareOwner, shareName);
				}
				else
				{
					string shareId = mSettings.GetSettingStr("ProviderSettings", "ShareId", string.Empty);

					if (shareId.StartsWith("http://"))
					{
						shareId = shareId.Substring(7);
					}

					string[] parts = shareId.Split('/');

					if (parts.Length == 4)
					{
						rssShareId = string.Format("rss/{0}/{1}", parts[2], parts[3]);
					}
				}

				// Written through the parameter, which is the same object as mRuleConfig, so
				// ListShareNames always holds exactly one entry, possibly empty.
				ruleConfig["ListShareNames"] = new string[]{rssShareId};

				mRegisteredProvider.IsSubscription = true;

				// InitializeSubscriptionTabs calls Initialize on this panel, so the loaded panel
				// must implement IProviderConfigPanel; the as cast yields null otherwise.
				mConfigPanel = RegisteredProvider.LoadProviderConfigPanel(mRegisteredProvider) as IProviderConfigPanel;

				InitializeSubscriptionTabs(mRuleConfig);

				mDoneButton.Text = "OK";
			}
			else if (mTask.Equals("PUBLISH"))
			{
				InitializePublishTabs(selectedTab);
			}

			// On the PUBLISH path selectedTab has already chosen which tab set was built; here -1
			// simply shows the first tab.
			if (selectedTab == -1)
			{
				mEditTabControl.SelectedIndex = 0;
			}
			else
			{
				mEditTabControl.SelectedIndex = selectedTab;
			}
		}

		private void InitializeSubscriptionTabs(Hashtable ht)
		{
			// Convert.ToBoolean on a string accepts only "True" or "False" (any case) and throws
			// FormatException for other stored text.
			bool privateShare = Convert.ToBoolean(mSettings.GetSettingStr("ProviderSettings", "PrivateShare", false.ToString()));

			bool canPublish = Convert.ToBoolean(mSettings.GetSettingStr("ProviderSettings", "EnableCommunityAccess", false.ToString()));

			bool userCanUpload = false;

			// A missing CanUpload key counts as no upload permission.
			if (ht.Contains("CanUpload"))
			{
				userCanUpload = Convert.ToBoolean(ht["CanUpload"]);
			}

			mConfigPanel.Initialize(mSettings, false, ht);

			// The Share Settings tab needs both community access and upload permission; otherwise
			// only Download Settings precedes the circle tab, shifting its index from 2 to 1.
			if (canPublish && userCanUpload != false)
			{
				mFeedInformationTabPage = new TabPage("Download Settings");

				mFeedInformationTabPage.BackColor = Color.White;

				mFeedInformationTabPage.Controls.Add(mConfigPanel as UserControl);

				mEditTabControl.TabPages.Add(mFeedInformationTabPage);


				mPublishItemsTabPage = new TabPage("Share Settings");

				mPublishItemsFrame = new Microsoft.Windows.Forms.Navigation.Frame();

				// The frame matches the tab control's size; the circle options frame below is made
				// 20 pixels wider.
				mPublishItemsFrame.Height = mEditTabControl.Height;

				mPublishItemsFrame.Width = mEditTabControl.Width;

				mPublishItemsFrame.Tag = mRuleConfig;

				mSelectShareFiles = new SelectShareFiles();
			
				mSelectShareFiles.ShowSharingFilesListOnly(mPublishItemsFrame.Height, mPublishItemsFrame.Width);

				mPublishItemsFrame.HomePage = mSelectShareFiles;

				mPublishItemsFrame.GoHome();

				mPublishItemsTabPage.Controls.Add(mPublishItemsFrame);

				mEditTabControl.TabPages.Add(mPublishItemsTabPage);
			}
			else
			{
				mFeedInformationTabPage = new TabPage("Download Settings");

				mFeedInformationTabPage.BackColor = Color.White;

				mFeedInformationTabPage.Controls.Add(mConfigPanel as UserControl);

				mEditTabControl.TabPages.Add(mFeedInformationTabPage);
			}

			// Added in both branches, so it is always the last subscription tab.
			mPublishSharingCircleOptionsPage = new TabPage("Sharing Circle Information");
	
			mPublishSharingCircleOptionsPage.BackColor = Color.White;

			mPublishSharingCircleOptionsFrame = new Microsoft.Windows.Forms.Navigation.Frame();

			mPublishSharingCircleOptionsFrame.Height = mEditTabControl.Height;

			mPublishSharingCircleOptionsFrame.Width = mEditTabControl.Width + 20;

			mPublishSharingCircleOptionsFrame.Tag = mRuleConfig;			

			mSharingCircleOptions = new SharingCircleOptions();

			mSharingCircleOptions.SetShareType(privateShare);

			mSharingCircleOptions.SetSharePermission(canPublish);

			mPublishSharingCircleOptionsFrame.HomePage = mSharingCircleOptions;

			mPublishSharingCircleOptionsFrame.GoHome();

			mPublishSharingCircleOptionsPage.Controls.Add(mPublishSharingCircleOptionsFrame);

			mEditTabControl.TabPages.Add(mPublishSharingCircleOptionsPage);

			// The frame is disabled, so a subscriber sees the circle options but cannot change
			// them.
			mPublishSharingCircleOptionsFrame.Enabled = false;
		}

		private void InitializePublishTabs(int selectedTab)
		{
			// -1 means invitations-only mode: a single Invitations tab and a retitled form.
			if (selectedTab == - 1)
			{
				Text = "Invitations";

				// The Tag string lets the caller tell this mode apart from "ModifyMembership"
				// below.
				Tag = "ModifyInvition";

				mPublishInvitationTabPage = new TabPage("Invitations");

				mPublishInvitationFrame = new Microsoft.Windows.Forms.Navigation.Frame();

				mPublishInvitationFrame.Height = mEditTabControl.Height;

				mPublishInvitationFrame.Width = mEditTabControl.Width;
			
				mPublishInvitationFrame.Tag = mRuleConfig;

				mInvitationList = new InvitationList();

				mInvitationList.ShowOnlyShareList(mPublishInvitationFrame.Height, mPublishInvitationFrame.Width,true);

				mPublishInvitationFrame.HomePage = mInvitationList;

				mPublishInvitationFrame.GoHome();

				mPublishInvitationTabPage.Controls.Add(mPublishInvitationFrame);

				mEditTabControl.TabPages.Add(mPublishInvitationTabPage);
			}
			else
			{
				// Builds three tabs in fixed order, Share Items (0), Sharing Circle Information
				// (1), Members (2); selectedTab then picks the visible one and is also handed to
				// SelectShareFiles.
				Tag = "ModifyMembership";

				// If provider_instance_name is absent the Hashtable returns null and the title
				// ends in " - ".
				Text = Text + " - " + mRuleConfig["provider_instance_name"];

				mPublishItemsTabPage = new TabPage("Share Items");

				mPublishItemsFrame = new Microsoft.Windows.Forms.Navigation.Frame();

				mPublishItemsFrame.Height = mEditTabControl.Height;

				mPublishItemsFrame.Width = mEditTabControl.Width;

				mPublishItemsFrame.Tag = mRuleConfig;

				mSelectShareFiles = new SelectShareFiles();
													
				mSelectShareFiles.SetTabIndex(selectedTab);

				mSelectShareFiles.ShowSharingFilesListOnly(mPublishItemsFrame.Height, mPublishItemsFrame.Width);

				mPublishItemsFrame.HomePage = mSelectShareFiles;

				mPublishItemsFrame.GoHome();

				mPublishItemsTabPage.Controls.Add(mPublishItemsFrame);

				mEditTabControl.TabPages.Add(mPublishItemsTabPage);

				mPublishSharingCircleOptionsPage = new TabPage("Sharing Circle Information");
	
				mPublishSharingCircleOptionsPage.BackColor = Color.White;

				mPublishSharingCircleOptionsFrame = new Microsoft.Windows.Forms.Navigation.Frame();

				mPublishSharingCircleOptionsFrame.Height = mEditTabControl.Height;

				mPublishSharingCircleOptionsFrame.Width = mEditTabControl.Width + 20;

				mPublishSharingCircleOptionsFrame.Tag = mRuleConfig;			

				mSharingCircleOptions = new SharingCircleOptions();

				// Same parsing and FormatException rule as in InitializeSubscriptionTabs.
				bool privateShare = Convert.ToBoolean(mSettings.GetSettingStr("ProviderSettings", "PrivateShare", false.ToString()));

				bool canPublish = Convert.ToBoolean( mSettings.GetSettingStr("ProviderSettings", "EnableCommunityAccess",false.ToString()));

				mSharingCircleOptions.SetShareType(privateShare);

				mSharingCircleOptions.SetSharePermission(canPublish);

				mPublishSharingCircleOptionsFrame.HomePage = mSharingCircleOptions;

				mPublishSharingCircleOptionsFrame.GoHome();

				mPublishSharingCircleOptionsPage.Controls.Add(mPublishSharingCircleOptionsFrame);

				mEditTabControl.TabPages.Add(mPublishSharingCircleOptionsPage);

				mPublishInvitationTabPage = new TabPage("Members");

				mPublishInvitationFrame = new Microsoft.Windows.Forms.Navigation.Frame();

				mPublishInvitationFrame.Height = mEditTabControl.Height;

				mPublishInvitationFrame.Width = mEditTabControl.Width;
			
				mPublishInvitationFrame.Tag = mRuleConfig;

				mInvitationList = new InvitationList();

				// Passes false where the invitations-only mode passes true, the only difference
				// between the two invitation list setups.
				mInvitationList.ShowOnlyShareList(mPublishInvitationFrame.Height, mPublishInvitationFrame.Width, false);

				mPublishInvitationFrame.HomePage = mInvitationList;

				mPublishInvitationFrame.GoHome();

				mPublishInvitationTabPage.Controls.Add(mPublishInvitationFrame);

				mEditTabControl.TabPages.Add(mPublishInvitationTabPage);
			}

		}

		/// Clean up any resources being used.

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.

		private void InitializeComponent()
		{
			ComponentResourceManager resources = new ComponentResourceManager(typeof(EditSharePlan));
			this.mEditTabControl = new System.Windows.Forms.TabControl();
			this.mScanningForFiles = new System.Windows.Forms.Label();
			this.mButton2 = new System.Windows.Forms.Button();
			this.mPoweredByGartelixPic = new System.Windows.Forms.PictureBox();
			this.mHelpLinkLabel = new System.Windows.Forms.LinkLabel();
			this.mButton1 = new System.Windows.Forms.Button();
			this.mDoneButton = new System.Windows.Forms.Button();
			this.mButtonPanel = new System.Windows.Forms.Panel();
			this.cancelButton = new System.Windows.Forms.Button();
			this.label1 = new System.Windows.Forms.Label();
			((System.ComponentModel.ISupportInitialize)(this.mPoweredByGartelixPic)).BeginInit();
			this.mButtonPanel.SuspendLayout();
			this.SuspendLayout();
			// 
			// mEditTabControl
			// 
			resources.ApplyResources(this.mEditTabControl, "mEditTabControl");
			this.mEditTabControl.Name = "mEditTabControl";
			this.mEditTabControl.SelectedIndex = 0;
			this.mEditTabControl.TabStop = false;
			// 
			// mScanningForFiles
			// 
			resources.ApplyResources(this.mScanningForFiles, "mScanningForFiles");
			this.mScanningForFiles.Name = "mScanningForFiles";
			// 
			// mButton2
			// 
			this.mButton2.BackColor = System.Drawing.SystemColors.Control;
			this.mButton2.Cursor = System.Windows.Forms.Cursors.Hand;
			resources.ApplyResources(this.mButton2, "mButton2");
			this.mButton2.ForeColor = System.Drawing.Color.Black;
			this.mButton2.Name = "mButton2";
			this.mButton2.UseVisualStyleBackColor = false;
			// 
			// mPoweredByGartelixPic
			// 
			resources.ApplyResources(this.mPoweredByGartelixPic, "mPoweredByGartelixPic");
			this.mPoweredByGartelixPic.Name = "mPoweredByGartelixPic";
			this.mPoweredByGartelixPic.TabStop = false;
			// 
			// mHelpLinkLabel
			// 
			resources.ApplyResources(this.mHelpLinkLabel, "mHelpLinkLabel");
			this.mHelpLinkLabel.BackColor = System.Drawing.Color.Transparent;
			this.mHelpLinkLabel.Cursor = System.Windows.Forms.Cursors.Help;
			this.mHelpLinkLabel.Name = "mHelpLinkLabel";
			this.mHelpLinkLabel.TabStop = true;
			this.mHelpLinkLabel.UseCompatibleTextRendering = true;
			// 
			// mButton1
			// 
			this.mButton1.BackColor = System.Drawing.SystemColors.Control;
			this.mButton1.Cursor = System.Windows.Forms.Cursors.Hand;
			resources.ApplyResources(this.mButton1, "mButton1");
			this.mButton1.ForeColor = System.Drawing.Color.Black;
			this.mButton1.Name = "mButton1";
			this.mButton1.UseVisualStyleBackColor = false;
			// 
			// mDoneButton
			// 
			resources.ApplyResources(this.mDoneButton, "mDoneButton");
			this.mDoneButton.BackColor = System.Drawing.SystemColors.Control;
			this.mDoneButton.Cursor = System.Windows.Forms.Cursors.Hand;
			this.mDoneButton.ForeColor = System.Drawing.Color.Black;
			this.mDoneButton.Name = "mDoneButton";
			this.mDoneButton.UseVisualStyleBackColor = false;
			this.mDoneButton.Click += new System.EventHandler(this.mDoneButton_Click);
			// 
			// mButtonPanel
			// 
			this.mButtonPanel.BackColor = System.Drawing.Color.Transparent;
			this.mButtonPanel.Controls.Add(this.label1);
			this.mButtonPanel.Controls.Add(this.cancelButton);
			this.mButtonPanel.Controls.Add(this.mDoneButton);
			resources.ApplyResources(this.mButtonPanel, "mButtonPanel");
			this.mButtonPanel.Name = "mButtonPanel";
			// 
			// cancelButton
			// 
			this.cancelButton.BackColor = System.Drawing.SystemColors.Control;
			this.cancelButton.Cursor = System.Windows.Forms.Cursors.Hand;
			resources.ApplyResources(this.cancelButton, "cancelButton");
			this.cancelButton.ForeColor = System.Drawing.Color.Black;
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.UseVisualStyleBackColor = false;
			this.cancelButton.Click += new System.EventHandler(this.cancelButton_Click);
			// 
			// label1
			// 
			resources.ApplyResources(this.label1, "label1");
			this.label1.ForeColor = System.Drawing.Color.Red;
			this.label1.Name = "label1";
			// 
			// EditSharePlan
			// 
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
			this.BackColor = System.Drawing.Color.WhiteSmoke;
			resources.ApplyResources(this, "$this");
			this.Controls.Add(this.mButtonPanel);
			this.Controls.Add(this.mEditTabControl);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "EditSharePlan";
			((System.ComponentModel.ISupportInitialize)(this.mPoweredByGartelixPic)).EndInit();
			this.mButtonPanel.ResumeLayout(false);
			this.mButtonPanel.PerformLayout();
			this.ResumeLayout(false);

		}
		private System.Windows.Forms.TabControl mEditTabControl;
		private System.Windows.Forms.Label mScanningForFiles;
		public System.Windows.Forms.Button mButton2;
		private System.Windows.Forms.PictureBox mPoweredByGartelixPic;
		private System.Windows.Forms.LinkLabel mHelpLinkLabel;
		public System.Windows.Forms.Button mButton1;
		public System.Windows.Forms.Button mDoneButton;
		private System.Windows.Forms.Panel mButtonPanel;
		public System.Windows.Forms.Button cancelButton;
		private System.Windows.Forms.Label label1;
		private System.ComponentModel.IContainer components;

		/// <summary>
		/// Delegates to mConfigPanel, which only the SUBSCRIBE path assigns, so this needs a
		/// subscription dialog.
		/// </summary>
		public Settings SerializeSubscribeSettings()
		{
			return mConfigPanel.SerializeSettings();
		}

		private TabPage mPublishItemsTabPage;

		private TabPage mPublishInvitationTabPage;

		private TabPage mPublishSharingCircleOptionsPage;

		private Microsoft.Windows.Forms.Navigation.Frame mPublishInvitationFrame;

		private Microsoft.Windows.Forms.Navigation.Frame mPublishItemsFrame;

		private Microsoft.Windows.Forms.Navigation.Frame mPublishSharingCircleOptionsFrame;

		public SelectShareFiles mSelectShareFiles;

		public SharingCircleOptions mSharingCircleOptions;
		private void mDoneButton_Click(object sender, EventArgs e)
		{
			// Captured before Close so the caller can read the tab that was showing once the
			// dialog returns OK.
			this.selectedTabIndex = this.mEditTabControl.SelectedIndex; 

			this.DialogResult = DialogResult.OK;

			this.Close();
		}

		private void cancelButton_Click(object sender, EventArgs e)
		{
			// Leaves selectedTabIndex at its prior value.
			this.DialogResult = DialogResult.Cancel;

			this.Close();
		}

		/// <summary>
		/// Null on the SUBSCRIBE path, since only InitializePublishTabs creates the invitation
		/// list.
		/// </summary>
		public InvitationList GetInvitationList()
		{
			return this.mInvitationList;
		}
	
		/// <summary>
		/// Null in invitations-only mode and when the task is neither SUBSCRIBE nor PUBLISH;
		/// created on the other two paths.
		/// </summary>
		public  SharingCircleOptions GetSharingCircleOptions()
		{
			return this.mSharingCircleOptions;
		}
	}
}
