/*
 * Provides one wizard page where the user composes an invitation: a recipient list, a subject, a
 * message and a send-me-a-copy option. All pages share state through a Hashtable held in the
 * wizard frame's Tag. Load reads that state, and PageEnter restores the subject from it.
 * OnPageLeave writes the fields back, and GoNextPage checks the message length before moving on.
 * Addresses come in from several dialogs and are placed at the top of the list. Baselines captured
 * at the end of Load let IsModified compare the current recipients and fields against what the
 * page started with.
 */
using Microsoft.Win32;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.IO;
using System.Resources;
using System.Security;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Galvilix.BMU;
using Galvilix.BMU.Configuration;
using Galvilix.EvriMex;
using Galvilix.EvriMex.DataAccess;
using Galvilix.EvriMex.Providers;
using XMLSettings;
using Galvilix.Utility;
using Microsoft.Windows.Forms.Navigation;

namespace Galvilix.BMU.Configuration
{	
	public class InvitationList : Microsoft.Windows.Forms.Navigation.Page
	{
		private System.ComponentModel.IContainer components;
		private DevComponents.DotNetBar.PanelEx panelEx2;
		private DevComponents.DotNetBar.PanelEx panelEx1;
		private DevComponents.DotNetBar.ButtonX mButtonX;
		private bool mIsCharOrDigit;
		private System.Windows.Forms.PictureBox pictureBox1;
		private System.Windows.Forms.Label mToLabel;
		private System.Windows.Forms.CheckBox mSendMeCopy;
		private System.Windows.Forms.Label label6;
		private System.Windows.Forms.LinkLabel mHelpLinkLabel;
		private System.Windows.Forms.Label mMessageLabel;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.TextBox mSubjectTextBook;
		private System.Windows.Forms.TextBox mMessageTextBook;
		private System.Windows.Forms.Label mMaxCharacterLabel;
		/// <summary>
		/// Taken from the shared options under "AutoShareTask" when that key is present; otherwise
		/// it stays null.
		/// </summary>
		private AutoShareTask mTask;
		/// <summary>
		/// This field and the subject, message and send-copy fields after it are baselines set at
		/// the end of InvitationList_Load. IsModified compares the current values against them.
		/// </summary>
		private string emailListOrg = null;
		private string subjectOrg = null;
		private string messageOrg = null;
		private System.Windows.Forms.Label label2;
		private bool sendMeCopyOrg = false;
		private System.Windows.Forms.ComboBox mModEmailsComboBox;
		private System.Windows.Forms.ListView mEmailListView;
		private System.Windows.Forms.ColumnHeader emaiHeader;
		private System.Windows.Forms.Label label3;
		private DevComponents.DotNetBar.ButtonX mAddEmailButtonX;
		private DevComponents.DotNetBar.ButtonItem mEnterEmailAddressButtonX;
		private DevComponents.DotNetBar.ButtonItem mImportOutlookButtonX;
		private DevComponents.DotNetBar.ButtonItem mImportWebmailButtonX;
		private DevComponents.DotNetBar.ButtonItem mRemoveEmailButtonX;
		private System.Windows.Forms.ImageList mUserImageList;
		private System.Windows.Forms.CheckBox mDonotNotify;
		public System.Windows.Forms.Button mRemoveButton;
		private DevComponents.DotNetBar.ExpandablePanel mSubjectExpandablePanel;
		private DevComponents.DotNetBar.ExpandablePanel mPreviousInvitation;
		private System.Windows.Forms.ListView listView1;
		private System.Windows.Forms.ColumnHeader columnHeader1;
		private DevComponents.DotNetBar.ButtonItem mImportEmailFromSC;
		/// <summary>
		/// Reads the FormStrings resources of this assembly; DoBranding takes the sync panel image
		/// from it.
		/// </summary>
		ResourceManager resourcesFormStrings = new ResourceManager("Galvilix.BMU.FormStrings",System.Reflection.Assembly.GetExecutingAssembly());
		private string shareName = string.Empty;
		/// <summary>
		/// Comma-joined keys of members removed through mRemoveButton_Click, exposed by
		/// RemoveMemberList; only AddToRemoveMemberList changes it.
		/// </summary>
		private string mRemoveMemberList = string.Empty;
		/// <summary>
		/// Filled from "InviteEmailList" in the ModifyMembership path of Load and null otherwise.
		/// RemoveEMailAddresses refuses to remove any address found here, ignoring case.
		/// </summary>
		private string[] mExistingEmailList = null;
		/// <summary>
		/// Scroll bar width plus a 2-pixel gap. With a 17-pixel scroll bar, the add button moves 19
		/// pixels left.
		/// </summary>
		private int mScbWidth = SystemInformation.VerticalScrollBarWidth + 2;
		/// <summary>
		/// Last client width seen for mEmailListView; mEmailListView_ClientSizeChanged compares
		/// against it to tell when the vertical scroll bar appears or goes away.
		/// </summary>
		private int mLvClientSize = 0;

		public InvitationList()
		{
			// Set before InitializeComponent so ApplyResources loads strings and layout for the
			// configured UI culture.
			Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo(System.Configuration.ConfigurationManager.AppSettings["CurrentUICulture"]);
			InitializeComponent();			
			// Taken after InitializeComponent so the first ClientSizeChanged compares against the
			// laid-out width, not zero.
			mLvClientSize = mEmailListView.ClientSize.Width;
			// Branding runs after InitializeComponent because it sets the background and image of
			// panels that only exist once the designer code has run.
			DoBranding();

			// The title starts empty; InvitationList_Load later sets the text shown for this page.
			this.mTitle = string.Empty;
		}
		
		/// <summary>
		/// Disposing components releases the ImageList created with it in InitializeComponent; the
		/// base call then disposes the page and its child controls.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (this.components != null))
			{
				this.components.Dispose();
			}
			base.Dispose(disposing);
		}        

