/*
 * Runs a wizard page where the user builds the list of folders, tags and star ratings to share,
 * kept as processing rules in a QuickPickListView. On page entry it reads the wizard's shared
 * Hashtable in Frame.Tag to load the provider's rules and instance id. It may also open the
 * share-folder dialog by itself, through a short-lived worker thread that posts back to the UI
 * thread. Dialog handlers gather folders into mFolderRules, or build tag and rating PathSpecs, and
 * add them to the list view, which tallies file counts. A one-second timer turns those tallies
 * into picture and video counts, and moving on hands the commit to the SelectProviderType2 page.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.Globalization;
using System.Security.Permissions;
using System.Reflection;
using System.Configuration;
using System.Text;
using System.Threading;
using Microsoft.Win32;
using Microsoft.Windows.Forms.Navigation;

using Galvilix.EvriMex;
using Galvilix.EvriMex.UI;
using Galvilix.EvriMex.DataAccess;
using Galvilix.EvriMex.Providers;
using Galvilix.Utility;
using Galvilix.Utility.IO;

namespace Galvilix.BMU.Configuration
{
	[PermissionSet(SecurityAction.LinkDemand, Name="FullTrust"),
	PermissionSet(SecurityAction.InheritanceDemand, Name="FullTrust")]
	public class SelectShareFiles : Microsoft.Windows.Forms.Navigation.Page
	{
		/// <summary>
		/// Worker started by DoVerifyInit; while it is non-null, further DoVerifyInit calls do
		/// nothing. It is cleared after the dialog runs, or aborted on Dispose.
		/// </summary>
		private System.Threading.Thread	mVerifyInitThread;
#region WinForm UI Items
		/// <summary>
		/// Set from outside through SetTabIndex; PageEnter opens the share dialog automatically
		/// only while this is 0.
		/// </summary>
		private int mTabIndex;
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Label label6;
#endregion
		/// <summary>
		/// Instance id of the provider being configured, resolved in PageEnter and pushed into
		/// mRuleListView.ProviderInstance.
		/// </summary>
		private System.Guid mProviderId = System.Guid.Empty;
		/// <summary>
		/// Scratch list of FolderRule objects filled by StartNewRule and CheckForSelectedNode. Each
		/// dialog handler then turns every entry into a PathSpec row in mRuleListView.
		/// </summary>
		ArrayList mFolderRules = new ArrayList();
		/// <summary>
		/// Supplies the localized title, description, count-label and warning format strings used
		/// throughout the page.
		/// </summary>
		private System.Resources.ResourceManager resourcesFormStrings = new System.Resources.ResourceManager("Galvilix.BMU.FormStrings", System.Reflection.Assembly.GetExecutingAssembly());
		private DevComponents.DotNetBar.PanelEx panelEx1;
		private DevComponents.DotNetBar.PanelEx panelEx2;
		/// <summary>
		/// Tally command taken from the shared Hashtable under "tally_command" when present;
		/// switched to collection tallying on page entry.
		/// </summary>
		private FSTally2Command mTallyCommand;
		private System.Windows.Forms.Button mEditOptions;
		private System.Windows.Forms.Label mVideosLabel;
		private System.Windows.Forms.Label mPicturesLabel;
		private System.Windows.Forms.Button mRemoveButton;
		private System.Windows.Forms.Button mAddLocalFolderButton;
		private string mCurrentTallyDir = string.Empty;
		private Galvilix.EvriMex.UI.QuickPickListView mRuleListView;
		private System.Windows.Forms.Button mResizeMediaButton;
		/// <summary>
		/// Designer sets this enabled with a 1000 ms interval, so counts refresh once a second from
		/// the moment the page is built.
		/// </summary>
		private System.Windows.Forms.Timer mUpdateTimer;

		public SelectShareFiles()
		{
			// Culture comes from the CurrentUICulture app setting and is set before
			// InitializeComponent, so the resources applied there load in that culture. The
			// CultureInfo constructor throws if the setting is missing.
			Thread.CurrentThread.CurrentUICulture = new CultureInfo(ConfigurationManager.AppSettings["CurrentUICulture"]);
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			// Runs after InitializeComponent because the designer code sets TallyForCollection to
			// false and CheckBoxes to true; these lines override both.
			mRuleListView.TallyForCollection = true;
			DoBranding();
			mRuleListView.CheckBoxes = false;
			this.IsLastPage = true;
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Guards against running the cleanup twice.
			if( !IsDisposed )
			{
				try
				{
					if( disposing )
					{
						if(components != null)
						{
							components.Dispose();
						}
					}
					// The worker is aborted whether or not disposing is true, so a pending
					// auto-open cannot fire on a disposed page.
					if (mVerifyInitThread != null)
					{
						mVerifyInitThread.Abort();
						mVerifyInitThread = null;
					}
				}
				finally
				{
					// Errors from the base Dispose are logged rather than rethrown.
					try
					{
						base.Dispose( disposing );
					}
					catch (Exception e)
					{
						DBG.ERROR(e.ToString());
					}
				}
			}
		}

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SelectShareFiles));
			this.label6 = new System.Windows.Forms.Label();
			this.panelEx2 = new DevComponents.DotNetBar.PanelEx();
			this.mResizeMediaButton = new System.Windows.Forms.Button();
			this.mRuleListView = new Galvilix.EvriMex.UI.QuickPickListView();
			this.mEditOptions = new System.Windows.Forms.Button();
			this.mVideosLabel = new System.Windows.Forms.Label();
			this.mPicturesLabel = new System.Windows.Forms.Label();
			this.mRemoveButton = new System.Windows.Forms.Button();
			this.mAddLocalFolderButton = new System.Windows.Forms.Button();
			this.panelEx1 = new DevComponents.DotNetBar.PanelEx();
			this.mUpdateTimer = new System.Windows.Forms.Timer(this.components);
			this.panelEx2.SuspendLayout();
			this.SuspendLayout();
			// 
			// label6
			// 
			resources.ApplyResources(this.label6, "label6");
			this.label6.Name = "label6";
			// 
			// panelEx2
			// 
			this.panelEx2.Controls.Add(this.mResizeMediaButton);
			this.panelEx2.Controls.Add(this.mRuleListView);
			this.panelEx2.Controls.Add(this.mEditOptions);
			this.panelEx2.Controls.Add(this.mVideosLabel);
			this.panelEx2.Controls.Add(this.mPicturesLabel);
			this.panelEx2.Controls.Add(this.label6);
			this.panelEx2.Controls.Add(this.mRemoveButton);
			this.panelEx2.Controls.Add(this.mAddLocalFolderButton);
			resources.ApplyResources(this.panelEx2, "panelEx2");
			this.panelEx2.Name = "panelEx2";
			// 
			// 
			// 
			this.panelEx2.Style.Alignment = System.Drawing.StringAlignment.Center;
			this.panelEx2.Style.BackColor1.Color = System.Drawing.Color.Gainsboro;
			this.panelEx2.Style.BackColor2.Color = System.Drawing.Color.Gainsboro;
			this.panelEx2.Style.BorderColor.ColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.PanelBorder;
			this.panelEx2.Style.CornerType = DevComponents.DotNetBar.eCornerType.Rounded;
			this.panelEx2.Style.ForeColor.ColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.PanelText;
			this.panelEx2.Style.GradientAngle = 90;
			// 
			// mResizeMediaButton
			// 
			this.mResizeMediaButton.BackColor = System.Drawing.SystemColors.Control;
			this.mResizeMediaButton.Cursor = System.Windows.Forms.Cursors.Hand;
			resources.ApplyResources(this.mResizeMediaButton, "mResizeMediaButton");
			this.mResizeMediaButton.ForeColor = System.Drawing.Color.Black;
			this.mResizeMediaButton.Name = "mResizeMediaButton";
			this.mResizeMediaButton.UseVisualStyleBackColor = false;
			this.mResizeMediaButton.Click += new System.EventHandler(this.mResizeMediaButton_Click);
			// 
			// mRuleListView
			// 
			this.mRuleListView.Action = Galvilix.EvriMex.UI.ProcessingRulesAction.Include;
			this.mRuleListView.AlternateBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(237)))), ((int)(((byte)(243)))), ((int)(((byte)(254)))));
			this.mRuleListView.BackupItemsColumnText = "Selected items to share";
			this.mRuleListView.BackupItemsColumnWidth = 270;
			this.mRuleListView.CheckBoxes = true;
			this.mRuleListView.FileCountColumnText = "Files";
			this.mRuleListView.FileCountColumnWidth = 110;
			resources.ApplyResources(this.mRuleListView, "mRuleListView");
			this.mRuleListView.ForeColor = System.Drawing.Color.Black;
			this.mRuleListView.FullRowSelect = true;
			this.mRuleListView.GridLines = true;
			this.mRuleListView.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
			this.mRuleListView.HideSelection = false;
			this.mRuleListView.MultiSelect = false;
			this.mRuleListView.Name = "mRuleListView";
			this.mRuleListView.ProviderInstance = new System.Guid("00000000-0000-0000-0000-000000000000");
			this.mRuleListView.ProviderName = null;
			this.mRuleListView.Scrollable = false;
			this.mRuleListView.Selection = Galvilix.EvriMex.UI.ProcessingRulesSelection.SelectedOnly;
			this.mRuleListView.Tally = null;
			this.mRuleListView.TallyForCollection = false;
			this.mRuleListView.TotalSizeColumnText = "Total Size";
			this.mRuleListView.TotalSizeColumnWidth = 107;
			this.mRuleListView.UseCompatibleStateImageBehavior = false;
			this.mRuleListView.UserAdded = Galvilix.EvriMex.UI.ProcessingRulesUserAdded.Yes;
			this.mRuleListView.View = System.Windows.Forms.View.Details;
			this.mRuleListView.ItemSelectionChanged += new System.Windows.Forms.ListViewItemSelectionChangedEventHandler(this.mRuleListView_ItemSelectionChanged);
			// 
			// mEditOptions
			// 
			this.mEditOptions.BackColor = System.Drawing.SystemColors.Control;
			resources.ApplyResources(this.mEditOptions, "mEditOptions");
			this.mEditOptions.ForeColor = System.Drawing.Color.Black;
			this.mEditOptions.Name = "mEditOptions";
			this.mEditOptions.UseVisualStyleBackColor = false;
			this.mEditOptions.Click += new System.EventHandler(this.mEditOptions_Click);
			// 
			// mVideosLabel
			// 
			resources.ApplyResources(this.mVideosLabel, "mVideosLabel");
			this.mVideosLabel.ForeColor = System.Drawing.SystemColors.ActiveCaption;
			this.mVideosLabel.Name = "mVideosLabel";
			// 
			// mPicturesLabel
			// 
			resources.ApplyResources(this.mPicturesLabel, "mPicturesLabel");
			this.mPicturesLabel.ForeColor = System.Drawing.SystemColors.ActiveCaption;
			this.mPicturesLabel.Name = "mPicturesLabel";
			// 
			// mRemoveButton
			// 
			this.mRemoveButton.BackColor = System.Drawing.SystemColors.Control;
			resources.ApplyResources(this.mRemoveButton, "mRemoveButton");
			this.mRemoveButton.ForeColor = System.Drawing.Color.Black;
			this.mRemoveButton.Name = "mRemoveButton";
			this.mRemoveButton.UseVisualStyleBackColor = false;
			this.mRemoveButton.Click += new System.EventHandler(this.mRemoveButton_Click);
			// 
			// mAddLocalFolderButton
			// 
			this.mAddLocalFolderButton.BackColor = System.Drawing.SystemColors.Control;
			this.mAddLocalFolderButton.Cursor = System.Windows.Forms.Cursors.Hand;
			resources.ApplyResources(this.mAddLocalFolderButton, "mAddLocalFolderButton");
			this.mAddLocalFolderButton.ForeColor = System.Drawing.Color.Black;
			this.mAddLocalFolderButton.Name = "mAddLocalFolderButton";
			this.mAddLocalFolderButton.UseVisualStyleBackColor = false;
			this.mAddLocalFolderButton.Click += new System.EventHandler(this.mAddLocalFolderButton_Click);
			// 
			// panelEx1
			// 
			this.panelEx1.CanvasColor = System.Drawing.Color.Transparent;
			resources.ApplyResources(this.panelEx1, "panelEx1");
			this.panelEx1.Name = "panelEx1";
			// 
			// 
			// 
			this.panelEx1.Style.Alignment = System.Drawing.StringAlignment.Center;
			this.panelEx1.Style.BackColor1.Alpha = ((byte)(200));
			this.panelEx1.Style.BackColor1.Color = System.Drawing.Color.Transparent;
			this.panelEx1.Style.BackColor2.Alpha = ((byte)(200));
			this.panelEx1.Style.BackColor2.Color = System.Drawing.Color.Transparent;
			this.panelEx1.Style.BackgroundImage = global::Galvilix.BMU.FormStrings.Publish1;
			this.panelEx1.Style.BackgroundImagePosition = DevComponents.DotNetBar.eBackgroundImagePosition.Right;
			this.panelEx1.Style.BorderColor.ColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.PanelBorder;
			this.panelEx1.Style.ForeColor.ColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.PanelText;
			this.panelEx1.Style.GradientAngle = 90;
			// 
			// mUpdateTimer
			// 
			this.mUpdateTimer.Enabled = true;
			this.mUpdateTimer.Interval = 1000;
			this.mUpdateTimer.Tick += new System.EventHandler(this.mUpdateTimer_Tick);
			// 
			// SelectShareFiles
			// 
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
			this.BackColor = System.Drawing.Color.WhiteSmoke;
			this.Controls.Add(this.panelEx1);
			this.Controls.Add(this.panelEx2);
			this.Name = "SelectShareFiles";
			this.ScrollBars = System.Windows.Forms.ScrollBars.None;
			resources.ApplyResources(this, "$this");
			this.Load += new System.EventHandler(this.SelectShareFiles_Load);
			this.PageEnter += new Microsoft.Windows.Forms.Navigation.PageEventHandler(this.SelectShareFiles_PageEnter);
			this.panelEx2.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Needs the designer controls to exist already, since it styles panelEx1 and three
		/// buttons. The provider name from Branding fills the {0} slot of both the title and the
		/// description format strings.
		/// </summary>
		private void DoBranding()
		{
			Galvilix.Utility.Branding branding = Galvilix.Utility.Branding.Instance;
			branding.SetWindowBackground(this);
			branding.SetPanelImage(this.panelEx1);
			string name = branding.GetName(Galvilix.Utility.Branding.NameType.ProviderName);
			mTitle = string.Format(resourcesFormStrings.GetString("SelectShareFilesTitle.Text"), name);
			mDescription = string.Format(resourcesFormStrings.GetString("WizardDesc.Text"), name);
			branding.SetButton(mAddLocalFolderButton);
			branding.SetButton(mRemoveButton);
			branding.SetButton(mEditOptions);
		}

		private void SelectShareFiles_PageEnter(object sender, Microsoft.Windows.Forms.Navigation.PageEventArgs e)
		{
			// Only a ConfigWizard parent gets its step counter reset to 0; any other host skips
			// that.
			if (this.ParentForm is ConfigWizard)
			{
				ConfigWizard mainWizard = this.ParentForm as ConfigWizard;
				mainWizard.SetStepNumber(0);
			}
			// Frame.Tag is the Hashtable shared by the wizard pages. This page reads
			// provider_name, task, rules, provider_instance_id, tally_command and AutoShareTask
			// from it, and writes back the per-provider rules and configured_rules.
			Hashtable myDataObject = (Hashtable)Frame.Tag;
			mRuleListView.SmallImageList = IconImageHelper.Instance.ImageIconRule();
			mRuleListView.ProviderName = (string)myDataObject["provider_name"];
			mRuleListView.Selection = ProcessingRulesSelection.Configured;

			// A task value outside the three cases leaves Rules and mProviderId untouched.
			switch ((Galvilix.EvriMex.Providers.RuleTask)myDataObject["task"])
			{
				case RuleTask.SelectRulesAppend:
				case RuleTask.SelectRulesSelectOnly:
					StringBuilder ruleKey = new StringBuilder();
					// Rules are cached per provider under "<name>_rules"; for provider_name "Foo"
					// the key is "Foo_rules".
					ruleKey.AppendFormat("{0}_rules", (string)myDataObject["provider_name"]);
					object ruleObject = myDataObject[ruleKey.ToString()];
					// On the first visit for this provider the key is seeded from the generic
					// "rules" entry. Later visits reuse whatever was stored.
					if (ruleObject == null)
					{
						// No existing rules for this provider type so add current set
						myDataObject[ruleKey.ToString()] = myDataObject["rules"];
					} 
					mRuleListView.Rules = (ProcessingRules)myDataObject[ruleKey.ToString()];
					myDataObject["configured_rules"] = (ProcessingRules)myDataObject[ruleKey.ToString()];
					// A null id or one that parses to Guid.Empty gets a fresh id from
					// ConfigLogic.AssignNewInstanceID. Any other string must be a valid GUID, or
					// the Guid constructor throws.
					if ( (((string) myDataObject["provider_instance_id"]) == null) || (new Guid((string) myDataObject["provider_instance_id"]) == Guid.Empty))
					{
						mProviderId = new Guid(ConfigLogic.AssignNewInstanceID(myDataObject));
					} 
					else 
					{
						mProviderId = new Guid((string)myDataObject["provider_instance_id"]);
					}
					mRuleListView.ProviderInstance = mProviderId;
					break;
				case RuleTask.ListAndConfigure:
					// Unlike the select tasks, this branch expects provider_instance_id to hold a
					// GUID string already; a null value makes the Guid constructor throw.
					mProviderId = new Guid((string)myDataObject["provider_instance_id"]);
					mRuleListView.ProviderInstance = mProviderId;
					ProcessingRules rules = (ProcessingRules)myDataObject["rules"];
					mRuleListView.Rules = rules;
					myDataObject["configured_rules"] = mRuleListView.Rules;
					mRuleListView.ProviderInstance = new Guid((string)myDataObject["provider_instance_id"]);
					break;
			}

			if ( myDataObject.ContainsKey("tally_command") )
			{
				FSTally2Command tallyCommand = (FSTally2Command)myDataObject["tally_command"];
				this.mTallyCommand = tallyCommand;
				this.mTallyCommand.TallyForCollection = true;
				this.mUpdateTimer.Enabled = true;
			}
			if ( myDataObject.ContainsKey("AutoShareTask") )
			{
				// The dialog opens by itself only when the task is not Sync, no rules are listed
				// yet and tab 0 is selected, so a page that already has rules is left alone.
				if ((AutoShareTask)myDataObject["AutoShareTask"] != AutoShareTask.Sync
					&& mRuleListView.Items.Count == 0
					&& mTabIndex == 0)
				{
					EnableNextButton();
					DoVerifyInit();
				}
			}

			// Starts counting files for whatever rules were just loaded; the timer then reads
			// these tallies.
			mRuleListView.StartTally();
		}

		/// <summary>
		/// Delegates the commit to the SelectProviderType2 page and returns its result. It returns
		/// false when that page cannot be found, so the wizard stays put.
		/// </summary>
		public override bool GoNextPage()
		{
			if (this.IsDisposed)
			{
				throw new ObjectDisposedException("Object Disposed");
			}
			bool nextPage = false;
			// When another page is the home page, only the direct children of Frame's first
			// control are searched by name for SelectProviderType2.
			if (Frame.HomePage.Name != "SelectProviderType2")
			{
				foreach (Control ctl in Frame.Controls[0].Controls)
				{
					if (ctl.Name == "SelectProviderType2")
					{
						nextPage = ((SelectProviderType2)(object)ctl).PerformCommitProcess();
						break;
					}
				}
			} 
			else 
			{
				nextPage = ((SelectProviderType2)(object)Frame.HomePage).PerformCommitProcess();
			}

			return nextPage;
		}

		private void SelectShareFiles_Load(object sender, System.EventArgs e)
		{
			// Remove and Edit stay disabled until a list item is selected.
			DisplayFolderOptionButtons(false);
		}

		/// <summary>
		/// A worker still waiting for its dialog is left to finish. DoInvokeShowShareFolderDlgOnly
		/// clears the field, so the next call after the dialog builds a fresh thread.
		/// </summary>
		public void DoVerifyInit()
		{
			if (mVerifyInitThread != null)
			{
				return;
			}
			mVerifyInitThread = new System.Threading.Thread(new System.Threading.ThreadStart(DoInitVerifySyncJobs));
			mVerifyInitThread.Name = "VerifyInitThread";
			mVerifyInitThread.Start();
		}

		/// <summary>
		/// Runs on the worker thread. The 500 ms pause lets the page finish showing, and
		/// BeginInvoke then runs the dialog on the UI thread, since controls can't be touched from
		/// this thread.
		/// </summary>
		private void DoInitVerifySyncJobs()
		{
			try
			{	
				Thread.Sleep(500);
				BeginInvoke(new MethodInvoker(this.DoInvokeShowShareFolderDlgOnly));
			}
			catch (System.Exception e)
			{
				// Exceptions are only logged, including the abort raised when Dispose stops the
				// thread during the sleep.
				DBG.VERBOSE("DoInitVerifySyncJobs: " + e.ToString());
			}
		}

		/// <summary>
		/// Runs on the UI thread and blocks there while the modal dialog is open. Afterwards the
		/// field is cleared so a later DoVerifyInit starts a new worker, and the Next button
		/// follows the resulting item count.
		/// </summary>
		private void DoInvokeShowShareFolderDlgOnly()
		{

			this.ShowShareFolderDlgOnly();

			if (mVerifyInitThread != null)
			{
				mVerifyInitThread.Abort();
				mVerifyInitThread = null;
			}
			EnableNextButton();
		}


		public void SetTabIndex(int selectedTab)
		{
			mTabIndex = selectedTab;
		}
	
		#region helper methods

		/// <summary>
		/// Walks a folder tree from the add-rule dialog. A node the user ticked becomes one rule,
		/// with unticked descendants recorded as exceptions; otherwise its children are searched.
		/// Only this node is counted in the result; counts from the recursive calls are not added.
		/// </summary>
		private int CheckForSelectedNode(AddBackupRuleDlg.FolderNode node)
		{
			if (node == null)
			{
				return 0;
			}
			int nodesFound = 0;
			string fullPath = node.FullPath;
			// Paths already in the list, or paths failing the read check, are not turned into
			// rules, and their subtrees are then searched instead.
			if (node.UserSelected 
				&& !AlreadySelected(mRuleListView, fullPath)
				&& HasReadPermission(fullPath))
			{
				nodesFound++;
				StartNewRule(node);
			}
			else if (node.Nodes != null)
			{
				foreach (AddBackupRuleDlg.FolderNode subNode in node.Nodes)
				{
					CheckForSelectedNode(subNode);
				}
			}
			return nodesFound;
		}

		/// <summary>
		/// Same walk for share-dialog nodes, but without the already-listed check, since
		/// StartNewRule for this node type does its own.
		/// </summary>
		private int CheckForSelectedNode(SelectFolderShareDlg.ShareFolderNode node)
		{
			if (node == null)
			{
				return 0;
			}

			int nodesFound = 0;

			string fullPath = node.ShareFolderPath;
			if (node.UserSelected
				&& HasReadPermission(fullPath))
			{
				nodesFound++;
				StartNewRule(node);
			}
			else if (node.Nodes != null)
			{
				// Children are cast to AddBackupRuleDlg.FolderNode, so the recursion goes into the
				// other overload.
				foreach (AddBackupRuleDlg.FolderNode subNode in node.Nodes)
				{
					CheckForSelectedNode(subNode);
				}
			}
			return nodesFound;
		}

		/// <summary>
		/// Adds a rule for the node's full path and then scans its subtree for user-unselected
		/// folders to record as exceptions.
		/// </summary>
		private void StartNewRule(AddBackupRuleDlg.FolderNode node)
		{
			FolderRule folderRule = new FolderRule();
			folderRule.Path = node.FullPath;
			mFolderRules.Add(folderRule);
			CheckForExceptions(folderRule, node.Nodes);
		}

		/// <summary>
		/// Matches on exact item text only, so "C:\Photos" and "C:\Photos\" count as different
		/// entries.
		/// </summary>
		private bool AlreadySelected(System.Windows.Forms.ListView list, string path)
		{
			foreach (ListViewItem listItem in list.Items)
			{
				if (listItem.Text == path)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Choosing the computer itself expands to one rule per local-disk drive. Drive rules skip
		/// the already-listed check.
		/// </summary>
		private void StartNewRule(SelectFolderShareDlg.ShareFolderNode node)
		{
			if (node.ShareFolderPath.Equals(System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyComputer)))
			{
				IEnumerable allDrives = null;
				allDrives = MDriveInfo.GetAllDrives();

				foreach (MDriveInfo mdi in allDrives)
				{
					if (mdi.DriveType == MDriveInfo.DeviceType.LocalDisk)
					{
						// A drive name such as "C:\" becomes "C:".
						string aPath = mdi.Name.TrimEnd(@"\".ToCharArray());
						FolderRule folderRuleDrive = new FolderRule();
						folderRuleDrive.Path = aPath;
						mFolderRules.Add(folderRuleDrive);
					}
				}

			}
			else if (!AlreadySelected(mRuleListView, node.ShareFolderPath))
			{
				FolderRule folderRule = new FolderRule();
				folderRule.Path = node.ShareFolderPath;
				mFolderRules.Add(folderRule);
			}
		}

		/// <summary>
		/// Shows a warning and logs when the read demand fails. A path that throws while building
		/// the permission, such as an invalid path, returns false silently.
		/// </summary>
		private bool HasReadPermission(string path)
		{
			bool hasReadPermission = false;
			try
			{
				// Appending the separator makes the demand cover the folder itself; "C:\Photos"
				// becomes "C:\Photos\".
				if (!path.EndsWith(@"\"))
					path = path + @"\";
				// Check that we have read file permission for the folder and all sub-folders and
				//  if not display a warning
				System.Security.Permissions.FileIOPermission perm = new System.Security.Permissions.FileIOPermission(System.Security.Permissions.FileIOPermissionAccess.Read, path);
				hasReadPermission = CheckPermission(perm);

				if (! hasReadPermission)
				{
					MessageBox.Show(this, string.Format(resourcesFormStrings.GetString("PathAccessErrorMsg.Text"), path),
						resourcesFormStrings.GetString("PathAccessErrorCaption.Text"), 
						MessageBoxButtons.OK, MessageBoxIcon.Warning);
					DBG.WARNING("QuickPick3::HasReadPermission() - Path is not accessible, not adding to rule list - " + path);
				}
			} 
			catch (System.Exception)
			{
				// Path may not exist if user typed in a folder and its not yet created or 
				//  it is a valid folder path on another computer (eg: pc-name\c$\...)
				hasReadPermission = false;
			}
			return hasReadPermission;
		}

		/// <summary>
		/// Demand throws when the permission is not granted; every exception is mapped to false.
		/// </summary>
		private bool CheckPermission(FileIOPermission requestedPermission)
		{
			try
			{
				requestedPermission.Demand();
			}
			catch
			{
				// failed
				return false;
			}
			// succeeded
			return true;
		}

		/// <summary>
		/// Recurses through child nodes. An unselected folder is added to the rule's exceptions,
		/// and its own subtree is handed to CheckForSelectedNode so any re-selected folders below
		/// it become separate rules; a selected folder's children are searched further.
		/// </summary>
		private void CheckForExceptions(FolderRule rule, TreeNodeCollection nodes)
		{
			foreach (TreeNode node in nodes)
			{
				if (node is AddBackupRuleDlg.FolderNode)
				{
					AddBackupRuleDlg.FolderNode folderNode = (AddBackupRuleDlg.FolderNode)node;
					if (folderNode.UserUnselected)
					{
						rule.Exceptions.Add(folderNode.FullPath);
						CheckForSelectedNode(folderNode);
					}
					else if (folderNode.Nodes != null)
					{
						CheckForExceptions(rule, folderNode.Nodes);
					}
				}
			}
		}

		/// <summary>
		/// For every tag, any list item whose text equals the tag is removed from both the view and
		/// the underlying rule table, so re-adding a tag replaces its old row. Null or empty input
		/// does nothing.
		/// </summary>
		private void RemoveExistingTags(string[] tags)
		{
			if (tags == null || tags.Length == 0)
			{
				return;
			}
			foreach (string str in tags)
			{
				foreach (QuickPickListViewItem item in this.mRuleListView.Items)
				{
					if (item.Text == str)
					{
						this.mRuleListView.RemoveRow(item.Row);
						this.mRuleListView.Rules.ProcessingRule.RemoveProcessingRuleRow(item.Row);
						
					}
				}
			}				
		}
		/// <summary>
		/// Builds one list row per tag, each holding one PathSpec per tag folder that carries that
		/// single tag and the dialog's file extensions.
		/// </summary>
		private void AddTagRules(AddBackupRuleDlg addRuleDlg)
		{
			Hashtable myDataObject = (Hashtable)this.Frame.Tag;
			string[] tags = addRuleDlg.Tags;
			
			if (tags == null || tags.Length == 0)
			{
				return;
			}

			string[] tagFolders = (string[])addRuleDlg.TagFolders.ToArray(typeof(string));

			foreach (string tag in tags)
			{
				PathSpec[] paths = new PathSpec[tagFolders.Length];
				int idx = 0;
				foreach (string folderPath in tagFolders)
				{			
					FolderRule folderRule = new FolderRule();
					folderRule.Path = folderPath;
					// tagFolders is copied from TagFolders, so this check holds for each entry and
					// the paths array ends up fully filled.
					if (addRuleDlg.TagFolders.Contains(folderRule.Path))
					{
						string[] tagArray = new string[1];
						tagArray[0] = tag;
						PathSpec pathSpec = new PathSpec(folderRule.Path, true, string.Empty, addRuleDlg.FileExtensions, tagArray, (string[])folderRule.Exceptions.ToArray(typeof(string)));
						paths[idx++] = pathSpec;
					}
				}
				this.mRuleListView.AddQuickPick2(paths, tag, true, true, ConfigurationManager.AppSettings["RuleType"]);
			}
		}
		/// <summary>
		/// Adds rows for the share dialog's tag and rating choices; it returns early only when
		/// there are no tags and the rating is 0.
		/// </summary>
		private void AddTagRules(SelectFolderShareDlg selectFolderShareDlg)
		{
			Hashtable myDataObject = (Hashtable)this.Frame.Tag;
			
			string[] tags = selectFolderShareDlg.Tags;
			int rating = selectFolderShareDlg.Rating;
			if (tags == null || tags.Length == 0)
			{
				if (rating == 0)
					return;
			}
			
			string[] tagFolders = selectFolderShareDlg.TagFolders;
			
			if (tags != null && tags.Length > 0)
			{
				foreach (string tag in tags)
				{
					PathSpec[] paths = new PathSpec[tagFolders.Length];
					int idx = 0;
					foreach (string folderPath in tagFolders)
					{			
						string[] tagsArray = new string[1]; 
						tagsArray[0] = tag;

						FolderRule folderRule = new FolderRule();
						folderRule.Path = folderPath;
						PathSpec pathSpec;
						// A rating of 0 means no rating filter, so the rating-free PathSpec
						// constructor is used.
						if (rating == 0)
							pathSpec = new PathSpec(folderRule.Path, true, string.Empty, selectFolderShareDlg.FileExtensions, tagsArray, (string[])folderRule.Exceptions.ToArray(typeof(string)));
						else
							pathSpec = new PathSpec(folderRule.Path, true, string.Empty, selectFolderShareDlg.FileExtensions, tagsArray, rating, (string[])folderRule.Exceptions.ToArray(typeof(string)));
						paths[idx++] = pathSpec;
					}
					string selectedRating = tag;
					// The row label adds the rating. Tag "Beach" with rating 3 gives "Beach; Star
					// Rating: 3 and above", while rating 5 gives "Beach; Star Rating: 5 only".
					if (rating > 0)
					{
						string ratingString = "{0}; Star Rating: {1} and above";
						if (rating == 5)
						{
							ratingString = "{0}; Star Rating: {1} only";
						}
						selectedRating = string.Format(ratingString, selectedRating, rating);
					}
					this.mRuleListView.AddQuickPick2(paths, selectedRating, true, true, ConfigurationManager.AppSettings["RuleType"]);
				}
			}
			else
			{
				// With no tags but a non-zero rating, a single row covers all tag folders; rating
				// 4 is labelled "Star Rating: 4 and above".
				PathSpec[] paths = new PathSpec[tagFolders.Length];
				int idx = 0;
				foreach (string folderPath in tagFolders)
				{			

					FolderRule folderRule = new FolderRule();
					folderRule.Path = folderPath;
					PathSpec pathSpec = new PathSpec(folderRule.Path, true, string.Empty, selectFolderShareDlg.FileExtensions, rating, (string[])folderRule.Exceptions.ToArray(typeof(string)));
					paths[idx++] = pathSpec;
				}
				string ratingString = "Star Rating: {0} and above";
				if (rating == 5)
				{
					ratingString = "Star Rating: {0} only";
				}
				this.mRuleListView.AddQuickPick2(paths, string.Format(ratingString, rating), true, true, ConfigurationManager.AppSettings["RuleType"]);
			}
			
		}


		#endregion

		private void mRemoveButton_Click(object sender, System.EventArgs e)
		{
			
			// Confirmation comes first, so the prompt appears even when nothing is selected.
			if (MessageBox.Show("Are you sure you want to remove this share item?", "Confirm", MessageBoxButtons.OKCancel, 
				MessageBoxIcon.Question) == DialogResult.OK)
			{
				if (this.mRuleListView.SelectedItems.Count > 0)
				{
					foreach (QuickPickListViewItem item in this.mRuleListView.SelectedItems)
					{
						ProcessingRules.ProcessingRuleRow row = item.Row;
						// The row is marked disabled before it leaves the view.
						row.Enabled = false;
						mRuleListView.RemoveRow(row);
					}					
				}
				EnableNextButton();
			}
		}

		private void mAddSmartTagButton_Click(object sender, System.EventArgs e)
		{
			ShowAddBackupRuleDlgSmartTagsOnly();
		}

		/// <summary>
		/// The wizard's Next button is enabled only while the list holds at least one item.
		/// </summary>
		private void EnableNextButton()
		{
			ConfigWizard configWiz = this.ParentForm as ConfigWizard;
			if (configWiz != null)
			{
				if (mRuleListView.Items.Count > 0)
				{
					configWiz.EnableButton(2, true);
				}
				else
				{
					configWiz.EnableButton(2, false);
				}
			}
		}

		private void mAddLocalFolderButton_Click(object sender, System.EventArgs e)
		{
			// Next is re-evaluated after the dialog, since it may have added rows.
			ShowShareFolderDlgOnly();
			EnableNextButton();
		}

		private void mAddSmartPickButton_Click(object sender, System.EventArgs e)
		{
			ShowAddBackupRuleDlgSmartPickOnly();
		}

		/// <summary>
		/// Adds each smart-pick rule the user checked in the dialog as a row.
		/// </summary>
		private void ShowAddBackupRuleDlgSmartPickOnly()
		{
			Hashtable myDataObject = (Hashtable)this.Frame.Tag;
			AddBackupRuleDlg addRuleDlg = new AddBackupRuleDlg(myDataObject);
			addRuleDlg.EnableSmartPickTabOnly();
			DialogResult result = addRuleDlg.ShowDialog();
			if ( result == DialogResult.OK )
			{
				ProcessingRules.ProcessingRuleRow[] rulesToAdd = addRuleDlg.CheckedIncludeRules;
				foreach (ProcessingRules.ProcessingRuleRow row in rulesToAdd)
				{
					this.mRuleListView.AddRow(row, false);
				}				
			}
		}

		/// <summary>
		/// Returns true only when the user accepted the dialog; existing rows for the chosen tags
		/// are cleared before the new ones are added.
		/// </summary>
		private bool ShowAddBackupRuleDlgSmartTagsOnly()
		{
			Hashtable myDataObject = (Hashtable)this.Frame.Tag;
			AddBackupRuleDlg addRuleDlg = new AddBackupRuleDlg(myDataObject);
			addRuleDlg.EnableSmartTagTabOnly();
			DialogResult result = addRuleDlg.ShowDialog();
			bool result2 = false;
			if ( result == DialogResult.OK )
			{
				RemoveExistingTags(addRuleDlg.Tags);
				AddTagRules(addRuleDlg);
				result2 = true;
			}
			return result2;
		}
		
		private void ShowAddBackupRuleDlgLocalFoldersOnly()
		{
			Hashtable myDataObject = (Hashtable)this.Frame.Tag;
			AddBackupRuleDlg addRuleDlg = new AddBackupRuleDlg(myDataObject);
			addRuleDlg.EnableLocalTabOnly();
			DialogResult result = addRuleDlg.ShowDialog();
			if ( result == DialogResult.OK )
			{
				bool addedFolder = false;

				// Cleared first so only folders from this dialog pass are added.
				this.mFolderRules.Clear();

				foreach (AddBackupRuleDlg.FolderNode folderNode in addRuleDlg.mLocalFoldersTreeView.Nodes)
				{
					CheckForSelectedNode(folderNode);
				}

				foreach (FolderRule rule in mFolderRules)
				{
					PathSpec aPath = new PathSpec(rule.Path, true, string.Empty, addRuleDlg.FileExtensions, (string[])rule.Exceptions.ToArray(typeof(string)));
					this.mRuleListView.AddQuickPick2(aPath, rule.Path, true, true, ConfigurationManager.AppSettings["RuleType"]);
					addedFolder = true;
				}

				// The tally is restarted only when a folder was added, so existing counts are not
				// thrown away for nothing.
				if (addedFolder)
				{
					this.mRuleListView.CancelTally();
					this.mRuleListView.StartTally();
				}
			}
		}
		
		private void ShowShareFolderDlgOnly()
		{
			Hashtable myDataObject = (Hashtable)this.Frame.Tag;
			SelectFolderShareDlg shareFoldersDlg = new SelectFolderShareDlg(myDataObject);
			DialogResult result = shareFoldersDlg.ShowDialog();

			// Cleared even when the dialog is cancelled, so the loop below then adds nothing.
			this.mFolderRules.Clear();

			if ( result == DialogResult.OK )
			{
				if (shareFoldersDlg.HasSmartTagSettings)
				{
					RemoveExistingTags(shareFoldersDlg.Tags);
					AddTagRules(shareFoldersDlg);

				} 
				else 
				{
					// Without tag settings, the single selected folder becomes a rule through
					// StartNewRule, which may expand the computer into drives.
					SelectFolderShareDlg.ShareFolderNode node = shareFoldersDlg.GetSelectedShareFolderNode();
					StartNewRule(node);
				}
			}

			foreach (FolderRule rule in mFolderRules)
			{
				PathSpec aPath = new PathSpec(rule.Path, true, string.Empty, shareFoldersDlg.FileExtensions, (string[])rule.Exceptions.ToArray(typeof(string)));
				this.mRuleListView.AddQuickPick2(aPath, rule.Path, true, true, ConfigurationManager.AppSettings["RuleType"]);
			}

		}
		/// <summary>
		/// Combines all three sources from one dialog: ticked folders, checked smart-pick rules and
		/// tag rules.
		/// </summary>
		private void ShowAddBackupRuleDlg()
		{
			Hashtable myDataObject = (Hashtable)this.Frame.Tag;
			AddBackupRuleDlg addRuleDlg = new AddBackupRuleDlg(myDataObject);
			addRuleDlg.EnableLocalTabs();
			DialogResult result = addRuleDlg.ShowDialog();
			if ( result == DialogResult.OK )
			{
				foreach (AddBackupRuleDlg.FolderNode folderNode in addRuleDlg.mLocalFoldersTreeView.Nodes)
				{
					CheckForSelectedNode(folderNode);
				}

				foreach (FolderRule rule in mFolderRules)
				{
					PathSpec aPath = new PathSpec(rule.Path, true, string.Empty, addRuleDlg.FileExtensions, (string[])rule.Exceptions.ToArray(typeof(string)));
					this.mRuleListView.AddQuickPick2(aPath, rule.Path, true, true, ConfigurationManager.AppSettings["RuleType"]);
				}
				ProcessingRules.ProcessingRuleRow[] rulesToAdd = addRuleDlg.CheckedIncludeRules;
				foreach (ProcessingRules.ProcessingRuleRow row in rulesToAdd)
				{
					this.mRuleListView.AddRow(row, false);
				}
				RemoveExistingTags(addRuleDlg.Tags);
				AddTagRules(addRuleDlg);
			}
		}

		public void ShowSharingFilesListOnly (int height, int width)
		{
			// Hides the banner panel and the label so only the list panel shows, moved to the
			// top-left corner.
			panelEx1.Visible = false;
			panelEx2.Visible =true;
			label6.Visible = false;
			panelEx2.Location = new System.Drawing.Point(0, 0);
		}

		private void mRuleListView_ItemSelectionChanged(object sender, ListViewItemSelectionChangedEventArgs e)
		{
			if (mRuleListView.SelectedItems.Count > 0)
			{
				DisplayFolderOptionButtons(true);
			}
			else
			{
				DisplayFolderOptionButtons(false);
			}
		}

		private void DisplayFolderOptionButtons(bool display)
		{
			mRemoveButton.Enabled = display;
			mEditOptions.Enabled = display;
		}

		/// <summary>
		/// Rebuilds the picture and video counts each tick from the list view's tally and tells a
		/// ConfigWizard parent whether any item is still tallying.
		/// </summary>
		private void mUpdateTimer_Tick(object sender, System.EventArgs e)
		{
			try
			{
				// File patterns are stripped of "*", so "*.jpg" becomes ".jpg" before being
				// matched against tallied files. The first list feeds the pictures label and the
				// second the videos label.
				string[] nonPictureTypes = KnownApplicationsHelper.Instance.GetFileTypes(new Guid("4510D4AF-2510-402C-80B5-BAE99A74DDEE"));
				for (int i=0; i< nonPictureTypes.Length; i++) {
					nonPictureTypes[i] = nonPictureTypes[i].Replace("*", "");
				}
				string[] videoTypes = KnownApplicationsHelper.Instance.GetFileTypes(new Guid("951B8A15-B83B-4AD3-B0D6-0F0D594F6B12"));
				for (int i=0; i< videoTypes.Length; i++) {
					videoTypes[i] = videoTypes[i].Replace("*", "");
				}
				string photoCount = mRuleListView.CalculateTallyCollectionInfo(nonPictureTypes).TotalFiles.ToString();
				string videoCount = mRuleListView.CalculateTallyCollectionInfo(videoTypes).TotalFiles.ToString();
				mPicturesLabel.Text = string.Format(resourcesFormStrings.GetString("PicturesFileCount.Text"), photoCount);
				mVideosLabel.Text = string.Format(resourcesFormStrings.GetString("VideosFileCount.Text"), videoCount);

				bool isTallying = false;
				if (this.ParentForm is ConfigWizard)
				{
					ConfigWizard mainWizard =this.ParentForm as ConfigWizard;
					foreach (QuickPickListViewItem item in mRuleListView.Items)
					{
						if (item.Tallying)
						{
							isTallying = true;
							break;
						}
					}
					mainWizard.DisplaySearchingMessage(isTallying);
				}
			} 
			catch (Exception ex) 
			{
				DBG.ERROR(ex.ToString());
				// Any failure stops the timer for good, so a repeating error is logged once.
				mUpdateTimer.Enabled = false;
			}
		}

		private void mEditOptions_Click(object sender, System.EventArgs e)
		{
			string fileFolder = string.Empty;
			string[] filters = new string[0];
			string[] tags = new string[0];
			int rating = 0;
			ProcessingRules.ProcessingRuleRow row = null;
			// MultiSelect is off, so at most one item is read. With no selection the dialog opens
			// with empty defaults and row stays null.
			foreach (QuickPickListViewItem item in mRuleListView.SelectedItems)
			{
				row = item.Row;
				PathSpec[] paths = ProcessingRulesHelper.GetActualPathsForRule(row);
				// A rule with actual paths uses the first one; otherwise the item text stands in
				// as the folder.
				if (paths.Length > 0)
				{
					fileFolder = paths[0].Path;
				} 
				else 
				{
					fileFolder = item.Text;
				}
				filters = ProcessingRulesHelper.GetFilters(row);
				tags = ProcessingRulesHelper.GetTags(row);
				rating = ProcessingRulesHelper.GetRating(row);
			}

			SelectFolderShareDlg selectFolderShareDlg = new SelectFolderShareDlg(fileFolder, filters, tags, rating, this.Frame.Tag as Hashtable);
			DialogResult result = selectFolderShareDlg.ShowDialog();

			this.mFolderRules.Clear();

			if ( result == DialogResult.OK )
			{
				// The old row is removed only after the user accepts, so cancelling keeps the
				// original rule.
				if ( row != null)
				{
					row.Enabled = false;
					mRuleListView.RemoveRow(row);
				}
				if (selectFolderShareDlg.HasSmartTagSettings)
				{
					RemoveExistingTags(selectFolderShareDlg.Tags);
					AddTagRules(selectFolderShareDlg);
				} 
				else 
				{
					SelectFolderShareDlg.ShareFolderNode node = selectFolderShareDlg.GetSelectedShareFolderNode();
					StartNewRule(node);
				}
			}

			foreach (FolderRule rule in mFolderRules)
			{
				PathSpec aPath = new PathSpec(rule.Path, true, string.Empty, selectFolderShareDlg.FileExtensions, (string[])rule.Exceptions.ToArray(typeof(string)));
				this.mRuleListView.AddQuickPick2(aPath, rule.Path, true, true, ConfigurationManager.AppSettings["RuleType"]);
			}
			EnableNextButton();
		}

		private void mResizeMediaButton_Click(object sender, System.EventArgs e)
		{
			// A missing key makes the Hashtable return null, so the resize form may receive null
			// rather than an empty string. The try blocks absorb a failed cast.
			Hashtable myHashtable = (Hashtable)this.Frame.Tag;
			string existingPhotoSize = string.Empty;
			try {
				existingPhotoSize = (string)myHashtable["photo_resize"];
			} catch {}
			string existingVideoSize = string.Empty;
			try {
				existingVideoSize = (string)myHashtable["video_resize"];
			} catch {}
			ResizeMultimediaForm resizeForm = new ResizeMultimediaForm(existingPhotoSize, existingVideoSize);
			// Settings are written back to the shared Hashtable only when the user accepts.
			if (resizeForm.ShowDialog() == DialogResult.OK) {
				myHashtable["photo_resize"] = resizeForm.GetPhotoResizeValue();
				myHashtable["video_resize"] = resizeForm.GetVideoResizeValue();
			}
		}

	}
}
