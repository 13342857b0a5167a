using System;
using System.Windows.Forms;

namespace Galvilix.BMU.Configuration
{
    public class DownloadFilterByVideoRatingControl : System.Windows.Forms.UserControl
    {
        public event UpdateSelectedVideoRatingHandler UpdateSelectedVideoRating;
        public event UpdateVideoRatingCheckboxHandler UpdateVideoRating;

        private StarRatingControl mStarRatingControl;
        private System.Windows.Forms.CheckBox mRatingCheckbox;

        private long mRating = 0;
        /// <summary>
        /// Set during a star click so the CheckedChanged raised by ticking the box cannot reset the
        /// rating.
        /// </summary>
        private bool mIsSelectedStar = false;

        private System.ComponentModel.IContainer components;

        public DownloadFilterByVideoRatingControl()
        {
            InitializeComponent();
        }
        #region Control-specific methods, events, etc.
        /// <summary>
        /// Gets reference to the checkbox
        /// </summary>
        /// <returns></returns>
        public CheckBox GetFilterByRatingCheckBox()
        {
            return mRatingCheckbox;
        }

        /// <summary>
        /// Gets reference to the star control
        /// </summary>
        /// <returns></returns>
        public StarRatingControl GetStarRatingControl()
        {
            return mStarRatingControl;
        }

        private void mRatingCheckbox_CheckedChanged(object sender, EventArgs e)
        {
            //If not checked, reset star rating to zero
            if (!mRatingCheckbox.Checked && !mIsSelectedStar)
            {
                mRating = 0;
                mStarRatingControl.SelectedStar = (int)mRating;

                VideoRatingListEventArgs re = new VideoRatingListEventArgs();
                re.rating.Add(mRating);

                if (UpdateVideoRating != null)
                {
                    UpdateVideoRating(this, re);
                }
            }
        }

        private void mStarRatingControl_Click(object sender, EventArgs e)
        {
            mIsSelectedStar = true;
            // Clicking the star already selected raises nothing. With the initial rating of 0, a
            // click that leaves SelectedStar at 0 is ignored.
            if (mStarRatingControl.SelectedStar != mRating)
            {
                // Ticking the box comes before mRating changes. CheckedChanged only acts on an
                // unchecked box, so the rating is kept.
                mRatingCheckbox.Checked = true;
                mRating = mStarRatingControl.SelectedStar;

                VideoRatingListEventArgs re = new VideoRatingListEventArgs();
                re.rating.Add(mRating);
                    
                if (UpdateSelectedVideoRating != null)
                {
                    UpdateSelectedVideoRating(this, re);
                }
            }
            mIsSelectedStar = false;
        }

        #endregion

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        // <summary> 
        // Required method for Designer support - do not modify 
        // the contents of this method with the code editor.
        // </summary>
        private void InitializeComponent()
        {
            this.mRatingCheckbox = new System.Windows.Forms.CheckBox();
            this.mStarRatingControl = new StarRatingControl();
            this.SuspendLayout();
            // 
            // mRatingCheckbox
            // 
            this.mRatingCheckbox.AutoSize = true;
            this.mRatingCheckbox.Location = new System.Drawing.Point(15, 3);
            this.mRatingCheckbox.Name = "mRatingCheckbox";
            this.mRatingCheckbox.Size = new System.Drawing.Size(223, 17);
            this.mRatingCheckbox.TabIndex = 8;
            this.mRatingCheckbox.Text = "Download videos with a  rating of at least:";
            this.mRatingCheckbox.UseVisualStyleBackColor = true;
            this.mRatingCheckbox.CheckedChanged += new System.EventHandler(this.mRatingCheckbox_CheckedChanged);
            // 
            // mStarRatingControl
            // 
            this.mStarRatingControl.BottomMargin = 2;
            this.mStarRatingControl.HoverColor = System.Drawing.Color.Yellow;
            this.mStarRatingControl.LeftMargin = 2;
            this.mStarRatingControl.Location = new System.Drawing.Point(12, 26);
            this.mStarRatingControl.Name = "mStarRatingControl";
            this.mStarRatingControl.OutlineColor = System.Drawing.Color.DarkGray;
            this.mStarRatingControl.OutlineThickness = 1;
            this.mStarRatingControl.RightMargin = 2;
            this.mStarRatingControl.SelectedColor = System.Drawing.Color.Yellow;
            this.mStarRatingControl.SelectedStar = 0;
            this.mStarRatingControl.Size = new System.Drawing.Size(120, 18);
            this.mStarRatingControl.StarCount = 5;
            this.mStarRatingControl.StarSpacing = 8;
            this.mStarRatingControl.TabIndex = 9;
            this.mStarRatingControl.Text = "starRatingControl1";
            this.mStarRatingControl.TopMargin = 2;
            this.mStarRatingControl.Click += new System.EventHandler(this.mStarRatingControl_Click);
            // 
            // DownloadFilterByVideoRatingControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.Controls.Add(this.mStarRatingControl);
            this.Controls.Add(this.mRatingCheckbox);
            this.Name = "DownloadFilterByVideoRatingControl";
            this.Size = new System.Drawing.Size(250, 53);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
    }
}
