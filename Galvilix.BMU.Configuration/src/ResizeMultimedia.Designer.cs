namespace Galvilix.BMU.Configuration
{
    partial class ResizeMultimedia
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private DevComponents.DotNetBar.PanelEx panelEx2;
        private System.Windows.Forms.GroupBox mPhotosBox;
        private System.Windows.Forms.RadioButton mScreenViewing;
        private System.Windows.Forms.RadioButton mNoResizePhoto;
        private System.Windows.Forms.GroupBox mVideosBox;
        private System.Windows.Forms.RadioButton mSmallVideo;
        private System.Windows.Forms.RadioButton mDoNotResizeVideo;
        private System.Windows.Forms.Label mComputerPerformanceNote;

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
            this.panelEx2 = new DevComponents.DotNetBar.PanelEx();
            this.mComputerPerformanceNote = new System.Windows.Forms.Label();
            this.mVideosBox = new System.Windows.Forms.GroupBox();
            this.mSmallVideo = new System.Windows.Forms.RadioButton();
            this.mDoNotResizeVideo = new System.Windows.Forms.RadioButton();
            this.mPhotosBox = new System.Windows.Forms.GroupBox();
            this.mScreenViewing = new System.Windows.Forms.RadioButton();
            this.mNoResizePhoto = new System.Windows.Forms.RadioButton();
            this.panelEx2.SuspendLayout();
            this.mVideosBox.SuspendLayout();
            this.mPhotosBox.SuspendLayout();
            this.SuspendLayout();
            // 
            // panelEx2
            // 
            this.panelEx2.Controls.Add(this.mComputerPerformanceNote);
            this.panelEx2.Controls.Add(this.mVideosBox);
            this.panelEx2.Controls.Add(this.mPhotosBox);
            this.panelEx2.Font = new System.Drawing.Font("Arial", 8.25F);
            this.panelEx2.Location = new System.Drawing.Point(14, 12);
            this.panelEx2.Name = "panelEx2";
            this.panelEx2.Size = new System.Drawing.Size(373, 155);
            // 
            // 
            // 
            this.panelEx2.Style.BackColor1.Color = System.Drawing.Color.White;
            this.panelEx2.Style.BackColor2.Color = System.Drawing.Color.White;
            this.panelEx2.Style.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            this.panelEx2.TabIndex = 2;
            // 
            // mComputerPerformanceNote
            // 
            this.mComputerPerformanceNote.AutoSize = true;
            this.mComputerPerformanceNote.Font = new System.Drawing.Font("Arial", 8F);
            this.mComputerPerformanceNote.Location = new System.Drawing.Point(18, 115);
            this.mComputerPerformanceNote.MaximumSize = new System.Drawing.Size(297, 0);
            this.mComputerPerformanceNote.Name = "mComputerPerformanceNote";
            this.mComputerPerformanceNote.Size = new System.Drawing.Size(295, 28);
            this.mComputerPerformanceNote.TabIndex = 5;
            this.mComputerPerformanceNote.Text = "Note: time to reduce photos varies depending on number of photos, size of original" +
                "s and computer performance. ";
            // 
            // mVideosBox
            // 
            this.mVideosBox.Controls.Add(this.mSmallVideo);
            this.mVideosBox.Controls.Add(this.mDoNotResizeVideo);
            this.mVideosBox.Font = new System.Drawing.Font("Arial", 10F);
            this.mVideosBox.Location = new System.Drawing.Point(10, 223);
            this.mVideosBox.Name = "mVideosBox";
            this.mVideosBox.Size = new System.Drawing.Size(360, 93);
            this.mVideosBox.TabIndex = 4;
            this.mVideosBox.TabStop = false;
            this.mVideosBox.Text = "Videos";
            this.mVideosBox.Visible = false;
            // 
            // mSmallVideo
            // 
            this.mSmallVideo.Font = new System.Drawing.Font("Arial", 8.5F);
            this.mSmallVideo.Location = new System.Drawing.Point(18, 51);
            this.mSmallVideo.Name = "mSmallVideo";
            this.mSmallVideo.Size = new System.Drawing.Size(317, 24);
            this.mSmallVideo.TabIndex = 4;
            this.mSmallVideo.Text = "Small (320x240)";
            this.mSmallVideo.UseVisualStyleBackColor = true;
            // 
            // mDoNotResizeVideo
            // 
            this.mDoNotResizeVideo.Checked = true;
            this.mDoNotResizeVideo.Font = new System.Drawing.Font("Arial", 8.5F);
            this.mDoNotResizeVideo.Location = new System.Drawing.Point(18, 25);
            this.mDoNotResizeVideo.Name = "mDoNotResizeVideo";
            this.mDoNotResizeVideo.Size = new System.Drawing.Size(317, 24);
            this.mDoNotResizeVideo.TabIndex = 3;
            this.mDoNotResizeVideo.TabStop = true;
            this.mDoNotResizeVideo.Text = "Do Not Resize (Original Resolution)";
            this.mDoNotResizeVideo.UseVisualStyleBackColor = true;
            // 
            // mPhotosBox
            // 
            this.mPhotosBox.Controls.Add(this.mScreenViewing);
            this.mPhotosBox.Controls.Add(this.mNoResizePhoto);
            this.mPhotosBox.Font = new System.Drawing.Font("Arial", 10F);
            this.mPhotosBox.Location = new System.Drawing.Point(3, 12);
            this.mPhotosBox.Name = "mPhotosBox";
            this.mPhotosBox.Size = new System.Drawing.Size(360, 93);
            this.mPhotosBox.TabIndex = 3;
            this.mPhotosBox.TabStop = false;
            this.mPhotosBox.Text = "Photos";
            // 
            // mScreenViewing
            // 
            this.mScreenViewing.Font = new System.Drawing.Font("Arial", 8.5F);
            this.mScreenViewing.Location = new System.Drawing.Point(18, 46);
            this.mScreenViewing.Name = "mScreenViewing";
            this.mScreenViewing.Size = new System.Drawing.Size(336, 35);
            this.mScreenViewing.TabIndex = 3;
            this.mScreenViewing.Text = "Lower Resolution (Will fit on most computer screens.)";
            this.mScreenViewing.UseVisualStyleBackColor = true;
            // 
            // mNoResizePhoto
            // 
            this.mNoResizePhoto.Checked = true;
            this.mNoResizePhoto.Font = new System.Drawing.Font("Arial", 8.5F);
            this.mNoResizePhoto.Location = new System.Drawing.Point(18, 22);
            this.mNoResizePhoto.Name = "mNoResizePhoto";
            this.mNoResizePhoto.Size = new System.Drawing.Size(320, 24);
            this.mNoResizePhoto.TabIndex = 2;
            this.mNoResizePhoto.TabStop = true;
            this.mNoResizePhoto.Text = "Full Resolution";
            this.mNoResizePhoto.UseVisualStyleBackColor = true;
            // 
            // ResizeMultimedia
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.Controls.Add(this.panelEx2);
            this.Name = "ResizeMultimedia";
            this.Size = new System.Drawing.Size(403, 181);
            this.panelEx2.ResumeLayout(false);
            this.panelEx2.PerformLayout();
            this.mVideosBox.ResumeLayout(false);
            this.mPhotosBox.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion
    }
}
