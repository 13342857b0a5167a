/*
 * Shows an image in a 56 by 56 white user control that wraps a 50 by 50 picture box, loading
 * whatever location is passed to the constructor. InitializeComponent builds the box, and Dispose
 * releases the designer container before the base control.
 */
using System;
using System.Windows.Forms;
using System.ServiceProcess;
using System.Drawing;
using System.Data.SqlClient;

namespace Galvilix.BMU.Configuration
{
    /// <summary>
    /// display video image
    /// </summary>
    public class ThumbnailPic : UserControl
    {
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.PictureBox mThumbnailPictureBox;
        /// <summary>
        /// Release resources.
        /// </summary>
        /// <param name="disposing">If disposing is true, it means the resources are explictly recycled by procedure.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        #region Component designer codes.
        /// <summary> 
        /// This method is designer supported method, its content can't be changed by code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ThumbnailPic));
            this.mThumbnailPictureBox = new System.Windows.Forms.PictureBox();
            ((System.ComponentModel.ISupportInitialize)(this.mThumbnailPictureBox)).BeginInit();
            this.SuspendLayout();
            // 
            // mThumbnailPictureBox
            // 
            this.mThumbnailPictureBox.ErrorImage = ((System.Drawing.Image)(resources.GetObject("mThumbnailPictureBox.ErrorImage")));
            this.mThumbnailPictureBox.InitialImage = ((System.Drawing.Image)(resources.GetObject("mThumbnailPictureBox.InitialImage")));
            this.mThumbnailPictureBox.Location = new System.Drawing.Point(3, 3);
            this.mThumbnailPictureBox.Name = "mThumbnailPictureBox";
            this.mThumbnailPictureBox.Size = new System.Drawing.Size(50, 50);
            this.mThumbnailPictureBox.TabIndex = 0;
            this.mThumbnailPictureBox.TabStop = false;
            this.mThumbnailPictureBox.Click += new System.EventHandler(this.mThumbnailPictureBox_Click);
            // 
            // ThumbnailPic
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.Controls.Add(this.mThumbnailPictureBox);
            this.Name = "ThumbnailPic";
            this.Size = new System.Drawing.Size(56, 56);
            ((System.ComponentModel.ISupportInitialize)(this.mThumbnailPictureBox)).EndInit();
            this.ResumeLayout(false);
        }
        #endregion
        public ThumbnailPic(string imgUrl)
        {
            // Must run first, because it creates mThumbnailPictureBox, which stays null until
            // then.
            InitializeComponent();
            this.BackColor = Color.White;
            // ImageLocation accepts a file path or URL; the picture box loads it itself and shows
            // ErrorImage if loading fails.
            mThumbnailPictureBox.ImageLocation = imgUrl;
        }
        private void mThumbnailPictureBox_Click(object sender, EventArgs e)
        {
        }
    }
}
