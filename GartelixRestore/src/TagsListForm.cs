/*
 * Shows a dialog that gathers the tags of enabled processing rules, lists them with checkboxes,
 * and shows 32x32 thumbnails of the files carrying the checked tags. On load, mTagHt is filled
 * from the rule rows and each tag is posted to the list through BeginInvoke. Each check change
 * asks TaggingDB for that tag's files, skips files the backup provider does not find, and updates
 * a per-file count of checked tags in mThumbnailHT. A file joins mMatchedFiles and gets a
 * thumbnail when its count rises to 1, and leaves both when the count falls to 0. The search
 * button lets the dialog close with OK only while at least one tag is checked.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using System.Data;

using System.Resources;
using System.Reflection;
using System.Globalization;
using System.Threading;
using System.Configuration;


using Galvilix.EvriMex;
using Galvilix.EvriMex.DataAccess;
using Galvilix.EvriMex.Providers;
using Galvilix.EvriMex.UI;
using Galvilix.Utility;
using Restore;


namespace Restore
{    
	[System.Security.Permissions.PermissionSet(System.Security.Permissions.SecurityAction.LinkDemand,Name="FullTrust")]
	[System.Security.Permissions.PermissionSet(System.Security.Permissions.SecurityAction.InheritanceDemand,Name="FullTrust")]

	public class TagsListForm : Form
	{

		/// <summary>
		/// Source of the captions and messages; GetString resolves the culture at call time, so it
		/// follows the UI culture set in the constructor.
		/// </summary>
		private ResourceManager resourcesFormStrings =
        new ResourceManager("Restore.FormStrings",Assembly.GetExecutingAssembly());

        //The cultures to handle diff languages
		private System.Globalization.CultureInfo ci =
            new System.Globalization.CultureInfo(ConfigurationManager.AppSettings["CurrentCulture"], false);


		/// <summary>
		/// Used only through FileExists, so files it cannot find get no thumbnail and never enter
		/// MatchedFiles.
		/// </summary>
		private Galvilix.EvriMex.Providers.IBackupProvider mProvider;
		/// <summary>
		/// Read once on load; each row is cast to ProcessingRuleRow and only enabled rows
		/// contribute tags.
		/// </summary>
		private DataRow[] mRuleRows;
		/// <summary>
		/// Tag to state: 0 when loaded and never touched, 1 after being unchecked, 2 while checked;
		/// ItemChecked writes lower-cased, trimmed keys.
		/// </summary>
		private Hashtable mTagHt = new Hashtable();
        /// <summary>
        /// File path to the number of currently checked tags that reference it; a thumbnail exists
        /// while the count is above 0.
        /// </summary>
        private Hashtable mThumbnailHT = new Hashtable();
        /// <summary>
        /// Number of files in mThumbnailHT with a count above 0, recomputed after each check
        /// change.
        /// </summary>
        private int mCurrentPreviewCount = 0;

        private ArrayList mBackupFiles = new ArrayList();
        private ArrayList mMatchedFiles = new ArrayList();
		private ListViewNF mTagsListView;
		private System.Windows.Forms.ColumnHeader columnHeader1;

        /// <summary>
        /// Returns the form's own list, so it reflects the checked tags at the moment it is read.
        /// </summary>
        public ArrayList MatchedFiles { get { return mMatchedFiles; } }

        private Label mSelectTagsLabel;
		private FlowLayoutPanel mThumbnailFlowLayoutPanel;
		private GroupBox mThumbnailGroupBox;
		private Button mSearchButton;
		private Button mCancelButton;
		private LinkLabel mSelectNoneLinkLabel;
		private LinkLabel mSelectAllLinkLabel;
		private PictureBox mLogoPic;
		private Label mDescriptionLabel;
		private System.Windows.Forms.ToolTip thumbnailToolTip;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;
        private ImageList mImageList;
        private Label mNoThumbnailsLabel;

       
        
	    public TagsListForm(IBackupProvider provider, DataRow[] ruleRows)
		{
            // Set before InitializeComponent because ApplyResources uses the current UI culture,
            // so the designer texts load in the configured language.
            Thread.CurrentThread.CurrentUICulture = ci;
			
            //
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			DoBranding();

			mProvider = provider;
			mRuleRows = ruleRows;
            // Must exist before Load runs, since PopulateTagsList posts this delegate for every
            // tag.
            addTagToList = new PaintMessageTag(AddTagToList);
		}


		private void DoBranding()
		{
			Branding b = Branding.Instance;
			b.SetFont(this);

			b.SetWindowIcon(this, Branding.IconType.MainApplication);
			// Must call AFTER setting icon, else gets reset
			bool bAppHasImage = b.SetWindowBackground(this);
			if (bAppHasImage == false)		// white background -- adjust colors
			{
				b.SetRegularTextColor(mDescriptionLabel);
                b.SetRegularTextColor(mSelectTagsLabel);
				b.SetRegularTextColor(mThumbnailGroupBox);
			}

			b.SetImage(mLogoPic, Branding.ImageType.LargeSpec);
			b.SetButton(mCancelButton);
			b.SetButton(mSearchButton);

			Color c =  b.GetColor(Branding.ColorType.WindowRegularText);
			// An empty color means branding defines none, so the links keep their designer colors.
			if (c != System.Drawing.Color.Empty)
			{
				this.mSelectAllLinkLabel.LinkColor = this.mSelectNoneLinkLabel.LinkColor = c;
			}

		}

		
        delegate void PaintMessageTag (string tag);
        private PaintMessageTag addTagToList = null;

        /// <summary>
        /// Image index 0 is the single tag image in mImageList; this runs on the UI thread via
        /// BeginInvoke.
        /// </summary>
        private void AddTagToList(string tag)
        {
            this.mTagsListView.Items.Add(tag, 0);
        }

		private void mSelectNoneLinkLabel_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
		{
			// Setting Checked raises ItemChecked for each item, so clearing all tags removes their
			// thumbnails one tag at a time.
			foreach (ListViewItem li in this.mTagsListView.Items)
			{
				li.Checked = false;
			}
		}

		private void mSelectAllLinkLabel_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
		{
			foreach (ListViewItem li in this.mTagsListView.Items)
			{
				li.Checked = true;
			}
		}

        /// <summary>
        /// If a tag is selected or highlighted we clear it
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void mTagsListView_SelectedIndexChanged(object sender, EventArgs e)
        {
            // MultiSelect is off, so at most one row is selected; clearing it keeps rows
            // unhighlighted while checkboxes still toggle.
            if (mTagsListView.SelectedItems.Count > 0)
            {
                // Set the selected tag to be unhighlighted
                mTagsListView.SelectedItems[0].Selected = false;
            }
        }

        
        private void mTagsListView_ItemChecked(object sender, ItemCheckedEventArgs e)
        {
            // With nothing checked and no previews shown there is nothing to add or undo.
            if ((mTagsListView.CheckedItems.Count == 0) && (mCurrentPreviewCount == 0))
            {
                return;
            }

            // Above this many previews the caption reports the limit and the count
            int kLimit = 100;

            ListViewItem changedItem = e.Item;

            if (changedItem.Checked)
            {
                // Recording 2 here is what later makes ContainsValue(2) report that some tag is
                // checked.
                mTagHt[changedItem.Text.ToLower().Trim()] = 2; // checked
            }
            else
            {
                mTagHt[changedItem.Text.ToLower().Trim()] = 1;
            }

            // Looks up files by the item's displayed text in the Keywords field, not by the
            // normalized key.
            string[] fileNames = TaggingDB.Instance.GetTaggedFiles(changedItem.Text,"Keywords");
            foreach (string file in fileNames)
            {
                if (!mProvider.FileExists(file))
                    continue;

                // Example: a file tagged A and B; checking A sets 1 and adds the image, checking B
                // sets 2, unchecking A gives 1, unchecking B gives 0 and removes it.
                if (mThumbnailHT[file] != null)
                {
                    if (changedItem.Checked)
                    {
                        if (!mMatchedFiles.Contains(file))
                        {
                            mMatchedFiles.Add(file);
                        }
                        mThumbnailHT[file] = (int)mThumbnailHT[file] + 1;
                        if ((int)mThumbnailHT[file] == 1)
                        {
                            AddImage(file);
                        }
                    }
                    else if ((!changedItem.Checked) && ((int)mThumbnailHT[file] > 0))
                    {
                        // Reached only when the count is above 0, so a file never goes below 0.
                        mThumbnailHT[file] = (int)mThumbnailHT[file] - 1;
                        if ((int)mThumbnailHT[file] <= 0)
                        {
                            mMatchedFiles.Remove(file);
                            RemoveImage(file);     
                        }
                    }
                }
                else
                {
                    // First sighting of the file; an uncheck records 0, so a later check goes
                    // through the counting branch and adds the image at 1.
                    if (changedItem.Checked)
                    {
                        if (!mMatchedFiles.Contains(file))
                        {
                            mMatchedFiles.Add(file);
                        }                        
                        mThumbnailHT[file] = 1;
                        AddImage(file);                        
                    }
                    else
                    {
                        mThumbnailHT[file] = 0;   
                    }
                }                
            }

            // Count how many thumbnails are there now for the preview caption
            mCurrentPreviewCount = 0;
            // Files counted down to 0 stay in the table, so only positive counts are counted.
            foreach (DictionaryEntry de in mThumbnailHT)
			{
                if ((int) de.Value > 0)
                {
                    mCurrentPreviewCount = mCurrentPreviewCount + 1;    
                }
			}		
			// For example, 150 previews give a caption formatted with 100 and 150; all 150
			// thumbnails are still added.
			if (mCurrentPreviewCount > kLimit)
            {
                mThumbnailGroupBox.Text = string.Format(resourcesFormStrings.GetString("ThumbnailForNameTagFiles.Text"), kLimit, mCurrentPreviewCount);
            }
            else
            {
                mThumbnailGroupBox.Text = resourcesFormStrings.GetString("Preview.Text");
            }
			// The empty-preview label appears only while some tag is checked yet none of its files
			// produced a thumbnail.
			if (mTagHt.ContainsValue(2))
            {                            
                if (mCurrentPreviewCount == 0)
                {
                    mNoThumbnailsLabel.Visible = true;
                }
                else
                {
                    mNoThumbnailsLabel.Visible = false;
                }
                    
            }
            else
            {
                mNoThumbnailsLabel.Visible = false;
            }
        }
		
		private void PopulateTagsList()
		{
			foreach (object tag in mTagHt.Keys)
			{
                try
                {
                    // BeginInvoke queues the add on the UI thread; it throws
                    // InvalidOperationException when the form has no window handle, which ends the
                    // loop.
                    this.BeginInvoke(this.addTagToList, tag );    
                }
                catch (System.InvalidOperationException e)
                {
                    DBG.VERBOSE ("TagsListForm::PopulateTagsList() - Ending background worker thread " + e);
                    return;
                }
			}
		}

        private void AddImage(string imageFilename)
        {
            // Called off the UI thread it does nothing, leaving the panel unchanged.
            if (this.InvokeRequired == true) return;
            
            ImageViewer thumbnailViewer = new ImageViewer();
            thumbnailViewer.LoadImage(imageFilename, 32, 32);

            thumbnailViewer.Width = 32;
            thumbnailViewer.Height = 32;

            thumbnailToolTip.SetToolTip(thumbnailViewer, imageFilename);

            mThumbnailFlowLayoutPanel.Controls.Add(thumbnailViewer);
        }

        private void RemoveImage(string imageFilename)
        {
            if (this.InvokeRequired == true) return;
            
            ImageViewer thumbnailViewer = null;

            // We find the viewer with the filename in question.
            foreach(ImageViewer viewer in mThumbnailFlowLayoutPanel.Controls)
            {
                // Matches the exact path with case-sensitive Equals and stops at the first match;
                // the loop casts every panel control to ImageViewer.
                if (viewer.ImageLocation.Equals(imageFilename) == true)
                {
                    thumbnailViewer = viewer;
                    break;
                }
            }

            // Found the desired viewer
            if (thumbnailViewer != null)
            {
                mThumbnailFlowLayoutPanel.Controls.Remove(thumbnailViewer);
            }

        }
		

		private void TagsListForm_Load(object sender, System.EventArgs e)
		{
			// Collect the tags of the enabled rules.
			foreach (ProcessingRules.ProcessingRuleRow row in this.mRuleRows)
			{
				// Disabled rules add nothing; repeated tags across rules are kept once by the
				// Contains check.
				if (row.Enabled == true)
				{
					string[] tags = Galvilix.EvriMex.ProcessingRulesHelper.GetTags(row);
					foreach (string tag in tags)
					{
						if (mTagHt.Contains(tag) == false)
						{
							mTagHt.Add(tag, 0);
						}
					}
					
				}
			}

			if (mTagHt.Count == 0)
			{
				MessageBox.Show(this, resourcesFormStrings.GetString("NoTagsFoundMsg.Text"),resourcesFormStrings.GetString("NoTagsFoundCaption.Text"), MessageBoxButtons.OK);
				// With no tags the user is told and the form closes before anything is listed.
				this.Close();
			}
			else
			{
				PopulateTagsList();
			}
			mThumbnailGroupBox.Refresh();
		}

		private void mSearchButton_Click(object sender, System.EventArgs e)
		{
			if (this.mTagsListView.CheckedItems.Count == 0)
			{
				MessageBox.Show(this, resourcesFormStrings.GetString("SelectTagMsg.Text"),resourcesFormStrings.GetString("SelectTagCaption.Text"), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
				// The button's DialogResult is OK, so resetting the form's result to None keeps
				// the dialog open until a tag is checked.
				this.DialogResult = DialogResult.None;
			}			
		}


		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Only managed components are released, and only on an explicit Dispose.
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
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TagsListForm));
            this.mTagsListView = new Galvilix.Utility.ListViewNF();
            this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
            this.mImageList = new System.Windows.Forms.ImageList(this.components);
            this.mSelectTagsLabel = new System.Windows.Forms.Label();
            this.mThumbnailFlowLayoutPanel = new System.Windows.Forms.FlowLayoutPanel();
            this.mThumbnailGroupBox = new System.Windows.Forms.GroupBox();
            this.mNoThumbnailsLabel = new System.Windows.Forms.Label();
            this.mSearchButton = new System.Windows.Forms.Button();
            this.mCancelButton = new System.Windows.Forms.Button();
            this.mSelectNoneLinkLabel = new System.Windows.Forms.LinkLabel();
            this.mSelectAllLinkLabel = new System.Windows.Forms.LinkLabel();
            this.mLogoPic = new System.Windows.Forms.PictureBox();
            this.mDescriptionLabel = new System.Windows.Forms.Label();
            this.thumbnailToolTip = new System.Windows.Forms.ToolTip(this.components);
            this.mThumbnailGroupBox.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.mLogoPic)).BeginInit();
            this.SuspendLayout();
            // 
            // mTagsListView
            // 
            this.mTagsListView.CheckBoxes = true;
            this.mTagsListView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader1});
            this.mTagsListView.Cursor = System.Windows.Forms.Cursors.Default;
            resources.ApplyResources(this.mTagsListView, "mTagsListView");
            this.mTagsListView.FullRowSelect = true;
            this.mTagsListView.GridLines = true;
            this.mTagsListView.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
            this.mTagsListView.MultiSelect = false;
            this.mTagsListView.Name = "mTagsListView";
            this.mTagsListView.SmallImageList = this.mImageList;
            this.mTagsListView.UseCompatibleStateImageBehavior = false;
            this.mTagsListView.View = System.Windows.Forms.View.Details;
            this.mTagsListView.ItemChecked += new System.Windows.Forms.ItemCheckedEventHandler(this.mTagsListView_ItemChecked);
            this.mTagsListView.SelectedIndexChanged += new System.EventHandler(this.mTagsListView_SelectedIndexChanged);
            // 
            // columnHeader1
            // 
            resources.ApplyResources(this.columnHeader1, "columnHeader1");
            // 
            // mImageList
            // 
            this.mImageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("mImageList.ImageStream")));
            this.mImageList.TransparentColor = System.Drawing.Color.Transparent;
            this.mImageList.Images.SetKeyName(0, "tag_blue.png");
            // 
            // mSelectTagsLabel
            // 
            this.mSelectTagsLabel.BackColor = System.Drawing.Color.Transparent;
            resources.ApplyResources(this.mSelectTagsLabel, "mSelectTagsLabel");
            this.mSelectTagsLabel.Name = "mSelectTagsLabel";
            // 
            // mThumbnailFlowLayoutPanel
            // 
            resources.ApplyResources(this.mThumbnailFlowLayoutPanel, "mThumbnailFlowLayoutPanel");
            this.mThumbnailFlowLayoutPanel.BackColor = System.Drawing.Color.Transparent;
            this.mThumbnailFlowLayoutPanel.Name = "mThumbnailFlowLayoutPanel";
            // 
            // mThumbnailGroupBox
            // 
            this.mThumbnailGroupBox.BackColor = System.Drawing.Color.Transparent;
            this.mThumbnailGroupBox.Controls.Add(this.mNoThumbnailsLabel);
            this.mThumbnailGroupBox.Controls.Add(this.mThumbnailFlowLayoutPanel);
            resources.ApplyResources(this.mThumbnailGroupBox, "mThumbnailGroupBox");
            this.mThumbnailGroupBox.ForeColor = System.Drawing.Color.Black;
            this.mThumbnailGroupBox.Name = "mThumbnailGroupBox";
            this.mThumbnailGroupBox.TabStop = false;
            // 
            // mNoThumbnailsLabel
            // 
            this.mNoThumbnailsLabel.BackColor = System.Drawing.Color.Transparent;
            this.mNoThumbnailsLabel.ForeColor = System.Drawing.SystemColors.ControlDark;
            resources.ApplyResources(this.mNoThumbnailsLabel, "mNoThumbnailsLabel");
            this.mNoThumbnailsLabel.Name = "mNoThumbnailsLabel";
            // 
            // mSearchButton
            // 
            this.mSearchButton.BackColor = System.Drawing.SystemColors.Control;
            this.mSearchButton.Cursor = System.Windows.Forms.Cursors.Hand;
            this.mSearchButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.mSearchButton.FlatAppearance.BorderSize = 0;
            resources.ApplyResources(this.mSearchButton, "mSearchButton");
            this.mSearchButton.Name = "mSearchButton";
            this.mSearchButton.UseVisualStyleBackColor = false;
            this.mSearchButton.Click += new System.EventHandler(this.mSearchButton_Click);
            // 
            // mCancelButton
            // 
            this.mCancelButton.BackColor = System.Drawing.SystemColors.Control;
            this.mCancelButton.Cursor = System.Windows.Forms.Cursors.Hand;
            this.mCancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.mCancelButton.FlatAppearance.BorderSize = 0;
            resources.ApplyResources(this.mCancelButton, "mCancelButton");
            this.mCancelButton.Name = "mCancelButton";
            this.mCancelButton.UseVisualStyleBackColor = false;
            // 
            // mSelectNoneLinkLabel
            // 
            this.mSelectNoneLinkLabel.BackColor = System.Drawing.Color.Transparent;
            resources.ApplyResources(this.mSelectNoneLinkLabel, "mSelectNoneLinkLabel");
            this.mSelectNoneLinkLabel.ForeColor = System.Drawing.SystemColors.WindowText;
            this.mSelectNoneLinkLabel.Name = "mSelectNoneLinkLabel";
            this.mSelectNoneLinkLabel.TabStop = true;
            this.mSelectNoneLinkLabel.UseCompatibleTextRendering = true;
            this.mSelectNoneLinkLabel.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.mSelectNoneLinkLabel_LinkClicked);
            // 
            // mSelectAllLinkLabel
            // 
            this.mSelectAllLinkLabel.BackColor = System.Drawing.Color.Transparent;
            resources.ApplyResources(this.mSelectAllLinkLabel, "mSelectAllLinkLabel");
            this.mSelectAllLinkLabel.ForeColor = System.Drawing.SystemColors.WindowText;
            this.mSelectAllLinkLabel.Name = "mSelectAllLinkLabel";
            this.mSelectAllLinkLabel.TabStop = true;
            this.mSelectAllLinkLabel.UseCompatibleTextRendering = true;
            this.mSelectAllLinkLabel.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.mSelectAllLinkLabel_LinkClicked);
            // 
            // mLogoPic
            // 
            this.mLogoPic.BackColor = System.Drawing.Color.Transparent;
            resources.ApplyResources(this.mLogoPic, "mLogoPic");
            this.mLogoPic.Name = "mLogoPic";
            this.mLogoPic.TabStop = false;
            // 
            // mDescriptionLabel
            // 
            this.mDescriptionLabel.BackColor = System.Drawing.Color.Transparent;
            resources.ApplyResources(this.mDescriptionLabel, "mDescriptionLabel");
            this.mDescriptionLabel.Name = "mDescriptionLabel";
            // 
            // TagsListForm
            // 
            this.AcceptButton = this.mSearchButton;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.Window;
            this.CancelButton = this.mCancelButton;
            this.Controls.Add(this.mDescriptionLabel);
            this.Controls.Add(this.mLogoPic);
            this.Controls.Add(this.mSelectNoneLinkLabel);
            this.Controls.Add(this.mSelectAllLinkLabel);
            this.Controls.Add(this.mSearchButton);
            this.Controls.Add(this.mCancelButton);
            this.Controls.Add(this.mThumbnailGroupBox);
            this.Controls.Add(this.mTagsListView);
            this.Controls.Add(this.mSelectTagsLabel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
            this.Name = "TagsListForm";
            this.Load += new System.EventHandler(this.TagsListForm_Load);
            this.mThumbnailGroupBox.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.mLogoPic)).EndInit();
            this.ResumeLayout(false);

		}
		#endregion

	}

}
