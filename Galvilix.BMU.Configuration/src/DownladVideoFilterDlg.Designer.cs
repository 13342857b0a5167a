namespace Galvilix.BMU.Configuration
{
    public partial class DownladVideoFilterDlg
    {
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }


        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DownladVideoFilterDlg));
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
            this.downloadVideoFilterControl = new Galvilix.BMU.Configuration.DownloadVideoFilterControl();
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
            this.mPhotoCountLabel.Size = new System.Drawing.Size(39, 13);
            this.mPhotoCountLabel.TabIndex = 8;
            this.mPhotoCountLabel.Text = "Videos";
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
            this.mLeftPanel.Controls.Add(this.downloadVideoFilterControl);
            this.mLeftPanel.Controls.Add(this.mShowThumbnailButton);
            this.mLeftPanel.Controls.Add(this.mLoadingLabel);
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
            this.mLoadingPic.Location = new System.Drawing.Point(12, 364);
            this.mLoadingPic.Name = "mLoadingPic";
            this.mLoadingPic.Size = new System.Drawing.Size(30, 24);
            this.mLoadingPic.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
            this.mLoadingPic.TabIndex = 7;
            this.mLoadingPic.TabStop = false;
            // 
            // mShowThumbnailButton
            // 
            this.mShowThumbnailButton.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.mShowThumbnailButton.Location = new System.Drawing.Point(187, 363);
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
            this.mLoadingLabel.Location = new System.Drawing.Point(38, 367);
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
            this.downloadFilterThumbnailPreviewControl.PreviewControlLabelText = "These photos will be download. New photos that match \r\n these settings will be do" +
                "wnloaded as well.";
            this.downloadFilterThumbnailPreviewControl.Size = new System.Drawing.Size(356, 402);
            this.downloadFilterThumbnailPreviewControl.TabIndex = 0;
            // 
            // downloadVideoFilterControl
            // 
            this.downloadVideoFilterControl.Location = new System.Drawing.Point(0, 0);
            this.downloadVideoFilterControl.Name = "downloadVideoFilterControl";
            this.downloadVideoFilterControl.Size = new System.Drawing.Size(332, 357);
            this.downloadVideoFilterControl.TabIndex = 8;
            // 
            // DownladVideoFilterDlg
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
            this.Name = "DownladVideoFilterDlg";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Select Videos To Download";
            this.Load += new System.EventHandler(this.DownladPhotoFilterDlg_Load);
            this.mBotomPanel.ResumeLayout(false);
            this.mBotomPanel.PerformLayout();
            this.mLeftPanel.ResumeLayout(false);
            this.mLeftPanel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.mLoadingPic)).EndInit();
            this.mRightPanel.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Panel mBotomPanel;
        private System.Windows.Forms.Panel mLeftPanel;
        private System.Windows.Forms.Panel mRightPanel;
        private DownloadFilterThumbnailPreviewControl downloadFilterThumbnailPreviewControl;
        private System.Windows.Forms.Button mCancelButton;
        private System.Windows.Forms.Button mSelectButton;
        private System.Windows.Forms.Button mShowThumbnailButton;
        private System.Windows.Forms.PictureBox mLoadingPic;
        private System.Windows.Forms.Label mLoadingLabel;
        private System.Windows.Forms.Label mPhotoCountLabel;
        private System.Windows.Forms.Label mPhotoSizeLabel;
        private System.Windows.Forms.Label mPhotoCountValueLabel;
        private DownloadVideoFilterControl downloadVideoFilterControl;
    }
}
