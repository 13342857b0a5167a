namespace Galvilix.BMU.Configuration
{
    partial class DownloadFilterByPhotoRatingControl
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        /// initializes the form, and all controls on the form.
        /// </summary>
        private void InitializeComponent()
        {
            mRatingCheckbox = new System.Windows.Forms.CheckBox();
            mStarRatingControl = new Galvilix.BMU.Configuration.StarRatingControl();
            this.SuspendLayout();
            //
            // mRatingCheckbox
            //
            this.mRatingCheckbox.AutoSize = true;
            this.mRatingCheckbox.Location = new System.Drawing.Point(15, 3);
            this.mRatingCheckbox.Name = "mRatingCheckbox";
            this.mRatingCheckbox.Size = new System.Drawing.Size(224, 17);
            this.mRatingCheckbox.TabIndex = 8;
            this.mRatingCheckbox.Text = "Download photos with a  rating of at least:";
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

            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;

            this.Controls.Add(this.mStarRatingControl);
            this.Controls.Add(this.mRatingCheckbox);
            this.Name = "DownloadFilterByPhotoRatingControl";
            this.Size = new System.Drawing.Size(250, 53);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private Galvilix.BMU.Configuration.StarRatingControl mStarRatingControl;
        private System.Windows.Forms.CheckBox mRatingCheckbox;
    }
}
