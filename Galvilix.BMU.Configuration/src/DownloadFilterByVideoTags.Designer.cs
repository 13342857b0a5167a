namespace Galvilix.BMU.Configuration
{
    partial class DownloadFilterByVideoTags
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.ListView mTagsList;
        private System.Windows.Forms.CheckBox mFilterCheckBox;
        private System.Windows.Forms.LinkLabel mSelectAllLinkLabel;
        private System.Windows.Forms.LinkLabel mSelectNoneLinkLabel;
        private System.Windows.Forms.ColumnHeader mTags;
        private System.Windows.Forms.GroupBox mTagsGroupBox;
        private System.Windows.Forms.Label mLoadingTagsLabel;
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
            this.mTagsList = new System.Windows.Forms.ListView();
            this.mTags = new System.Windows.Forms.ColumnHeader();
            this.mFilterCheckBox = new System.Windows.Forms.CheckBox();
            this.mSelectAllLinkLabel = new System.Windows.Forms.LinkLabel();
            this.mSelectNoneLinkLabel = new System.Windows.Forms.LinkLabel();
            this.mTagsGroupBox = new System.Windows.Forms.GroupBox();
            this.mLoadingTagsLabel = new System.Windows.Forms.Label();
            this.mTagsGroupBox.SuspendLayout();
            this.SuspendLayout();
            // 
            // mTagsList
            // 
            this.mTagsList.CheckBoxes = true;
            this.mTagsList.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.mTags});
            this.mTagsList.GridLines = true;
            this.mTagsList.Location = new System.Drawing.Point(11, 49);
            this.mTagsList.Name = "mTagsList";
            this.mTagsList.Size = new System.Drawing.Size(276, 104);
            this.mTagsList.Sorting = System.Windows.Forms.SortOrder.Ascending;
            this.mTagsList.TabIndex = 0;
            this.mTagsList.UseCompatibleStateImageBehavior = false;
            this.mTagsList.View = System.Windows.Forms.View.Details;
            this.mTagsList.ItemChecked += new System.Windows.Forms.ItemCheckedEventHandler(this.mTagsList_ItemChecked);
            // 
            // mTags
            // 
            this.mTags.Text = "Select Tags";
            this.mTags.Width = 271;
            // 
            // mFilterCheckBox
            // 
            this.mFilterCheckBox.AutoSize = true;
            this.mFilterCheckBox.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.mFilterCheckBox.Location = new System.Drawing.Point(11, 27);
            this.mFilterCheckBox.Name = "mFilterCheckBox";
            this.mFilterCheckBox.Size = new System.Drawing.Size(151, 18);
            this.mFilterCheckBox.TabIndex = 1;
            this.mFilterCheckBox.Text = "Filter by  user or keyword";
            this.mFilterCheckBox.UseVisualStyleBackColor = true;
            this.mFilterCheckBox.CheckedChanged += new System.EventHandler(this.mFilterCheckBox_CheckedChanged);
            // 
            // mSelectAllLinkLabel
            // 
            this.mSelectAllLinkLabel.AutoSize = true;
            this.mSelectAllLinkLabel.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.mSelectAllLinkLabel.Location = new System.Drawing.Point(161, 28);
            this.mSelectAllLinkLabel.Name = "mSelectAllLinkLabel";
            this.mSelectAllLinkLabel.Size = new System.Drawing.Size(52, 14);
            this.mSelectAllLinkLabel.TabIndex = 2;
            this.mSelectAllLinkLabel.TabStop = true;
            this.mSelectAllLinkLabel.Text = "Select All";
            this.mSelectAllLinkLabel.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.mSelectAllLinkLabel_LinkClicked);
            // 
            // mSelectNoneLinkLabel
            // 
            this.mSelectNoneLinkLabel.AutoSize = true;
            this.mSelectNoneLinkLabel.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.mSelectNoneLinkLabel.Location = new System.Drawing.Point(222, 28);
            this.mSelectNoneLinkLabel.Name = "mSelectNoneLinkLabel";
            this.mSelectNoneLinkLabel.Size = new System.Drawing.Size(65, 14);
            this.mSelectNoneLinkLabel.TabIndex = 3;
            this.mSelectNoneLinkLabel.TabStop = true;
            this.mSelectNoneLinkLabel.Text = "Select None";
            this.mSelectNoneLinkLabel.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.mSelectNoneLinkLabel_LinkClicked);
            // 
            // mTagsGroupBox
            // 
            this.mTagsGroupBox.Controls.Add(this.mLoadingTagsLabel);
            this.mTagsGroupBox.Controls.Add(this.mTagsList);
            this.mTagsGroupBox.Controls.Add(this.mSelectNoneLinkLabel);
            this.mTagsGroupBox.Controls.Add(this.mFilterCheckBox);
            this.mTagsGroupBox.Controls.Add(this.mSelectAllLinkLabel);
            this.mTagsGroupBox.Font = new System.Drawing.Font("Arial", 8.25F);
            this.mTagsGroupBox.Location = new System.Drawing.Point(3, 6);
            this.mTagsGroupBox.Name = "mTagsGroupBox";
            this.mTagsGroupBox.Size = new System.Drawing.Size(296, 163);
            this.mTagsGroupBox.TabIndex = 4;
            this.mTagsGroupBox.TabStop = false;
            this.mTagsGroupBox.Text = "Tags";
            // 
            // mLoadingTagsLabel
            // 
            this.mLoadingTagsLabel.AutoSize = true;
            this.mLoadingTagsLabel.BackColor = System.Drawing.SystemColors.Window;
            this.mLoadingTagsLabel.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.mLoadingTagsLabel.ForeColor = System.Drawing.SystemColors.GrayText;
            this.mLoadingTagsLabel.Location = new System.Drawing.Point(66, 96);
            this.mLoadingTagsLabel.Name = "mLoadingTagsLabel";
            this.mLoadingTagsLabel.Size = new System.Drawing.Size(176, 16);
            this.mLoadingTagsLabel.TabIndex = 4;
            this.mLoadingTagsLabel.Text = "Loading Tags. Please wait ...";
            // 
            // DownloadFilterByTags
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.Controls.Add(this.mTagsGroupBox);
            this.Name = "DownloadFilterByTags";
            this.Size = new System.Drawing.Size(305, 184);
            this.mTagsGroupBox.ResumeLayout(false);
            this.mTagsGroupBox.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion
    }
}
