namespace Galvilix.BMU.Configuration
{
    partial class DowloadFilterByRatings
    {
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.CheckBox mFilterByRatingsCheckBox;
        private StarRatingControl mStarRatingControl;
        private System.Windows.Forms.GroupBox mRatingsgroupBox;

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.mFilterByRatingsCheckBox = new System.Windows.Forms.CheckBox();
            this.mRatingsgroupBox = new System.Windows.Forms.GroupBox();
            this.mStarRatingControl = new StarRatingControl();
            this.mRatingsgroupBox.SuspendLayout();
            this.SuspendLayout();
            // 
            // mFilterByRatingsCheckBox
            // 
            this.mFilterByRatingsCheckBox.AutoSize = true;
            this.mFilterByRatingsCheckBox.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.mFilterByRatingsCheckBox.Location = new System.Drawing.Point(11, 19);
            this.mFilterByRatingsCheckBox.Name = "mFilterByRatingsCheckBox";
            this.mFilterByRatingsCheckBox.Size = new System.Drawing.Size(104, 18);
            this.mFilterByRatingsCheckBox.TabIndex = 0;
            this.mFilterByRatingsCheckBox.Text = "Filter By Ratings";
            this.mFilterByRatingsCheckBox.UseVisualStyleBackColor = true;
            this.mFilterByRatingsCheckBox.CheckedChanged += new System.EventHandler(this.mFilterByRatingsCheckBox_CheckedChanged);
            // 
            // mRatingsgroupBox
            // 
            this.mRatingsgroupBox.Controls.Add(this.mFilterByRatingsCheckBox);
            this.mRatingsgroupBox.Controls.Add(this.mStarRatingControl);
            this.mRatingsgroupBox.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.mRatingsgroupBox.Location = new System.Drawing.Point(3, 3);
            this.mRatingsgroupBox.Name = "mRatingsgroupBox";
            this.mRatingsgroupBox.Size = new System.Drawing.Size(296, 45);
            this.mRatingsgroupBox.TabIndex = 2;
            this.mRatingsgroupBox.TabStop = false;
            this.mRatingsgroupBox.Text = "Ratings";
            // 
            // mStarRatingControl
            // 
            this.mStarRatingControl.BottomMargin = 2;
            this.mStarRatingControl.HoverColor = System.Drawing.Color.Yellow;
            this.mStarRatingControl.LeftMargin = 2;
            this.mStarRatingControl.Location = new System.Drawing.Point(133, 17);
            this.mStarRatingControl.Name = "mStarRatingControl";
            this.mStarRatingControl.OutlineColor = System.Drawing.Color.DarkGray;
            this.mStarRatingControl.OutlineThickness = 1;
            this.mStarRatingControl.RightMargin = 2;
            this.mStarRatingControl.SelectedColor = System.Drawing.Color.Yellow;
            this.mStarRatingControl.SelectedStar = 0;
            this.mStarRatingControl.Size = new System.Drawing.Size(118, 17);
            this.mStarRatingControl.StarCount = 5;
            this.mStarRatingControl.StarSpacing = 8;
            this.mStarRatingControl.TabIndex = 1;
            this.mStarRatingControl.TopMargin = 2;
            this.mStarRatingControl.Click += new System.EventHandler(this.mStarRatingControl_Click);
            // 
            // DowloadFilterByRatings
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.Controls.Add(this.mRatingsgroupBox);
            this.Name = "DowloadFilterByRatings";
            this.Size = new System.Drawing.Size(305, 51);
            this.mRatingsgroupBox.ResumeLayout(false);
            this.mRatingsgroupBox.PerformLayout();
            this.ResumeLayout(false);
        }
    }
}
