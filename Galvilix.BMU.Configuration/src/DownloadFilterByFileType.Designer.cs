namespace Galvilix.BMU.Configuration
{
    partial class DownloadFilterByFileType
    {
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.GroupBox mFileTypeGroupBox;
        private System.Windows.Forms.CheckBox mVideoCheckBox;
        private System.Windows.Forms.CheckBox mPhotosCheckBox;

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
            this.mFileTypeGroupBox = new System.Windows.Forms.GroupBox();
            this.mVideoCheckBox = new System.Windows.Forms.CheckBox();
            this.mPhotosCheckBox = new System.Windows.Forms.CheckBox();
            this.mFileTypeGroupBox.SuspendLayout();
            this.SuspendLayout();
            // 
            // mFileTypeGroupBox
            // 
            this.mFileTypeGroupBox.Controls.Add(this.mVideoCheckBox);
            this.mFileTypeGroupBox.Controls.Add(this.mPhotosCheckBox);
            this.mFileTypeGroupBox.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.mFileTypeGroupBox.Location = new System.Drawing.Point(3, 1);
            this.mFileTypeGroupBox.Name = "mFileTypeGroupBox";
            this.mFileTypeGroupBox.Size = new System.Drawing.Size(295, 74);
            this.mFileTypeGroupBox.TabIndex = 0;
            this.mFileTypeGroupBox.TabStop = false;
            this.mFileTypeGroupBox.Text = "File Type";
            // 
            // mVideoCheckBox
            // 
            this.mVideoCheckBox.AutoSize = true;
            this.mVideoCheckBox.Location = new System.Drawing.Point(11, 46);
            this.mVideoCheckBox.Name = "mVideoCheckBox";
            this.mVideoCheckBox.Size = new System.Drawing.Size(221, 18);
            this.mVideoCheckBox.TabIndex = 3;
            this.mVideoCheckBox.Text = "Videos ( MOV, AVI, WMV, MPEG, M4W )";
            this.mVideoCheckBox.UseVisualStyleBackColor = true;
            this.mVideoCheckBox.CheckedChanged += new System.EventHandler(this.mVideoCheckBox_CheckedChanged);
            // 
            // mPhotosCheckBox
            // 
            this.mPhotosCheckBox.AutoSize = true;
            this.mPhotosCheckBox.Location = new System.Drawing.Point(11, 25);
            this.mPhotosCheckBox.Name = "mPhotosCheckBox";
            this.mPhotosCheckBox.Size = new System.Drawing.Size(231, 18);
            this.mPhotosCheckBox.TabIndex = 2;
            this.mPhotosCheckBox.Text = "Photos (JPEG, BMP, GIF, PNG, RAW, TIFF )";
            this.mPhotosCheckBox.UseVisualStyleBackColor = true;
            this.mPhotosCheckBox.CheckedChanged += new System.EventHandler(this.mPhotosCheckBox_CheckedChanged);
            // 
            // DownloadFilterByFileType
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.Controls.Add(this.mFileTypeGroupBox);
            this.Font = new System.Drawing.Font("Times New Roman", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Name = "DownloadFilterByFileType";
            this.Size = new System.Drawing.Size(305, 84);
            this.mFileTypeGroupBox.ResumeLayout(false);
            this.mFileTypeGroupBox.PerformLayout();
            this.ResumeLayout(false);
        }
    }
}
