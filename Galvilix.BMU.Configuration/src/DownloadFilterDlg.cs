/*
 * Shows a modal picker that reads a share's gallery feed and lets the user narrow its photos and
 * videos by tags, rating, size and type, showing how many items match and their total size. The
 * constructor builds the feed URL. Load then disables the filters and starts two threads: one
 * parses the feed into mPictureMap and sums the totals; the other moves to the UI thread, waits on
 * mbPictureMapThreadActive, fills the tag list, re-enables the controls and restores any previous
 * selection. After that, the filter controls' events run MatchSection, which filters mPictureMap
 * and writes the public mSelected counters. Select packs the control states into mSelectedFilter,
 * and closing the form aborts any thread that is still running.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Threading;
using DevComponents.DotNetBar;
using Galvilix.EvriMex.Utility;

namespace Galvilix.BMU.Configuration
{
    /// <summary>
    /// A modal dialog that loads a gallery feed on background threads and filters its items. When
    /// closed with Select, it leaves the chosen filter in mSelectedFilter.
    /// </summary>
    public class DownloadFilterDlg : Office2007Form
    {
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Panel mBottomPanel;
        private System.Windows.Forms.Panel mLeftPanel;
        private DowloadFilterByRatings dowloadFilterByRatings;
        private DownloadFilterByPhotoTags downloadFilterByPhotoTags;
        private System.Windows.Forms.Splitter mSplitter;
        private System.Windows.Forms.Panel mMainPanel;
        private System.Windows.Forms.Panel mRightPanel;
        private DownloadFilterThumbnailPreview downloadFilterThumbnailPreview;
        private System.Windows.Forms.Button mCancelButton;
        private System.Windows.Forms.Button mSelectButton;
        private DownloadFilterBySize downloadFilterBySize1;
        private DownloadFilterByFileType downloadFilterByFileType1;
        private System.Windows.Forms.Button mShowThumbnailButton;
        private System.Windows.Forms.Label mVideoCountValueLabel;
        private System.Windows.Forms.Label mPhotoCountValueLabel;
        private System.Windows.Forms.Label mVideoCountLabel;
        private System.Windows.Forms.Label mPhotoCountLabel;
        private System.Windows.Forms.GroupBox mFileStats;
        private System.Windows.Forms.Label mVideoSizeLabel;
        private System.Windows.Forms.Label mPhotoSizeLabel;
        private System.Windows.Forms.Label mLoadingLabel;
        private System.Windows.Forms.PictureBox mLoadingPic;

        /// <summary>
        /// MatchSection reads this to skip the preview. It is set and cleared within the Load
        /// handler.
        /// </summary>
        private bool mLoadingForm = false;
        /// <summary>
        /// ConstructFeedUrl sets this from the configured gallery base URL and the share name.
        /// ConstructPictureTable reads it once on PictureMapThread.
        /// </summary>
        private string mFeedUrl = string.Empty;        
        /// <summary>
        /// Assigned on PictureMapThread from RssReader.GetFeed. Its items are turned into Picture
        /// entries in mPictureMap.
        /// </summary>
        private RssFeed mRssFeed;
        /// <summary>
        /// These four totals are only increased, by ConstructPictureTable as it reads each image,
        /// video or audio item. PopulateTagListView reads them after the wait flag clears. Counts
        /// are item counts and sizes are bytes.
        /// </summary>
        private long mTotalVideos = 0;
        private long mTotalPhotos = 0;
        private long mTotalPhotosSize = 0;
        private long mTotalVideosSize = 0;
        /// <summary>
        /// Comes from the constructor's is_public argument. The thumbnail button and preview
        /// generation both check it.
        /// </summary>
        private bool mbPublicShare = false;
        /// <summary>
        /// Set once by the View Thumbnails button. From then on MatchSection regenerates the
        /// preview on every filter change.
        /// </summary>
        private bool mbViewThumbnail = false;

        /// <summary>
        /// Written only by SetPhotoStat and SetVideoStat, so they hold either the load totals or
        /// the latest MatchSection result. The sizes are in whole MB, not bytes.
        /// </summary>
        public long mSelectedPhotos = 0;
        public long mSelectedVideos = 0;
        public long mSelectedVideosSize = 0;
        public long mSelectedPhotosSize = 0;

        /// <summary>
        /// Starts true so that PopulateTagListView waits even if it reaches its loop before
        /// PictureMapThread has begun work.
        /// </summary>
        private bool mbPictureMapThreadActive = true;
        /// <summary>
        /// The caller's earlier filter, possibly null. MakePreviousSelection reads the keys
        /// FilterLogic, FileSize, StarRating and Tags from it, the same keys mSelectButton_Click
        /// writes.
        /// </summary>
        private Hashtable mPrevSettings = null;
        public Hashtable mSelectedFilter = new Hashtable();
        /// <summary>
        /// Keys are int indices from 0 and values are Picture objects, added on PictureMapThread.
        /// The filter controls stay disabled from Load until the wait loop ends, which keeps
        /// MatchSection off a half-built map.
        /// </summary>
        public Hashtable mPictureMap = new Hashtable();
        /// <summary>
        /// Both threads are kept in fields so FormClosing can check IsAlive and abort them.
        /// </summary>
        private Thread mListViewThread = null;
        private Thread mPictureMapThread = null;

        /// <summary>
        /// Sets the initial photo/video checkbox states and keeps the previous selections. The feed
        /// is not read until Load.
        /// </summary>
        public DownloadFilterDlg(string share, bool is_public, bool is_photo_checked, bool is_video_checked, Hashtable prevSelections)
        {
            // This must run first: every later line in the constructor reaches into controls it
            // creates.
            InitializeComponent();
            mbPublicShare = is_public;
            // Private shares never get thumbnails. PopulateTagListView repeats this after
            // SetControls(true) turns the button back on.
            if(!is_public)
            {
                mShowThumbnailButton.Enabled = false;
            }
            // This is stored only here. It is applied later, in PopulateTagListView, because
            // restoring tags needs the list items that only exist after the feed is read.
            mPrevSettings = prevSelections;
            ((CheckBox)downloadFilterByFileType1.Controls[0].Controls[1]).Checked = is_photo_checked;
            ((CheckBox)downloadFilterByFileType1.Controls[0].Controls[0]).Checked = is_video_checked;
            // The file type checkboxes are set above before these handlers are attached, so
            // construction does not trigger MatchSection.
            this.downloadFilterByPhotoTags.UpdateSelectedTags += new UpdateSelectedTagsHandler(downloadFilterByTags_UpdateSelectedTags);
            this.downloadFilterBySize1.UpdateSelectedSize += new UpdateSelectedSizeHandler(downloadFilterBySize1_UpdateSelectedSize);
            this.dowloadFilterByRatings.UpdateSelectedRating += new UpdateSelectedRatingsHandler(dowloadFilterByRatings_UpdateSelectedRating);
            this.dowloadFilterByRatings.UpdateRating += new UpdateRatingsCheckboxHandler(dowloadFilterByRatings_UpdateRating);
            this.downloadFilterByPhotoTags.UpdateTags += new UpdateTagsCheckboxHandler(downloadFilterByTags_UpdateTags);
            this.downloadFilterByFileType1.UpdateFileType += new UpdateSelectedFileType(downloadFilterByFileType1_UpdateFileType);
            this.downloadFilterByFileType1.UpdateVideoType += new UpdateSelectedVideoType(downloadFilterByFileType1_UpdateVideoType);
            this.downloadFilterThumbnailPreview.UpdateSelectedLogic += new UpdateSelectedLogicHandler(downloadFilterThumbnailPreview_UpdateSelectedLogic);
            // Only the URL is built here. Nothing touches the network until Load starts
            // PictureMapThread.
            ConstructFeedUrl(share);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Docks the tag, rating and size filters and the loading indicator in the left panel, and
        /// the preview, View Thumbnails button and stats box in the right panel. The file type
        /// control and the Cancel and Select buttons sit in the bottom panel. It also wires the
        /// Load and FormClosing handlers that start and stop the threads.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DownloadFilterDlg));
            this.mBottomPanel = new System.Windows.Forms.Panel();
            this.downloadFilterByFileType1 = new DownloadFilterByFileType();
            this.mCancelButton = new System.Windows.Forms.Button();
            this.mSelectButton = new System.Windows.Forms.Button();
            this.mLeftPanel = new System.Windows.Forms.Panel();
            this.mLoadingPic = new System.Windows.Forms.PictureBox();
            this.mLoadingLabel = new System.Windows.Forms.Label();
            this.downloadFilterBySize1 = new DownloadFilterBySize();
            this.dowloadFilterByRatings = new DowloadFilterByRatings();
            this.downloadFilterByPhotoTags = new DownloadFilterByPhotoTags();
            this.mSplitter = new System.Windows.Forms.Splitter();
            this.mMainPanel = new System.Windows.Forms.Panel();
            this.mRightPanel = new System.Windows.Forms.Panel();
            this.mFileStats = new System.Windows.Forms.GroupBox();
            this.mPhotoCountLabel = new System.Windows.Forms.Label();
            this.mVideoSizeLabel = new System.Windows.Forms.Label();
            this.mVideoCountLabel = new System.Windows.Forms.Label();
            this.mPhotoSizeLabel = new System.Windows.Forms.Label();
            this.mPhotoCountValueLabel = new System.Windows.Forms.Label();
            this.mVideoCountValueLabel = new System.Windows.Forms.Label();
            this.mShowThumbnailButton = new System.Windows.Forms.Button();
            this.downloadFilterThumbnailPreview = new DownloadFilterThumbnailPreview();
            this.mBottomPanel.SuspendLayout();
            this.mLeftPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.mLoadingPic)).BeginInit();
            this.mMainPanel.SuspendLayout();
            this.mRightPanel.SuspendLayout();
            this.mFileStats.SuspendLayout();
            this.SuspendLayout();
            // 
            // mBottomPanel
            // 
            this.mBottomPanel.Controls.Add(this.downloadFilterByFileType1);
            this.mBottomPanel.Controls.Add(this.mCancelButton);
            this.mBottomPanel.Controls.Add(this.mSelectButton);
            this.mBottomPanel.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.mBottomPanel.Location = new System.Drawing.Point(0, 410);
            this.mBottomPanel.Name = "mBottomPanel";
            this.mBottomPanel.Size = new System.Drawing.Size(606, 58);
            this.mBottomPanel.TabIndex = 0;
            // 
            // downloadFilterByFileType1
            // 
            this.downloadFilterByFileType1.Font = new System.Drawing.Font("Times New Roman", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.downloadFilterByFileType1.Location = new System.Drawing.Point(39, 68);
            this.downloadFilterByFileType1.Name = "downloadFilterByFileType1";
            this.downloadFilterByFileType1.Size = new System.Drawing.Size(305, 85);
            this.downloadFilterByFileType1.TabIndex = 3;
            // 
            // mCancelButton
            // 
            this.mCancelButton.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.mCancelButton.Location = new System.Drawing.Point(383, 17);
            this.mCancelButton.Name = "mCancelButton";
            this.mCancelButton.Size = new System.Drawing.Size(85, 25);
            this.mCancelButton.TabIndex = 1;
            this.mCancelButton.Text = "Cancel";
            this.mCancelButton.UseVisualStyleBackColor = true;
            this.mCancelButton.Click += new System.EventHandler(this.mCancelButton_Click);
            // 
            // mSelectButton
            // 
            this.mSelectButton.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.mSelectButton.Location = new System.Drawing.Point(488, 17);
            this.mSelectButton.Name = "mSelectButton";
            this.mSelectButton.Size = new System.Drawing.Size(84, 25);
            this.mSelectButton.TabIndex = 0;
            this.mSelectButton.Text = "Select";
            this.mSelectButton.UseVisualStyleBackColor = true;
            this.mSelectButton.Click += new System.EventHandler(this.mSelectButton_Click);
            // 
            // mLeftPanel
            // 
            this.mLeftPanel.Controls.Add(this.mLoadingPic);
            this.mLeftPanel.Controls.Add(this.mLoadingLabel);
            this.mLeftPanel.Controls.Add(this.downloadFilterBySize1);
            this.mLeftPanel.Controls.Add(this.dowloadFilterByRatings);
            this.mLeftPanel.Controls.Add(this.downloadFilterByPhotoTags);
            this.mLeftPanel.Dock = System.Windows.Forms.DockStyle.Left;
            this.mLeftPanel.Location = new System.Drawing.Point(0, 0);
            this.mLeftPanel.Name = "mLeftPanel";
            this.mLeftPanel.Size = new System.Drawing.Size(316, 410);
            this.mLeftPanel.TabIndex = 2;
            // 
            // mLoadingPic
            // 
            this.mLoadingPic.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.mLoadingPic.Image = ((System.Drawing.Image)(resources.GetObject("mLoadingPic.Image")));
            this.mLoadingPic.Location = new System.Drawing.Point(16, 334);
            this.mLoadingPic.Name = "mLoadingPic";
            this.mLoadingPic.Size = new System.Drawing.Size(30, 24);
            this.mLoadingPic.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
            this.mLoadingPic.TabIndex = 5;
            this.mLoadingPic.TabStop = false;
            // 
            // mLoadingLabel
            // 
            this.mLoadingLabel.AutoSize = true;
            this.mLoadingLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F);
            this.mLoadingLabel.ForeColor = System.Drawing.SystemColors.ControlText;
            this.mLoadingLabel.Location = new System.Drawing.Point(52, 340);
            this.mLoadingLabel.Name = "mLoadingLabel";
            this.mLoadingLabel.Size = new System.Drawing.Size(143, 16);
            this.mLoadingLabel.TabIndex = 4;
            this.mLoadingLabel.Text = "Loading, please wait ...";
            // 
            // downloadFilterBySize1
            // 
            this.downloadFilterBySize1.Location = new System.Drawing.Point(12, 230);
            this.downloadFilterBySize1.Name = "downloadFilterBySize1";
            this.downloadFilterBySize1.Size = new System.Drawing.Size(305, 83);
            this.downloadFilterBySize1.TabIndex = 2;
            // 
            // dowloadFilterByRatings
            // 
            this.dowloadFilterByRatings.Location = new System.Drawing.Point(12, 175);
            this.dowloadFilterByRatings.Name = "dowloadFilterByRatings";
            this.dowloadFilterByRatings.Size = new System.Drawing.Size(307, 53);
            this.dowloadFilterByRatings.TabIndex = 1;
            // 
            // downloadFilterByPhotoTags
            // 
            this.downloadFilterByPhotoTags.Location = new System.Drawing.Point(12, 5);
            this.downloadFilterByPhotoTags.Name = "downloadFilterByPhotoTags";
            this.downloadFilterByPhotoTags.Size = new System.Drawing.Size(307, 173);
            this.downloadFilterByPhotoTags.TabIndex = 0;
            // 
            // mSplitter
            // 
            this.mSplitter.Location = new System.Drawing.Point(316, 0);
            this.mSplitter.Name = "mSplitter";
            this.mSplitter.Size = new System.Drawing.Size(3, 410);
            this.mSplitter.TabIndex = 3;
            this.mSplitter.TabStop = false;
            this.mSplitter.Visible = false;
            // 
            // mMainPanel
            // 
            this.mMainPanel.Controls.Add(this.mRightPanel);
            this.mMainPanel.Controls.Add(this.mSplitter);
            this.mMainPanel.Controls.Add(this.mLeftPanel);
            this.mMainPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.mMainPanel.Location = new System.Drawing.Point(0, 0);
            this.mMainPanel.Name = "mMainPanel";
            this.mMainPanel.Size = new System.Drawing.Size(606, 410);
            this.mMainPanel.TabIndex = 1;
            // 
            // mRightPanel
            // 
            this.mRightPanel.Controls.Add(this.mFileStats);
            this.mRightPanel.Controls.Add(this.mShowThumbnailButton);
            this.mRightPanel.Controls.Add(this.downloadFilterThumbnailPreview);
            this.mRightPanel.Dock = System.Windows.Forms.DockStyle.Right;
            this.mRightPanel.Location = new System.Drawing.Point(322, 0);
            this.mRightPanel.Name = "mRightPanel";
            this.mRightPanel.Size = new System.Drawing.Size(284, 410);
            this.mRightPanel.TabIndex = 4;
            // 
            // mFileStats
            // 
            this.mFileStats.Controls.Add(this.mPhotoCountLabel);
            this.mFileStats.Controls.Add(this.mVideoSizeLabel);
            this.mFileStats.Controls.Add(this.mVideoCountLabel);
            this.mFileStats.Controls.Add(this.mPhotoSizeLabel);
            this.mFileStats.Controls.Add(this.mPhotoCountValueLabel);
            this.mFileStats.Controls.Add(this.mVideoCountValueLabel);
            this.mFileStats.Location = new System.Drawing.Point(9, 308);
            this.mFileStats.Name = "mFileStats";
            this.mFileStats.Size = new System.Drawing.Size(269, 79);
            this.mFileStats.TabIndex = 9;
            this.mFileStats.TabStop = false;
            this.mFileStats.Text = "Metadata";
            // 
            // mPhotoCountLabel
            // 
            this.mPhotoCountLabel.AutoSize = true;
            this.mPhotoCountLabel.Location = new System.Drawing.Point(6, 26);
            this.mPhotoCountLabel.Name = "mPhotoCountLabel";
            this.mPhotoCountLabel.Size = new System.Drawing.Size(40, 13);
            this.mPhotoCountLabel.TabIndex = 3;
            this.mPhotoCountLabel.Text = "Photos";
            // 
            // mVideoSizeLabel
            // 
            this.mVideoSizeLabel.AutoSize = true;
            this.mVideoSizeLabel.Location = new System.Drawing.Point(172, 55);
            this.mVideoSizeLabel.Name = "mVideoSizeLabel";
            this.mVideoSizeLabel.Size = new System.Drawing.Size(32, 13);
            this.mVideoSizeLabel.TabIndex = 8;
            this.mVideoSizeLabel.Text = "0 MB";
            // 
            // mVideoCountLabel
            // 
            this.mVideoCountLabel.AutoSize = true;
            this.mVideoCountLabel.Location = new System.Drawing.Point(6, 55);
            this.mVideoCountLabel.Name = "mVideoCountLabel";
            this.mVideoCountLabel.Size = new System.Drawing.Size(39, 13);
            this.mVideoCountLabel.TabIndex = 4;
            this.mVideoCountLabel.Text = "Videos";
            // 
            // mPhotoSizeLabel
            // 
            this.mPhotoSizeLabel.AutoSize = true;
            this.mPhotoSizeLabel.Location = new System.Drawing.Point(172, 26);
            this.mPhotoSizeLabel.Name = "mPhotoSizeLabel";
            this.mPhotoSizeLabel.Size = new System.Drawing.Size(13, 13);
            this.mPhotoSizeLabel.TabIndex = 7;
            this.mPhotoSizeLabel.Text = "0";
            // 
            // mPhotoCountValueLabel
            // 
            this.mPhotoCountValueLabel.AutoSize = true;
            this.mPhotoCountValueLabel.Location = new System.Drawing.Point(62, 26);
            this.mPhotoCountValueLabel.Name = "mPhotoCountValueLabel";
            this.mPhotoCountValueLabel.Size = new System.Drawing.Size(13, 13);
            this.mPhotoCountValueLabel.TabIndex = 5;
            this.mPhotoCountValueLabel.Text = "0";
            // 
            // mVideoCountValueLabel
            // 
            this.mVideoCountValueLabel.AutoSize = true;
            this.mVideoCountValueLabel.Location = new System.Drawing.Point(61, 55);
            this.mVideoCountValueLabel.Name = "mVideoCountValueLabel";
            this.mVideoCountValueLabel.Size = new System.Drawing.Size(13, 13);
            this.mVideoCountValueLabel.TabIndex = 6;
            this.mVideoCountValueLabel.Text = "0";
            // 
            // mShowThumbnailButton
            // 
            this.mShowThumbnailButton.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.mShowThumbnailButton.Location = new System.Drawing.Point(74, 281);
            this.mShowThumbnailButton.Name = "mShowThumbnailButton";
            this.mShowThumbnailButton.Size = new System.Drawing.Size(130, 25);
            this.mShowThumbnailButton.TabIndex = 2;
            this.mShowThumbnailButton.Text = "View Thumbnails";
            this.mShowThumbnailButton.UseVisualStyleBackColor = true;
            this.mShowThumbnailButton.Click += new System.EventHandler(this.mShowThumbnailButton_Click);
            // 
            // downloadFilterThumbnailPreview
            // 
            this.downloadFilterThumbnailPreview.Location = new System.Drawing.Point(-3, 16);
            this.downloadFilterThumbnailPreview.Name = "downloadFilterThumbnailPreview";
            this.downloadFilterThumbnailPreview.Size = new System.Drawing.Size(284, 255);
            this.downloadFilterThumbnailPreview.TabIndex = 0;
            // 
            // DownloadFilterDlg
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.BackColor = System.Drawing.Color.WhiteSmoke;
            this.ClientSize = new System.Drawing.Size(606, 468);
            this.Controls.Add(this.mMainPanel);
            this.Controls.Add(this.mBottomPanel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "DownloadFilterDlg";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Select Items to Download";
            this.Load += new System.EventHandler(this.mDownloadFilterDlg_Load);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.DownloadFilterDlg_FormClosing);
            this.mBottomPanel.ResumeLayout(false);
            this.mLeftPanel.ResumeLayout(false);
            this.mLeftPanel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.mLoadingPic)).EndInit();
            this.mMainPanel.ResumeLayout(false);
            this.mRightPanel.ResumeLayout(false);
            this.mFileStats.ResumeLayout(false);
            this.mFileStats.PerformLayout();
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Only builds the URL. ConstructPictureTable URL-encodes it when the feed is read.
        /// </summary>
        public void ConstructFeedUrl(string share)
        {
            mFeedUrl = Galvilix.Utility.ConfigManager.Instance.Gallery_Base_Url + "/" + share;
        }

        #region Events
        /// <summary>
        /// Every handler below ignores its sender and event args and recomputes from the current
        /// control states, so the order in which the events arrive does not change the result.
        /// </summary>
        void downloadFilterThumbnailPreview_UpdateSelectedLogic(object sender, EventArgs e)
        {
            MatchSection();
        }

        void downloadFilterByFileType1_UpdateVideoType(object sender, EventArgs e)
        {
            MatchSection();
        }

        void downloadFilterByFileType1_UpdateFileType(object sender, EventArgs e)
        {
            MatchSection();
        }

        void dowloadFilterByRatings_UpdateRating(object sender, RatingListEventArgs e)
        {
            MatchSection();
        }

        void dowloadFilterByRatings_UpdateSelectedRating(object sender, RatingListEventArgs e)
        {
            MatchSection();
        }

        void downloadFilterByTags_UpdateTags(object sender, TagListEventArgs e)
        {
            MatchSection();
        }

        void downloadFilterByTags_UpdateSelectedTags(object sender, TagListEventArgs e)
        {
            MatchSection();
        }

        void downloadFilterBySize1_UpdateSelectedSize(object sender, SizeListEventArgs e)
        {
            MatchSection();
        }
        #endregion

        #region Helper Functions
        /// <summary>
        /// Rewrites the "/100/" segment of a thumbnail URL to the requested variant. Other sizes,
        /// or a URL without "/100/", come back unchanged.
        /// </summary>
        public string GetThumbnailSize(string thumbnailUrl,int size)
        {
            string imgSize = string.Empty;
            // String.Replace changes every "/100/" in the URL, not only the first. For example,
            // ".../100/a.jpg" with size 200 becomes ".../200_sq/a.jpg", while size 25 gives the
            // "/25/" form with no "_sq".
            switch(size)
            {
                case 25:
                    imgSize = thumbnailUrl.Replace("/100/","/25/"); break;
                case 50:
                    imgSize = thumbnailUrl.Replace("/100/", "/50_sq/"); break;
                case 100:
                    imgSize = thumbnailUrl.Replace("/100/", "/100_sq/"); break;
                case 200:
                    imgSize = thumbnailUrl.Replace("/100/", "/200_sq/"); break;
                default:
                    imgSize = thumbnailUrl; break;
            }
            return imgSize;
        }
        /// <summary>
        /// Converts bytes to megabytes, with 1 MB = 1,048,576 bytes.
        /// </summary>
        private double GetSizeInMB(long lengthinbytes)
        {
            double sizeinmb = 0;
            int number = 1048576;
            try
            {
                // Both operands are integers, so the division truncates before the value becomes a
                // double. Sizes are whole megabytes: 1,572,864 bytes gives 1, not 1.5.
                double sizeinbytes = lengthinbytes / number;
                sizeinmb = sizeinbytes;
            }
            catch (Exception)
            { }
            // Stays 0 if the try block does not assign it, so a zero byte count and any byte count
            // under 1,048,576 both report 0 MB.
            return sizeinmb;
        }
        /// <summary>
        /// True when the size in whole megabytes is below 100.
        /// </summary>
        private bool IsLessThan100(long lengthinbytes)
        {
            bool mb = false;
            int number = 1048576;
            try
            {
                // This is integer division too. 104,857,599 bytes gives 99 and passes; 104,857,600
                // bytes gives 100 and fails.
                double sizeinbytes = lengthinbytes / number;
               if(sizeinbytes < 100)
               {
                   mb = true;
               }
               else
               {
                   mb = false;
               }
            }
            catch (Exception)
            { }
            return mb;
        }
        /// <summary>
        /// Each IsMatch method has the same shape. With its checkbox off it returns fDefault
        /// untouched; with it on it returns the real test. That is how one method serves both the
        /// OR and the AND branch.
        /// </summary>
        private bool IsMatchTag(Picture item, bool fDefault)
        {
            bool fMatch = fDefault;
            bool bCheck = false;
            // Controls[0].Controls[3] is the tags checkbox and Controls[0].Controls[1] the tag
            // list view, the same indices SetControls and PopulateTagListView use.
            bCheck = ((CheckBox)downloadFilterByPhotoTags.Controls[0].Controls[3]).Checked;
            // If the tags checkbox is on but no tag is checked, the result is false whatever
            // fDefault is. In AND mode no item then matches.
            if (bCheck)
            {
                fMatch = false;
                ListView items = downloadFilterByPhotoTags.Controls[0].Controls[1] as ListView;
                ArrayList selecteditems = new ArrayList();
                if (items != null && items.Items != null)
                {
                    // The checked tag texts are gathered again for every item, since this runs
                    // once per item from MatchSectionHelper.
                    foreach (ListViewItem listItem in items.Items)
                    {
                        if (listItem.Checked == true)
                        {
                            selecteditems.Add(listItem.Text);
                        }
                    }
                    if (selecteditems != null && selecteditems.Count > 0)
                    {
                        foreach (string tag in selecteditems)
                        {
                            // An item with no tag list never matches while the tags filter is on,
                            // whatever tags are checked.
                            if (item.Tag != null)
                            {
                                foreach (string pictag in item.Tag)
                                {
                                    // This is an exact, case-sensitive string comparison, and one
                                    // shared tag is enough to match.
                                    if (tag == pictag)
                                    {
                                        fMatch = true;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return fMatch;
        }
        private bool IsMatchFileType(Picture item, bool fDefault)
        {
            bool fMatch = fDefault;
            bool bCheck = false;
            // Controls[0].Controls[1] is the checkbox the constructor sets from is_photo_checked.
            // MatchSection calls this with fDefault false, so an unchecked box always means no
            // photo match.
            bCheck = ((CheckBox)downloadFilterByFileType1.Controls[0].Controls[1]).Checked;
            if (bCheck)
            {
                fMatch = false;
                // 7 is the value ConstructPictureTable sets for image enclosures.
                if (item.FileType == 7)
                {
                    fMatch = true;
                }
            }
            return fMatch;
        }
        private bool IsMatchVideoType(Picture item, bool fDefault)
        {
            bool fMatch = fDefault;
            bool bCheck = false;
            // Controls[0].Controls[0] is the checkbox the constructor sets from is_video_checked.
            // As with photos, only false is ever passed as fDefault.
            bCheck = ((CheckBox)downloadFilterByFileType1.Controls[0].Controls[0]).Checked;
            if (bCheck)
            {
                fMatch = false;
                // 6 is the value ConstructPictureTable sets for video and audio enclosures.
                if (item.VideoType == 6)
                {
                    fMatch = true;
                }
            }
            return fMatch;
        }
        private bool IsMatchRating(Picture item, bool fDefault)
        {
            bool fMatch = fDefault;
            bool bCheck = false;
            bCheck = ((CheckBox)dowloadFilterByRatings.Controls[0].Controls[0]).Checked;
            if (bCheck)
            {
                fMatch = false;
                // SelectedStar is read as a double so it can be compared directly with the item's
                // double Rating.
                double findrating = ((StarRatingControl)dowloadFilterByRatings.Controls[0].Controls[1]).SelectedStar;
                // An item passes when its rating is at least the selected star count. With 3 stars
                // selected, a rating of 3.5 passes and 2.9 does not.
                if (findrating <= item.Rating)
                {
                    fMatch = true;
                }
            }
            return fMatch;
        }
        private bool IsMatchSize(Picture item, bool fDefault)
        {
            bool fMatch = fDefault;
            bool bCheck = false;
            // The size checkbox sits one container deeper than the others, hence the extra
            // Controls[0].
            bCheck = ((CheckBox)downloadFilterBySize1.Controls[0].Controls[0].Controls[0]).Checked;
            if (bCheck)
            {
                fMatch = false;
                // ConstructPictureTable sets LessThan100MB only for image, video and audio
                // enclosures under 100 whole MB. An item of any other type therefore never passes
                // the size filter.
                if (item.LessThan100MB)
                {
                    fMatch = true;
                }
            }
            return fMatch;
        }
        /// <summary>
        /// True when the tags, size and rating checkboxes are all off. The photo/video checkboxes
        /// are not considered here.
        /// </summary>
        public bool NoSelection()
        {
            // MatchSectionHelper calls this once per item, so the three checkbox states are read
            // again on every loop pass.
            bool bNSelection = false;
            bool tags = false;
            bool size = false;
            bool rating = false;
            tags = ((CheckBox)downloadFilterByPhotoTags.Controls[0].Controls[3]).Checked;
            size = ((CheckBox)downloadFilterBySize1.Controls[0].Controls[0].Controls[0]).Checked;
            rating = ((CheckBox)dowloadFilterByRatings.Controls[0].Controls[0]).Checked;
            if (!tags && !size && !rating)
            {
                bNSelection = true;
            }
            return bNSelection;
        }
        /// <summary>
        /// Recomputes the photo/video counts and sizes for the current filter and refreshes the
        /// preview. Every filter change handler calls it.
        /// </summary>
        private void MatchSection()
        {
            int vcount = 0;
            int pcount = 0;
            long tvsize = 0;
            long tpsize = 0;
            // Tag, size and rating filtering is done first. The loop below only applies the
            // photo/video type checkboxes and tallies what remains.
            ArrayList matched = MatchSectionHelper();
            ArrayList matchedthumbnails = new ArrayList();
            foreach (Picture item in matched)
            {
                // The photo/video checkboxes are applied after the tag, size and rating logic, and
                // always as an AND. With both unchecked, nothing is counted.
                if (IsMatchFileType(item, false) || IsMatchVideoType(item, false))
                {
                    matchedthumbnails.Add(item.Thumbnail);
                    // An item counts as a photo or a video depending on which type marker is
                    // nonzero. Sizes sum in bytes and are converted to whole MB below.
                    if (item.FileType != 0)
                    {
                        pcount++;
                        tpsize += item.Size;
                    }
                    if (item.VideoType != 0)
                    {
                        vcount++;
                        tvsize += item.Size;
                    }
                }
            }
            // Bytes are summed before the conversion. For example, photos of 1,572,864 and
            // 1,048,576 bytes total 2,621,440 bytes and show as 2 MB, whereas converting each
            // first would give 1 + 1.
            SetPhotoStat(pcount, GetSizeInMB(tpsize));
            SetVideoStat(vcount, GetSizeInMB(tvsize));
            // Thumbnails are regenerated only after View Thumbnails has been clicked on a public
            // share, and not while Load is running.
            if (!mLoadingForm && mbPublicShare && mbViewThumbnail)
            {
                downloadFilterThumbnailPreview.GenerateThumbnails(matchedthumbnails);
            }
        }
        /// <summary>
        /// Returns the Picture items that pass the tag, size and rating filters under the current
        /// AND/OR choice. With none of those checkboxes on, every item passes.
        /// </summary>
        private ArrayList MatchSectionHelper()
        {

            // mLogic lives on the preview control. Here 0 takes the OR branch and any other value
            // takes the AND branch.
            int logic = downloadFilterThumbnailPreview.mLogic;
            ArrayList result = new ArrayList();
            ArrayList matched = new ArrayList();
            // The loop reads mPictureMap[x] by int key, so it depends on ConstructPictureTable
            // having used consecutive indices from 0.
            for (int x = 0; x < mPictureMap.Count; x++)
            {
                if (NoSelection())
                {
                    result.Add(((Picture)mPictureMap[x]).Thumbnail);
                    matched.Add(((Picture)mPictureMap[x]));
                }
                else
                {
                    // OR mode (mLogic 0) passes false as the default, so an unchecked filter
                    // cannot make an item match on its own.
                    if (logic == 0)
                    {
                        // For example, with tags on and "beach" checked and rating on at 3 stars,
                        // an item tagged "beach" and rated 1 passes here but fails the AND branch.
                        if (IsMatchTag(((Picture)mPictureMap[x]), false) ||
                            IsMatchSize(((Picture)mPictureMap[x]), false) ||
                            IsMatchRating(((Picture)mPictureMap[x]), false))
                        {
                            result.Add(((Picture)mPictureMap[x]).Thumbnail);
                            matched.Add(((Picture)mPictureMap[x]));
                        }
                    }
                    else
                    {
                        // AND mode passes true as the default, so a filter whose checkbox is off
                        // excludes nothing. Only checked filters must match.
                        if (IsMatchTag(((Picture)mPictureMap[x]), true) &&
                            IsMatchSize(((Picture)mPictureMap[x]), true) &&
                            IsMatchRating(((Picture)mPictureMap[x]), true))
                        {
                            result.Add(((Picture)mPictureMap[x]).Thumbnail);
                            matched.Add(((Picture)mPictureMap[x]));
                        }
                    }
                }
            }
            // Only the Picture list is returned. MatchSection builds its own thumbnail list from
            // it after the type check.
            return matched;
        }
        /// <summary>
        /// Runs on PictureMapThread. It reads the feed, builds mPictureMap as index to Picture and
        /// adds to the running totals; any exception is swallowed.
        /// </summary>
        private void ConstructPictureTable()
        {
            try
            {
                // The whole feed URL, base and share name, is passed through
                // HttpConnect.UrlEncoding before the feed is fetched.
                mRssFeed = RssReader.GetFeed(Galvilix.EvriMex.HttpConnect.UrlEncoding(mFeedUrl));
                int index = 0;
                foreach (RssItem item in mRssFeed.Items)
                {
                    Picture pic = new Picture();
                    if (item != null)
                    {
                        Thread.Sleep(1);
                        Application.DoEvents();
                        // Items without thumbnail URLs keep whatever Thumbnail a new Picture
                        // starts with. Such values still go into the thumbnail lists built later.
                        string thumbnails = item.ThumbnailUrls;
                        if (!string.IsNullOrEmpty(thumbnails))
                        {
                            // Requests size 50, which GetThumbnailSize maps to the "/50_sq/"
                            // variant.
                            string size100thumbnail = GetThumbnailSize(thumbnails, 50);
                            pic.Thumbnail = size100thumbnail;
                        }
                        string tags = item.Tags;
                        if (!string.IsNullOrEmpty(tags))
                        {
                            if (tags.Contains(","))
                            {
                                // For example, "beach, sunset" splits into "beach" and " sunset",
                                // and the Trim in the loop stores "sunset".
                                string[] ltags = tags.Split(',');
                                foreach (string tag in ltags)
                                {
                                    // The empty check comes before Trim. The middle piece of "a,
                                    // ,b" therefore becomes an empty tag, which
                                    // PopulateTagListView skips.
                                    if (!string.IsNullOrEmpty(tag))
                                    {
                                        pic.AddTag(tag.Trim());
                                    }
                                }
                            }
                            else
                            {
                                pic.AddTag(tags.Trim());
                            }
                        }
                        string rating = item.Ratings;
                        if (!string.IsNullOrEmpty(rating))
                        {
                            pic.Rating = Convert.ToDouble(rating.Trim());
                        }
                        string fileType = string.Empty;
                        fileType = item.Enclosure.Type;
                        if (!string.IsNullOrEmpty(fileType))
                        {
                            // Lower-casing makes the checks case-insensitive, so "Video/MP4" and
                            // "AUDIO/mpeg" both land in the video branch.
                            fileType = fileType.ToString().ToLower().Trim();
                            // Video and audio enclosures both count as videos. Both branches set
                            // the under-100 MB flag.
                            if (fileType.Contains("video") || fileType.Contains("audio"))
                            {
                                pic.VideoType = 6;
                                mTotalVideos++;
                                mTotalVideosSize += item.Enclosure.Length;
                                pic.Size = item.Enclosure.Length;
                                if (IsLessThan100(item.Enclosure.Length))
                                {
                                    pic.LessThan100MB = true;
                                }
                            }
                            else if (fileType.Contains("image"))
                            {
                                // Image items get the same LessThan100MB flag as video/audio.
                                pic.FileType = 7;
                                mTotalPhotos++;
                                mTotalPhotosSize += item.Enclosure.Length;
                                pic.Size = item.Enclosure.Length;
                                if (IsLessThan100(item.Enclosure.Length))
                                {
                                    pic.LessThan100MB = true;
                                }
                            }
                        }
                        // The index advances for null feed items too, so keys stay 0..Count-1,
                        // which the for loops over mPictureMap rely on.
                        mPictureMap.Add(index, pic);
                        index++;
                    }
                    else
                    {
                        mPictureMap.Add(index, null);
                        index++;
                    }
                }
                // The flag is cleared here, in the catch below and in FormClosing.
                // PopulateTagListView waits for it before reading mPictureMap.
                mbPictureMapThreadActive = false;
            }
            catch (Exception ex)
            {
                // The exception is only logged, and the dialog then continues with whatever part
                // of the map was built.
                Galvilix.Utility.DBG.INFO("DownloadFilter::ConstructPictureTable() " + ex.ToString());
                mbPictureMapThreadActive = false;
            }
          }
        /// <summary>
        /// The child indices here follow the layout inside each filter control. Reordering those
        /// controls breaks these casts.
        /// </summary>
        private void SetControls(bool set)
        {
            // While Select is disabled, the dialog cannot return a filter before the tag list has
            // been filled and the previous selection restored.
            mSelectButton.Enabled = set;
            ((CheckBox)downloadFilterByFileType1.Controls[0].Controls[0]).Enabled = set;
            ((CheckBox)downloadFilterByFileType1.Controls[0].Controls[1]).Enabled = set;
            ((CheckBox)downloadFilterByPhotoTags.Controls[0].Controls[3]).Enabled = set;
            downloadFilterByPhotoTags.Controls[0].Controls[2].Enabled = set;
            downloadFilterByPhotoTags.Controls[0].Controls[4].Enabled = set;
            ((CheckBox)downloadFilterBySize1.Controls[0].Controls[0].Controls[0]).Enabled = set;
            ((CheckBox)dowloadFilterByRatings.Controls[0].Controls[0]).Enabled = set;
            ((StarRatingControl)dowloadFilterByRatings.Controls[0].Controls[1]).Enabled = set;
            // Controls[0] of the preview control is disabled and enabled together with the
            // filters.
            downloadFilterThumbnailPreview.Controls[0].Enabled = set;
            mFileStats.Enabled = set;
            mShowThumbnailButton.Enabled = set;
        }
        private void SetLoading(bool set)
        {
            // Controls[0].Controls[0] of the tags control is the label PopulateTagListView reuses
            // for "Tags Not Found" after this hides it.
            downloadFilterByPhotoTags.Controls[0].Controls[0].Visible = set;
            downloadFilterThumbnailPreview.Controls[4].Controls[0].Visible = set;
            mLoadingLabel.Visible = set;
            mLoadingPic.Visible = set;
        }
        /// <summary>
        /// The size arrives already in whole MB, so the cast to long drops no fraction.
        /// </summary>
        private void SetPhotoStat(long count, double size)
        {
            // Both labels are wrapped in parentheses: a count of 12 shows as "(12)" and a size of
            // 3 as "(3 MB)".
            mPhotoCountValueLabel.Text = string.Format("({0})", count);
            mPhotoSizeLabel.Text = string.Format("({0} MB)", size);
            mSelectedPhotos = count;
            mSelectedPhotosSize = (long)size;
        }
        private void SetVideoStat(long count, double size)
        {
            mVideoCountValueLabel.Text = string.Format("({0})", count);
            mVideoSizeLabel.Text = string.Format("({0} MB)", size);
            // Mirrors SetPhotoStat for the video labels and the public video fields.
            mSelectedVideosSize = (long)size;
            mSelectedVideos = count;
        }

        #endregion

        private void mDownloadFilterDlg_Load(object sender, EventArgs e)
        {
            // This is true only while Load runs; the threads started below outlive it.
            mLoadingForm = true;
            // The stats read zero until PopulateTagListView writes the load totals or the restored
            // selection.
            SetPhotoStat(0, 0);
            SetVideoStat(0, 0);
            downloadFilterThumbnailPreview.Controls[4].Controls[0].Visible = false;
            // Everything the user can change stays disabled until PopulateTagListView calls
            // SetControls(true).
            SetControls(false);
            ThreadStart pictureMapStart = new ThreadStart(ConstructPictureTable);
            ThreadStart listViewStart = new ThreadStart(PopulateTagListView);
            mPictureMapThread = new Thread(pictureMapStart);
            mPictureMapThread.Name = "PictureMapThread";
            mListViewThread = new Thread(listViewStart);
            mListViewThread.Name = "ListViewThread";
            // Both threads start together. The list view thread waits on mbPictureMapThreadActive
            // until the picture map is built.
            mPictureMapThread.Start();
            mListViewThread.Start();
            mLoadingForm = false;
        }

        #region Threads
        private void PopulateTagListView()
        {
            try
            {
                // The whole body is marshalled to the UI thread because it touches the list view
                // and other controls. ListViewThread stays blocked in Invoke until the body
                // finishes.
                if (InvokeRequired)
                {
                    this.Invoke(new ThreadStart(PopulateTagListView));
                    return;
                }
                // Wait until the PictureMap is done being Constructed
                while (mbPictureMapThreadActive)
                {
                    // This loop runs on the UI thread. DoEvents keeps the dialog responsive while
                    // ConstructPictureTable fills mPictureMap on its own thread.
                    Thread.Sleep(100);
                    Application.DoEvents();
                }
                ArrayList tags = new ArrayList();
                ArrayList thumbnailurls = new ArrayList();
                if (mPictureMap != null)
                {
                    // By this point PictureMapThread has cleared the flag, so the map is no longer
                    // being added to.
                    for (int i = 0; i < mPictureMap.Count; i++)
                    {
                        ArrayList tg = ((Picture)mPictureMap[i]).Tag;
                        if (tg != null)
                        {
                            foreach (string str in tg)
                            {
                                if (str != string.Empty)
                                {
                                    // Duplicate tags across items appear once, in order of first
                                    // appearance. The comparison is case-sensitive.
                                    if (!tags.Contains(str))
                                    {
                                        tags.Add(str);
                                    }
                                }
                            }
                        }
                        // This gathers every item's thumbnail whatever the filters say. It feeds
                        // the unfiltered preview at the end of this method.
                        thumbnailurls.Add(((Picture)mPictureMap[i]).Thumbnail);
                    }
                }
                if (tags != null && tags.Count > 0)
                {
                    foreach (string t in tags)
                    {
                        ListViewItem item = new ListViewItem(t);
                        // mDontFire is set on the tags control for the additions and cleared once
                        // after the loop.
                        downloadFilterByPhotoTags.mDontFire = true;
                        ((ListView)downloadFilterByPhotoTags.Controls[0].Controls[1]).Items.Add(item);
                    }
                    downloadFilterByPhotoTags.mDontFire = false;
                }
                SetControls(true);
                // SetControls(true) enables the thumbnail button unconditionally, so it is
                // disabled again here for non-public shares.
                if (!mbPublicShare)
                {
                    mShowThumbnailButton.Enabled = false;
                }
                // Hides the loading label and picture along with the two preview and tag child
                // controls.
                SetLoading(false);
                if (tags != null && tags.Count == 0)
                {
                    // Without this, the tag box would show an empty list with no explanation.
                    downloadFilterByPhotoTags.Controls[0].Controls[0].Visible = true;
                    downloadFilterByPhotoTags.Controls[0].Controls[0].Text = "Tags Not Found";
                }
                // Without previous settings the stats show the load totals. These cover every
                // image and video/audio item, regardless of the type checkboxes.
                if (mPrevSettings != null && mPrevSettings.Count > 0)
                {
                    // The restored selection then sets the stats through MatchSection instead of
                    // the load totals.
                    MakePreviousSelection();
                }
                else
                {
                    SetVideoStat(mTotalVideos, GetSizeInMB(mTotalVideosSize));
                    SetPhotoStat(mTotalPhotos, GetSizeInMB(mTotalPhotosSize));
                }
                if (mbPublicShare && mbViewThumbnail)
                {
                    downloadFilterThumbnailPreview.GenerateThumbnails(thumbnailurls);
                }
            }
            catch (Exception ex)
            {
                Galvilix.Utility.DBG.INFO("DownloadFilter::PopulateTagListView() " + ex.ToString());
            }
        }
        #endregion

        private void MakePreviousSelection()
        {
            // The saved "FileExtension" entry is never read. The photo and video checkboxes keep
            // the states given to the constructor.
            bool size = false;
            bool rating = false;
            bool tags = false;
            bool thumbnail = false;
            try
            {
                downloadFilterByPhotoTags.mLoadingPrevSelection = true;
                // All four keys must be present with these types. A missing key throws on the
                // cast, and the catch below leaves the remaining selections unapplied.
                thumbnail = ((SelectedLogic)mPrevSettings["FilterLogic"]).LogicEnabled;
                // Each flag decides whether its part is restored. An entry whose flag is false
                // leaves that control as it was after loading.
                size = ((SelectedSize)mPrevSettings["FileSize"]).SizeEnable;
                rating = ((SelectedRating)mPrevSettings["StarRating"]).RatingEnable;
                tags = ((SelectedTags)mPrevSettings["Tags"]).TagEnabled;
                
                //Logic
                if (thumbnail)
                {
                    // Any LogicType other than "OR" or "AND" leaves mLogic unchanged.
                    if (((SelectedLogic)mPrevSettings["FilterLogic"]).LogicType == "OR")
                    {
                        downloadFilterThumbnailPreview.mLogic = 0;
                    }
                    else if (((SelectedLogic)mPrevSettings["FilterLogic"]).LogicType == "AND")
                    {
                        downloadFilterThumbnailPreview.mLogic = 1;
                    }
                }
                //Size
                if (size)
                {
                    ((CheckBox)this.downloadFilterBySize1.Controls[0].Controls[0].Controls[0]).Checked = true;
                }
                //Ratings
                if (rating)
                {
                    // The star control takes an int, so a saved rating of 3.5 is restored as 3.
                    int findrating = (int)((SelectedRating)mPrevSettings["StarRating"]).Rating;
                    ((StarRatingControl)dowloadFilterByRatings.Controls[0].Controls[1]).SelectedStar = findrating;
                    ((CheckBox)dowloadFilterByRatings.Controls[0].Controls[0]).Checked = true;
                }
                //Tags
                if (tags)
                {
                    ArrayList tagList = new ArrayList();
                    // Saved tags that are not in the loaded list are dropped. The match is exact
                    // and case-sensitive, so "Beach" does not restore "beach".
                    tagList = ((SelectedTags)mPrevSettings["Tags"]).SelectedTag;
                    downloadFilterByPhotoTags.mDontFire = true;
                    foreach (ListViewItem item in ((ListView)downloadFilterByPhotoTags.Controls[0].Controls[1]).Items)
                    {
                        foreach (string name in tagList)
                        {
                            if (item.Text == name)
                            {
                                item.Checked = true;
                            }
                        }
                    }
                    downloadFilterByPhotoTags.mDontFire = false;
                }
                downloadFilterByPhotoTags.mLoadingPrevSelection = false;
                // MatchSection runs once, after every saved part has been applied, so the stats
                // and preview reflect the combined selection.
                MatchSection();
            }
            catch
            { }
        }

        private void DownloadFilterDlg_FormClosing(object sender, FormClosingEventArgs e)
        {
            try
            {
                // Either thread may still be running if the dialog is closed while the feed is
                // loading.
                if (mPictureMapThread != null && mPictureMapThread.IsAlive == true)
                {
                    mPictureMapThread.Abort();
                }
                if (mListViewThread != null && mListViewThread.IsAlive == true)
                {
                    // The wait loop in PopulateTagListView runs on the UI thread. Clearing the
                    // flag lets that loop exit while the form closes.
                    mbPictureMapThreadActive = false;
                    mListViewThread.Abort();
                }
            }
            catch (Exception ex)
            {
                Galvilix.Utility.DBG.INFO("DownloadFilter::FormClosing" + ex.ToString());
            }
        }

        #region Click Events

        /// <summary>
        /// The table is rebuilt from the controls on every click, so only the last click's states
        /// are kept.
        /// </summary>
        private void mSelectButton_Click(object sender, EventArgs e)
        {
            // The table is cleared first so the Add calls below do not throw on a duplicate key
            // when Select is clicked again.
            mSelectedFilter.Clear();
            //Tags
            ListView lvTag = (ListView)(downloadFilterByPhotoTags.Controls[0].Controls[1] as ListView);
            SelectedTags sTag = new SelectedTags();
            foreach (ListViewItem item in lvTag.Items)
            {
                if (item.Checked == true)
                {
                    sTag.AddTag(item.Text);
                }
            }
            // TagEnabled turns on only when at least one tag is checked. An empty selection is
            // stored with the flag off.
            if (sTag.SelectedTag.Count > 0)
            {
                sTag.TagEnabled = true;
            }
            //Ratings
            double findrating = ((StarRatingControl)dowloadFilterByRatings.Controls[0].Controls[1]).SelectedStar;
            SelectedRating sRating = new SelectedRating();
            // A rating is recorded whenever a star is selected, without reading the rating
            // checkbox. Tags above likewise depend only on which items are checked.
            if (findrating > 0)
            {
                sRating.Rating = findrating;
                sRating.RatingEnable = true;
            }
            //Size
            CheckBox ckSize = (CheckBox)downloadFilterBySize1.Controls[0].Controls[0].Controls[0];
            SelectedSize sSize = new SelectedSize();
            if (ckSize.Checked == true)
            {
                // 100 is the same 100 MB limit IsLessThan100 applies during the load.
                sSize.Size = 100;
                sSize.SizeEnable = true;
            }
            //Type
            SelectedFileType sFileType = new SelectedFileType();
            bool video = ((CheckBox)downloadFilterByFileType1.Controls[0].Controls[0]).Checked;
            bool photo = ((CheckBox)downloadFilterByFileType1.Controls[0].Controls[1]).Checked;
            if (video || photo)
            {
                if (video)
                {
                    sFileType.FileType = "Video";
                }
                else if(photo)
                {
                    sFileType.FileType = "Photo";
                }
                sFileType.FileTypeEnable = true;
            }
            // Both checked overrides the single value set above. The stored result is "Photo",
            // "Video" or "Photo,Video".
            if (video && photo)
            {
                sFileType.FileType = "Photo,Video";
                sFileType.FileTypeEnable = true;
            }
            else if (video || photo)
            {
                if (video)
                {
                    sFileType.FileType = "Video";
                }
                else if (photo)
                {
                    sFileType.FileType = "Photo";
                }
                sFileType.FileTypeEnable = true;
            }
            
            //Logic
            SelectedLogic logic = new SelectedLogic();
            // Only 1 is stored as "AND". Every other value is stored as "OR".
            if (downloadFilterThumbnailPreview.mLogic == 1)
            {
                logic.LogicType = "AND";
            }
            else
            {
                logic.LogicType = "OR";
            }
            // LogicEnabled means at least one filter was recorded. MakePreviousSelection applies
            // the logic type only when it is set.
            if (sTag.TagEnabled || sRating.RatingEnable || sSize.SizeEnable || sFileType.FileTypeEnable)
            {
                logic.LogicEnabled = true;
            }
            else
            {
                logic.LogicEnabled = false;
            }
            // Five keys are written, and MakePreviousSelection reads back four of them;
            // "FileExtension" is the one it skips.
            mSelectedFilter.Add("Tags", sTag);
            mSelectedFilter.Add("StarRating", sRating);
            mSelectedFilter.Add("FileSize", sSize);
            mSelectedFilter.Add("FileExtension", sFileType);
            mSelectedFilter.Add("FilterLogic", logic);
            // Setting DialogResult on a modal form closes it. The filter stays in mSelectedFilter
            // under the keys Tags, StarRating, FileSize, FileExtension and FilterLogic.
            this.DialogResult = DialogResult.OK;
        }

        private void mCancelButton_Click(object sender, EventArgs e)
        {
            // Close raises FormClosing, which aborts any load thread still running before the
            // dialog goes away.
            this.DialogResult = DialogResult.Cancel;
            this.Close();
        }

        private void mShowThumbnailButton_Click(object sender, EventArgs e)
        {
            // The flag is set before MatchSection so this call generates the preview. The button
            // is then disabled, so this runs once.
            mbViewThumbnail = true;
            // Clears the background image of one of the preview control's children before the
            // first preview is generated.
            downloadFilterThumbnailPreview.Controls[4].Controls[2].BackgroundImage = null;
            MatchSection();
            mShowThumbnailButton.Enabled = false;
        }
        #endregion
    }
}
