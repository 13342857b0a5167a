/*
 * Shows the file errors recorded for one backup job and lets the user review and delete them. The
 * constructor builds the path to the job's SQLite error database from the message sink id, hides
 * or shows the restore link, and loads the hide-transient setting; the Load event then reads every
 * error row into a checkable, sortable list. Selecting a row fills a read-only text box with the
 * error's long description, and hovering a cell shows its full text as a tooltip. Clearing checked
 * or all rows deletes them from the database and the list, then asks the shell to refresh its
 * status label. When branding enables it, a second tab binds a message list box to the sink's log
 * until the form closes.
 */
using System;
using Galvilix.Utility;
using Galvilix.Utility.Resources;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Drawing;
using System.Collections;
using System.Data;
using System.Globalization;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.IO;
using System.Resources;
using Galvilix.EvriMex;
using Galvilix.EvriMex.Utility;
using Galvilix.EvriMex.DataAccess;
using XMLSettings;


namespace Galvilix.BMU.Tools
{
	/// <summary>
	/// Two-tab dialog: a message log tab that branding can remove, and the file error log tab.
	/// </summary>
	public class ErrorLogDlg : System.Windows.Forms.Form
	{
		#region Windows Form Designer generated code
		private System.Windows.Forms.ListView mListView;
		private System.Windows.Forms.ColumnHeader mErrorColumm;
		private System.Windows.Forms.ColumnHeader mErrorDescriptionColumn;
		private System.Windows.Forms.ColumnHeader mFilePathColumn;
		private System.Windows.Forms.ImageList mErrorImageList;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.ColumnHeader mFileNameColumn;
		private Galvilix.Utility.CustomButton mCloseButton;
		private System.Windows.Forms.Label label1;
		private Galvilix.Utility.CustomButton mClearCheckedButton;
		private Galvilix.Utility.CustomButton mClearAllButton;
		private System.Windows.Forms.ToolTip mListViewToolTip;
		private System.Windows.Forms.ColumnHeader mErrorTimeColumn;
		private System.Windows.Forms.TextBox mLongDescriptionLabel;
		private System.Windows.Forms.LinkLabel linkLabel1;
		private System.Windows.Forms.PictureBox mLogoPic;
		private System.Windows.Forms.CheckBox mHideTransientCheckBox;
		private System.Windows.Forms.TabControl mTabControl;
		private System.Windows.Forms.TabPage mErrorLogTab;
		private System.Windows.Forms.TabPage mBackupLogTab;
		private MessageListBox messageListBox1;
		private Galvilix.Utility.CustomButton mCloseButton2;
		private System.ComponentModel.IContainer components;
        /// <summary>
        /// Supplies the caption and message shown when the user turns on hiding of transient
        /// errors.
        /// </summary>
        private ResourceManager resourcesFormStrings = new ResourceManager("Galvilix.BMU.Tools.FormStrings", System.Reflection.Assembly.GetExecutingAssembly());
        /// <summary>
        /// Culture built from the branding language; the constructor applies it to the UI thread so
        /// localized resources match.
        /// </summary>
        private CultureInfo ci = new CultureInfo(Branding.Instance.Language, false);
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ErrorLogDlg));
			this.mErrorImageList = new System.Windows.Forms.ImageList(this.components);
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.mLongDescriptionLabel = new System.Windows.Forms.TextBox();
			this.mCloseButton = new Galvilix.Utility.CustomButton();
			this.mClearCheckedButton = new Galvilix.Utility.CustomButton();
			this.label1 = new System.Windows.Forms.Label();
			this.mClearAllButton = new Galvilix.Utility.CustomButton();
			this.mListViewToolTip = new System.Windows.Forms.ToolTip(this.components);
			this.linkLabel1 = new System.Windows.Forms.LinkLabel();
			this.mLogoPic = new System.Windows.Forms.PictureBox();
			this.mHideTransientCheckBox = new System.Windows.Forms.CheckBox();
			this.mTabControl = new System.Windows.Forms.TabControl();
			this.mBackupLogTab = new System.Windows.Forms.TabPage();
			this.mCloseButton2 = new Galvilix.Utility.CustomButton();
			this.messageListBox1 = new Galvilix.BMU.Tools.MessageListBox();
			this.mErrorLogTab = new System.Windows.Forms.TabPage();
			this.mListView = new System.Windows.Forms.ListView();
			this.mErrorColumm = new System.Windows.Forms.ColumnHeader();
			this.mErrorTimeColumn = new System.Windows.Forms.ColumnHeader();
			this.mErrorDescriptionColumn = new System.Windows.Forms.ColumnHeader();
			this.mFileNameColumn = new System.Windows.Forms.ColumnHeader();
			this.mFilePathColumn = new System.Windows.Forms.ColumnHeader();
			this.groupBox1.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.mLogoPic)).BeginInit();
			this.mTabControl.SuspendLayout();
			this.mBackupLogTab.SuspendLayout();
			this.mErrorLogTab.SuspendLayout();
			this.SuspendLayout();
			// 
			// mErrorImageList
			// 
			this.mErrorImageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("mErrorImageList.ImageStream")));
			this.mErrorImageList.TransparentColor = System.Drawing.Color.Transparent;
			this.mErrorImageList.Images.SetKeyName(0, "");
			this.mErrorImageList.Images.SetKeyName(1, "");
			this.mErrorImageList.Images.SetKeyName(2, "");
			// 
			// groupBox1
			// 
			resources.ApplyResources(this.groupBox1, "groupBox1");
			this.groupBox1.BackColor = System.Drawing.Color.Transparent;
			this.groupBox1.Controls.Add(this.mLongDescriptionLabel);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.TabStop = false;
			// 
			// mLongDescriptionLabel
			// 
			this.mLongDescriptionLabel.AcceptsReturn = true;
			this.mLongDescriptionLabel.BackColor = System.Drawing.Color.White;
			resources.ApplyResources(this.mLongDescriptionLabel, "mLongDescriptionLabel");
			this.mLongDescriptionLabel.Name = "mLongDescriptionLabel";
			this.mLongDescriptionLabel.ReadOnly = true;
			// 
			// mCloseButton
			// 
			resources.ApplyResources(this.mCloseButton, "mCloseButton");
			this.mCloseButton.BackColor = System.Drawing.Color.Transparent;
			this.mCloseButton.ClickImage = ((System.Drawing.Image)(resources.GetObject("mCloseButton.ClickImage")));
			this.mCloseButton.CornerRadius = 0;
			this.mCloseButton.Cursor = System.Windows.Forms.Cursors.Hand;
			this.mCloseButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.mCloseButton.DisableImage = ((System.Drawing.Image)(resources.GetObject("mCloseButton.DisableImage")));
			this.mCloseButton.ForeColor = System.Drawing.Color.Black;
			this.mCloseButton.HoverImage = ((System.Drawing.Image)(resources.GetObject("mCloseButton.HoverImage")));
			this.mCloseButton.Name = "mCloseButton";
			this.mCloseButton.NormalImage = ((System.Drawing.Image)(resources.GetObject("mCloseButton.NormalImage")));
			this.mCloseButton.ShieldIcon = false;
			this.mCloseButton.Click += new System.EventHandler(this.mCloseButton_Click);
			// 
			// mClearCheckedButton
			// 
			resources.ApplyResources(this.mClearCheckedButton, "mClearCheckedButton");
			this.mClearCheckedButton.BackColor = System.Drawing.Color.Transparent;
			this.mClearCheckedButton.ClickImage = ((System.Drawing.Image)(resources.GetObject("mClearCheckedButton.ClickImage")));
			this.mClearCheckedButton.CornerRadius = 0;
			this.mClearCheckedButton.Cursor = System.Windows.Forms.Cursors.Hand;
			this.mClearCheckedButton.DisableImage = ((System.Drawing.Image)(resources.GetObject("mClearCheckedButton.DisableImage")));
			this.mClearCheckedButton.ForeColor = System.Drawing.Color.Black;
			this.mClearCheckedButton.HoverImage = ((System.Drawing.Image)(resources.GetObject("mClearCheckedButton.HoverImage")));
			this.mClearCheckedButton.Name = "mClearCheckedButton";
			this.mClearCheckedButton.NormalImage = ((System.Drawing.Image)(resources.GetObject("mClearCheckedButton.NormalImage")));
			this.mClearCheckedButton.ShieldIcon = false;
			this.mClearCheckedButton.Click += new System.EventHandler(this.mClearButton_Click);
			// 
			// label1
			// 
			resources.ApplyResources(this.label1, "label1");
			this.label1.BackColor = System.Drawing.Color.Transparent;
			this.label1.Name = "label1";
			// 
			// mClearAllButton
			// 
			resources.ApplyResources(this.mClearAllButton, "mClearAllButton");
			this.mClearAllButton.BackColor = System.Drawing.Color.Transparent;
			this.mClearAllButton.ClickImage = ((System.Drawing.Image)(resources.GetObject("mClearAllButton.ClickImage")));
			this.mClearAllButton.CornerRadius = 0;
			this.mClearAllButton.Cursor = System.Windows.Forms.Cursors.Hand;
			this.mClearAllButton.DisableImage = ((System.Drawing.Image)(resources.GetObject("mClearAllButton.DisableImage")));
			this.mClearAllButton.ForeColor = System.Drawing.Color.Black;
			this.mClearAllButton.HoverImage = ((System.Drawing.Image)(resources.GetObject("mClearAllButton.HoverImage")));
			this.mClearAllButton.Name = "mClearAllButton";
			this.mClearAllButton.NormalImage = ((System.Drawing.Image)(resources.GetObject("mClearAllButton.NormalImage")));
			this.mClearAllButton.ShieldIcon = false;
			this.mClearAllButton.Click += new System.EventHandler(this.mClearAllButton_Click);
			// 
			// mListViewToolTip
			// 
			this.mListViewToolTip.AutoPopDelay = 5000;
			this.mListViewToolTip.InitialDelay = 1000;
			this.mListViewToolTip.ReshowDelay = 500;
			// 
			// linkLabel1
			// 
			resources.ApplyResources(this.linkLabel1, "linkLabel1");
			this.linkLabel1.BackColor = System.Drawing.Color.Transparent;
			this.linkLabel1.Name = "linkLabel1";
			this.linkLabel1.TabStop = true;
			this.linkLabel1.UseCompatibleTextRendering = true;
			this.linkLabel1.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabel1_LinkClicked);
			// 
			// mLogoPic
			// 
			this.mLogoPic.BackColor = System.Drawing.Color.Transparent;
			resources.ApplyResources(this.mLogoPic, "mLogoPic");
			this.mLogoPic.Name = "mLogoPic";
			this.mLogoPic.TabStop = false;
			// 
			// mHideTransientCheckBox
			// 
			resources.ApplyResources(this.mHideTransientCheckBox, "mHideTransientCheckBox");
			this.mHideTransientCheckBox.BackColor = System.Drawing.Color.Transparent;
			this.mHideTransientCheckBox.Name = "mHideTransientCheckBox";
			this.mHideTransientCheckBox.UseVisualStyleBackColor = false;
			this.mHideTransientCheckBox.CheckedChanged += new System.EventHandler(this.mHideTransientCheckBox_CheckedChanged);
			// 
			// mTabControl
			// 
			resources.ApplyResources(this.mTabControl, "mTabControl");
			this.mTabControl.Controls.Add(this.mBackupLogTab);
			this.mTabControl.Controls.Add(this.mErrorLogTab);
			this.mTabControl.Name = "mTabControl";
			this.mTabControl.SelectedIndex = 0;
			// 
			// mBackupLogTab
			// 
			this.mBackupLogTab.BackColor = System.Drawing.Color.White;
			this.mBackupLogTab.Controls.Add(this.mCloseButton2);
			this.mBackupLogTab.Controls.Add(this.messageListBox1);
			resources.ApplyResources(this.mBackupLogTab, "mBackupLogTab");
			this.mBackupLogTab.Name = "mBackupLogTab";
			this.mBackupLogTab.UseVisualStyleBackColor = true;
			// 
			// mCloseButton2
			// 
			resources.ApplyResources(this.mCloseButton2, "mCloseButton2");
			this.mCloseButton2.BackColor = System.Drawing.Color.Transparent;
			this.mCloseButton2.ClickImage = ((System.Drawing.Image)(resources.GetObject("mCloseButton2.ClickImage")));
			this.mCloseButton2.CornerRadius = 0;
			this.mCloseButton2.Cursor = System.Windows.Forms.Cursors.Hand;
			this.mCloseButton2.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.mCloseButton2.DisableImage = ((System.Drawing.Image)(resources.GetObject("mCloseButton2.DisableImage")));
			this.mCloseButton2.ForeColor = System.Drawing.Color.Black;
			this.mCloseButton2.HoverImage = ((System.Drawing.Image)(resources.GetObject("mCloseButton2.HoverImage")));
			this.mCloseButton2.Name = "mCloseButton2";
			this.mCloseButton2.NormalImage = ((System.Drawing.Image)(resources.GetObject("mCloseButton2.NormalImage")));
			this.mCloseButton2.ShieldIcon = false;
			this.mCloseButton2.Click += new System.EventHandler(this.mCloseButton2_Click);
			// 
			// messageListBox1
			// 
			resources.ApplyResources(this.messageListBox1, "messageListBox1");
			this.messageListBox1.DataSource = null;
			this.messageListBox1.Name = "messageListBox1";
			// 
			// mErrorLogTab
			// 
			this.mErrorLogTab.BackColor = System.Drawing.Color.White;
			this.mErrorLogTab.Controls.Add(this.mClearCheckedButton);
			this.mErrorLogTab.Controls.Add(this.mLogoPic);
			this.mErrorLogTab.Controls.Add(this.linkLabel1);
			this.mErrorLogTab.Controls.Add(this.mHideTransientCheckBox);
			this.mErrorLogTab.Controls.Add(this.label1);
			this.mErrorLogTab.Controls.Add(this.mCloseButton);
			this.mErrorLogTab.Controls.Add(this.mClearAllButton);
			this.mErrorLogTab.Controls.Add(this.mListView);
			this.mErrorLogTab.Controls.Add(this.groupBox1);
			this.mErrorLogTab.Cursor = System.Windows.Forms.Cursors.Hand;
			resources.ApplyResources(this.mErrorLogTab, "mErrorLogTab");
			this.mErrorLogTab.Name = "mErrorLogTab";
			this.mErrorLogTab.UseVisualStyleBackColor = true;
			// 
			// mListView
			// 
			resources.ApplyResources(this.mListView, "mListView");
			this.mListView.AutoArrange = false;
			this.mListView.CheckBoxes = true;
			this.mListView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.mErrorColumm,
            this.mErrorTimeColumn,
            this.mErrorDescriptionColumn,
            this.mFileNameColumn,
            this.mFilePathColumn});
			this.mListView.FullRowSelect = true;
			this.mListView.HideSelection = false;
			this.mListView.MultiSelect = false;
			this.mListView.Name = "mListView";
			this.mListView.SmallImageList = this.mErrorImageList;
			this.mListView.UseCompatibleStateImageBehavior = false;
			this.mListView.View = System.Windows.Forms.View.Details;
			this.mListView.Resize += new System.EventHandler(this.mListView_Resize);
			this.mListView.SelectedIndexChanged += new System.EventHandler(this.mListView_SelectedIndexChanged);
			this.mListView.ColumnClick += new System.Windows.Forms.ColumnClickEventHandler(this.mListView_ColumnClick);
			this.mListView.MouseMove += new System.Windows.Forms.MouseEventHandler(this.mListView_MouseMove);
			this.mListView.MouseLeave += new System.EventHandler(this.mListView_MouseLeave);
			// 
			// mErrorColumm
			// 
			resources.ApplyResources(this.mErrorColumm, "mErrorColumm");
			// 
			// mErrorTimeColumn
			// 
			resources.ApplyResources(this.mErrorTimeColumn, "mErrorTimeColumn");
			// 
			// mErrorDescriptionColumn
			// 
			resources.ApplyResources(this.mErrorDescriptionColumn, "mErrorDescriptionColumn");
			// 
			// mFileNameColumn
			// 
			resources.ApplyResources(this.mFileNameColumn, "mFileNameColumn");
			// 
			// mFilePathColumn
			// 
			resources.ApplyResources(this.mFilePathColumn, "mFilePathColumn");
			// 
			// ErrorLogDlg
			// 
			this.AcceptButton = this.mCloseButton;
			resources.ApplyResources(this, "$this");
			this.BackColor = System.Drawing.Color.WhiteSmoke;
			this.Controls.Add(this.mTabControl);
			this.DoubleBuffered = true;
			this.ForeColor = System.Drawing.SystemColors.WindowText;
			this.Name = "ErrorLogDlg";
			this.Load += new System.EventHandler(this.ErrorLogDlg_Load);
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.ErrorLogDlg_FormClosing);
			this.groupBox1.ResumeLayout(false);
			this.groupBox1.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.mLogoPic)).EndInit();
			this.mTabControl.ResumeLayout(false);
			this.mBackupLogTab.ResumeLayout(false);
			this.mErrorLogTab.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion
		/// <summary>
		/// Message sink id as text; it names both the instance folder and the database file and is
		/// passed to restore.
		/// </summary>
		private string mJobId = string.Empty;
		private string mJobIdPath = string.Empty;

		//==================================================================
		private ErrorLogColumnSorter lvwColumnSorter;
		/// <summary>
		/// Created on first use by FileErrorDB, so it must not be read before mJobIdPath is set.
		/// </summary>
		private SQLiteFileError	mFileErrorDB;
		private BMUMonitorShell mShell;
		private IMessageSinkController mMessageSinkController;
		/// <summary>
		/// Last text shown in the list tooltip, used to avoid showing the same tooltip again on
		/// every mouse move.
		/// </summary>
		private string mPreviousToolTipText = string.Empty;
		

		public ErrorLogDlg( BMUMonitorShell shell,  IMessageSinkController messageSinkController )
		{
            // Set before InitializeComponent so that ApplyResources loads strings for the branding
            // language rather than the system one.
            Thread.CurrentThread.CurrentUICulture = ci;

			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			mShell = shell;
			mMessageSinkController = messageSinkController;
			// Must run after mMessageSinkController is assigned, because DoBranding may bind the
			// message list box to the controller's log.
			DoBranding();
			mJobId = mMessageSinkController.GetMessageSinkId().ToString();
			mJobIdPath = ConfigManager.Instance.AppDataPath("");
			// For example, with job id 7 this yields <AppData>\instances\7\7-errors.db3; {1} is
			// used twice, so folder and file share the id.
			mJobIdPath = string.Format(@"{0}\instances\{1}\{1}-errors.db3",mJobIdPath, mJobId);
			DBG.INFO(string.Format("ErrorLogDlg::ErrorLogDlg() - ***** {0}",mJobIdPath));

			// The designer title holds a {0} placeholder that receives the sink's name.
			this.Text = string.Format(this.Text, mMessageSinkController.GetName());
			

			// Show/Hide Restore link
			string providerTypeId = InstanceManager.Instance.GetSettingStr(mJobId, "Instance", "ProviderTypeID","");
			// The restore link is hidden only when the instance's provider type id equals this
			// fixed identifier; any other value, including the empty default, shows it.
			if(providerTypeId == "D9387612-7FC1-46EB-908B-C61EFFE1AC82")
			{
				linkLabel1.Visible = false;
			}
			else
			{
				linkLabel1.Visible = true;
				FixLinkArea(); // Fix for a localization problem
			}

			//column sorter
			lvwColumnSorter = new ErrorLogColumnSorter();

			// Suppresses the CheckedChanged handler so that loading the stored value neither warns
			// the user nor writes the setting back. If the setting is missing, the default is
			// True, so transient errors start hidden.
			mIgnoreCheck = true;
			mHideTransientCheckBox.Checked = Convert.ToBoolean(ConfigManager.Instance.GetSettingStr(ConfigManager.ConfigFile.Monitor, "Behavior","HideTransientErrors", System.Boolean.TrueString));
			mIgnoreCheck = false;
		}

		/// <summary>
		/// IndexOf finds the error tab even when DoBranding has removed the backup log tab, so the
		/// index stays correct.
		/// </summary>
		public ErrorLogDlg( BMUMonitorShell shell,  IMessageSinkController messageSinkController, bool selectErrorLog ) : this(shell, messageSinkController)
		{
			if(selectErrorLog)
			{
				mTabControl.SelectedIndex = mTabControl.TabPages.IndexOf(mErrorLogTab);
			}
		}

		protected override void Dispose( bool disposing )
		{
			if(disposing)
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		//---------------------------------------------------------------------	
		private void DoBranding()
		{
			Branding b = Branding.Instance;
			b.SetFont(this);
			b.SetWindowIcon(this);
			b.SetWindowBackground(this);
			b.SetImage(mLogoPic);

			label1.Text = string.Format(label1.Text, b.GetName(Branding.NameType.TniName));
			this.linkLabel1.Text = string.Format(linkLabel1.Text, b.GetName(Branding.NameType.RestoreUrl));

			bool enabled = b.GetValue(Branding.Config.AutoBackupProviders_EnableBackupErrorLogModule, false);
			if (!enabled)
				mTabControl.TabPages.Remove(mBackupLogTab);
			else
				messageListBox1.DataSource = mMessageSinkController.GetLog();
			
			// Branding for the buttons
			mCloseButton.SetButtonStyle(Galvilix.Utility.CustomButton.ButtonStyle.Galvilix);
			mCloseButton2.SetButtonStyle(Galvilix.Utility.CustomButton.ButtonStyle.Galvilix);
			mClearAllButton.SetButtonStyle(Galvilix.Utility.CustomButton.ButtonStyle.Galvilix);
			mClearCheckedButton.SetButtonStyle(Galvilix.Utility.CustomButton.ButtonStyle.Galvilix);
		}



		/// <summary>
		/// Opens the error database lazily at mJobIdPath and reuses the same instance for loading,
		/// removing and purging.
		/// </summary>
		private SQLiteFileError FileErrorDB
		{
			get
			{
				if(mFileErrorDB == null)
				{
					mFileErrorDB = new SQLiteFileError(mJobIdPath);
				}
				return mFileErrorDB;
			}
		}


		//*************************************************
		private void LoadErrors()
		{
			// BeginUpdate and EndUpdate keep the list from redrawing once for each row added. The
			// sorter is attached only after all rows are in, so the fill does not sort as it goes.
			mListView.BeginUpdate();
			mListView.Items.Clear();
			ArrayList errorItems = FileErrorDB.GetAll();
			foreach(AutoBackupErrorItem item in errorItems)
			{
				AddItemToListView(item);
			}
			mListView.ListViewItemSorter = lvwColumnSorter;
			mListView.EndUpdate();
		}
	
		
		/// <summary>
		/// Adds the item to listview.
		/// </summary>
		/// <param name="item">The item.</param>
		private void AddItemToListView(AutoBackupErrorItem item)
		{
			// Five strings, one per column: icon, time, description, file name and full path.
			string[] colStr = new string[5];
			DataRow row = null;

			row = ErrorDefinitions.Instance.Select(item.ErrorID.ToString());
			ErrorDefinitions.FileErrorResultCode returnCode = ((ErrorDefinitions.FileErrorResultCode) item.ErrorID);

			// The first column shows only the icon from the error definition, so its text stays
			// empty.
			colStr[0] = string.Empty;
			CultureInfo ci = new CultureInfo(Branding.Instance.Language, false);
			colStr[1] =  item.FileTimeStamp.ToString("G", ci);
			// With a definition row that has an image, the text is its description plus the
			// numeric id, for example "Access denied (5)". Otherwise the error id is shown as its
			// FileErrorResultCode name.
			if(row != null && row[ErrorDefinitions.ColumnImage] != System.DBNull.Value)
			{
				colStr[2] = string.Format("{0} ({1})", row[ErrorDefinitions.ColumnDesc].ToString(), item.ErrorID);
			}
			else
			{
				colStr[2] = returnCode.ToString();
			}
			// Column 3 holds just the file name and column 4 the full path; clearing checked items
			// uses column 4 as the database key.
			colStr[3] = Path.GetFileName(item.FileName);
			colStr[4] = item.FileName;
			ListViewItem li;
			if(row != null && row[ErrorDefinitions.ColumnImage] != DBNull.Value)
			{
				li = new ListViewItem(colStr, (int)row[ErrorDefinitions.ColumnImage]);
			}
			else
			{
				li = new ListViewItem(colStr);
			}
			// The tag keeps the original error item so that the selection handler can rebuild the
			// long description.
			li.Tag = item;
			mListView.Items.Add(li);
		}
		#region Event Handlers
		//---------------------------------------------------------------------	
		private void ErrorLogDlg_Load(object sender, System.EventArgs e)
		{
			LoadErrors();
			if(mListView.Items.Count > 0)
			{
				// Selecting the first row fires SelectedIndexChanged, so the description box is
				// filled as soon as the dialog opens.
				mListView.Items[0].Selected = true;
			}
		}

		private void mListView_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			// Cleared first, so a deselection or an error id without a definition row leaves the
			// box empty.
			mLongDescriptionLabel.Text = string.Empty;
			ListView lv = ((ListView)sender);
			if(lv.SelectedItems.Count > 0)
			{
				DataRow row = null;
				AutoBackupErrorItem item = (AutoBackupErrorItem)lv.SelectedItems[0].Tag;
				if(item!= null)
				{
					ErrorDefinitions err = ErrorDefinitions.Instance;
					row = err.Select(item.ErrorID.ToString());
					if(row != null)
					{
						string longDesc = err.GetLongDescription((ErrorDefinitions.FileErrorResultCode)item.ErrorID, item.FileName);
						// Shows the item's own text, a blank line, then the long description for
						// that error code and file.
						mLongDescriptionLabel.Text = string.Format("{0}{1}{2}", item.ToString(), "\r\n\r\n", longDesc);
					}
				}
			}
		}

		/// <summary>
		/// Clicking the sorted column toggles its direction; clicking any other column sorts it
		/// ascending. Sort uses lvwColumnSorter, which LoadErrors attached.
		/// </summary>
		private void mListView_ColumnClick( object sender, System.Windows.Forms.ColumnClickEventArgs e)
		{
			// Determine if clicked column is already the column that is being sorted.
			if (e.Column == lvwColumnSorter.SortColumn)
			{
				// Reverse the current sort direction for this column.
				if (lvwColumnSorter.Order == SortOrder.Ascending)
				{
					lvwColumnSorter.Order = SortOrder.Descending;
				}
				else
				{
					lvwColumnSorter.Order = SortOrder.Ascending;
				}
			}
			else
			{
				// Set the column number that is to be sorted; default to ascending.
				lvwColumnSorter.SortColumn = e.Column;
				lvwColumnSorter.Order = SortOrder.Ascending;
			}

			// Perform the sort with these new sort options.
			mListView.Sort();
		}

		private void mListView_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			ListViewItem item = mListView.GetItemAt(e.X, e.Y);
			string columnText = null;
			int prevWidth = 0;
			int currWidth = 0;

			if (item != null)
			{
				//get the column index
				for (int i=0; i < mListView.Columns.Count; ++i)
				{
					// The column under the cursor is found by adding up column widths from the
					// left. An X exactly on a column boundary matches no column and hides the
					// tooltip.
					currWidth = prevWidth + mListView.Columns[i].Width;
					if (e.X > prevWidth && e.X < currWidth)
					{
                        columnText = item.SubItems[i].Text;
						break;
					}
					prevWidth = currWidth;
				}
			}

			//check if the mouse is over an item column
			if (columnText == null)
			{
				//hide tooltip if the ListView is not an item column
				mListViewToolTip.Show(string.Empty, mListView);
				return;
			}
			else
			{
				//don't show the same tooltip again
				if (!string.IsNullOrEmpty(mPreviousToolTipText) &&
					String.Compare(columnText, mPreviousToolTipText, true) == 0) return;

				string toolTipText = columnText;

				try	// Don't fail to show the ToolTip due to any exception with putting in the line breaks.
				{
					//Add carraige returns to path so it displays correctly in tooltip.
					for(int i = 50; i < toolTipText.Length;)
					{
						columnText = columnText.Insert(i + 1, "\r");
						i += 50;
					}

					mListViewToolTip.IsBalloon = false;
                    // Placed below the hovered row, two row heights down from the item's top, at
                    // the cursor's X.
                    mListViewToolTip.Show(columnText, mListView, e.X, item.Position.Y + item.Bounds.Height * 2);

				    mPreviousToolTipText = toolTipText;
				}
				catch
				{
				}
			}

		}

		private void mListView_MouseLeave(object sender, System.EventArgs e)
		{
			mListViewToolTip.Hide(mListView);
		}

		//---------------------------------------------------------------------
		private void mListView_Resize(object sender, System.EventArgs e)
		{
			Control c = (Control)sender;
			Form f = c.FindForm();
			// When maximized, each visible column is set to -2, which makes the ListView size it
			// automatically; zero-width columns stay hidden.
			if(f.WindowState == FormWindowState.Maximized)
			{
				for(int i = 0; i < mListView.Columns.Count; i++)
				{
					if(mListView.Columns[i].Width > 0)
					{
						mListView.Columns[i].Width = -2;
					}
				}
			}
			else
			{
				// Otherwise the width left after the icon column is split by ratio. For a list 800
				// wide with a 40-wide icon column, 760 remain: time gets 190, description 114,
				// file name 228, and the path column fills the rest.
				int adjustedWidth = mListView.Width - mErrorColumm.Width;
				mErrorTimeColumn.Width = (int)(adjustedWidth * .25);
				mErrorDescriptionColumn.Width = (int)(adjustedWidth * .15);
				mFileNameColumn.Width = (int)(adjustedWidth * .30);
				mFilePathColumn.Width = -2;
			}
		}
		//---------------------------------------------------------------------	
		private void mClearButton_Click(object sender, System.EventArgs e)
		{
			// If all items are checked, then it makes sense to just perform
			// a ClearAll().
			if (mListView.CheckedItems.Count == mListView.Items.Count)
			{
				ClearAll();
				return;
			}

			foreach( ListViewItem li in mListView.CheckedItems)
			{
				// Deletes the database row keyed by the full path in column 4, then removes the
				// row from the list.
				FileErrorDB.Remove(li.SubItems[4].Text);
				mListView.Items.Remove(li);
			}
			// Asks the shell to refresh its status label so that it reflects the errors that
			// remain.
			mShell.ForceUpdateStatusLabel();
		}
		
		/// <summary>
		/// Clears all.
		/// </summary>
		private void ClearAll()
		{
			try
			{
				this.Cursor = Cursors.WaitCursor;
				// The sorter is detached during the bulk clear and reattached in finally. The
				// finally block also restores the cursor and refreshes the status label even if
				// Purge throws.
				mListView.ListViewItemSorter = null;
				mListView.BeginUpdate();
			
				// The whole table is purged with one database call, and the list is cleared in one
				// step, instead of removing rows one by one.
				FileErrorDB.Purge();		// Speed up by doing SQLite operations away from listview
				mListView.Items.Clear();	// Doing item removal at once to prevent slowness if the number of items are more than 1,000
			}
			finally
			{
				mListView.EndUpdate();
				mListView.ListViewItemSorter = lvwColumnSorter;
				this.Cursor = Cursors.Default;
				mShell.ForceUpdateStatusLabel();
			}
		}

		private void mClearAllButton_Click(object sender, System.EventArgs e)
		{
			ClearAll();
		}

		private void linkLabel1_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
		{
			mShell.DoRestore(mJobId);
		}

		private bool mIgnoreCheck = false;
		private void mHideTransientCheckBox_CheckedChanged(object sender, System.EventArgs e)
		{
			if (!mIgnoreCheck)
			{
				// Turning hiding on shows a warning first. Either way the new state is saved to
				// the Monitor settings as "True" or "False".
				if(mHideTransientCheckBox.Checked)
				{
					MsgBox.ShowMsg(this, resourcesFormStrings.GetString("HideTransientErrorsCaption.Text"), resourcesFormStrings.GetString("HideTransientErrorsMsg.Text"), MsgBox.MsgIcons.Warning, MsgBox.MsgButtons.OK);
				}
				ConfigManager.Instance.SaveSettingStr(ConfigManager.ConfigFile.Monitor, "Behavior", "HideTransientErrors", mHideTransientCheckBox.Checked.ToString());
			}
		}



		private void ErrorLogDlg_FormClosing(object sender, FormClosingEventArgs e)
		{
			// Unbinds the list box from the sink's log so that the closed form no longer keeps a
			// reference to it.
			messageListBox1.DataSource = null;
		}


		#endregion

        private void mCloseButton_Click(object sender, EventArgs e)
        {
            // Although the designer gives this button DialogResult OK, the handler sets Cancel
            // before closing.
            this.DialogResult = DialogResult.Cancel;
			this.Close();
        }

		/// <summary>
		/// The form is not able to handle the case where both text and icon are clickable. Thus this function sets up a linkable text area of one of the two at a time.
		/// </summary>
		private void FixLinkArea()
		{
			string text = linkLabel1.Text;
			if (text != null)
			{
				// With "Restore files, click here" the last comma is at 13, so the link starts at
				// 14 and covers only the phrase after it. With no comma, LastIndexOf gives -1, so
				// start is 0 and the link begins at the start of the text.
				int start = text.LastIndexOf(',') + 1; // for languages where the action is at the end of the sentence.
				if (start > -1)
					linkLabel1.LinkArea = new LinkArea(start, text.Length);
				else
					linkLabel1.LinkArea = new LinkArea(0, linkLabel1.Text.Length);
			}
		}

		private void mCloseButton2_Click(object sender, EventArgs e)
		{
			// Same close path as mCloseButton, used from the message log tab.
			DialogResult = DialogResult.Cancel;
			Close();
		}
	}
}
