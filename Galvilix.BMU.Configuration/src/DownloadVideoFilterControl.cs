/*
 * Builds a settings panel that limits video downloads in three ways: by age in days, by the newest
 * N videos and by a maximum size in megabytes. It also hosts an embedded rating filter control and
 * tag filter control. Each limit pairs a check box with a numeric text box, and both feed one of
 * three events: the typed number when the box is checked, or 0 when it is unchecked. Text edits
 * strip any non-digit characters and show a tool tip, and parse exceptions are swallowed so no
 * event fires for them. Public getters hand out the child controls so outside code can read them
 * or wire them directly.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Galvilix.BMU.Configuration
{
    /// <summary>
    /// The day, count and size limits sit together in one group box at the top; the tag filter
    /// control is placed below it, outside the group box, starting at y 186.
    /// </summary>
    public class DownloadVideoFilterControl : UserControl
    {
        /// <summary>
        /// Container that owns the tool tip created in InitializeComponent, so disposing it in
        /// Dispose also releases the tool tip.
        /// </summary>
        private IContainer components;
        private GroupBox mApplySelectionGroupBox;
        private CheckBox mPhotoCountCheckbox;
        private CheckBox mDayCountCheckbox;
        private Label mPhotos;
        private Label mDays;
        private DownloadFilterByVideoTags mDownloadFilterByVideoTags;
        private DownloadFilterByVideoRatingControl mDownloadFilterByVideoRatingControl;
        private TextBox mPhotosCountTextBox;
        private TextBox mDaysCountTextBox;
        /// <summary>
        /// Shared by all three text-change handlers to show the digits-only warning under whichever
        /// box was edited.
        /// </summary>
        private ToolTip mToolTip;
        private TextBox mVideoSizeTextBox;
        private Label mSizeLabel;
        private CheckBox mVidoeSizeCheckBox;
        /// <summary>
        /// Releases the component container only on an explicit dispose; child controls held in
        /// Controls are released by the base UserControl disposal.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates every child, then sets its properties while layout is suspended on both the
        /// group box and this control, so the resumes at the end lay out once. Each default text
        /// (7, 10 and 50) is assigned before its TextChanged handler is attached, so construction
        /// raises no event. MaxLength 3 on the day box caps typed input at 999, inside the Int16
        /// range its handlers parse with.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.mApplySelectionGroupBox = new System.Windows.Forms.GroupBox();
            this.mVideoSizeTextBox = new System.Windows.Forms.TextBox();
            this.mSizeLabel = new System.Windows.Forms.Label();
            this.mDownloadFilterByVideoRatingControl = new DownloadFilterByVideoRatingControl();
            this.mVidoeSizeCheckBox = new System.Windows.Forms.CheckBox();
            this.mPhotosCountTextBox = new System.Windows.Forms.TextBox();
            this.mDaysCountTextBox = new System.Windows.Forms.TextBox();
            this.mPhotos = new System.Windows.Forms.Label();
            this.mDays = new System.Windows.Forms.Label();
            this.mPhotoCountCheckbox = new System.Windows.Forms.CheckBox();
            this.mDayCountCheckbox = new System.Windows.Forms.CheckBox();
            this.mToolTip = new System.Windows.Forms.ToolTip(this.components);
            this.mDownloadFilterByVideoTags = new Galvilix.BMU.Configuration.DownloadFilterByVideoTags();
            this.mApplySelectionGroupBox.SuspendLayout();
            this.SuspendLayout();
            // 
            // mApplySelectionGroupBox
            // 
            this.mApplySelectionGroupBox.Controls.Add(this.mVideoSizeTextBox);
            this.mApplySelectionGroupBox.Controls.Add(this.mSizeLabel);
           
            this.mApplySelectionGroupBox.Controls.Add(this.mDownloadFilterByVideoRatingControl);
            this.mApplySelectionGroupBox.Controls.Add(this.mVidoeSizeCheckBox);
            this.mApplySelectionGroupBox.Controls.Add(this.mPhotosCountTextBox);
            this.mApplySelectionGroupBox.Controls.Add(this.mDaysCountTextBox);
            this.mApplySelectionGroupBox.Controls.Add(this.mPhotos);
            this.mApplySelectionGroupBox.Controls.Add(this.mDays);
            this.mApplySelectionGroupBox.Controls.Add(this.mPhotoCountCheckbox);
            this.mApplySelectionGroupBox.Controls.Add(this.mDayCountCheckbox);
            this.mApplySelectionGroupBox.Location = new System.Drawing.Point(18, 16);
            this.mApplySelectionGroupBox.Name = "mApplySelectionGroupBox";
            this.mApplySelectionGroupBox.Size = new System.Drawing.Size(299, 171);
            this.mApplySelectionGroupBox.TabIndex = 0;
            this.mApplySelectionGroupBox.TabStop = false;
            this.mApplySelectionGroupBox.Text = "Apply Selections";
            // 
            // mVideoSizeTextBox
            // 
            this.mVideoSizeTextBox.Location = new System.Drawing.Point(197, 79);
            this.mVideoSizeTextBox.Name = "mVideoSizeTextBox";
            this.mVideoSizeTextBox.Size = new System.Drawing.Size(28, 20);
            this.mVideoSizeTextBox.TabIndex = 12;
            this.mVideoSizeTextBox.Text = "50";
            this.mVideoSizeTextBox.TextChanged += new System.EventHandler(this.mVideoSizeTextBox_TextChanged);
            // 
            // mSizeLabel
            // 
            this.mSizeLabel.AutoSize = true;
            this.mSizeLabel.Location = new System.Drawing.Point(231, 82);
            this.mSizeLabel.Name = "mSizeLabel";
            this.mSizeLabel.Size = new System.Drawing.Size(23, 13);
            this.mSizeLabel.TabIndex = 11;
            this.mSizeLabel.Text = "MB";
            // 
            // mDownloadFilterByVideoRatingControl
            // 
            this.mDownloadFilterByVideoRatingControl.Location = new System.Drawing.Point(2, 104);
            this.mDownloadFilterByVideoRatingControl.Name = "mDownloadFilterByVideoRatingControl";
            this.mDownloadFilterByVideoRatingControl.Size = new System.Drawing.Size(250, 53);
            this.mDownloadFilterByVideoRatingControl.TabIndex = 7;
            // 
            // mVidoeSizeCheckBox
            // 
            this.mVidoeSizeCheckBox.AutoSize = true;
            this.mVidoeSizeCheckBox.Location = new System.Drawing.Point(17, 79);
            this.mVidoeSizeCheckBox.Name = "mVidoeSizeCheckBox";
            this.mVidoeSizeCheckBox.Size = new System.Drawing.Size(187, 17);
            this.mVidoeSizeCheckBox.TabIndex = 10;
            this.mVidoeSizeCheckBox.Text = "Download videos that are at most ";
            this.mVidoeSizeCheckBox.UseVisualStyleBackColor = true;
            this.mVidoeSizeCheckBox.CheckedChanged += new System.EventHandler(this.mVidoeSizeCheckBox_CheckedChanged);
            // 
            // mPhotosCountTextBox
            // 
            this.mPhotosCountTextBox.Location = new System.Drawing.Point(129, 51);
            this.mPhotosCountTextBox.Name = "mPhotosCountTextBox";
            this.mPhotosCountTextBox.Size = new System.Drawing.Size(28, 20);
            this.mPhotosCountTextBox.TabIndex = 9;
            this.mPhotosCountTextBox.Text = "10";
            this.mPhotosCountTextBox.TextChanged += new System.EventHandler(this.mPhotosCountTextBox_TextChanged);
            // 
            // mDaysCountTextBox
            // 
            this.mDaysCountTextBox.Location = new System.Drawing.Point(184, 28);
            this.mDaysCountTextBox.MaxLength = 3;
            this.mDaysCountTextBox.Name = "mDaysCountTextBox";
            this.mDaysCountTextBox.Size = new System.Drawing.Size(28, 20);
            this.mDaysCountTextBox.TabIndex = 8;
            this.mDaysCountTextBox.Text = "7";
            this.mDaysCountTextBox.TextChanged += new System.EventHandler(this.mDaysCountTextBox_TextChanged);
            // 
            // mPhotos
            // 
            this.mPhotos.AutoSize = true;
            this.mPhotos.Location = new System.Drawing.Point(160, 53);
            this.mPhotos.Name = "mPhotos";
            this.mPhotos.Size = new System.Drawing.Size(38, 13);
            this.mPhotos.TabIndex = 6;
            this.mPhotos.Text = "videos";
            // 
            // mDays
            // 
            this.mDays.AutoSize = true;
            this.mDays.Location = new System.Drawing.Point(216, 31);
            this.mDays.Name = "mDays";
            this.mDays.Size = new System.Drawing.Size(29, 13);
            this.mDays.TabIndex = 5;
            this.mDays.Text = "days";
            // 
            // mPhotoCountCheckbox
            // 
            this.mPhotoCountCheckbox.AutoSize = true;
            this.mPhotoCountCheckbox.Location = new System.Drawing.Point(17, 53);
            this.mPhotoCountCheckbox.Name = "mPhotoCountCheckbox";
            this.mPhotoCountCheckbox.Size = new System.Drawing.Size(114, 17);
            this.mPhotoCountCheckbox.TabIndex = 1;
            this.mPhotoCountCheckbox.Text = "Download the last ";
            this.mPhotoCountCheckbox.UseVisualStyleBackColor = true;
            this.mPhotoCountCheckbox.CheckedChanged += new System.EventHandler(this.mPhotoCountCheckbox_CheckedChanged);
            // 
            // mDayCountCheckbox
            // 
            this.mDayCountCheckbox.AutoSize = true;
            this.mDayCountCheckbox.Location = new System.Drawing.Point(17, 30);
            this.mDayCountCheckbox.Name = "mDayCountCheckbox";
            this.mDayCountCheckbox.Size = new System.Drawing.Size(168, 17);
            this.mDayCountCheckbox.TabIndex = 0;
            this.mDayCountCheckbox.Text = "Download videos from the last";
            this.mDayCountCheckbox.UseVisualStyleBackColor = true;
            this.mDayCountCheckbox.CheckedChanged += new System.EventHandler(this.mDayCountCheckbox_CheckedChanged);
            // 
            // mDownloadFilterByVideoTags
            // 
            this.mDownloadFilterByVideoTags.Location = new System.Drawing.Point(17, 186);
            this.mDownloadFilterByVideoTags.Name = "mDownloadFilterByVideoTags";
            this.mDownloadFilterByVideoTags.Size = new System.Drawing.Size(305, 228);
            this.mDownloadFilterByVideoTags.TabIndex = 1;
            // 
            // DownloadVideoFilterControl
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.Controls.Add(this.mDownloadFilterByVideoTags);
            this.Controls.Add(this.mApplySelectionGroupBox);
            this.Name = "DownloadVideoFilterControl";
            this.Size = new System.Drawing.Size(332, 414);
            this.mApplySelectionGroupBox.ResumeLayout(false);
            this.mApplySelectionGroupBox.PerformLayout();
            this.ResumeLayout(false);

        }

        /// <summary>
        /// Each event carries one value in args.count: either the parsed number from the matching
        /// text box or 0 when the matching check box is cleared. An event is raised only when it
        /// has subscribers.
        /// </summary>
        public event UpdateSelectedVideoDayCountHandler UpdateVideoDayCount;
        public event UpdateSelectedVideoCountHandler UpdateVideoCount;
        /// <summary>
        /// Carries the size limit in megabytes, the unit shown by mSizeLabel.
        /// </summary>
        public event UpdateSelectedVideoSizeHandler updateVideoSize;

        /// <summary>
        /// Only builds the child controls; events start once a check box changes or a text box is
        /// edited after construction.
        /// </summary>
        public DownloadVideoFilterControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Returns the Number of Days Label
        /// </summary>
        public Label GetDaysLabel()
        {
            return mDays;
        }

        /// <summary>
        /// Returns the Number of Photos Label
        /// </summary>
        public Label GetPhotosLabel()
        {
            return mPhotos;
        }

        /// <summary>
        /// Returns the TagList ListView
        /// </summary>
        public ListView GetTagListView()
        {
            // Delegates to the embedded tag filter control; the getters for the loading label, the
            // filter check box and the select links do the same.
            ListView view =mDownloadFilterByVideoTags.GetTagsListView();
            return view;
        }
        /// <summary>
        /// Returns the "MB" unit label that follows the size text box.
        /// </summary>
        public Label GetSizeLabel()
        {
            Label label = mSizeLabel; 
            return label;
        
        }

        /// <summary>
        /// Returns the Loading Tags Label
        /// </summary>
        public Label GetLoadingTagLabel()
        {
            Label view = mDownloadFilterByVideoTags.GetLoadingTagLabel();;

            return view;
        }

        /// <summary>
        /// Returns the Filter By Tag check box
        /// </summary>
        public CheckBox GetFilterByTag()
        {
            CheckBox view = mDownloadFilterByVideoTags.GetFilterByTag(); ;
            return view;
        }

        /// <summary>
        /// Returns the Select All LinkLabel in the TagListView
        /// </summary>
        public LinkLabel GetSelectAllLinkLabel()
        {
            LinkLabel view = mDownloadFilterByVideoTags.GetSelectAllLinkLabel();;
            return view;
        }

        /// <summary>
        /// Returns the Select None LinkLabel in the TagListView
        /// </summary>
        public LinkLabel GetSelectNoneLinkLabel()
        {
            LinkLabel view = mDownloadFilterByVideoTags.GetSelectNoneLinkLabel();; ;
            return view;
        }

        /// <summary>
        /// Returns the starRating filter checkbox
        /// </summary>
        public CheckBox GetDownloadFilterByRatingCheckBox()
        {
            // Delegates to the embedded rating filter control, as does the star rating getter
            // below.
            CheckBox ratingCheckBox = mDownloadFilterByVideoRatingControl.GetFilterByRatingCheckBox();
            return ratingCheckBox;
        }

        /// <summary>
        /// Returns the Star Rating Control
        /// </summary>
        public StarRatingControl GetDownloadFilterByRatingStarRatingControl()
        {
            StarRatingControl starRating = mDownloadFilterByVideoRatingControl.GetStarRatingControl();
            return starRating;
        }

        /// <summary>
        /// Returns the text box holding the number of videos the user wants to download.
        /// </summary>
        public TextBox GetDownloadFilterByPhotoCountTextBox()
        {
            // Returns the box beside the "Download the last" check box; despite the method name it
            // holds a video count, defaulting to 10.
            TextBox countText = mPhotosCountTextBox;
            return countText;
        }

        /// <summary>
        /// Returns the CheckBox "Download the last n videos"
        /// </summary>
        public CheckBox GetDownloadFilterByPhotoCountCheckBox()
        {
            CheckBox photocountcheckBox = mPhotoCountCheckbox;
            return photocountcheckBox;
        }

        /// <summary>
        /// Returns the day count text box
        /// </summary>
        public TextBox GetDownloadFilterByRatingDayCountTextBox()
        {
            // Returns the box beside "Download videos from the last"; despite the method name it
            // holds a day count, defaulting to 7.
            TextBox rankingCount = mDaysCountTextBox;
            return rankingCount;
        }

        /// <summary>
        /// Returns the day count checkbox
        /// </summary>
        public CheckBox GetDownloadFilterByRatingDayCountCheckBox()
        {
            CheckBox daycountCheckbox = mDayCountCheckbox;
            return daycountCheckbox;
        }
        /// <summary>
        /// Returns the check box that enables the megabyte size limit.
        /// </summary>
        public CheckBox GetDownloadFilterByVideoSizeCheckBox()
        {
            CheckBox videocountCheckbox = mVidoeSizeCheckBox;
            return videocountCheckbox;
        }
        public TextBox GetDownloadFilterByVideoSizeTextBox()
        {
            TextBox sizeCount = mVideoSizeTextBox;
            return sizeCount;
        }

        /// <summary>
        /// DownloadFilterByTagUserControl
        /// </summary>
        public DownloadFilterByVideoTags GetDownloadFilterByVideoTagUserControl()
        {
            // Gives callers the whole tag filter control when the individual getters above are not
            // enough.
            DownloadFilterByVideoTags mUserControl = mDownloadFilterByVideoTags;
            return mUserControl;
        }

        /// <summary>
        /// DownloadFilterByRatingUserControl
        /// </summary>
        public DownloadFilterByVideoRatingControl GetDownloadFilterByRatingControl()
        {
            DownloadFilterByVideoRatingControl mUserControl = mDownloadFilterByVideoRatingControl;
            return mUserControl;
        }

        /// <summary>
        /// When the Download videos from the last # day check box is checked or unchecked
        /// listeners are notified with what is in the text box at that time, or with 0
        /// when unchecked. The text box will have a 7 by default.
        /// </summary>
        private void mDayCountCheckbox_CheckedChanged(object sender, EventArgs e)
        {
            // Created before the branch so both the checked and the unchecked paths fill the same
            // args object with a single value.
            VideoDayCountEventArgs args = new VideoDayCountEventArgs();
            if (mDayCountCheckbox.Checked)
            {

                // An empty box raises nothing, so listeners keep their previous value; a parse
                // exception is swallowed the same way.
                try
                {
                    if (!String.IsNullOrEmpty(mDaysCountTextBox.Text))
                    {
                        args.count.Add(Convert.ToInt16(mDaysCountTextBox.Text));

                        if (UpdateVideoDayCount != null)
                        {
                            UpdateVideoDayCount(this, args);
                        }
                    }
                }
                catch
                {
                }
            }
            else
            {
                // Clearing the check box sends 0, but the text box keeps its text, so checking it
                // again resends that number.
                args.count.Add(0);
                if (UpdateVideoDayCount != null)
                {
                    UpdateVideoDayCount(this, args);
                }
            }
            
        }

        /// <summary>
        /// When the text box is changed, the text is validated: non-digits are removed and a tool tip
        ///  shows. If the text is valid and the download videos from the last # days check box is
        ///  checked, listeners are notified with the new value.
        /// </summary>
        private void mDaysCountTextBox_TextChanged(object sender, EventArgs e)
        {
            try
            {
                VideoDayCountEventArgs args = new VideoDayCountEventArgs();
                if (!String.IsNullOrEmpty(mDaysCountTextBox.Text))
                {
                    // The caret position is captured before any rewrite, because assigning Text
                    // moves the caret to the start.
                    int curCursor = mDaysCountTextBox.SelectionStart;
                    string output = string.Empty;
                    bool ok = true;

                    // Keeps only the characters char.IsDigit accepts, and ok records whether
                    // anything was dropped. For example, "1x2" gives output "12" with ok false.
                    foreach (char c in mDaysCountTextBox.Text)
                    {
                        if (!char.IsDigit(c))
                        {
                            ok = false;
                            continue;
                        }
                        output += c;
                    }

                    // For example, typing "14" while the check box is checked raises the event
                    // with 14. If the check box is cleared, the value is parsed but nothing is
                    // raised, and the checked handler reads the text later.
                    if (ok)
                    {
                        // char.IsDigit also accepts non-ASCII decimal digits that Convert.ToInt16
                        // rejects; that exception lands in the empty catch, and no event fires.
                        args.count.Add(Convert.ToInt16(mDaysCountTextBox.Text));
                        if (UpdateVideoDayCount != null && mDayCountCheckbox.Checked)
                        {
                            UpdateVideoDayCount(this, args);
                        }
                    }
                    else
                    {

                        // Assigning the filtered text raises TextChanged again. That nested call
                        // sees only digits and raises the event if the check box is checked, or
                        // does nothing if the text became empty.
                        mDaysCountTextBox.Text = output;
                        if (curCursor < 0) curCursor = 0;
                        // Clamps the old caret to the shorter text: with "12a" and the caret at 3,
                        // output "12" puts the caret at 2.
                        if (curCursor > output.Length) curCursor = output.Length;
                        mDaysCountTextBox.SelectionStart = curCursor;
                        // Places the tool tip 5 pixels below the box's bottom edge, relative to
                        // the box, for 3000 ms.
                        Point ptLocation = new Point(0, mDaysCountTextBox.Size.Height + 5);

                        mToolTip.Show("Only numbers are allowed. Try again.", mDaysCountTextBox, ptLocation, 3000);
                    }
                }
            }
            catch
            {
            }
            


        }

        /// <summary>
        /// When the download the last # videos check box is checked or unchecked
        /// listeners are notified with what is in the text box at that time, or with 0
        /// when unchecked. The text box will have a 10 by default.
        /// </summary>
        private void mPhotoCountCheckbox_CheckedChanged(object sender, EventArgs e)
        {
            // Follows the same flow as the day handler but parses with Convert.ToInt32, so values
            // up to 2147483647 pass; longer digit strings overflow and are swallowed without an
            // event.
            VideoCountEventArgs args = new VideoCountEventArgs();
            if (mPhotoCountCheckbox.Checked)
            {
                try
                {
                    if (!String.IsNullOrEmpty(mPhotosCountTextBox.Text))
                    {
                        args.count.Add(Convert.ToInt32(mPhotosCountTextBox.Text));
                        if (UpdateVideoCount != null)
                        {
                            UpdateVideoCount(this, args);
                        }
                    }
                }
                catch
                {
                }
            }
            else
            {
                // Unchecking sends 0 whatever the text box holds.
                args.count.Add(0);
                if (UpdateVideoCount != null)
                {
                    UpdateVideoCount(this, args);
                }
            }
        }

        /// <summary>
        /// When the text box is changed, the text is validated: non-digits are removed and a tool tip
        ///  shows. If the text is valid and the download the last # videos check box is
        ///  checked, listeners are notified with the new value.
        /// </summary>
        private void mPhotosCountTextBox_TextChanged(object sender, EventArgs e)
        {
            // Mirrors the day text handler. Digits-only text is parsed as Int32 and raised only
            // while the count check box is checked; any other text is reduced to its digits and a
            // tool tip is shown.
            try
            {
                VideoCountEventArgs args = new VideoCountEventArgs();
                if (!String.IsNullOrEmpty(mPhotosCountTextBox.Text))
                {
                    int curCursor = mPhotosCountTextBox.SelectionStart;
                    string output = string.Empty;
                    bool ok = true;

                    foreach (char c in mPhotosCountTextBox.Text)
                    {
                        if (!char.IsDigit(c))
                        {
                            ok = false;
                            continue;
                        }
                        output += c;
                    }

                    if (ok)
                    {
                        // An overflowing string such as "9999999999" throws here, and the catch
                        // drops it silently.
                        args.count.Add(Convert.ToInt32(mPhotosCountTextBox.Text));
                        if (UpdateVideoCount != null && mPhotoCountCheckbox.Checked)
                        {
                            UpdateVideoCount(this, args);
                        }
                    }
                    else
                    {

                        mPhotosCountTextBox.Text = output;
                        if (curCursor < 0) curCursor = 0;
                        if (curCursor > output.Length) curCursor = output.Length;
                        mPhotosCountTextBox.SelectionStart = curCursor;
                        Point ptLocation = new Point(0, mPhotosCountTextBox.Size.Height + 5);

                        mToolTip.Show("Only numbers are allowed. Please try again.", mPhotosCountTextBox, ptLocation, 3000);
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Applies the same filtering to the megabyte box, raising updateVideoSize only while the
        /// size check box is checked. No MaxLength is set, so the Int32 range is the only bound.
        /// </summary>
        private void mVideoSizeTextBox_TextChanged(object sender, EventArgs e)
        {
            try
            {
                VideoSizeEventArgs args = new VideoSizeEventArgs();
                if (!String.IsNullOrEmpty(mVideoSizeTextBox.Text))
                {
                    int curCursor = mVideoSizeTextBox.SelectionStart;
                    string output = string.Empty;
                    bool ok = true;

                    foreach (char c in mVideoSizeTextBox.Text)
                    {
                        if (!char.IsDigit(c))
                        {
                            ok = false;
                            continue;
                        }
                        output += c;
                    }

                    if (ok)
                    {
                        // For example, editing "50" to "200" while the box is checked raises
                        // updateVideoSize with 200.
                        args.count.Add(Convert.ToInt32(mVideoSizeTextBox.Text));
                        if (updateVideoSize != null && mVidoeSizeCheckBox.Checked)
                        {
                            updateVideoSize(this, args);
                        }
                    }
                    else
                    {

                        mVideoSizeTextBox.Text = output;
                        if (curCursor < 0) curCursor = 0;
                        if (curCursor > output.Length) curCursor = output.Length;
                        mVideoSizeTextBox.SelectionStart = curCursor;
                        Point ptLocation = new Point(0, mVideoSizeTextBox.Size.Height + 5);

                        mToolTip.Show("Only numbers are allowed. Please try again.", mVideoSizeTextBox, ptLocation, 3000);
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Checking sends the current megabyte value (50 by default); unchecking sends 0.
        /// </summary>
        private void mVidoeSizeCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            VideoSizeEventArgs args = new VideoSizeEventArgs();
            if (mVidoeSizeCheckBox.Checked)
            {
                try
                {
                    if (!String.IsNullOrEmpty(mVideoSizeTextBox.Text))
                    {
                        // An empty box or an unparsable value raises nothing here, so checking the
                        // box with empty text leaves listeners on their previous value.
                        args.count.Add(Convert.ToInt32(mVideoSizeTextBox.Text));
                        if (updateVideoSize != null)
                        {
                            updateVideoSize(this, args);
                        }
                    }
                }
                catch
                {
                }
            }
            else
            {
                // Sends 0 whatever the text box holds, so the typed size is kept for the next time
                // the box is checked.
                args.count.Add(0);
                if (updateVideoSize != null)
                {
                    updateVideoSize(this, args);
                }
            }

        }

        
    }
}
