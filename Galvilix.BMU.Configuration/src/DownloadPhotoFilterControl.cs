/*
 * A Windows Forms control that gathers the download filter inputs: a day-count and a photo-count
 * checkbox, each with a numeric text box, plus embedded rating and tag filter controls. Checkbox
 * and text-change handlers turn these inputs into UpdateDayCount and UpdatePhotoCount events, each
 * carrying one count. A cleared checkbox sends 0. Text handlers strip non-digits, put the caret
 * back and show a tooltip. The getters expose the inner controls so outside code can read and wire
 * them, and the control keeps no filter state beyond its widgets.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Galvilix.BMU.Configuration
{
    public class DownloadPhotoFilterControl : UserControl
    {
        /// <summary>
        /// Owns the tooltip created in InitializeComponent, so disposing this container in Dispose
        /// also disposes the tooltip.
        /// </summary>
        private System.ComponentModel.IContainer components;
        private GroupBox mApplySelectionGroupBox;
        private CheckBox mPhotoCountCheckbox;
        private CheckBox mDayCountCheckbox;
        private Label mPhotos;
        private Label mDays;
        private DownloadFilterByPhotoTags mDownloadFilterByPhotoTags;
        private DownloadFilterByPhotoRatingControl mDownloadFilterByPhotoRatingControl;
        private TextBox mPhotosCountTextBox;
        private TextBox mDaysCountTextBox;
        private ToolTip mToolTip;

        public DownloadPhotoFilterControl()
        {
            InitializeComponent();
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
        /// Builds and places the child controls with layout suspended until the end. The default
        /// counts are "10" photos and "7" days. Only the days box has a MaxLength, of 3.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.mApplySelectionGroupBox = new GroupBox();
            this.mPhotosCountTextBox = new TextBox();
            this.mDaysCountTextBox = new TextBox();
            this.mDownloadFilterByPhotoRatingControl = new DownloadFilterByPhotoRatingControl();
            this.mPhotos = new Label();
            this.mDays = new Label();
            this.mPhotoCountCheckbox = new CheckBox();
            this.mDayCountCheckbox = new CheckBox();
            this.mToolTip = new ToolTip(this.components);
            this.mDownloadFilterByPhotoTags = new DownloadFilterByPhotoTags();
            this.mApplySelectionGroupBox.SuspendLayout();
            this.SuspendLayout();
            // 
            // mApplySelectionGroupBox
            // 
            this.mApplySelectionGroupBox.Controls.Add(this.mPhotosCountTextBox);
            this.mApplySelectionGroupBox.Controls.Add(this.mDaysCountTextBox);
            this.mApplySelectionGroupBox.Controls.Add(this.mDownloadFilterByPhotoRatingControl);
            this.mApplySelectionGroupBox.Controls.Add(this.mPhotos);
            this.mApplySelectionGroupBox.Controls.Add(this.mDays);
            this.mApplySelectionGroupBox.Controls.Add(this.mPhotoCountCheckbox);
            this.mApplySelectionGroupBox.Controls.Add(this.mDayCountCheckbox);
            this.mApplySelectionGroupBox.Location = new Point(18, 16);
            this.mApplySelectionGroupBox.Name = "mApplySelectionGroupBox";
            this.mApplySelectionGroupBox.Size = new Size(299, 131);
            this.mApplySelectionGroupBox.TabIndex = 0;
            this.mApplySelectionGroupBox.TabStop = false;
            this.mApplySelectionGroupBox.Text = "Apply Selections";
            // 
            // mPhotosCountTextBox
            // 
            this.mPhotosCountTextBox.Location = new Point(129, 51);
            this.mPhotosCountTextBox.Name = "mPhotosCountTextBox";
            this.mPhotosCountTextBox.Size = new Size(28, 20);
            this.mPhotosCountTextBox.TabIndex = 9;
            this.mPhotosCountTextBox.Text = "10";
            this.mPhotosCountTextBox.TextChanged += new EventHandler(this.mPhotosCountTextBox_TextChanged);
            // 
            // mDaysCountTextBox
            // 
            this.mDaysCountTextBox.Location = new Point(184, 28);
            this.mDaysCountTextBox.MaxLength = 3;
            this.mDaysCountTextBox.Name = "mDaysCountTextBox";
            this.mDaysCountTextBox.Size = new Size(28, 20);
            this.mDaysCountTextBox.TabIndex = 8;
            this.mDaysCountTextBox.Text = "7";
            this.mDaysCountTextBox.TextChanged += new EventHandler(this.mDaysCountTextBox_TextChanged);
            // 
            // mDownloadFilterByPhotoRatingControl
            // 
            this.mDownloadFilterByPhotoRatingControl.Location = new Point(2, 72);
            this.mDownloadFilterByPhotoRatingControl.Name = "mDownloadFilterByPhotoRatingControl";
            this.mDownloadFilterByPhotoRatingControl.Size = new Size(250, 53);
            this.mDownloadFilterByPhotoRatingControl.TabIndex = 7;
            // 
            // mPhotos
            // 
            this.mPhotos.AutoSize = true;
            this.mPhotos.Location = new Point(160, 53);
            this.mPhotos.Name = "mPhotos";
            this.mPhotos.Size = new Size(39, 13);
            this.mPhotos.TabIndex = 6;
            this.mPhotos.Text = "photos";
            // 
            // mDays
            // 
            this.mDays.AutoSize = true;
            this.mDays.Location = new Point(216, 31);
            this.mDays.Name = "mDays";
            this.mDays.Size = new Size(29, 13);
            this.mDays.TabIndex = 5;
            this.mDays.Text = "days";
            // 
            // mPhotoCountCheckbox
            // 
            this.mPhotoCountCheckbox.AutoSize = true;
            this.mPhotoCountCheckbox.Location = new Point(17, 53);
            this.mPhotoCountCheckbox.Name = "mPhotoCountCheckbox";
            this.mPhotoCountCheckbox.Size = new Size(114, 17);
            this.mPhotoCountCheckbox.TabIndex = 1;
            this.mPhotoCountCheckbox.Text = "Download the last ";
            this.mPhotoCountCheckbox.UseVisualStyleBackColor = true;
            this.mPhotoCountCheckbox.CheckedChanged += new EventHandler(this.mPhotoCountCheckbox_CheckedChanged);
            // 
            // mDayCountCheckbox
            // 
            this.mDayCountCheckbox.AutoSize = true;
            this.mDayCountCheckbox.Location = new Point(17, 30);
            this.mDayCountCheckbox.Name = "mDayCountCheckbox";
            this.mDayCountCheckbox.Size = new Size(169, 17);
            this.mDayCountCheckbox.TabIndex = 0;
            this.mDayCountCheckbox.Text = "Download photos from the last";
            this.mDayCountCheckbox.UseVisualStyleBackColor = true;
            this.mDayCountCheckbox.CheckedChanged += new EventHandler(this.mDayCountCheckbox_CheckedChanged);
            // 
            // mDownloadFilterByPhotoTags
            // 
            this.mDownloadFilterByPhotoTags.Location = new Point(17, 186);
            this.mDownloadFilterByPhotoTags.Name = "mDownloadFilterByPhotoTags";
            this.mDownloadFilterByPhotoTags.Size = new Size(305, 228);
            this.mDownloadFilterByPhotoTags.TabIndex = 1;
            // 
            // DownloadPhotoFilterControl
            // 
            this.AutoScaleMode = AutoScaleMode.Inherit;
            this.Controls.Add(this.mDownloadFilterByPhotoTags);
            this.Controls.Add(this.mApplySelectionGroupBox);
            this.Name = "DownloadPhotoFilterControl";
            this.Size = new Size(332, 414);
            this.mApplySelectionGroupBox.ResumeLayout(false);
            this.mApplySelectionGroupBox.PerformLayout();
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Raised with this control as sender. The args' count list holds the single value just
        /// parsed, or 0 when the matching checkbox is cleared.
        /// </summary>
        public event UpdateSelectedDayCountHandler UpdateDayCount;
        public event UpdateSelectedPhotoCountHandler UpdatePhotoCount;

        public Label GetDaysLabel()
        {
            return mDays;
        }

        public Label GetPhotosLabel()
        {
            return mPhotos;
        }

        /// <summary>
        /// The tag-related getters below pass straight through to the embedded tag control.
        /// </summary>
        public ListView GetTagListView()
        {
            ListView retVal = mDownloadFilterByPhotoTags.GetTagsListView();
            return retVal;
        }

        public Label GetLoadingTagLabel()
        {
            Label retVal = mDownloadFilterByPhotoTags.GetLoadingTagLabel();
            return retVal;
        }

        public CheckBox GetFilterByTag()
        {
            CheckBox retVal = mDownloadFilterByPhotoTags.GetFilterByTag();
            return retVal;
        }

        public LinkLabel GetSelectAllLinkLabel()
        {
            LinkLabel retVal = mDownloadFilterByPhotoTags.GetSelectAllLinkLabel();
            return retVal;
        }

        public LinkLabel GetSelectNoneLinkLabel()
        {
            LinkLabel retVal = mDownloadFilterByPhotoTags.GetSelectNoneLinkLabel();
            return retVal;
        }

        public CheckBox GetDownloadFilterByRatingCheckBox()
        {
            CheckBox retVal = mDownloadFilterByPhotoRatingControl.GetFilterByRatingCheckBox();
            return retVal;
        }

        public StarRatingControl GetDownloadFilterByRatingStarRatingControl()
        {
            StarRatingControl retVal = mDownloadFilterByPhotoRatingControl.GetStarRatingControl();
            return retVal;
        }

        public TextBox GetDownloadFilterByPhotoCountTextBox()
        {
            TextBox retVal = mPhotosCountTextBox;
            return retVal;
        }

        public CheckBox GetDownloadFilterByPhotoCountCheckBox()
        {
            CheckBox retVal = mPhotoCountCheckbox;
            return retVal;
        }

        public TextBox GetDownloadFilterByRatingDayCountTextBox()
        {
            TextBox retVal = mDaysCountTextBox;
            return retVal;
        }

        public CheckBox GetDownloadFilterByRatingDayCountCheckBox()
        {
            CheckBox retVal = mDayCountCheckbox;
            return retVal;
        }

        public DownloadFilterByPhotoTags GetDownloadFilterByPhotoTagUserControl()
        {
            DownloadFilterByPhotoTags retVal = mDownloadFilterByPhotoTags;
            return retVal;
        }

        public DownloadFilterByPhotoRatingControl GetDownloadFilterByRatingControl()
        {
            DownloadFilterByPhotoRatingControl retVal = mDownloadFilterByPhotoRatingControl;
            return retVal;
        }

        /// <summary>
        /// Returns the same instance as GetDownloadFilterByPhotoTagUserControl.
        /// </summary>
        public DownloadFilterByPhotoTags GetDownloadFilterByPhotoTags()
        {
            DownloadFilterByPhotoTags retVal = mDownloadFilterByPhotoTags;
            return retVal;
        }

        /// <summary>
        /// When checked with text "7", it sends count [7]. With empty text it sends nothing. Any
        /// conversion exception is swallowed, so a bad value also sends nothing.
        /// </summary>
        private void mDayCountCheckbox_CheckedChanged(object sender, EventArgs e)
        {
            DayCountEventArgs dayCountEventArgs = new DayCountEventArgs();
            if (mDayCountCheckbox.Checked == true)
            {
                try
                {
                    if (string.IsNullOrEmpty(mDaysCountTextBox.Text)==false)
                    {
                        dayCountEventArgs.count.Add(Convert.ToInt16(mDaysCountTextBox.Text));
                        if (UpdateDayCount != null)
                        {
                            UpdateDayCount(this, dayCountEventArgs);
                        }
                    }
                }
                catch
                {
                }
            }
            else
            {
                // Clearing the checkbox always reports 0, whatever the text box holds.
                dayCountEventArgs.count.Add(0);
                if (UpdateDayCount != null)
                {
                    UpdateDayCount(this, dayCountEventArgs);
                }
            }
        }

        /// <summary>
        /// Cleans the days box as the user types. It reports the value only while the day checkbox
        /// is checked, so edits made while it is cleared do not change the filter.
        /// </summary>
        private void mDaysCountTextBox_TextChanged(object sender, EventArgs e)
        {
            try
            {
                DayCountEventArgs dayCountEventArgs = new DayCountEventArgs();
                if (string.IsNullOrEmpty(mDaysCountTextBox.Text)==false)
                {
                	// The caret is read before the Text is rewritten below, because the rewrite
                	// moves the caret.
                	int tempStartPosition = mDaysCountTextBox.SelectionStart;
                	
                    string tempText = String.Empty;
                    bool validNumber = true;
                    foreach (Char c in mDaysCountTextBox.Text)
                    {
                        if (Char.IsDigit(c) == false)
                        {
                            // The loop does not stop here, so every digit is still collected into
                            // tempText.
                            validNumber = false;                            
                        }
                        else
                        {
                            tempText = tempText + c;
                        }
                    }

                    if (validNumber == true)
                    {
                        // This branch is reached only when every character is a digit. With
                        // MaxLength 3, typed values top out at 999, which fits Int16.
                        dayCountEventArgs.count.Add(Convert.ToInt16(mDaysCountTextBox.Text));
                        if (UpdateDayCount != null && mDayCountCheckbox.Checked == true)
                        {
                            UpdateDayCount(this, dayCountEventArgs);
                        }
                    }
                    else
                    {
                        // Assigning Text raises TextChanged again. The re-entry sees only digits
                        // and takes the valid branch, so "1a2" becomes "12" and 12 is reported if
                        // checked. If no digits remain, the re-entry sees empty text and does
                        // nothing.
                        mDaysCountTextBox.Text = tempText;
                        
                        // The saved caret is clamped to the range 0 to the new length. For
                        // example, "123x" with the caret at 4 becomes "123" with the caret at 3.
                        if (tempStartPosition < 0) tempStartPosition = 0;
                        if (tempStartPosition > tempText.Length) tempStartPosition = tempText.Length;
                        
                        mDaysCountTextBox.SelectionStart = tempStartPosition;

                        // Places the tooltip 5 pixels below the text box and shows it for 3000 ms.
                        Point position = new Point(0,(mDaysCountTextBox.Size.Height + 5));
                        mToolTip.Show("Only numbers are allowed. Try again.", mDaysCountTextBox, position, 3000);
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Same flow as the day checkbox, but it parses to Int32. The photo box has no MaxLength,
        /// so a long digit string can overflow, and that exception is silently swallowed.
        /// </summary>
        private void mPhotoCountCheckbox_CheckedChanged(object sender, EventArgs e)
        {
            PhotoCountEventArgs photoCountEventArgs = new PhotoCountEventArgs();
            if (mPhotoCountCheckbox.Checked == true)
            {
                try
                {
                    if (string.IsNullOrEmpty(mPhotosCountTextBox.Text)==false)
                    {
                        photoCountEventArgs.count.Add(Convert.ToInt32(mPhotosCountTextBox.Text));
                        if (UpdatePhotoCount != null)
                        {
                            UpdatePhotoCount(this, photoCountEventArgs);
                        }
                    }
                }
                catch
                {
                }
            }
            else
            {
                photoCountEventArgs.count.Add(0);
                if (UpdatePhotoCount != null)
                {
                    UpdatePhotoCount(this, photoCountEventArgs);
                }
            }
        }

        /// <summary>
        /// Mirrors the days text handler for the photo box, gating the event on the photo checkbox.
        /// </summary>
        private void mPhotosCountTextBox_TextChanged(object sender, EventArgs e)
        {
            try
            {
                PhotoCountEventArgs photoCountEventArgs = new PhotoCountEventArgs();
                if (string.IsNullOrEmpty(mPhotosCountTextBox.Text)==false)
                {
                	int tempStartPosition = mPhotosCountTextBox.SelectionStart;
                    string tempText = String.Empty;
                    bool validNumber = true;
                    foreach (Char c in mPhotosCountTextBox.Text)
                    {
                        if (Char.IsDigit(c) == false)
                        {
                            validNumber = false;
                        }
                        else
                        {
                            tempText = tempText + c;
                        }
                    }

                    if (validNumber == true)
                    {
                        // A digit-only value above Int32.MaxValue, such as "3000000000", throws
                        // OverflowException here. The catch below drops it, so no event is raised.
                        photoCountEventArgs.count.Add(Convert.ToInt32(mPhotosCountTextBox.Text));
                        if (UpdatePhotoCount != null && mPhotoCountCheckbox.Checked == true)
                        {
                            UpdatePhotoCount(this, photoCountEventArgs);
                        }
                    }
                    else
                    {
                        // Rewriting Text re-enters this handler with the digit-only string, and
                        // that pass raises the event if the checkbox is checked.
                        mPhotosCountTextBox.Text = tempText;
                        
                        if (tempStartPosition < 0) tempStartPosition = 0;
                        if (tempStartPosition > tempText.Length) tempStartPosition = tempText.Length;
                        
                        mPhotosCountTextBox.SelectionStart = tempStartPosition;
                        
                        Point position = new Point(0, (mPhotosCountTextBox.Size.Height + 5));
                        mToolTip.Show("Only numbers are allowed. Please try again.", mPhotosCountTextBox, position, 3000);
                    }
                }
            }
            catch
            {
            }
        }
    }
}
