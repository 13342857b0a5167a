/*
 * Shows a dialog where the user narrows a shared photo feed down to the photos to download, and
 * returns the chosen filters. On load, one worker thread reads the RSS feed into mPictureMap,
 * keyed 0, 1, 2 in feed order. A second thread marshals PopulateTagListView onto the UI thread,
 * which waits for the map to fill and then lists the distinct tags. Every filter change in the
 * child controls raises an event that runs MatchSection, which applies tag, rating, age and count
 * filters with AND and refreshes the count, size and optional thumbnails. Select packs the filter
 * settings into mSelectedPhotoFilter under fixed keys, which MakePreviousSelection also reads from
 * a prior selection.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using Galvilix.BMU;
using Galvilix.EvriMex;
using Galvilix.EvriMex.Utility;
using System.Resources;
using System.Reflection;
using DevComponents.DotNetBar;
using Galvilix.Utility;

namespace Galvilix.BMU.Configuration
{
	public class DownladPhotoFilterDlg : DevComponents.DotNetBar.Office2007Form
	{
        /// <summary>
        /// Runs PopulateTagListView, which hands itself to the UI thread straight away through
        /// Invoke.
        /// </summary>
        private Thread mListViewThread;
        /// <summary>
        /// Runs ConstructPictureTable, which fills mPictureMap from the feed.
        /// </summary>
        private Thread mPictureMapThread;
        /// <summary>
        /// Starts true and is cleared by ConstructPictureTable when it ends, whether or not it
        /// succeeded. PopulateTagListView polls it, so the map must not be read while it is true.
        /// </summary>
        private bool mbPictureMapThreadActive = true;
        private string mFeedUrl = string.Empty;
        /// <summary>
        /// True only while the Load handler starts the threads; MatchSection skips thumbnail
        /// generation while it is set.
        /// </summary>
        private bool mLoadingForm = false;
        /// <summary>
        /// Running totals over every image item in the feed; they are the "of N" figures in the
        /// status labels.
        /// </summary>
        private long mTotalPhotos = 0;
        private long mTotalPhotosSize = 0;
        /// <summary>
        /// Count and size in megabytes of the current filter result, written by SetPhotoStat and
        /// copied into the PhotoDownload entry on Select.
        /// </summary>
        public long mSelectedPhotos = 0;
        public long mSelectedPhotosSize = 0;

        private RssFeed mRssFeed;
        private bool mbViewThumbnail = false;

        /// <summary>
        /// Filled by the Select button with seven entries keyed "PhotoTags", "PhotoStarRating",
        /// "PhotoFileExtension", "PhotoCount", "PhotoAge", "PhotoFilterLogic" and "PhotoDownload".
        /// </summary>
        public Hashtable mSelectedPhotoFilter = new Hashtable();
        /// <summary>
        /// Maps a zero-based int index to a Photo. The indexes are consecutive because only image
        /// items and null items take a slot. MatchSectionHelper and IsMatchPhotoCount depend on
        /// that order.
        /// </summary>
        public Hashtable mPictureMap = new Hashtable();
        /// <summary>
        /// Earlier filter settings passed to the constructor; when non-empty, MakePreviousSelection
        /// restores them after the tags load.
        /// </summary>
        public Hashtable mPrevSettings;

        #region Global String Resources
        private ResourceManager resourcesFormStrings = new ResourceManager("Galvilix.BMU.FormStrings", Assembly.GetExecutingAssembly());
        #endregion
       private System.ComponentModel.Container components = null;
       private System.Windows.Forms.Panel mBotomPanel;
       private System.Windows.Forms.Panel mLeftPanel;
       private System.Windows.Forms.Panel mRightPanel;
       private System.Windows.Forms.Button mCancelButton;
       private System.Windows.Forms.Button mSelectButton;
       private DownloadPhotoFilterControl downloadPhotoFilterControl;
       private DownloadFilterThumbnailPreviewControl downloadFilterThumbnailPreviewControl;
       private Button mShowThumbnailButton;
       private System.Windows.Forms.PictureBox mLoadingPic;
       private System.Windows.Forms.Label mLoadingLabel;
       private System.Windows.Forms.Label mPhotoCountLabel;
       private System.Windows.Forms.Label mPhotoSizeLabel;
       private System.Windows.Forms.Label mPhotoCountValueLabel;

        /// <summary>
        /// The feed URL is built here but not read until Load starts the worker thread. All six
        /// filter events are routed to MatchSection, so any change in the child controls recomputes
        /// the result.
        /// </summary>
        public DownladPhotoFilterDlg(string share, bool is_public, Hashtable prevSelection)
		{

			InitializeComponent();

            mPrevSettings = prevSelection;

            ConstructFeedUrl(share);

            downloadPhotoFilterControl.GetDownloadFilterByPhotoTagUserControl().UpdateSelectedTags += 
                new UpdateSelectedTagsHandler(DownladPhotoFilterDlg_UpdateSelectedTags);

            downloadPhotoFilterControl.GetDownloadFilterByPhotoTagUserControl().UpdateTags += 
                new UpdateTagsCheckboxHandler(DownladPhotoFilterDlg_UpdateTags);

            downloadPhotoFilterControl.GetDownloadFilterByRatingControl().UpdateSelectedRating +=
                new UpdateSelectedRatingHandler(DownladPhotoFilterDlg_UpdateSelectedRating);

            downloadPhotoFilterControl.GetDownloadFilterByRatingControl().UpdateRating +=
                new UpdateRatingCheckboxHandler(DownladPhotoFilterDlg_UpdateRating);

            downloadPhotoFilterControl.UpdateDayCount +=
                new UpdateSelectedDayCountHandler(downloadPhotoFilterControl_UpdateDayCount);

            downloadPhotoFilterControl.UpdatePhotoCount +=
                new UpdateSelectedPhotoCountHandler(downloadPhotoFilterControl_UpdatePhotoCount);


            downloadFilterThumbnailPreviewControl.PreviewControlLabelText = resourcesFormStrings.GetString("PhotoPreviewCtrlLabelText.Text");
        }

        void downloadPhotoFilterControl_UpdatePhotoCount(object sender, PhotoCountEventArgs e)
        {
            MatchSection();
        }

        void DownladPhotoFilterDlg_UpdateSelectedTags(object sender, TagListEventArgs e)
        {
            MatchSection();
        }

        void downloadPhotoFilterControl_UpdateDayCount(object sender, DayCountEventArgs e)
        {
            MatchSection();
        }

        void DownladPhotoFilterDlg_UpdateTags(object sender, TagListEventArgs e)
        {
            MatchSection();
        }

        void DownladPhotoFilterDlg_UpdateRating(object sender, RatingListEventArgs e)
        {
            MatchSection();
        }

        void DownladPhotoFilterDlg_UpdateSelectedRating(object sender, RatingListEventArgs e)
        {
            MatchSection();
        }

        #region Generate Share URL

        /// <summary>
        /// Appends the share name to the gallery base URL from ConfigManager; ConstructPictureTable
        /// URL-encodes it before fetching.
        /// </summary>
        public void ConstructFeedUrl(string share)
        {
            mFeedUrl = ConfigManager.Instance.Gallery_Base_Url + "/" + share;
        }

        /// <summary>
        /// Rewrites the "/100/" path segment of a thumbnail URL for the requested size. For
        /// example, ".../100/a.jpg" with size 50 becomes ".../50_sq/a.jpg". Any size other than 25,
        /// 50, 100 or 200 returns the URL unchanged.
        /// </summary>
        public string GetThumbnailSize(string thumbnailUrl, int size)
        {
            string thumbnailUrlNew = String.Empty;
            switch (size)
            {
                case 25:
                    thumbnailUrlNew = thumbnailUrl.Replace("/100/", "/25/");
                    break;
                case 50:
                    thumbnailUrlNew = thumbnailUrl.Replace("/100/", "/50_sq/");
                    break;
                case 100:
                    thumbnailUrlNew = thumbnailUrl.Replace("/100/", "/100_sq/");
                    break;
                case 200:
                    thumbnailUrlNew = thumbnailUrl.Replace("/100/", "/200_sq/");
                    break;
                default:
                    thumbnailUrlNew = thumbnailUrl;
                    break;
            }
            return thumbnailUrlNew;
        }

        #endregion

        /// <summary>
        /// Both operands are whole numbers, so the division drops any remainder before the result
        /// becomes a double. For example, 3,000,000 bytes gives 2.
        /// </summary>
        private double GetSizeInMB(long lengthinbytes)
        {
            double sizelengthinmb = 0;
            int MegabyteDivider = 1024 * 1024;
            try
            {
                double sizemb = lengthinbytes / MegabyteDivider;
                sizelengthinmb = sizemb;
            }
            catch (Exception)
            {
            }
            return sizelengthinmb;
        }

        /// <summary>
        /// Returns the parsed number, or 0 when the text is not a valid int; "7" gives 7, while
        /// "7a" and "99999999999" give 0.
        /// </summary>
        private static int ParseBoxValue(string text)
        {
            int value;
            return int.TryParse(text, out value) ? value : 0;
        }

        /// <summary>
        /// Runs on the worker thread and builds one Photo per image item, holding its tags, rating,
        /// age in days, type and byte size. Any exception, such as a rating that is not a number,
        /// ends the loop early. The photos already added are kept.
        /// </summary>
        private void ConstructPictureTable()
        {
            try
            {
                mRssFeed = RssReader.GetFeed(HttpConnect.UrlEncoding(mFeedUrl));
                int i = 0;
                Photo p;
                foreach (RssItem item in mRssFeed.Items)
                {
                    p = new Photo();
                    if (item != null)
                    {
                        // Only items whose enclosure type contains "image" in any case, such as
                        // "image/jpeg", get a map slot; other items are skipped without using an
                        // index.
                        if (!string.IsNullOrEmpty(item.Enclosure.Type) && item.Enclosure.Type.ToString().ToLower().Trim().Contains("image"))
                        {
                            Thread.Sleep(1);
                            Application.DoEvents();
                            string thumbnail = item.PreThumb;
                            p.Thumbnail = thumbnail;
                            string tags = item.Tags;

                            // A comma list like "beach, sunset,," becomes the tags "beach" and
                            // "sunset": each piece is trimmed and empty pieces are dropped. A
                            // value with no comma becomes a single trimmed tag.
                            if (!string.IsNullOrEmpty(tags) && item.Enclosure.Type.ToString().ToLower().Trim().Contains("image"))
                            {
                                if (tags.Contains(","))
                                {
                                    string[] tagsreceived = tags.Split(',');

                                    foreach (string tag in tagsreceived)
                                    {
                                        if (!string.IsNullOrEmpty(tag))
                                        {
                                            p.AddTag(tag.Trim());
                                        }
                                    }
                                }
                                else
                                {
                                    p.AddTag(tags.Trim());
                                }
                            }

                            string rat = item.Ratings;
                            if (!string.IsNullOrEmpty(rat))
                            {
                                p.Rating = Convert.ToDouble(rat.Trim());
                            }

                            if (!string.IsNullOrEmpty(item.UpdloadDate))
                            {
                                // Age is the number of whole days from the upload date to now. A
                                // date in the future gives a negative span and leaves PhotoAge
                                // unset.
                                DateTime photodate = DateTime.Parse(item.UpdloadDate);
                                DateTime todaydate = DateTime.Now;
                                TimeSpan span = todaydate - photodate;
                                if (span.Days >= 0)
                                {
                                    p.PhotoAge = span.Days;
                                }
                            }

                            string typeval = string.Empty;

                            typeval = item.Enclosure.Type;

                            if (!string.IsNullOrEmpty(typeval))
                            {
                                typeval = typeval.ToString().ToLower().Trim();
                                if (typeval.Contains("image"))
                                {
                                    // Every image item is marked as JPG and added to the totals,
                                    // whatever its actual subtype.
                                    p.FileType = (int)FilterType.JPG;
                                    mTotalPhotos++;
                                    mTotalPhotosSize += item.Enclosure.Length;
                                    p.Size = item.Enclosure.Length;
                                }
                            }
                            mPictureMap.Add(i, p);
                            i++;
                        }
                    }
                    else
                    {
                        mPictureMap.Add(i, null);
                        i++;
                    }
                }
                // Clearing the flag releases the wait loop in PopulateTagListView.
                mbPictureMapThreadActive = false;
            }
            catch
            {
                // As in the video dialog: the wait loop in PopulateTagListView ends with what was read.
                mbPictureMapThreadActive = false;
            }
        }

        /// <summary>
        /// First call comes from a worker thread and re-enters on the UI thread through Invoke.
        /// There it spins with DoEvents so the form stays responsive until ConstructPictureTable
        /// clears the flag. It then fills the tag list, enables the controls and hides the loading
        /// indicators. Finally it either restores the previous selection or shows the full totals.
        /// </summary>
        private void PopulateTagListView()
        {
            try
            {
                if (InvokeRequired)
                {
                    Invoke(new ThreadStart(PopulateTagListView));
                    return;
                }
                while (mbPictureMapThreadActive)
                {
                    Thread.Sleep(100);
                    Application.DoEvents();
                }

                // Collects distinct non-empty tags in the order they first appear, plus one
                // thumbnail URL per photo in index order.
                ArrayList taglist = new ArrayList();
                ArrayList thumbnailurllist = new ArrayList();

                if (mPictureMap != null)
                {
                    for (int i = 0; i < mPictureMap.Count; i++)
                    {
                        ArrayList templist = ((Photo)mPictureMap[i]).Tag;
                        if (templist != null)
                        {
                            foreach (string s in templist)
                            {
                                if (s != string.Empty)
                                {
                                    if (!taglist.Contains(s))
                                    {
                                        taglist.Add(s);
                                    }
                                }
                            }
                        }
                        thumbnailurllist.Add(((Photo)mPictureMap[i]).Thumbnail);
                    }
                }

                if (taglist != null && taglist.Count > 0)
                {
                    foreach (string s in taglist)
                    {
                        ListViewItem item = new ListViewItem(s);
                        // mDontFire is set while items are added so the tag control does not raise
                        // its update events for each insert.
                        downloadPhotoFilterControl.GetDownloadFilterByPhotoTagUserControl().mDontFire = true;
                        ListView tagsListView = downloadPhotoFilterControl.GetTagListView();
                        tagsListView.Items.Add(item);
                    }
                    downloadPhotoFilterControl.GetDownloadFilterByPhotoTagUserControl().mDontFire = false;
                }

                SetControls(true);
                SetLoading(false);

                // Reached only after loading ends, so the tag label, just hidden by SetLoading, is
                // shown again with a "not found" message.
                if (taglist != null && taglist.Count == 0)
                {
                    downloadPhotoFilterControl.GetDownloadFilterByPhotoTagUserControl().GetLoadingTagLabel().Visible = true;
                    downloadPhotoFilterControl.GetDownloadFilterByPhotoTagUserControl().GetLoadingTagLabel().Text = "Tags Not Found";
                }

                // logic for previous selection, if any
                if (mPrevSettings != null && mPrevSettings.Count > 0)
                {
                    MakePreviousSelection();
                }
                else
                {
                    SetPhotoStat((long)mTotalPhotos, GetSizeInMB(mTotalPhotosSize));
                }
                // The thumbnail flag is normally still false here, because it is only set by the
                // View Thumbnails button, which stays disabled until SetControls(true) above.
                if (mbViewThumbnail)
                {
                    downloadFilterThumbnailPreviewControl.GenerateThumbnails(thumbnailurllist);
                }
            }
            catch (Exception e1)
            {
                DBG.INFO("DownloadFilter::PopulateTagListView() " + e1.ToString());
            }
        }

        /// <summary>
        /// Reads four entries of mPrevSettings by the same keys mSelectButton_Click writes and
        /// replays each enabled one into its control. Then it runs one MatchSection so the stats
        /// reflect the restored state. A missing key or wrong type throws, and the empty catch
        /// swallows it.
        /// </summary>
        private void MakePreviousSelection()
        {
            bool bTags = false;
            bool bRating = false;
            bool bAge = false;
            bool bPhotoCount = false;
            try
            {
                // used to skip controls firing when checking the box
                downloadPhotoFilterControl.GetDownloadFilterByPhotoTags().mLoadingPrevSelection = true;

                // All four enabled flags are read before any control is touched, so a missing
                // entry stops the restore before it changes anything.
                bRating = ((SelectedPhotoRating)mPrevSettings["PhotoStarRating"]).PhotoRatingEnabled;
                bTags = ((SelectedPhotoTags)mPrevSettings["PhotoTags"]).PhotoTagEnabled;
                bAge = ((SelectedPhotoAge)mPrevSettings["PhotoAge"]).PhotoAgeEnabled;
                bPhotoCount = ((SelectedPhotoCount)mPrevSettings["PhotoCount"]).PhotoCountEnabled;

                if (bAge)
                {
                    int age = ((SelectedPhotoAge)mPrevSettings["PhotoAge"]).PhotoAge;
                    downloadPhotoFilterControl.GetDownloadFilterByRatingDayCountTextBox().Text = age.ToString();
                    downloadPhotoFilterControl.GetDownloadFilterByRatingDayCountCheckBox().Checked = true;
                }

                if (bPhotoCount)
                {
                    int count = ((SelectedPhotoCount)mPrevSettings["PhotoCount"]).PhotoCount;
                    downloadPhotoFilterControl.GetDownloadFilterByPhotoCountTextBox().Text = count.ToString();
                    downloadPhotoFilterControl.GetDownloadFilterByPhotoCountCheckBox().Checked = true;
                }

                if (bRating)
                {
                    int selectedrating = (int)((SelectedPhotoRating)mPrevSettings["PhotoStarRating"]).Rating;
                    downloadPhotoFilterControl.GetDownloadFilterByRatingStarRatingControl().SelectedStar = selectedrating;
                    downloadPhotoFilterControl.GetDownloadFilterByRatingCheckBox().Checked = true;
                }

                if (bTags)
                {
                    ArrayList taglist = new ArrayList();
                    taglist = ((SelectedPhotoTags)mPrevSettings["PhotoTags"]).SelectedPhotoTag;

                    downloadPhotoFilterControl.GetDownloadFilterByPhotoTags().mDontFire = true;

                    // Checks each list item whose text equals a saved tag; saved tags no longer in
                    // the feed are ignored.
                    foreach (ListViewItem li in downloadPhotoFilterControl.GetTagListView().Items)
                    {
                        foreach (string s in taglist)
                        {
                            if (li.Text == s)
                            {
                                li.Checked = true;
                            }
                        }
                    }
                    downloadPhotoFilterControl.GetDownloadFilterByPhotoTags().mDontFire = false;
                }
                downloadPhotoFilterControl.GetDownloadFilterByPhotoTags().mLoadingPrevSelection = false;
                // Recomputes once after all controls are set, since event firing was suppressed
                // while they were being set.
                MatchSection();
            }
            catch (Exception)
            {
            }
        }

        #region MatchSection
        // this function will call any filter is being selected
        // this function will do the match on the array and perform the logic of choice v/s number of filters selection
        // note to avoid the filters firing up at once on the check the check changed event handler is set.

        private bool IsMatchFileType(Photo item, bool fDefault)
        {
            // The passed default is overwritten, so the result depends only on whether the photo's
            // type is JPG.
            bool b = fDefault;
            b = false;

            int type = item.FileType;
            if (type == (int)FilterType.JPG)
                b = true;
            
            return b;
        }

        /// <summary>
        /// True only when none of the four filter check boxes is checked, in which case
        /// MatchSectionHelper keeps every photo.
        /// </summary>
        private bool NoSelection()
        {
            bool b = false;
            bool bTags = downloadPhotoFilterControl.GetFilterByTag().Checked;
            bool bRating = downloadPhotoFilterControl.GetDownloadFilterByRatingCheckBox().Checked;
            bool bDayCount = downloadPhotoFilterControl.GetDownloadFilterByRatingDayCountCheckBox().Checked;
            bool bPhotoCount = downloadPhotoFilterControl.GetDownloadFilterByPhotoCountCheckBox().Checked;

            if ((!bTags &&
                !bRating &&
                !bDayCount &&
                !bPhotoCount))
                b = true;
            
            return b;
        }

        /// <summary>
        /// When tag filtering is on, a photo passes if it carries at least one checked tag. Tags
        /// are compared with exact case. With the tag filter on and nothing checked, every photo
        /// fails.
        /// </summary>
        private bool IsMatchTag(Photo item, bool fDefault)
        {
            bool b = fDefault;
            bool bTags = false;
            bTags = downloadPhotoFilterControl.GetFilterByTag().Checked;
            if (bTags)
            {
                b = false;
                ListView tagsListView = downloadPhotoFilterControl.GetTagListView();
                ArrayList selectedTagList = new ArrayList();
                if (tagsListView != null && tagsListView.Items != null)
                {
                    foreach (ListViewItem li in tagsListView.Items)
                    {
                        if (li.Checked)
                        {
                            selectedTagList.Add(li.Text);
                        }
                    }
                }

                if (selectedTagList != null && selectedTagList.Count > 0)
                {
                    foreach (string s1 in selectedTagList)
                    {
                        if (item.Tag != null)
                        {
                            foreach (string s in item.Tag)
                            {
                                if (s1 == s)
                                {
                                    b = true;
                                }
                            }
                        }
                    }
                }
            }
            return b;
        }

        /// <summary>
        /// Passes photos rated at or above the selected star count; with 3 selected, a 3.5 passes
        /// and a 2.5 fails.
        /// </summary>
        private bool IsMatchRating(Photo item, bool fDefault)
        {
            bool b = fDefault;
            bool bRating = downloadPhotoFilterControl.GetDownloadFilterByRatingCheckBox().Checked;
            if (bRating)
            {
                b = false;
                StarRatingControl starRating = downloadPhotoFilterControl.GetDownloadFilterByRatingControl().GetStarRatingControl();
                double selectedrating = starRating.SelectedStar;
                if (selectedrating <= item.Rating)
                    b = true;
            }
            return b;
        }

        /// <summary>
        /// Passes photos no more than the entered number of days old. For example, with 7 entered,
        /// ages 0 to 7 pass and 8 fails. Empty or invalid text means only photos aged 0 or less
        /// pass.
        /// </summary>
        private bool IsMatchDaysCount(Photo item, bool fDefault)
        {
            bool b = fDefault;
            bool bRatingDayCount = downloadPhotoFilterControl.GetDownloadFilterByRatingDayCountCheckBox().Checked;
            
            if (bRatingDayCount)
            {
                b = false;
                TextBox ratingDayCountTextBox = downloadPhotoFilterControl.GetDownloadFilterByRatingDayCountTextBox();
                // Empty, non-numeric or out-of-range text counts as 0 days.
                int Days = string.IsNullOrEmpty(ratingDayCountTextBox.Text) ? 0 : ParseBoxValue(ratingDayCountTextBox.Text);
                if (item.PhotoAge <= Days)
                    b = true;
            }
            return b;
        }

        /// <summary>
        /// The index is the photo's position in the whole map, not its position among photos that
        /// passed the other filters. With 5 entered, only indexes 0 to 4 can pass, even if some of
        /// them failed the tag filter.
        /// </summary>
        private bool IsMatchPhotoCount(Photo item, bool fDefault, int index)
        {
            bool b = fDefault;
            bool bPhotoCount = downloadPhotoFilterControl.GetDownloadFilterByPhotoCountCheckBox().Checked;

            if (bPhotoCount)
            {
                b = false;
                TextBox photoCountTextBox = downloadPhotoFilterControl.GetDownloadFilterByPhotoCountTextBox();
                int number = string.IsNullOrEmpty(photoCountTextBox.Text) ? 0 : ParseBoxValue(photoCountTextBox.Text);
                if (index < number)
                    b = true;
            }
            return b;
        }
        /// <summary>
        /// Returns the Photo objects that pass every enabled filter, in index order. Each IsMatch
        /// check returns its default, true, when its filter is off, so only checked filters can
        /// reject a photo. &amp;&amp; stops at the first filter that rejects.
        /// </summary>
        private ArrayList MatchSectionHelper()
        {
            // choice fiter manager
            int total_match = 1;
            ArrayList match1 = new ArrayList();
            ArrayList match2companion = new ArrayList();


            for (int i = 0; i < mPictureMap.Count; i++)
            {
                // no selection
                if (NoSelection())
                {
                    match1.Add(((Photo)mPictureMap[i]).Thumbnail);
                    match2companion.Add((Photo)mPictureMap[i]);
                }
                else
                {
                    // NoSelection is evaluated again for each photo, so check box state is read
                    // live from the controls on every pass.
                    if (total_match != 0
                        && IsMatchTag((Photo)mPictureMap[i], true)
                        && IsMatchRating((Photo)mPictureMap[i], true)
                        && IsMatchDaysCount((Photo)mPictureMap[i], true)
                        && IsMatchPhotoCount((Photo)mPictureMap[i], true, i))
                    {
                        match1.Add(((Photo)mPictureMap[i]).Thumbnail);
                        match2companion.Add((Photo)mPictureMap[i]);
                    }
                }
            }
            return match2companion;
        }

        /// <summary>
        /// Central recompute run by every filter event, by the thumbnail button and after restoring
        /// a previous selection. It keeps only JPG-typed photos with a non-zero FileType in the
        /// count and size. Then it updates the status labels and, when thumbnail view is on and the
        /// form is not loading, redraws the preview.
        /// </summary>
        private void MatchSection()
        {
            int count = 0;
            long size = 0;
            ArrayList match2companion = MatchSectionHelper();
            ArrayList companion = new ArrayList();

            foreach (Photo s in match2companion)
            {
                if (IsMatchFileType(s, false))
                {
                    companion.Add(s.Thumbnail);
                    if (s.FileType != 0)
                    {
                        count++;
                        size += s.Size;
                    }
                }
            }
            SetPhotoStat(count, GetSizeInMB(size));

            if (!mLoadingForm)
                if (mbViewThumbnail)
                {
                    downloadFilterThumbnailPreviewControl.GenerateThumbnails(companion);
                }
        }
        #endregion
        #region UI_DRAW_Helper
        /// <summary>
        /// Enables or disables every filter input together with the Select and View Thumbnails
        /// buttons. It is called with false while loading and with true once the tag list is
        /// filled.
        /// </summary>
        private void SetControls(bool set)
        {
            this.mSelectButton.Enabled = set;
            this.downloadPhotoFilterControl.GetDaysLabel().Enabled = set;
            this.downloadPhotoFilterControl.GetPhotosLabel().Enabled = set;

            this.downloadPhotoFilterControl.GetDownloadFilterByRatingDayCountCheckBox().Enabled = set;
            this.downloadPhotoFilterControl.GetDownloadFilterByRatingDayCountTextBox().Enabled = set;

            this.downloadPhotoFilterControl.GetDownloadFilterByPhotoCountCheckBox().Enabled = set;
            this.downloadPhotoFilterControl.GetDownloadFilterByPhotoCountTextBox().Enabled = set;

            this.downloadPhotoFilterControl.GetDownloadFilterByPhotoTagUserControl().GetFilterByTag().Enabled = set;
            this.downloadPhotoFilterControl.GetDownloadFilterByPhotoTagUserControl().GetSelectAllLinkLabel().Enabled = set;
            this.downloadPhotoFilterControl.GetDownloadFilterByPhotoTagUserControl().GetSelectNoneLinkLabel().Enabled = set;
            this.downloadPhotoFilterControl.GetDownloadFilterByPhotoTagUserControl().GetTagsListView().Enabled = set;

            this.downloadPhotoFilterControl.GetDownloadFilterByRatingControl().GetFilterByRatingCheckBox().Enabled = set;
            this.downloadPhotoFilterControl.GetDownloadFilterByRatingControl().GetStarRatingControl().Enabled = set;


            this.mShowThumbnailButton.Enabled = set;
        }

        /// <summary>
        /// Formats the two status labels from the templates held in their Tag properties, "{0} of
        /// {1}" and "{0} MB of {1} MB". For example, 12 matches out of 40 shows "12 of 40". The
        /// size is stored truncated to a whole number.
        /// </summary>
        private void SetPhotoStat(long count, double size)
        {
            this.mPhotoCountValueLabel.Text = string.Format(this.mPhotoCountValueLabel.Tag.ToString(), count, mTotalPhotos);
            this.mPhotoSizeLabel.Text = string.Format(this.mPhotoSizeLabel.Tag.ToString(), size, GetSizeInMB(mTotalPhotosSize));
            // set total class variable
            mSelectedPhotos = count;
            mSelectedPhotosSize = (long)size;
        }
        /// <summary>
        /// Shows or hides the loading label, the spinner image and the tag control's own loading
        /// label as one group.
        /// </summary>
        private void SetLoading(bool set)
        {
            this.downloadPhotoFilterControl.GetLoadingTagLabel().Visible = set;
            this.mLoadingLabel.Visible = set;
            this.mLoadingPic.Visible = set;
        }
        #endregion
        #region Control Events
        // called when loading the form
        private void DownladPhotoFilterDlg_Load(object sender, EventArgs e)
        {
            // SetControls(false) keeps the user away from the filters until PopulateTagListView
            // enables them. The map thread is started before the list thread, whose wait loop
            // depends on the flag that thread clears.
            mLoadingForm = true;
            
            SetPhotoStat(0, 0);

            SetControls(false);

            ThreadStart thrStart1 = new ThreadStart(ConstructPictureTable);
            ThreadStart thrStart2 = new ThreadStart(PopulateTagListView);

            mPictureMapThread = new Thread(thrStart1);
            mListViewThread = new Thread(thrStart2);

            mPictureMapThread.Start();
            mListViewThread.Start();
            // Start returns at once, so the flag is cleared before either thread has done any
            // work.
            mLoadingForm = false;
        }

        /// <summary>
        /// The wait flag is cleared before aborting the list thread so the polling loop, which runs
        /// on the UI thread, can exit.
        /// </summary>
        private void DownloadFilterDlg_FormClosing(object sender, FormClosingEventArgs e)
        {
            try
            {
                if (mPictureMapThread != null)
                    if (mPictureMapThread.IsAlive)
                        mPictureMapThread.Abort();
                if (mListViewThread != null)
                    if (mListViewThread.IsAlive)
                    {
                        mbPictureMapThreadActive = false;
                        mListViewThread.Abort();
                    }
            }
            catch (Exception ex)
            {
                DBG.INFO("DownloadFilter::FormClosing"+ex.ToString());
            }
        }

        /// <summary>
        /// Turns thumbnail view on for the rest of the dialog's life; the button is then disabled,
        /// so it works once.
        /// </summary>
        private void mShowThumbnailButton_Click(object sender, EventArgs e)
        {
            // The flag must be set before MatchSection, which only draws thumbnails when it is
            // true.
            mbViewThumbnail = true;
            downloadFilterThumbnailPreviewControl.GetThumbnailFlowLayoutPanel().BackgroundImage = null;
            MatchSection();
            mShowThumbnailButton.Enabled = false;
        }

        /// <summary>
        /// Closes with Cancel and leaves mSelectedPhotoFilter as it was.
        /// </summary>
        private void mCancelButton_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.Cancel;
            this.Close();
        }

        // Perform the logic here to extract all the selected filters values/ tags and build the class
        private void mSelectButton_Click(object sender, System.EventArgs e)
        {
            // Cleared first because the Hashtable Add calls below throw on keys already present
            // from an earlier Select.
            this.mSelectedPhotoFilter.Clear();

            // tags calculation
            ListView listv = downloadPhotoFilterControl.GetDownloadFilterByPhotoTagUserControl().GetTagsListView();

            SelectedPhotoTags tags = new SelectedPhotoTags();

            foreach (ListViewItem li1 in listv.Items)
            {
                if (li1.Checked)
                {
                    tags.AddTag(li1.Text);
                }
            }

            // The tag entry is enabled when any tag is checked, whether or not the tag filter
            // check box is on.
            if (tags.SelectedPhotoTag.Count > 0)
            {
                tags.PhotoTagEnabled = true;
            }

            // rating
            double rating = downloadPhotoFilterControl.GetDownloadFilterByRatingStarRatingControl().SelectedStar;
            SelectedPhotoRating rate = new SelectedPhotoRating();
            // The rating is saved whenever a star above zero is selected, regardless of the rating
            // check box.
            if (rating > 0)
            {
                rate.Rating = rating;
                rate.PhotoRatingEnabled = true;
            }

            // filetype
            SelectedPhotoType type1 = new SelectedPhotoType();
            type1.FileType = "Photo";
            type1.FileTypeEnabled = true;

            // count filter
            SelectedPhotoCount count = new SelectedPhotoCount();
            CheckBox cbpcount = downloadPhotoFilterControl.GetDownloadFilterByPhotoCountCheckBox();
            // Count and age are saved only when their box is checked and the text is non-empty;
            // text that is not a valid number is saved as 0 but still enabled.
            if (cbpcount.Checked)
            {
                TextBox count1 = downloadPhotoFilterControl.GetDownloadFilterByPhotoCountTextBox();
                if (!string.IsNullOrEmpty(count1.Text))
                {
                    // Non-numeric or out-of-range text is saved as 0.
                    count.PhotoCount = ParseBoxValue(count1.Text);
                    count.PhotoCountEnabled = true;
                }
            }

            // age filter
            SelectedPhotoAge age = new SelectedPhotoAge();
            CheckBox agecheck = downloadPhotoFilterControl.GetDownloadFilterByRatingDayCountCheckBox();
            if (agecheck.Checked)
            {
                TextBox age1 = downloadPhotoFilterControl.GetDownloadFilterByRatingDayCountTextBox();
                if (!string.IsNullOrEmpty(age1.Text))
                {
                    age.PhotoAge = ParseBoxValue(age1.Text);
                    age.PhotoAgeEnabled = true;
                }
            }

            // photo stats
            SelectedPhotoDownload photodown = new SelectedPhotoDownload();
            photodown.SelectedDownloadCount = this.mSelectedPhotos;
            photodown.SelectedDownloadSize = this.mSelectedPhotosSize;

            //default logic of AND
            SelectedPhotoLogic logic = new SelectedPhotoLogic();

            // Logic is only applicable if there are any filter enabled
            logic.LogicType = "AND";
            // FileTypeEnabled was set to true just above, so this expression is true on every
            // Select.
            logic.LogicEnabled = (tags.PhotoTagEnabled || rate.PhotoRatingEnabled ||
                type1.FileTypeEnabled || count.PhotoCountEnabled ||
                age.PhotoAgeEnabled) ? true : false;

            this.mSelectedPhotoFilter.Add("PhotoTags", tags);
            this.mSelectedPhotoFilter.Add("PhotoStarRating", rate);
            this.mSelectedPhotoFilter.Add("PhotoFileExtension", type1);
            this.mSelectedPhotoFilter.Add("PhotoCount", count);
            this.mSelectedPhotoFilter.Add("PhotoAge", age);
            this.mSelectedPhotoFilter.Add("PhotoFilterLogic", logic);
            this.mSelectedPhotoFilter.Add("PhotoDownload", photodown);

            // On a modal dialog, setting DialogResult closes the form; the caller then reads
            // mSelectedPhotoFilter and the selected totals.
            this.DialogResult = DialogResult.OK;
        }
        #endregion

		#region Windows Form Designer generated code
		/// <summary>
		/// Releases the designer's component container, then lets the base form dispose its
		/// controls.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if(disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Lays out the form as a left filter panel, a right thumbnail preview and a bottom bar
		/// with the status labels and buttons. The Tag strings set on the two status labels are the
		/// format templates that SetPhotoStat fills in.
		/// </summary>
		private void InitializeComponent()
		{
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DownladPhotoFilterDlg));
            this.mBotomPanel = new System.Windows.Forms.Panel();
            this.mPhotoCountLabel = new System.Windows.Forms.Label();
            this.mPhotoSizeLabel = new System.Windows.Forms.Label();
            this.mPhotoCountValueLabel = new System.Windows.Forms.Label();
            this.mCancelButton = new System.Windows.Forms.Button();
            this.mSelectButton = new System.Windows.Forms.Button();
            this.mLeftPanel = new System.Windows.Forms.Panel();
            this.mLoadingPic = new System.Windows.Forms.PictureBox();
            this.mShowThumbnailButton = new System.Windows.Forms.Button();
            this.mLoadingLabel = new System.Windows.Forms.Label();
            this.mRightPanel = new System.Windows.Forms.Panel();
            this.downloadFilterThumbnailPreviewControl = new Galvilix.BMU.Configuration.DownloadFilterThumbnailPreviewControl();
            this.downloadPhotoFilterControl = new Galvilix.BMU.Configuration.DownloadPhotoFilterControl();
            this.mBotomPanel.SuspendLayout();
            this.mLeftPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.mLoadingPic)).BeginInit();
            this.mRightPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // mBotomPanel
            // 
            this.mBotomPanel.Controls.Add(this.mPhotoCountLabel);
            this.mBotomPanel.Controls.Add(this.mPhotoSizeLabel);
            this.mBotomPanel.Controls.Add(this.mPhotoCountValueLabel);
            this.mBotomPanel.Controls.Add(this.mCancelButton);
            this.mBotomPanel.Controls.Add(this.mSelectButton);
            this.mBotomPanel.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.mBotomPanel.Location = new System.Drawing.Point(0, 417);
            this.mBotomPanel.Name = "mBotomPanel";
            this.mBotomPanel.Size = new System.Drawing.Size(716, 57);
            this.mBotomPanel.TabIndex = 0;
            // 
            // mPhotoCountLabel
            // 
            this.mPhotoCountLabel.AutoSize = true;
            this.mPhotoCountLabel.Location = new System.Drawing.Point(27, 20);
            this.mPhotoCountLabel.Name = "mPhotoCountLabel";
            this.mPhotoCountLabel.Size = new System.Drawing.Size(40, 13);
            this.mPhotoCountLabel.TabIndex = 8;
            this.mPhotoCountLabel.Text = "Photos";
            // 
            // mPhotoSizeLabel
            // 
            this.mPhotoSizeLabel.AutoSize = true;
            this.mPhotoSizeLabel.Location = new System.Drawing.Point(193, 20);
            this.mPhotoSizeLabel.Name = "mPhotoSizeLabel";
            this.mPhotoSizeLabel.Size = new System.Drawing.Size(13, 13);
            this.mPhotoSizeLabel.TabIndex = 10;
            this.mPhotoSizeLabel.Tag = "{0} MB of {1} MB";
            this.mPhotoSizeLabel.Text = "0";
            // 
            // mPhotoCountValueLabel
            // 
            this.mPhotoCountValueLabel.AutoSize = true;
            this.mPhotoCountValueLabel.Location = new System.Drawing.Point(83, 20);
            this.mPhotoCountValueLabel.Name = "mPhotoCountValueLabel";
            this.mPhotoCountValueLabel.Size = new System.Drawing.Size(13, 13);
            this.mPhotoCountValueLabel.TabIndex = 9;
            this.mPhotoCountValueLabel.Tag = "{0} of {1}";
            this.mPhotoCountValueLabel.Text = "0";
            // 
            // mCancelButton
            // 
            this.mCancelButton.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.mCancelButton.Location = new System.Drawing.Point(591, 20);
            this.mCancelButton.Name = "mCancelButton";
            this.mCancelButton.Size = new System.Drawing.Size(85, 25);
            this.mCancelButton.TabIndex = 3;
            this.mCancelButton.Text = "Cancel";
            this.mCancelButton.UseVisualStyleBackColor = true;
            this.mCancelButton.Click += new System.EventHandler(this.mCancelButton_Click);
            // 
            // mSelectButton
            // 
            this.mSelectButton.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.mSelectButton.Location = new System.Drawing.Point(486, 20);
            this.mSelectButton.Name = "mSelectButton";
            this.mSelectButton.Size = new System.Drawing.Size(84, 25);
            this.mSelectButton.TabIndex = 2;
            this.mSelectButton.Text = "Select";
            this.mSelectButton.UseVisualStyleBackColor = true;
            this.mSelectButton.Click += new System.EventHandler(this.mSelectButton_Click);
            // 
            // mLeftPanel
            // 
            this.mLeftPanel.Controls.Add(this.mLoadingPic);
            this.mLeftPanel.Controls.Add(this.mShowThumbnailButton);
            this.mLeftPanel.Controls.Add(this.mLoadingLabel);
            this.mLeftPanel.Controls.Add(this.downloadPhotoFilterControl);
            this.mLeftPanel.Dock = System.Windows.Forms.DockStyle.Left;
            this.mLeftPanel.Location = new System.Drawing.Point(0, 0);
            this.mLeftPanel.Name = "mLeftPanel";
            this.mLeftPanel.Size = new System.Drawing.Size(336, 417);
            this.mLeftPanel.TabIndex = 1;
            // 
            // mLoadingPic
            // 
            this.mLoadingPic.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.mLoadingPic.Image = ((System.Drawing.Image)(resources.GetObject("mLoadingPic.Image")));
            this.mLoadingPic.Location = new System.Drawing.Point(18, 368);
            this.mLoadingPic.Name = "mLoadingPic";
            this.mLoadingPic.Size = new System.Drawing.Size(30, 24);
            this.mLoadingPic.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
            this.mLoadingPic.TabIndex = 7;
            this.mLoadingPic.TabStop = false;
            // 
            // mShowThumbnailButton
            // 
            this.mShowThumbnailButton.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.mShowThumbnailButton.Location = new System.Drawing.Point(203, 370);
            this.mShowThumbnailButton.Name = "mShowThumbnailButton";
            this.mShowThumbnailButton.Size = new System.Drawing.Size(130, 25);
            this.mShowThumbnailButton.TabIndex = 3;
            this.mShowThumbnailButton.Text = "View Thumbnails";
            this.mShowThumbnailButton.UseVisualStyleBackColor = true;
            this.mShowThumbnailButton.Click += new System.EventHandler(this.mShowThumbnailButton_Click);
            // 
            // mLoadingLabel
            // 
            this.mLoadingLabel.AutoSize = true;
            this.mLoadingLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F);
            this.mLoadingLabel.ForeColor = System.Drawing.SystemColors.ControlText;
            this.mLoadingLabel.Location = new System.Drawing.Point(54, 374);
            this.mLoadingLabel.Name = "mLoadingLabel";
            this.mLoadingLabel.Size = new System.Drawing.Size(143, 16);
            this.mLoadingLabel.TabIndex = 6;
            this.mLoadingLabel.Text = "Loading, please wait ...";
            // 
            // mRightPanel
            // 
            this.mRightPanel.Controls.Add(this.downloadFilterThumbnailPreviewControl);
            this.mRightPanel.Dock = System.Windows.Forms.DockStyle.Right;
            this.mRightPanel.Location = new System.Drawing.Point(351, 0);
            this.mRightPanel.Name = "mRightPanel";
            this.mRightPanel.Size = new System.Drawing.Size(365, 417);
            this.mRightPanel.TabIndex = 2;
            // 
            // downloadFilterThumbnailPreviewControl
            // 
            this.downloadFilterThumbnailPreviewControl.Location = new System.Drawing.Point(-3, 12);
            this.downloadFilterThumbnailPreviewControl.Name = "downloadFilterThumbnailPreviewControl";
            this.downloadFilterThumbnailPreviewControl.PreviewControlLabelText = "These photos will be download. New photos that match \r\n these settings will be dow" +
                "nloaded as well.";
            this.downloadFilterThumbnailPreviewControl.Size = new System.Drawing.Size(356, 402);
            this.downloadFilterThumbnailPreviewControl.TabIndex = 0;
            // 
            // downloadPhotoFilterControl
            // 
            this.downloadPhotoFilterControl.Location = new System.Drawing.Point(13, 0);
            this.downloadPhotoFilterControl.Name = "downloadPhotoFilterControl";
            this.downloadPhotoFilterControl.Size = new System.Drawing.Size(332, 417);
            this.downloadPhotoFilterControl.TabIndex = 0;
            // 
            // DownladPhotoFilterDlg
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.BackColor = System.Drawing.Color.WhiteSmoke;
            this.ClientSize = new System.Drawing.Size(716, 474);
            this.Controls.Add(this.mRightPanel);
            this.Controls.Add(this.mLeftPanel);
            this.Controls.Add(this.mBotomPanel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "DownladPhotoFilterDlg";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Select Photos To Download";
            this.Load += new System.EventHandler(this.DownladPhotoFilterDlg_Load);
            this.mBotomPanel.ResumeLayout(false);
            this.mBotomPanel.PerformLayout();
            this.mLeftPanel.ResumeLayout(false);
            this.mLeftPanel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.mLoadingPic)).EndInit();
            this.mRightPanel.ResumeLayout(false);
            this.ResumeLayout(false);

		}
		#endregion
	}
}