		/// <summary>
		/// Builds the control tree and wires every event handler. Text and layout come from the
		/// culture-specific resources through ApplyResources, so the culture set in the constructor
		/// decides which are used. Image 0 of mUserImageList is the plain user icon, used for
		/// existing members and earlier invitees, and image 1 is the user-add icon used for
		/// addresses added in this session. The drop-down list gets its items from resources, and
		/// its SelectedIndexChanged handler maps each index to an action.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(InvitationList));
			this.panelEx2 = new DevComponents.DotNetBar.PanelEx();
			this.mPreviousInvitation = new DevComponents.DotNetBar.ExpandablePanel();
			this.listView1 = new System.Windows.Forms.ListView();
			this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
			this.mUserImageList = new System.Windows.Forms.ImageList(this.components);
			this.mSubjectExpandablePanel = new DevComponents.DotNetBar.ExpandablePanel();
			this.mMessageTextBook = new System.Windows.Forms.TextBox();
			this.mSubjectTextBook = new System.Windows.Forms.TextBox();
			this.mMaxCharacterLabel = new System.Windows.Forms.Label();
			this.mMessageLabel = new System.Windows.Forms.Label();
			this.label1 = new System.Windows.Forms.Label();
			this.mDonotNotify = new System.Windows.Forms.CheckBox();
			this.mRemoveButton = new System.Windows.Forms.Button();
			this.mAddEmailButtonX = new DevComponents.DotNetBar.ButtonX();
			this.mEnterEmailAddressButtonX = new DevComponents.DotNetBar.ButtonItem();
			this.mImportOutlookButtonX = new DevComponents.DotNetBar.ButtonItem();
			this.mImportWebmailButtonX = new DevComponents.DotNetBar.ButtonItem();
			this.mImportEmailFromSC = new DevComponents.DotNetBar.ButtonItem();
			this.mRemoveEmailButtonX = new DevComponents.DotNetBar.ButtonItem();
			this.label3 = new System.Windows.Forms.Label();
			this.mModEmailsComboBox = new System.Windows.Forms.ComboBox();
			this.mEmailListView = new System.Windows.Forms.ListView();
			this.emaiHeader = new System.Windows.Forms.ColumnHeader();
			this.label2 = new System.Windows.Forms.Label();
			this.mHelpLinkLabel = new System.Windows.Forms.LinkLabel();
			this.label6 = new System.Windows.Forms.Label();
			this.mSendMeCopy = new System.Windows.Forms.CheckBox();
			this.mToLabel = new System.Windows.Forms.Label();
			this.mButtonX = new DevComponents.DotNetBar.ButtonX();
			this.panelEx1 = new DevComponents.DotNetBar.PanelEx();
			this.pictureBox1 = new System.Windows.Forms.PictureBox();
			this.panelEx2.SuspendLayout();
			this.mPreviousInvitation.SuspendLayout();
			this.mSubjectExpandablePanel.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
			this.SuspendLayout();
			// 
			// panelEx2
			// 
			this.panelEx2.Controls.Add(this.mPreviousInvitation);
			this.panelEx2.Controls.Add(this.mSubjectExpandablePanel);
			this.panelEx2.Controls.Add(this.mDonotNotify);
			this.panelEx2.Controls.Add(this.mRemoveButton);
			this.panelEx2.Controls.Add(this.mAddEmailButtonX);
			this.panelEx2.Controls.Add(this.label3);
			this.panelEx2.Controls.Add(this.mModEmailsComboBox);
			this.panelEx2.Controls.Add(this.mEmailListView);
			this.panelEx2.Controls.Add(this.label2);
			this.panelEx2.Controls.Add(this.mHelpLinkLabel);
			this.panelEx2.Controls.Add(this.label6);
			this.panelEx2.Controls.Add(this.mSendMeCopy);
			this.panelEx2.Controls.Add(this.mToLabel);
			this.panelEx2.Controls.Add(this.mButtonX);
			resources.ApplyResources(this.panelEx2, "panelEx2");
			this.panelEx2.Name = "panelEx2";
			this.panelEx2.Style.BackColor1.Color = System.Drawing.Color.Gainsboro;
			this.panelEx2.Style.BackColor2.Color = System.Drawing.Color.Gainsboro;
			this.panelEx2.Style.CornerType = DevComponents.DotNetBar.eCornerType.Diagonal;
			// 
			// mPreviousInvitation
			// 
			this.mPreviousInvitation.ColorSchemeStyle = DevComponents.DotNetBar.eDotNetBarStyle.Office2007;
			this.mPreviousInvitation.Controls.Add(this.listView1);
			this.mPreviousInvitation.Expanded = false;
			this.mPreviousInvitation.ExpandedBounds = new System.Drawing.Rectangle(104, 174, 409, 141);
			resources.ApplyResources(this.mPreviousInvitation, "mPreviousInvitation");
			this.mPreviousInvitation.Name = "mPreviousInvitation";
			this.mPreviousInvitation.Style.Alignment = System.Drawing.StringAlignment.Center;
			this.mPreviousInvitation.Style.BackColor1.ColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.BarBackground;
			this.mPreviousInvitation.Style.BackColor2.ColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.BarBackground2;
			this.mPreviousInvitation.Style.BorderColor.ColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.BarDockedBorder;
			this.mPreviousInvitation.Style.ForeColor.ColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.ItemText;
			this.mPreviousInvitation.Style.GradientAngle = 90;
			this.mPreviousInvitation.TitleStyle.Alignment = System.Drawing.StringAlignment.Center;
			this.mPreviousInvitation.TitleStyle.BackColor1.ColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.PanelBackground;
			this.mPreviousInvitation.TitleStyle.BackColor2.ColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.PanelBackground2;
			this.mPreviousInvitation.TitleStyle.Border = DevComponents.DotNetBar.eBorderType.SingleLine;
			this.mPreviousInvitation.TitleStyle.BorderColor.ColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.PanelBorder;
			this.mPreviousInvitation.TitleStyle.ForeColor.ColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.PanelText;
			this.mPreviousInvitation.TitleStyle.GradientAngle = 90;
			// 
			// listView1
			// 
			this.listView1.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
				this.columnHeader1});
			this.listView1.FullRowSelect = true;
			this.listView1.GridLines = true;
			this.listView1.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
			resources.ApplyResources(this.listView1, "listView1");
			this.listView1.Name = "listView1";
			this.listView1.SmallImageList = this.mUserImageList;
			this.listView1.Sorting = System.Windows.Forms.SortOrder.Ascending;
			this.listView1.UseCompatibleStateImageBehavior = false;
			this.listView1.View = System.Windows.Forms.View.Details;
			// 
			// columnHeader1
			// 
			resources.ApplyResources(this.columnHeader1, "columnHeader1");
			// 
			// mUserImageList
			// 
			this.mUserImageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("mUserImageList.ImageStream")));
			this.mUserImageList.TransparentColor = System.Drawing.Color.Transparent;
			this.mUserImageList.Images.SetKeyName(0, "user.png");
			this.mUserImageList.Images.SetKeyName(1, "user_add.png");
			// 
			// mSubjectExpandablePanel
			// 
			this.mSubjectExpandablePanel.ColorSchemeStyle = DevComponents.DotNetBar.eDotNetBarStyle.Office2007;
			this.mSubjectExpandablePanel.Controls.Add(this.mMessageTextBook);
			this.mSubjectExpandablePanel.Controls.Add(this.mSubjectTextBook);
			this.mSubjectExpandablePanel.Controls.Add(this.mMaxCharacterLabel);
			this.mSubjectExpandablePanel.Controls.Add(this.mMessageLabel);
			this.mSubjectExpandablePanel.Controls.Add(this.label1);
			this.mSubjectExpandablePanel.Expanded = false;
			this.mSubjectExpandablePanel.ExpandedBounds = new System.Drawing.Rectangle(104, 153, 409, 163);
			resources.ApplyResources(this.mSubjectExpandablePanel, "mSubjectExpandablePanel");
			this.mSubjectExpandablePanel.Name = "mSubjectExpandablePanel";
			this.mSubjectExpandablePanel.Style.Alignment = System.Drawing.StringAlignment.Center;
			this.mSubjectExpandablePanel.Style.BackColor1.Color = System.Drawing.Color.White;
			this.mSubjectExpandablePanel.Style.BackColor2.Color = System.Drawing.Color.White;
			this.mSubjectExpandablePanel.Style.Border = DevComponents.DotNetBar.eBorderType.SingleLine;
			this.mSubjectExpandablePanel.Style.BorderColor.ColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.BarDockedBorder;
			this.mSubjectExpandablePanel.Style.ForeColor.ColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.ItemText;
			this.mSubjectExpandablePanel.Style.GradientAngle = 90;
			this.mSubjectExpandablePanel.StyleMouseDown.BackColor1.Color = System.Drawing.Color.White;
			this.mSubjectExpandablePanel.StyleMouseDown.BackColor2.Color = System.Drawing.Color.White;
			this.mSubjectExpandablePanel.StyleMouseDown.ForeColor.Color = System.Drawing.Color.Transparent;
			this.mSubjectExpandablePanel.StyleMouseOver.BackColor1.Color = System.Drawing.Color.White;
			this.mSubjectExpandablePanel.StyleMouseOver.BackColor2.Color = System.Drawing.Color.White;
			this.mSubjectExpandablePanel.StyleMouseOver.ForeColor.Color = System.Drawing.Color.Transparent;
			this.mSubjectExpandablePanel.TitleStyle.Alignment = System.Drawing.StringAlignment.Center;
			this.mSubjectExpandablePanel.TitleStyle.BackColor1.ColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.PanelBackground;
			this.mSubjectExpandablePanel.TitleStyle.BackColor2.ColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.PanelBackground2;
			this.mSubjectExpandablePanel.TitleStyle.Border = DevComponents.DotNetBar.eBorderType.SingleLine;
			this.mSubjectExpandablePanel.TitleStyle.BorderColor.ColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.PanelBorder;
			this.mSubjectExpandablePanel.TitleStyle.ForeColor.ColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.PanelText;
			this.mSubjectExpandablePanel.TitleStyle.GradientAngle = 90;
			this.mSubjectExpandablePanel.ExpandedChanging += new DevComponents.DotNetBar.ExpandChangeEventHandler(this.mSubjectExpandablePanel_ExpandedChanging);
			// 
			// mMessageTextBook
			// 
			this.mMessageTextBook.AcceptsReturn = true;
			resources.ApplyResources(this.mMessageTextBook, "mMessageTextBook");
			this.mMessageTextBook.Name = "mMessageTextBook";
			this.mMessageTextBook.TextChanged += new System.EventHandler(this.mMessageTextBook_TextChanged);
			// 
			// mSubjectTextBook
			// 
			resources.ApplyResources(this.mSubjectTextBook, "mSubjectTextBook");
			this.mSubjectTextBook.Name = "mSubjectTextBook";
			// 
			// mMaxCharacterLabel
			// 
			resources.ApplyResources(this.mMaxCharacterLabel, "mMaxCharacterLabel");
			this.mMaxCharacterLabel.Name = "mMaxCharacterLabel";
			// 
			// mMessageLabel
			// 
			resources.ApplyResources(this.mMessageLabel, "mMessageLabel");
			this.mMessageLabel.Name = "mMessageLabel";
			// 
			// label1
			// 
			resources.ApplyResources(this.label1, "label1");
			this.label1.Name = "label1";
			// 
			// mDonotNotify
			// 
			resources.ApplyResources(this.mDonotNotify, "mDonotNotify");
			this.mDonotNotify.Name = "mDonotNotify";
			this.mDonotNotify.UseVisualStyleBackColor = true;
			// 
			// mRemoveButton
			// 
			this.mRemoveButton.BackColor = System.Drawing.SystemColors.Control;
			this.mRemoveButton.Cursor = System.Windows.Forms.Cursors.Hand;
			resources.ApplyResources(this.mRemoveButton, "mRemoveButton");
			this.mRemoveButton.ForeColor = System.Drawing.Color.Black;
			this.mRemoveButton.Name = "mRemoveButton";
			this.mRemoveButton.UseVisualStyleBackColor = false;
			this.mRemoveButton.Click += new System.EventHandler(this.mRemoveButton_Click);
			// 
			// mAddEmailButtonX
			// 
			this.mAddEmailButtonX.AccessibleRole = System.Windows.Forms.AccessibleRole.PushButton;
			resources.ApplyResources(this.mAddEmailButtonX, "mAddEmailButtonX");
			this.mAddEmailButtonX.Name = "mAddEmailButtonX";
			this.mAddEmailButtonX.SubItems.AddRange(new DevComponents.DotNetBar.BaseItem[] {
				this.mEnterEmailAddressButtonX,
				this.mImportOutlookButtonX,
				this.mImportWebmailButtonX,
				this.mImportEmailFromSC,
				this.mRemoveEmailButtonX});
			this.mAddEmailButtonX.SubItemsExpandWidth = 20;
			this.mAddEmailButtonX.Click += new System.EventHandler(this.mAddEmailButtonX_Click);
			// 
			// mEnterEmailAddressButtonX
			// 
			this.mEnterEmailAddressButtonX.ImagePaddingHorizontal = 8;
			this.mEnterEmailAddressButtonX.Name = "mEnterEmailAddressButtonX";
			resources.ApplyResources(this.mEnterEmailAddressButtonX, "mEnterEmailAddressButtonX");
			this.mEnterEmailAddressButtonX.Click += new System.EventHandler(this.mEnterEmailAddressButtonX_Click);
			// 
			// mImportOutlookButtonX
			// 
			this.mImportOutlookButtonX.ImagePaddingHorizontal = 8;
			this.mImportOutlookButtonX.Name = "mImportOutlookButtonX";
			resources.ApplyResources(this.mImportOutlookButtonX, "mImportOutlookButtonX");
			this.mImportOutlookButtonX.Click += new System.EventHandler(this.mImportOutlookButtonX_Click);
			// 
			// mImportWebmailButtonX
			// 
			this.mImportWebmailButtonX.ImagePaddingHorizontal = 8;
			this.mImportWebmailButtonX.Name = "mImportWebmailButtonX";
			resources.ApplyResources(this.mImportWebmailButtonX, "mImportWebmailButtonX");
			this.mImportWebmailButtonX.Click += new System.EventHandler(this.mImportWebmailButtonX_Click);
			// 
			// mImportEmailFromSC
			// 
			this.mImportEmailFromSC.ImagePaddingHorizontal = 8;
			this.mImportEmailFromSC.Name = "mImportEmailFromSC";
			resources.ApplyResources(this.mImportEmailFromSC, "mImportEmailFromSC");
			this.mImportEmailFromSC.Click += new System.EventHandler(this.mImportEmailFromSC_Click);
			// 
			// mRemoveEmailButtonX
			// 
			this.mRemoveEmailButtonX.ImagePaddingHorizontal = 8;
			this.mRemoveEmailButtonX.Name = "mRemoveEmailButtonX";
			resources.ApplyResources(this.mRemoveEmailButtonX, "mRemoveEmailButtonX");
			this.mRemoveEmailButtonX.Click += new System.EventHandler(this.mRemoveEmailButtonX_Click);
			// 
			// label3
			// 
			resources.ApplyResources(this.label3, "label3");
			this.label3.Name = "label3";
			// 
			// mModEmailsComboBox
			// 
			this.mModEmailsComboBox.DisplayMember = "Add Email...";
			this.mModEmailsComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.mModEmailsComboBox.DropDownWidth = 150;
			this.mModEmailsComboBox.FormattingEnabled = true;
			this.mModEmailsComboBox.Items.AddRange(new object[] {
				resources.GetString("mModEmailsComboBox.Items"),
				resources.GetString("mModEmailsComboBox.Items1"),
				resources.GetString("mModEmailsComboBox.Items2"),
				resources.GetString("mModEmailsComboBox.Items3")});
			resources.ApplyResources(this.mModEmailsComboBox, "mModEmailsComboBox");
			this.mModEmailsComboBox.Name = "mModEmailsComboBox";
			this.mModEmailsComboBox.SelectedIndexChanged += new System.EventHandler(this.mModEmailsComboBox_SelectedIndexChanged);
			// 
			// mEmailListView
			// 
			this.mEmailListView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
				this.emaiHeader});
			this.mEmailListView.FullRowSelect = true;
			this.mEmailListView.GridLines = true;
			this.mEmailListView.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
			resources.ApplyResources(this.mEmailListView, "mEmailListView");
			this.mEmailListView.Name = "mEmailListView";
			this.mEmailListView.SmallImageList = this.mUserImageList;
			this.mEmailListView.Sorting = System.Windows.Forms.SortOrder.Ascending;
			this.mEmailListView.UseCompatibleStateImageBehavior = false;
			this.mEmailListView.View = System.Windows.Forms.View.Details;
			this.mEmailListView.ClientSizeChanged += new System.EventHandler(this.mEmailListView_ClientSizeChanged);
			this.mEmailListView.Resize += new System.EventHandler(this.mEmailListView_Resize);
			this.mEmailListView.ItemSelectionChanged += new System.Windows.Forms.ListViewItemSelectionChangedEventHandler(this.mEmailListView_ItemSelectionChanged);
			// 
			// emaiHeader
			// 
			resources.ApplyResources(this.emaiHeader, "emaiHeader");
			// 
			// label2
			// 
			resources.ApplyResources(this.label2, "label2");
			this.label2.Name = "label2";
			// 
			// mHelpLinkLabel
			// 
			resources.ApplyResources(this.mHelpLinkLabel, "mHelpLinkLabel");
			this.mHelpLinkLabel.Name = "mHelpLinkLabel";
			this.mHelpLinkLabel.TabStop = true;
			// 
			// label6
			// 
			resources.ApplyResources(this.label6, "label6");
			this.label6.Name = "label6";
			// 
			// mSendMeCopy
			// 
			resources.ApplyResources(this.mSendMeCopy, "mSendMeCopy");
			this.mSendMeCopy.Name = "mSendMeCopy";
			this.mSendMeCopy.UseVisualStyleBackColor = true;
			// 
			// mToLabel
			// 
			resources.ApplyResources(this.mToLabel, "mToLabel");
			this.mToLabel.Name = "mToLabel";
			// 
			// mButtonX
			// 
			this.mButtonX.AccessibleRole = System.Windows.Forms.AccessibleRole.PushButton;
			resources.ApplyResources(this.mButtonX, "mButtonX");
			this.mButtonX.Name = "mButtonX";
			// 
			// panelEx1
			// 
			resources.ApplyResources(this.panelEx1, "panelEx1");
			this.panelEx1.Name = "panelEx1";
			this.panelEx1.Style.Alignment = System.Drawing.StringAlignment.Center;
			this.panelEx1.Style.BackColor1.Alpha = ((byte)(150));
			this.panelEx1.Style.BackColor1.Color = System.Drawing.Color.Transparent;
			this.panelEx1.Style.BackColor2.Alpha = ((byte)(150));
			this.panelEx1.Style.BackColor2.Color = System.Drawing.Color.Transparent;
			this.panelEx1.Style.BackgroundImage = FormStrings.Publish3;
			this.panelEx1.Style.BackgroundImagePosition = DevComponents.DotNetBar.eBackgroundImagePosition.Center;
			this.panelEx1.Style.BorderColor.ColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.PanelBorder;
			this.panelEx1.Style.ForeColor.ColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.PanelText;
			this.panelEx1.Style.GradientAngle = 90;
			// 
			// pictureBox1
			// 
			resources.ApplyResources(this.pictureBox1, "pictureBox1");
			this.pictureBox1.Name = "pictureBox1";
			this.pictureBox1.TabStop = false;
			// 
			// InvitationList
			// 
			this.BackColor = System.Drawing.Color.WhiteSmoke;
			this.Controls.Add(this.panelEx1);
			this.Controls.Add(this.panelEx2);
			resources.ApplyResources(this, "$this");
			this.Name = "InvitationList";
			this.ScrollBars = System.Windows.Forms.ScrollBars.None;
			this.Load += new System.EventHandler(this.InvitationList_Load);
			this.PageEnter += new Microsoft.Windows.Forms.Navigation.PageEventHandler(this.InvitationList_PageEnter);
			this.panelEx2.ResumeLayout(false);
			this.panelEx2.PerformLayout();
			this.mPreviousInvitation.ResumeLayout(false);
			this.mSubjectExpandablePanel.ResumeLayout(false);
			this.mSubjectExpandablePanel.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
			this.ResumeLayout(false);
		}

		/// <summary>
		/// Gives the page the shared window background, then sets the left panel image. The "Sync"
		/// product type uses the AutoSyncLeftPanel image from the FormStrings resources; any other
		/// type uses the default branding image.
		/// </summary>
		private void DoBranding() {
			Branding branding = Branding.Instance;

			branding.SetWindowBackground(this);
			
			if(ConfigManager.Instance.ProductType == "Sync")
			{
				Bitmap myBitmap = (Bitmap)resourcesFormStrings.GetObject("AutoSyncLeftPanel.Image");
				branding.SetPanelImage(panelEx1, Branding.ImageType.Flow_Panel, myBitmap);
			}
			else
			{
				branding.SetPanelImage(panelEx1);
			}
			
			string title = branding.GetName(Branding.NameType.Mac_new_window);
		}

		
		/// <summary>
		/// Populates form with default values from any place.
		/// </summary>
		private void InvitationList_Load(object sender, System.EventArgs e)
		{
			// The wizard frame's Tag is a Hashtable shared by all pages. "task" must be present,
			// because unboxing a null into RuleTask throws.
			Hashtable wizardOptions = (Hashtable) ((Microsoft.Windows.Forms.Navigation.WizardControl)this.Frame).Tag;			
			// "AutoShareTask" is optional; when it is absent, mTask keeps its previous value.
			if(wizardOptions.ContainsKey("AutoShareTask"))
			{
				mTask = (AutoShareTask) wizardOptions["AutoShareTask"];
			}
	
			EvriMex.Providers.RuleTask task = (EvriMex.Providers.RuleTask)wizardOptions["task"];
			// The title is reset on every Load, replacing the empty value set in the constructor.
			mTitle = "Invite Friends And Family To Your Sharing Circles™";
			// Remaining count is MaxLength minus the current length. With a MaxLength of 500 and
			// 120 characters typed, it shows "380 characters left".
			mMaxCharacterLabel.Text = mMessageTextBook.MaxLength - mMessageTextBook.Text.Length + " " + "characters left";

			// There are three paths. ModifyMembership on a form tagged "ModifyMembership" loads
			// current members from the server. Any other ModifyMembership case restores the
			// earlier invitation from the shared options. Any other task only builds a default
			// subject and message.
			if(task == RuleTask.ModifyMembership)
			{			
				// When the parent form is tagged "ModifyMembership", active members are fetched
				// from the server. A failed call or an invalid response is only logged, and the
				// list stays empty.
				if(ParentForm.Tag != null && ParentForm.Tag.Equals("ModifyMembership"))
				{
					try
					{
						string response = string.Empty;

						using (EvriMex.WebClientManager mgr = new EvriMex.WebClientManager())
						{
							// "provider_instance_name" must be in the options; if it is missing,
							// ToString on null throws and the catch below logs it. The member
							// state is passed as its integer value.
							response = mgr.DoGetMembers(wizardOptions["provider_instance_name"].ToString(), (int)Invitestates.ACTIVE);
						}
						
						ResponseParser parser = new ResponseParser(response);
						if(parser != null && parser.isValidStatus())
						{
							string[] members = parser.getMembers();
							// Image index 0 marks these entries as existing members, and
							// AddMembersToEmailList adds them in ascending order.
							AddMembersToEmailList(members, 0);
						}
						else
						{
							DBG.INFO("InvitationList::GetMembers() response: " + response);
						}
					}
					catch(Exception ex)
					{
						DBG.ERROR("InvitationList::GetMembers() Failed" + ex.ToString());
					}

					// With no members loaded there is nothing to remove, so the remove controls
					// are disabled.
					if(mEmailListView.Items.Count == 0)
					{
						mRemoveButton.Enabled = false;
						mDonotNotify.Enabled = false;
					}
				}
				else
				{


					// The rules are copied under "configured_rules" for use by later pages.
					ProcessingRules rules =(ProcessingRules)wizardOptions["rules"];
					wizardOptions["configured_rules"] = rules;
					// The previous-invitation panel is shown only on this path; it lists the
					// addresses invited earlier.
					mPreviousInvitation.Visible = true;

					if (wizardOptions.ContainsKey("InviteEmailList"))
					{
						mExistingEmailList = ((string)wizardOptions["InviteEmailList"]).Split(',');
						AddEmailsToEmailList(mExistingEmailList, 0);
						// Each non-blank address goes into the previous-invitation list once. That
						// list later becomes the e-mail baseline for ModifyMembership at the end
						// of Load.
						AddEmailsToPreviousInvitation(mExistingEmailList);
						foreach (ListViewItem item in mEmailListView.Items)
						{
							// Gray marks an entry as already invited.
							// GetCommaDelimitedEmailsWhileModify relies on this colour to skip it.
							item.ForeColor = System.Drawing.Color.Gray;
						}
					}

					// Values saved by OnPageLeave on an earlier visit replace the designer
					// defaults. The casts expect the types written there: string for the subject
					// and message, bool for the send-copy flag.
					if (wizardOptions.ContainsKey("InviteSubject"))
						mSubjectTextBook.Text = (string)wizardOptions["InviteSubject"];

					if (wizardOptions.ContainsKey("InviteMessage"))
						mMessageTextBook.Text = (string)wizardOptions["InviteMessage"];

					if (wizardOptions.ContainsKey("InviteSendACopy"))
						mSendMeCopy.Checked = (bool)wizardOptions["InviteSendACopy"];
				}
			}
			else
			{
				string subject = string.Empty;

				if(wizardOptions.ContainsKey("InviteSubject"))
				{
					subject = (string)wizardOptions["InviteSubject"];
				}else{
					// For example, with first name "Ann", last name "Lee" and no stored subject,
					// the stored result is "New Photos from Ann Lee". This branch writes only to
					// the shared options; InvitationList_PageEnter copies a non-empty stored
					// subject into the text box.
					subject = "New Photos from";
				}

				// The subject becomes "<subject> <first> <last>". If the first name is empty, two
				// spaces come before the last name. If neither name is set, the client e-mail is
				// used, and failing that the current text box subject.
				if ((!string.IsNullOrEmpty(Galvilix.Utility.ConfigManager.Instance.FirstName)) || 
					(!string.IsNullOrEmpty(Galvilix.Utility.ConfigManager.Instance.LastName)))

					wizardOptions["InviteSubject"] = string.Format(subject  + " {0} {1}", Galvilix.Utility.ConfigManager.Instance.FirstName, Galvilix.Utility.ConfigManager.Instance.LastName);
				else if (!string.IsNullOrEmpty(Galvilix.Utility.ConfigManager.Instance.ClientEmail))
					wizardOptions["InviteSubject"] = string.Format(subject  + " {0}", Galvilix.Utility.ConfigManager.Instance.ClientEmail);
				else
					wizardOptions["InviteSubject"] = this.mSubjectTextBook.Text;


				// A stored message wins; otherwise the text box keeps its designer text, trimmed.
				if(wizardOptions.ContainsKey("InviteMessage"))
				{
					this.mMessageTextBook.Text = (string)wizardOptions["InviteMessage"];
				}
				else
				{
					// Adding a space and then trimming leaves the designer text with surrounding
					// whitespace removed.
					this.mMessageTextBook.Text += " ";
					this.mMessageTextBook.Text = this.mMessageTextBook.Text.Trim();
				}
				
			}
			// These baselines are what IsModified compares against. In ModifyMembership the e-mail
			// baseline comes from the previous-invitation list, otherwise from the main list.
			if(task == RuleTask.ModifyMembership)
			{
				emailListOrg = GetCommaDelimitedEmailsFromPreviousInvitation();
			}
			else
			{
				emailListOrg = GetCommaDelimitedEmails();
			}

			subjectOrg = this.mSubjectTextBook.Text;
			messageOrg = this.mMessageTextBook.Text;
			sendMeCopyOrg= this.mSendMeCopy.Checked;
		}

		/// <summary>
		/// Restores the invitation subject.
		/// </summary>
		private void InvitationList_PageEnter(object sender, Microsoft.Windows.Forms.Navigation.PageEventArgs e)
		{
			// The step indicator is reset to 0 only when the page is hosted in a ConfigWizard;
			// other parent forms are left alone.
			if (this.ParentForm is ConfigWizard)
			{
				ConfigWizard frm = this.ParentForm as ConfigWizard;
				frm.SetStepNumber(0);
			}
			
			// The frame must be a WizardControl whose Tag is the shared Hashtable, or the casts
			// throw.
			Hashtable WizardData = (Hashtable)((Microsoft.Windows.Forms.Navigation.WizardControl)this.Frame).Tag;
			// A non-empty stored subject overwrites the text box. If the key is missing, the text
			// box subject is stored instead. If the key is present but empty, nothing changes.
			if (WizardData.Contains("InviteSubject"))
			{
				string subject = (string)WizardData["InviteSubject"];

				if (subject != null && subject != string.Empty)
				{
					mSubjectTextBook.Text = subject;
					return;
				}
			}
			else
			{
				WizardData["InviteSubject"] = mSubjectTextBook.Text;
			}
		}

		/// <summary>
		/// Every field is written back to the shared options so Load and PageEnter can restore it
		/// when the user returns to this page.
		/// </summary>
		public override void OnPageLeave(PageEventArgs e)
		{
			Hashtable wizardOptions = (Hashtable) ((Microsoft.Windows.Forms.Navigation.WizardControl)this.Frame).Tag;

			// EmailList joins every entry in the list, gray ones included, so the next Load sees
			// the full set of recipients.
			wizardOptions["InviteEmailList"] = this.EmailList;

			wizardOptions["InviteSubject"] = this.mSubjectTextBook.Text;
			wizardOptions["InviteMessage"] = this.mMessageTextBook.Text;
			wizardOptions["InviteSendACopy"] = this.mSendMeCopy.Checked;
		}


		public override bool GoNextPage()
		{
			// Returning false keeps the wizard on this page. The 500 limit is checked here
			// regardless of the text box MaxLength.
			if(this.mMessageTextBook.Text.Length > 500)
			{
				// The page shows a warning, and the message text is kept so the user can shorten
				// it.
				MessageBox.Show(this, "You have exceeded the 500 characters limit for message field.  Please try again.",
					"Characters Limit", MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return false;
			}

			Hashtable wizardOptions = (Hashtable) ((Microsoft.Windows.Forms.Navigation.WizardControl)this.Frame).Tag;
			XMLSettings.Settings prePool = null;

			// "preconfig" is only set when the file exists; otherwise any earlier value is left as
			// it was.
			if( System.IO.File.Exists(ConfigManager.Instance.PathToConfig("Preconfig.xml")) )
			{
				// The settings object is built with an empty first argument and the full path of
				// Preconfig.xml, and is stored for later pages under "preconfig".
				prePool = new Settings("", ConfigManager.Instance.PathToConfig("Preconfig.xml"));
				wizardOptions ["preconfig"] = prePool;
			}
			
			new SelectShareFiles();
			// The wizard is sent to the SelectShareFiles page by its type, and true is returned to
			// end this page's handling.
			Go(typeof(SelectShareFiles));
			return true;
		}

		/// <summary>
		/// Returns one entry per XML file found anywhere under the instance directory, with an
		/// empty string when a file has no "User Name". A missing directory gives an empty array.
		/// </summary>
		private string[] EnumExistingBackupSetNames()
		{
			// The ArrayList is converted with ToArray(typeof(string)) so callers get a typed
			// string[] even when it is empty.
			ArrayList list = new ArrayList ();
			string stateDir = ConfigManager.Instance.InstanceDir;
			
			if (!Directory.Exists(stateDir))
			{
				return (string[])list.ToArray(typeof(string));
			}

			// Subdirectories are searched too, so a file several levels down counts the same as
			// one at the top. Each file is opened through Settings and read from the "Instance"
			// section.
			string[] stateFiles = Directory.GetFiles(stateDir, "*.xml", SearchOption.AllDirectories);
			if (stateFiles.Length > 0)
			{
				Settings pool;
				string userName;
				foreach(string stateFile in stateFiles)
				{
					pool = new Settings(string.Empty, stateFile);
					userName = pool.GetSettingStr("Instance", "User Name", string.Empty);
					list.Add(userName);
				}			
			}
			
			return (string[])list.ToArray(typeof(string));
		}

		private void mChooseFromOutlook_Click(object sender, System.EventArgs e)
		{
		}
		/// <summary>
		/// Shows or hides the invitation fields (subject panel, previous-invitation panel, message,
		/// counter, send-copy and add button) together. The e-mail list, remove button and
		/// do-not-notify box are not touched.
		/// </summary>
		public void SetVisibleProperty(bool set)
		{
			mSubjectExpandablePanel.Visible = set;
			mPreviousInvitation.Visible = set;
			label1.Visible = set;
			label2.Visible = set;
			mMessageLabel.Visible = set;
			mMessageTextBook.Visible = set;
			mMaxCharacterLabel.Visible = set;
			mSendMeCopy.Visible = set;

			mAddEmailButtonX.Visible = set;

		}
		/// <summary>
		/// Hides the branding panel and moves the list panel to the top-left corner. When show is
		/// false, the invitation fields are hidden and the list grows to 230 pixels high.
		/// </summary>
		public void ShowOnlyShareList(int height, int width, bool show)
		{
			// The branding panel is always hidden and the list panel always shown, whatever the
			// value of show.
			this.panelEx1.Visible = false;
			this.panelEx2.Visible = true;
			this.label6.Visible = false;

			if (!show)
			{
				SetVisibleProperty(show);
				mEmailListView.Height = 230;
				mRemoveButton.Visible = true;
			}
			
			// Moving panelEx2 to the origin fills the space the hidden branding panel used to
			// take.
			panelEx2.Location = new Point(0,0);
		}
		/// <summary>
		/// An empty list of non-gray addresses always counts as unmodified.
		/// </summary>
		public bool IsModified()
		{
			// currentMembers holds only non-gray entries, the ones added in this session.
			// emailListOrg is the baseline captured at the end of Load.
			string currentMembers = GetCommaDelimitedEmailsWhileModify();
			bool arraySame = false;
			if(!string.IsNullOrEmpty(currentMembers) && !string.IsNullOrEmpty(emailListOrg))
			{
				if(currentMembers.Length == emailListOrg.Length)
				{
					arraySame = true;
				}
			}
			if(string.IsNullOrEmpty(currentMembers) || (!arraySame && (currentMembers == emailListOrg) && 
				(this.mSubjectTextBook.Text == subjectOrg) && (this.mMessageTextBook.Text == messageOrg) &&
				(this.mSendMeCopy.Checked == sendMeCopyOrg)))
			{
				return false;
			}
			else
			{
				return true;
				
			}
		}
		/// <summary>
		/// Uses the same formula as Load, so the counter stays in step with every edit, including
		/// text set from code.
		/// </summary>
		private void mMessageTextBook_TextChanged(object sender, System.EventArgs e)
		{
			this.mMaxCharacterLabel.Text = mMessageTextBook.MaxLength - mMessageTextBook.Text.Length + " " + "characters left";
		}

		
		/// <summary>
		/// Returns all entries in display order joined with commas, gray ones included; an empty
		/// list gives an empty string.
		/// </summary>
		public string EmailList
		{
			get
			{	
				string newEmails = string.Empty;
				string ret = GetCommaDelimitedEmails();

				return ret;
			}
		}
		/// <summary>
		/// The value builds up across removals and is not reset anywhere in this class.
		/// </summary>
		public string RemoveMemberList
		{
			get
			{
				return mRemoveMemberList;
			}
		}
		/// <summary>
		/// 1 when the do-not-notify box is checked, 0 otherwise.
		/// </summary>
		public int NotifyRemove
		{
			get
			{
				if(mDonotNotify.Checked == true)
				{
					return 1;
				}
				else
				{
					return 0;
				}
			}
		}
		public string Subject
		{
			get
			{
				return mSubjectTextBook.Text;
			}
		}

		public string Message
		{
			get
			{
				return mMessageTextBook.Text;
			}
		}
		public bool SendMeCopy
		{
			get
			{
				return mSendMeCopy.Checked;
			}
		}

		/// <summary>
		/// Each index maps to one action. The same actions are also reachable through the sub-items
		/// of the add button.
		/// </summary>
		private void mModEmailsComboBox_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			if(mModEmailsComboBox.SelectedIndex == 0)
			{
				DisplayAddEmailDialog();
			}
			else if(mModEmailsComboBox.SelectedIndex == 1)
			{
				DisplayOutlookDialog();
			}
			else if(mModEmailsComboBox.SelectedIndex == 2)
			{
				DisplayWebmailContactsDialog();
			}
			else if(mModEmailsComboBox.SelectedIndex == 3)
			{
				DisplayImportEmailFromSCDialog();
			}
			else if(mModEmailsComboBox.SelectedIndex == 4)
			{
				RemoveEMailAddresses();
			}
		}

		private void RemoveEMailAddresses()
		{
			string removemail = string.Empty;
			//remove emails that was previously invited from email list view
			foreach (ListViewItem item in mEmailListView.SelectedItems)
			{
				// Addresses in mExistingEmailList are kept in the list and collected for the
				// warning. All other selected entries are removed.
				if (!FindStringInArrayIgnoreCase(mExistingEmailList, item.Text))
					mEmailListView.Items.Remove(item);
				else
				{
					if(!removemail.Equals(string.Empty))
					{
						removemail = removemail + "\n";
					}
					removemail = removemail + item.Text;
				}
			}

			//display message if some emmail are not removed
			if (!removemail.Equals(string.Empty))
			{
				// The warning is informational only; the kept entries stay in the list and the
				// result is not acted on.
				DialogResult result = MessageBox.Show(this,
					string.Format("You already sent an invitation to these E-mail addresses and cannot be removed: \n{0}", removemail) ,
					"Unable to remove e-mail addresses",
					MessageBoxButtons.OK, MessageBoxIcon.Warning);

			}
		}

		/// <summary>
		/// Checks whether a string exists in an array of strings, case insensitive.
		/// </summary>
		/// <param name="haystack">The array to search in</param>
		/// <param name="needle">The string to search for</param>
		/// <returns>True, if haystack contains needle, case insensitive. Otherwise, false.</returns>
		private bool FindStringInArrayIgnoreCase(string[] haystack, string needle)
		{			
			if (haystack != null && haystack.Length>0)
			{			
				foreach (string v in haystack)
				{
					if (String.Compare(needle, v, true) == 0)
						return true;
				}
			}
			else
				return false;
			return false;
		}

		private void DisplayImportEmailFromSCDialog()
		{
			// Only an OK result adds addresses; they go in with image index 1, so they are
			// inserted at the top.
			ImportEmailFromSCDlg dlg = new ImportEmailFromSCDlg();

			DialogResult result = dlg.ShowDialog();
			if (result == DialogResult.OK)
			{
				AddEmailsToEmailList(dlg.GetCheckedEmails(), 1);
			}		

		}

		private void DisplayOutlookDialog()
		{
			// When the address-book check fails, a warning is shown and nothing is added.
			if (OLUtility.IsOutlookInstalled())
			{
				OutlookAddressBook OLDlg = new OutlookAddressBook();
				DialogResult result = OLDlg.ShowDialog();
				if (result == DialogResult.OK)
				{
					AddEmailsToEmailList(OLDlg.GetCheckedEmails(), 1);
				}
			}
			else
				if (MessageBox.Show(this, "Microsoft Outlook is not installed. Please try again.", "Microsoft Outlook", 
					MessageBoxButtons.OK, MessageBoxIcon.Warning) == DialogResult.OK)
					return;
		}
		private void DisplayAddEmailDialog()
		{
			AddEmailDlg EMailDlg = new AddEmailDlg();
			DialogResult result = EMailDlg.ShowDialog();
			if (result == DialogResult.OK)
			{
				// A comma-separated entry adds several addresses at once.
				string[] emails = EMailDlg.Email.Split(',');
				AddEmailsToEmailList(emails, 1);
			}
		}
		private void DisplayWebmailContactsDialog()
		{
			// The dialog is modal; contacts are read from its aEmails field after it closes.
			EmailLogin dlog = new EmailLogin();
			dlog.ShowDialog();

			// aEmails stays null when the dialog returns no contacts. The dialog result itself is
			// not checked.
			if (dlog.aEmails != null)
			{
				AddEmailsToEmailList(dlog.aEmails, 1);
				
            }
        }
		/// <summary>
		/// Only image index 0 adds entries. Any other index leaves the list unchanged, and a null
		/// or empty array is ignored.
		/// </summary>
		private void AddMembersToEmailList(string[] members, int imageIndex)
		{
			if (members!=null && members.Length > 0)
			{
				foreach (string member in members)
				{
					if (imageIndex == 0)
					{
						// With ascending sorting on, members appear in alphabetical order rather
						// than in the order they arrive. Only image index 0 (member) entries are
						// added.
						mEmailListView.Sorting = SortOrder.Ascending;
						// The key and the text are both the address. Unlike AddEmailsToEmailList,
						// nothing is removed first, so an address already present is added again.
						mEmailListView.Items.Add(member, member, imageIndex); //Add to the end of the list
					}
				}
			}
		}
		private void AddEmailsToPreviousInvitation(string[] emails)
		{
			try
			{
				// Controls[0] is listView1, the only control added to this panel. Any failure
				// while adding is swallowed.
				ListView lv = mPreviousInvitation.Controls[0] as ListView;
				foreach (string email in emails)
				{
					// Blank entries, such as those from a trailing comma, are skipped.
					if ((!email.Trim().Equals(string.Empty)))
					{
						// Removing an existing key before adding keeps each address in the list
						// only once.
						if (lv.Items.ContainsKey(email))
						lv.Items.RemoveByKey(email);

						lv.Sorting = SortOrder.Ascending;
						lv.Items.Add(email, email, 0); //Add to the end of the list
					}
				}
			}
			catch
			{
				
			}
		}
		/// <summary>
		/// A blank entry is skipped. A non-blank address is first removed if it is already present,
		/// then inserted at index 0 when imageIndex is not 0. For example, with the list [b] and
		/// input [a, b], a is inserted to give a, b; then b is removed and reinserted to give b, a.
		/// Later addresses in the array end up above earlier ones.
		/// </summary>
		private void AddEmailsToEmailList(string[] emails, int imageIndex)
		{	
			foreach (string email in emails)
			{
				if ((!email.Trim().Equals(string.Empty)))
				{	
					//remove old item if it already exists
					if (mEmailListView.Items.ContainsKey(email))
					mEmailListView.Items.RemoveByKey(email);

					if (imageIndex != 0)
					{
						// Sorting must be off before Insert(0), or an ascending sort would move
						// the new entry away from the top.
						mEmailListView.Sorting = SortOrder.None;
						mEmailListView.Items.Insert(0, email, email, imageIndex); //Insert at the begining of the list
					}
				}
			}
		}
		private string GetCommaDelimitedEmails()
		{
			String EmailAddress = string.Empty;

			ListView currentList = mEmailListView;
			foreach (ListViewItem item in currentList.Items)
			{
				if(!EmailAddress.Equals(string.Empty))
				{
					EmailAddress = EmailAddress + ",";
				}
				EmailAddress = EmailAddress + item.Text;
			}
			return EmailAddress;
		}
		private string GetCommaDelimitedEmailsFromPreviousInvitation()
		{
			String EmailAddress = string.Empty;

			// This relies on the same Controls[0] lookup as AddEmailsToPreviousInvitation; the
			// baseline for ModifyMembership comes from here.
			ListView currentList = mPreviousInvitation.Controls[0] as ListView;
			foreach (ListViewItem item in currentList.Items)
			{
				if(!EmailAddress.Equals(string.Empty))
				{
					EmailAddress = EmailAddress + ",";
				}
				EmailAddress = EmailAddress + item.Text;
			}
			return EmailAddress;
		}

		/// <summary>
		/// Builds a comma-joined list. Null or empty input is ignored, and duplicates are not
		/// filtered.
		/// </summary>
		public void AddToRemoveMemberList(string memberEmail)
		{
			if(!string.IsNullOrEmpty(memberEmail))
			{
				if(string.IsNullOrEmpty(mRemoveMemberList))
				{
					mRemoveMemberList = memberEmail;
				}
				else
				{
					mRemoveMemberList = mRemoveMemberList + "," + memberEmail;
				}
			}
		}

		/// <summary>
		/// IsModified uses this method to tell whether the user added any new recipients.
		/// </summary>
		public string GetCommaDelimitedEmailsWhileModify()
		{
			String EmailAddress = string.Empty;

			ListView currentList = mEmailListView;
			foreach (ListViewItem item in currentList.Items)
			{	
				// Gray entries are addresses invited earlier, so they are left out. Only addresses
				// added in this session are joined.
				if(item.ForeColor != Color.Gray)
				{
					if(!EmailAddress.Equals(string.Empty))
					{
						EmailAddress = EmailAddress + ",";
					}
					EmailAddress = EmailAddress + item.Text;
				}
			}
			return EmailAddress;
		}

		private void mEnterEmailAddressButtonX_Click(object sender, System.EventArgs e)
		{
			DisplayAddEmailDialog();
		}

		private void mImportOutlookButtonX_Click(object sender, System.EventArgs e)
		{
			DisplayOutlookDialog();
		}

		private void mImportWebmailButtonX_Click(object sender, System.EventArgs e)
		{
			DisplayWebmailContactsDialog();
		}

		private void mRemoveEmailButtonX_Click(object sender, System.EventArgs e)
		{
			RemoveEMailAddresses();
		}

		private void mAddEmailButtonX_Click(object sender, System.EventArgs e)
		{
			DisplayAddEmailDialog();
		}

		private void mRemoveButton_Click(object sender, System.EventArgs e)
		{
			string removemember = string.Empty;
			// Nothing is removed unless the user confirms with OK; Cancel leaves both the list and
			// mRemoveMemberList unchanged.
			DialogResult result = MessageBox.Show("Are you sure you want to remove the member(s)?", "Confirm",
				MessageBoxButtons.OKCancel, MessageBoxIcon.Question);
			if(result == DialogResult.OK)
			{			
				foreach (ListViewItem item in mEmailListView.SelectedItems)
				{

					// Name holds the key, which is the address given when the item was added.
					AddToRemoveMemberList(item.Name);
					mEmailListView.Items.Remove(item);
				}
			}
		}

		private void mEmailListView_ItemSelectionChanged(object sender, System.Windows.Forms.ListViewItemSelectionChangedEventArgs e)
		{
			// The remove button is enabled only while at least one entry is selected.
			if(mEmailListView.SelectedItems.Count > 0)
			{
				mRemoveButton.Enabled = true;
			}
			else
			{
				mRemoveButton.Enabled = false;
			}
		}

		private void mSubjectExpandablePanel_ExpandedChanging(object sender, DevComponents.DotNetBar.ExpandedChangeEventArgs e)
		{
			try
			{
				Hashtable wizardOptions = (Hashtable) ((Microsoft.Windows.Forms.Navigation.WizardControl)this.Frame).Tag;
				// A missing "task" entry throws on unboxing; the catch below turns that into no
				// change.
				EvriMex.Providers.RuleTask task = (EvriMex.Providers.RuleTask)wizardOptions["task"];

				// Both expandable panels share the same area. In ModifyMembership the
				// previous-invitation panel is hidden while the subject panel is open and shown
				// again when it closes. Any exception, such as a missing "task" entry, is
				// swallowed.
				if(task == RuleTask.ModifyMembership)
				{
					if (e != null && e.NewExpandedValue)
						mPreviousInvitation.Hide();
					if (e != null && !e.NewExpandedValue)
						mPreviousInvitation.Show();
				}
			}
			catch
			{
			}
		}

		private void mImportEmailFromSC_Click(object sender, System.EventArgs e)
		{
			DisplayImportEmailFromSCDialog();
		}

		private void mEmailListView_Resize(object sender, System.EventArgs e)
		{
		}

		/// <summary>
		/// The list's client width shrinks when its vertical scroll bar appears and grows back when
		/// it goes away. The add button is shifted so it stays clear of the bar, and the new width
		/// is stored so only real changes move it.
		/// </summary>
		private void mEmailListView_ClientSizeChanged(object sender, System.EventArgs e)
		{
			if(mLvClientSize != mEmailListView.ClientSize.Width)
			{
				if(mLvClientSize > mEmailListView.ClientSize.Width)
				{
					// For example, with the list's Right at 500 and a button Width of 80, Left
					// becomes 401 when the scroll bar is showing and 420 when it is not.
					mAddEmailButtonX.Left = mEmailListView.Right - mAddEmailButtonX.Width - mScbWidth;
				}
				else
				{
					mAddEmailButtonX.Left = mEmailListView.Right - mAddEmailButtonX.Width;
				}

				// Storing the new width means repeated events at the same width leave the button
				// where it is.
				mLvClientSize = mEmailListView.ClientSize.Width;
			}
		}
	}
}
