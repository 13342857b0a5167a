namespace Galvilix.BMU.Configuration
{
    partial class DownloadFilterThumbnailPreviewControl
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DownloadFilterThumbnailPreviewControl));
            this.mThumnailPreviewGroupbox = new System.Windows.Forms.GroupBox();
            this.mLoadingPicture = new System.Windows.Forms.PictureBox();
            this.mNoTagsLabel = new System.Windows.Forms.Label();
            this.mThumbnailPreviewFlowLayoutPanel = new System.Windows.Forms.FlowLayoutPanel();
            this.lblThumbPreview = new System.Windows.Forms.Label();
            this.mThumnailPreviewGroupbox.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.mLoadingPicture)).BeginInit();
            this.SuspendLayout();
            // 
            // mThumnailPreviewGroupbox
            // 
            this.mThumnailPreviewGroupbox.Controls.Add(this.mLoadingPicture);
            this.mThumnailPreviewGroupbox.Controls.Add(this.mNoTagsLabel);
            this.mThumnailPreviewGroupbox.Controls.Add(this.mThumbnailPreviewFlowLayoutPanel);
            this.mThumnailPreviewGroupbox.Controls.Add(this.lblThumbPreview);
            this.mThumnailPreviewGroupbox.Location = new System.Drawing.Point(18, 3);
            this.mThumnailPreviewGroupbox.Name = "mThumnailPreviewGroupbox";
            this.mThumnailPreviewGroupbox.Size = new System.Drawing.Size(311, 391);
            this.mThumnailPreviewGroupbox.TabIndex = 0;
            this.mThumnailPreviewGroupbox.TabStop = false;
            this.mThumnailPreviewGroupbox.Text = "Thumbnail  Preview";
            // 
            // mLoadingPicture
            // 
            this.mLoadingPicture.Image = ((System.Drawing.Image)(resources.GetObject("mLoadingPicture.Image")));
            this.mLoadingPicture.Location = new System.Drawing.Point(124, 197);
            this.mLoadingPicture.Name = "mLoadingPicture";
            this.mLoadingPicture.Size = new System.Drawing.Size(53, 30);
            this.mLoadingPicture.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
            this.mLoadingPicture.TabIndex = 6;
            this.mLoadingPicture.TabStop = false;
            this.mLoadingPicture.Visible = false;
            // 
            // mNoTagsLabel
            // 
            this.mNoTagsLabel.AutoSize = true;
            this.mNoTagsLabel.Font = new System.Drawing.Font("Arial", 9.75F);
            this.mNoTagsLabel.ForeColor = System.Drawing.SystemColors.GrayText;
            this.mNoTagsLabel.Location = new System.Drawing.Point(78, 206);
            this.mNoTagsLabel.Name = "mNoTagsLabel";
            this.mNoTagsLabel.Size = new System.Drawing.Size(164, 16);
            this.mNoTagsLabel.TabIndex = 5;
            this.mNoTagsLabel.Text = "No Items Match Your Filter";
            this.mNoTagsLabel.Visible = false;
            // 
            // mThumbnailPreviewFlowLayoutPanel
            // 
            this.mThumbnailPreviewFlowLayoutPanel.AutoScroll = true;
            this.mThumbnailPreviewFlowLayoutPanel.BackgroundImage = global::Galvilix.BMU.Configuration.FormStrings.anyone_anymember_DEFAULT;
            this.mThumbnailPreviewFlowLayoutPanel.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.mThumbnailPreviewFlowLayoutPanel.Location = new System.Drawing.Point(13, 58);
            this.mThumbnailPreviewFlowLayoutPanel.Name = "mThumbnailPreviewFlowLayoutPanel";
            this.mThumbnailPreviewFlowLayoutPanel.Size = new System.Drawing.Size(286, 318);
            this.mThumbnailPreviewFlowLayoutPanel.TabIndex = 1;
            // 
            // lblThumbPreview
            // 
            this.lblThumbPreview.Location = new System.Drawing.Point(16, 26);
            this.lblThumbPreview.Name = "lblThumbPreview";
            this.lblThumbPreview.Size = new System.Drawing.Size(272, 26);
            this.lblThumbPreview.TabIndex = 0;
            this.lblThumbPreview.Text = "These photos will be download. New photos that match \r\n these settings will be do" +
                "wnloaded as well.";
            // 
            // DownloadFilterThumbnailPreviewControl
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.Controls.Add(this.mThumnailPreviewGroupbox);
            this.Name = "DownloadFilterThumbnailPreviewControl";
            this.Size = new System.Drawing.Size(332, 414);
            this.mThumnailPreviewGroupbox.ResumeLayout(false);
            this.mThumnailPreviewGroupbox.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.mLoadingPicture)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.GroupBox mThumnailPreviewGroupbox;
        private System.Windows.Forms.Label lblThumbPreview;
        private System.Windows.Forms.FlowLayoutPanel mThumbnailPreviewFlowLayoutPanel;
        private System.Windows.Forms.PictureBox mLoadingPicture;
        private System.Windows.Forms.Label mNoTagsLabel;
    }
}
