/*
 * Shows a scrolling panel of thumbnails built from a list of image addresses, or a no-match label
 * when there are none, beside an ANY/ALL drop-down that sets a match mode. GenerateThumbnails
 * throws away the previous thumbnails, then adds one ThumbnailPic per address and pumps messages
 * after each. The select links paint every thumbnail red or white. Choosing ANY or ALL stores 0 or
 * 1 in the public mLogic field, copies the item's text onto the drop-down button, then raises
 * UpdateSelectedLogic.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DevComponents.DotNetBar;
using DevComponents.DotNetBar.Controls;
using DevComponents.Editors;
using System.Data.SQLite;
using Galvilix.Utility;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels.Ipc;
using Galvilix.EvriMex;
using System.Runtime.Serialization.Formatters;

namespace Galvilix.BMU.Configuration
{
     /// <summary>
    /// Download filters UI
    /// </summary>
    public class DownloadFilterThumbnailPreview : System.Windows.Forms.UserControl
    {
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.GroupBox mThumbnailPreviewGroupBox;
        /// <summary>
        /// Only ThumbnailPic controls are added here, and the select-all and select-none loops cast
        /// every child to that type.
        /// </summary>
        private System.Windows.Forms.FlowLayoutPanel mThumbnailPreviewFlowLayoutPanel;
        private System.Windows.Forms.Label mMatchTags;
        private System.Windows.Forms.Label mNoTagsLabel;
        /// <summary>
        /// The starting text "ANY" matches mLogic's default of 0, so label and value agree before
        /// any click.
        /// </summary>
        private DevComponents.DotNetBar.ButtonX mLogicButtonX;
        private DevComponents.DotNetBar.ButtonItem mOR;
        private DevComponents.DotNetBar.ButtonItem mAND;
        private System.Windows.Forms.PictureBox mLoadingPicture;
        private System.Windows.Forms.LinkLabel mSelectAllLinkLabel;
        private System.Windows.Forms.LinkLabel mSelectNoneLinkLabel;

        #region "Global variables"
        /// <summary>
        /// Logic value
        /// </summary>
        public int mLogic;
        #endregion

        #region "Constructor and dispose"
        /// <summary>
        /// mLogic is left at 0 (ANY) until mOR or mAND is clicked.
        /// </summary>
        public DownloadFilterThumbnailPreview()
        {
            // Required for Windows Form Designer support
            InitializeComponent();
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Disposing the components container only on an explicit Dispose call leaves finalizer
            // cleanup to the base class.
            if (disposing)
            {
                if (components != null) 
                {
                    components.Dispose();
                }
            }
            // The base call runs on every path, whether or not disposing is true.
            base.Dispose(disposing);
        }
        #endregion

        #region "Component Designer generated code"
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DownloadFilterThumbnailPreview));
            this.mThumbnailPreviewGroupBox = new System.Windows.Forms.GroupBox();
            this.mLoadingPicture = new System.Windows.Forms.PictureBox();
            this.mNoTagsLabel = new System.Windows.Forms.Label();
            this.mThumbnailPreviewFlowLayoutPanel = new System.Windows.Forms.FlowLayoutPanel();
            this.mMatchTags = new System.Windows.Forms.Label();
            this.mLogicButtonX = new DevComponents.DotNetBar.ButtonX();
            this.mOR = new DevComponents.DotNetBar.ButtonItem();
            this.mAND = new DevComponents.DotNetBar.ButtonItem();
            this.mSelectAllLinkLabel = new System.Windows.Forms.LinkLabel();
            this.mSelectNoneLinkLabel = new System.Windows.Forms.LinkLabel();
            this.mThumbnailPreviewGroupBox.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.mLoadingPicture)).BeginInit();
            this.SuspendLayout();
            // 
            // mThumbnailPreviewGroupBox
            // 
            this.mThumbnailPreviewGroupBox.Controls.Add(this.mLoadingPicture);
            this.mThumbnailPreviewGroupBox.Controls.Add(this.mNoTagsLabel);
            this.mThumbnailPreviewGroupBox.Controls.Add(this.mThumbnailPreviewFlowLayoutPanel);
            this.mThumbnailPreviewGroupBox.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.mThumbnailPreviewGroupBox.Location = new System.Drawing.Point(8, 27);
            this.mThumbnailPreviewGroupBox.Name = "mThumbnailPreviewGroupBox";
            this.mThumbnailPreviewGroupBox.Size = new System.Drawing.Size(273, 243);
            this.mThumbnailPreviewGroupBox.TabIndex = 0;
            this.mThumbnailPreviewGroupBox.TabStop = false;
            this.mThumbnailPreviewGroupBox.Text = "Preview Thumbnails";
            // 
            // mLoadingPicture
            // 
            this.mLoadingPicture.Image = ((System.Drawing.Image)(resources.GetObject("mLoadingPicture.Image")));
            this.mLoadingPicture.Location = new System.Drawing.Point(105, 106);
            this.mLoadingPicture.Name = "mLoadingPicture";
            this.mLoadingPicture.Size = new System.Drawing.Size(53, 30);
            this.mLoadingPicture.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
            this.mLoadingPicture.TabIndex = 4;
            this.mLoadingPicture.TabStop = false;
            // 
            // mNoTagsLabel
            // 
            this.mNoTagsLabel.AutoSize = true;
            this.mNoTagsLabel.Font = new System.Drawing.Font("Arial", 9.75F);
            this.mNoTagsLabel.ForeColor = System.Drawing.SystemColors.GrayText;
            this.mNoTagsLabel.Location = new System.Drawing.Point(58, 115);
            this.mNoTagsLabel.Name = "mNoTagsLabel";
            this.mNoTagsLabel.Size = new System.Drawing.Size(164, 16);
            this.mNoTagsLabel.TabIndex = 2;
            this.mNoTagsLabel.Text = "No Items Match Your Filter";
            this.mNoTagsLabel.Visible = false;
            // 
            // mThumbnailPreviewFlowLayoutPanel
            // 
            this.mThumbnailPreviewFlowLayoutPanel.AutoScroll = true;
            this.mThumbnailPreviewFlowLayoutPanel.BackColor = System.Drawing.Color.Transparent;
            this.mThumbnailPreviewFlowLayoutPanel.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("mThumbnailPreviewFlowLayoutPanel.BackgroundImage")));
            this.mThumbnailPreviewFlowLayoutPanel.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.mThumbnailPreviewFlowLayoutPanel.Location = new System.Drawing.Point(6, 7);
            this.mThumbnailPreviewFlowLayoutPanel.Name = "mThumbnailPreviewFlowLayoutPanel";
            this.mThumbnailPreviewFlowLayoutPanel.Size = new System.Drawing.Size(261, 218);
            this.mThumbnailPreviewFlowLayoutPanel.TabIndex = 0;
            // 
            // mMatchTags
            // 
            this.mMatchTags.AutoSize = true;
            this.mMatchTags.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.mMatchTags.Location = new System.Drawing.Point(11, 9);
            this.mMatchTags.Name = "mMatchTags";
            this.mMatchTags.Size = new System.Drawing.Size(178, 14);
            this.mMatchTags.TabIndex = 1;
            this.mMatchTags.Text = "Match Tags, Ratings, and Size:  ";
            // 
            // mLogicButtonX
            // 
            this.mLogicButtonX.AccessibleRole = System.Windows.Forms.AccessibleRole.PushButton;
            this.mLogicButtonX.Location = new System.Drawing.Point(225, 5);
            this.mLogicButtonX.Name = "mLogicButtonX";
            this.mLogicButtonX.Size = new System.Drawing.Size(56, 23);
            this.mLogicButtonX.SubItems.AddRange(new DevComponents.DotNetBar.BaseItem[] {
            this.mOR,
            this.mAND});
            this.mLogicButtonX.TabIndex = 9;
            this.mLogicButtonX.Text = "ANY";
            // 
            // mOR
            // 
            this.mOR.ImagePaddingHorizontal = 8;
            this.mOR.Name = "mOR";
            this.mOR.Text = "ANY";
            this.mOR.Click += new System.EventHandler(this.mOR_Click);
            // 
            // mAND
            // 
            this.mAND.ImagePaddingHorizontal = 8;
            this.mAND.Name = "mAND";
            this.mAND.Text = "ALL";
            this.mAND.Click += new System.EventHandler(this.mAND_Click);
            // 
            // mSelectAllLinkLabel
            // 
            this.mSelectAllLinkLabel.AutoSize = true;
            this.mSelectAllLinkLabel.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.mSelectAllLinkLabel.Location = new System.Drawing.Point(9, 273);
            this.mSelectAllLinkLabel.Name = "mSelectAllLinkLabel";
            this.mSelectAllLinkLabel.Size = new System.Drawing.Size(52, 14);
            this.mSelectAllLinkLabel.TabIndex = 7;
            this.mSelectAllLinkLabel.TabStop = true;
            this.mSelectAllLinkLabel.Text = "Select All";
            this.mSelectAllLinkLabel.Visible = false;
            this.mSelectAllLinkLabel.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.mSelectAllLinkLabel_LinkClicked);
            // 
            // mSelectNoneLinkLabel
            // 
            this.mSelectNoneLinkLabel.AutoSize = true;
            this.mSelectNoneLinkLabel.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.mSelectNoneLinkLabel.Location = new System.Drawing.Point(66, 273);
            this.mSelectNoneLinkLabel.Name = "mSelectNoneLinkLabel";
            this.mSelectNoneLinkLabel.Size = new System.Drawing.Size(65, 14);
            this.mSelectNoneLinkLabel.TabIndex = 8;
            this.mSelectNoneLinkLabel.TabStop = true;
            this.mSelectNoneLinkLabel.Text = "Select None";
            this.mSelectNoneLinkLabel.Visible = false;
            this.mSelectNoneLinkLabel.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.mSelectNoneLinkLabel_LinkClicked);
            // 
            // DownloadFilterThumbnailPreview
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.Controls.Add(this.mLogicButtonX);
            this.Controls.Add(this.mSelectNoneLinkLabel);
            this.Controls.Add(this.mSelectAllLinkLabel);
            this.Controls.Add(this.mMatchTags);
            this.Controls.Add(this.mThumbnailPreviewGroupBox);
            this.DoubleBuffered = true;
            this.Name = "DownloadFilterThumbnailPreview";
            this.Size = new System.Drawing.Size(284, 286);
            this.mThumbnailPreviewGroupBox.ResumeLayout(false);
            this.mThumbnailPreviewGroupBox.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.mLoadingPicture)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion


        #region "Events"
        /// <summary>
        /// Raised after mLogic and the button text have changed, so handlers can read the new value
        /// from the sender.
        /// </summary>
        public event UpdateSelectedLogicHandler UpdateSelectedLogic;
        #endregion

        #region "Main UI"
        /// <summary>
        /// Method to generate the thumbnails for the given list of images
        /// </summary>
        /// <param name="imgUrls">Image addresses to show as thumbnails</param>
        public void GenerateThumbnails(ArrayList imgUrls)
        {
            // Previous thumbnails are removed first so only the given list is shown. A null or
            // empty list shows the no-match label instead.
            foreach (Control oldThumbnail in new ArrayList(mThumbnailPreviewFlowLayoutPanel.Controls)) oldThumbnail.Dispose();
            // The loop above walks a copy of the collection because disposing a control removes it
            // from the panel while iterating. Clear then empties anything still left.
            mThumbnailPreviewFlowLayoutPanel.Controls.Clear();

            //Iterate through the Image list & load thumbnail preview
            if (imgUrls != null && imgUrls.Count > 0)
            {
                mNoTagsLabel.Visible = false;

                // Each element is cast to string, so a non-string entry throws
                // InvalidCastException.
                foreach (string imgUrl in imgUrls)
                {
                    // One control is made per address, so a list of 5 addresses yields 5
                    // thumbnails in list order.
                    ThumbnailPic thumbnailPic = new ThumbnailPic(imgUrl);

                    mThumbnailPreviewFlowLayoutPanel.Controls.Add(thumbnailPic);

                    // Lets each thumbnail paint as it is added. Other handlers, such as the logic
                    // buttons, can run before the loop finishes.
                    Application.DoEvents();
                }
            }
            else mNoTagsLabel.Visible = true;
        }
        #endregion

        /// <summary>
        /// Marks every thumbnail currently in the panel. Thumbnails added later by
        /// GenerateThumbnails are not marked.
        /// </summary>
        private void mSelectAllLinkLabel_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // Every control in the panel is cast to ThumbnailPic, so the panel must hold nothing
            // else.
            foreach (ThumbnailPic thumbnailPic in mThumbnailPreviewFlowLayoutPanel.Controls)
            {
                // A red background marks a thumbnail as selected, and white marks it as cleared.
                thumbnailPic.BackColor = System.Drawing.Color.Red;
            }
        }

        /// <summary>
        /// Does the same as select-all but resets each thumbnail to white.
        /// </summary>
        private void mSelectNoneLinkLabel_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            foreach (ThumbnailPic thumbnailPic in mThumbnailPreviewFlowLayoutPanel.Controls)
            {
                thumbnailPic.BackColor = System.Drawing.Color.White;
            }
        }

        private void mOR_Click(object sender, EventArgs e)
        {
            // 0 means ANY and 1 means ALL. The clicked item's text is copied to the parent button
            // so it shows the current choice.
            mLogic = 0;
            // The sender is cast to ButtonItem, which holds because this handler is wired only to
            // mOR. Its Parent is mLogicButtonX, so that button's text becomes "ANY".
            string s = ((ButtonItem)sender).Text;
            ((ButtonItem)sender).Parent.Text = s;

             //call the 'event handler'
            if (UpdateSelectedLogic != null) UpdateSelectedLogic(this, e);
        }

        private void mAND_Click(object sender, EventArgs e)
        {
            // 1 stands for ALL, the counterpart of 0 set by mOR_Click.
            mLogic = 1;
            // The same cast as in mOR_Click, wired only to mAND, so the button's text becomes
            // "ALL" before subscribers are notified.
            string s = ((ButtonItem)sender).Text;
            ((ButtonItem)sender).Parent.Text = s;

            //call the 'event handler'
            if (UpdateSelectedLogic != null) UpdateSelectedLogic(this, e);
        }
    }
}
