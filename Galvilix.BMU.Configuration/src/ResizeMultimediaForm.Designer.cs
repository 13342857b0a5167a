namespace Galvilix.BMU.Configuration
{
    public partial class ResizeMultimediaForm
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

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ResizeMultimediaForm));
            this.mSaveButton = new System.Windows.Forms.Button();
            this.mCancelButton = new System.Windows.Forms.Button();
            this.mResizeMultimedia = new ResizeMultimedia();
            this.SuspendLayout();
            // 
            // mSaveButton
            // 
            this.mSaveButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.mSaveButton.Cursor = System.Windows.Forms.Cursors.Hand;
            this.mSaveButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.mSaveButton.Font = new System.Drawing.Font("Arial", 9F);
            this.mSaveButton.Location = new System.Drawing.Point(171, 185);
            this.mSaveButton.Name = "mSaveButton";
            this.mSaveButton.Size = new System.Drawing.Size(88, 27);
            this.mSaveButton.TabIndex = 1;
            this.mSaveButton.Text = "OK";
            this.mSaveButton.UseVisualStyleBackColor = true;
            // 
            // mCancelButton
            // 
            this.mCancelButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.mCancelButton.Cursor = System.Windows.Forms.Cursors.Hand;
            this.mCancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.mCancelButton.Font = new System.Drawing.Font("Arial", 9F);
            this.mCancelButton.Location = new System.Drawing.Point(273, 185);
            this.mCancelButton.Name = "mCancelButton";
            this.mCancelButton.Size = new System.Drawing.Size(88, 27);
            this.mCancelButton.TabIndex = 2;
            this.mCancelButton.Text = "Cancel";
            this.mCancelButton.UseVisualStyleBackColor = true;
            // 
            // mResizeMultimedia
            // 
            this.mResizeMultimedia.Location = new System.Drawing.Point(1, 0);
            this.mResizeMultimedia.Margin = new System.Windows.Forms.Padding(48, 22, 48, 22);
            this.mResizeMultimedia.Name = "mResizeMultimedia";
            this.mResizeMultimedia.Size = new System.Drawing.Size(400, 185);
            this.mResizeMultimedia.TabIndex = 0;
            // 
            // ResizeMultimediaForm
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.BackColor = System.Drawing.Color.White;
            this.ClientSize = new System.Drawing.Size(396, 228);
            this.Controls.Add(this.mCancelButton);
            this.Controls.Add(this.mSaveButton);
            this.Controls.Add(this.mResizeMultimedia);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ResizeMultimediaForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Resize Photos";
            this.ResumeLayout(false);

        }

        #endregion

        private ResizeMultimedia mResizeMultimedia;
        private System.Windows.Forms.Button mSaveButton;
        private System.Windows.Forms.Button mCancelButton;
    }
}
