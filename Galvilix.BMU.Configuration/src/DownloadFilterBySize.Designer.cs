namespace Galvilix.BMU.Configuration
{
    partial class DownloadFilterBySize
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
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.mVideoPanel = new System.Windows.Forms.Panel();
            this.mLessThan100 = new System.Windows.Forms.CheckBox();
            this.mVideosLabel = new System.Windows.Forms.Label();
            this.mSizeGroupBox = new System.Windows.Forms.GroupBox();
            this.mVideoPanel.SuspendLayout();
            this.mSizeGroupBox.SuspendLayout();
            this.SuspendLayout();
            // 
            // mVideoPanel
            // 
            this.mVideoPanel.Controls.Add(this.mLessThan100);
            this.mVideoPanel.Controls.Add(this.mVideosLabel);
            this.mVideoPanel.Location = new System.Drawing.Point(9, 18);
            this.mVideoPanel.Name = "mVideoPanel";
            this.mVideoPanel.Size = new System.Drawing.Size(275, 52);
            this.mVideoPanel.TabIndex = 2;
            // 
            // mLessThan100
            // 
            this.mLessThan100.AutoSize = true;
            this.mLessThan100.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.mLessThan100.Location = new System.Drawing.Point(3, 23);
            this.mLessThan100.Name = "mLessThan100";
            this.mLessThan100.Size = new System.Drawing.Size(113, 18);
            this.mLessThan100.TabIndex = 4;
            this.mLessThan100.Text = "Less than 100 MB";
            this.mLessThan100.UseVisualStyleBackColor = true;
            this.mLessThan100.CheckedChanged += new System.EventHandler(this.mLessThan100_CheckedChanged);
            // 
            // mVideosLabel
            // 
            this.mVideosLabel.AutoSize = true;
            this.mVideosLabel.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Bold);
            this.mVideosLabel.Location = new System.Drawing.Point(0, 4);
            this.mVideosLabel.Name = "mVideosLabel";
            this.mVideosLabel.Size = new System.Drawing.Size(46, 14);
            this.mVideosLabel.TabIndex = 1;
            this.mVideosLabel.Text = "Videos";
            // 
            // mSizeGroupBox
            // 
            this.mSizeGroupBox.Controls.Add(this.mVideoPanel);
            this.mSizeGroupBox.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.mSizeGroupBox.Location = new System.Drawing.Point(3, 1);
            this.mSizeGroupBox.Name = "mSizeGroupBox";
            this.mSizeGroupBox.Size = new System.Drawing.Size(295, 79);
            this.mSizeGroupBox.TabIndex = 3;
            this.mSizeGroupBox.TabStop = false;
            this.mSizeGroupBox.Text = "Size";
            // 
            // DownloadFilterBySize
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.Controls.Add(this.mSizeGroupBox);
            this.Name = "DownloadFilterBySize";
            this.Size = new System.Drawing.Size(305, 85);
            this.mVideoPanel.ResumeLayout(false);
            this.mVideoPanel.PerformLayout();
            this.mSizeGroupBox.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Panel mVideoPanel;
        private System.Windows.Forms.Label mVideosLabel;
        private System.Windows.Forms.GroupBox mSizeGroupBox;
        private System.Windows.Forms.CheckBox mLessThan100;
    }
}
