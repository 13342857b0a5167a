using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;

namespace Galvilix.BMU.Configuration
{
    public  class DownloadFilterByPhotoTags : System.Windows.Forms.UserControl
    {
        private System.ComponentModel.IContainer components;

        private System.Windows.Forms.ListView mTagsList;
        private System.Windows.Forms.CheckBox mFilterCheckBox;
        private System.Windows.Forms.LinkLabel mSelectAllLinkLabel;
        private System.Windows.Forms.LinkLabel mSelectNoneLinkLabel;
        private ColumnHeader mTags;
        private GroupBox mTagsGroupBox;
        private Label mLoadingTagsLabel;

        public event UpdateTagsCheckboxHandler UpdateTags;   
        public event UpdateSelectedTagsHandler UpdateSelectedTags;   

        /// <summary>
        /// Re-entrancy guards: setting a ListViewItem's Checked raises ItemChecked, and setting
        /// mFilterCheckBox.Checked raises CheckedChanged. Each handler sets its flag so the other
        /// can tell which change came first.
        /// </summary>
        private bool mIsFilterCheckBoxChecked = false;
        private bool mIsTagListCheckBoxChecked = false;
        private bool mSelectAll = false;

        /// <summary>
        /// While mDontFire is set, item checks raise no events. If mLoadingPrevSelection is also
        /// set, any checked item turns the filter box on without checking every other tag.
        /// </summary>
        public Boolean mDontFire = false;
        public Boolean mLoadingPrevSelection = false;


        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        // <summary> 
        // Required method for Designer support - do not modify 
        // the contents of this method with the code editor.
        // </summary>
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
            this.mFilterCheckBox.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point,((byte)(0)));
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
            this.mSelectAllLinkLabel.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point,((byte)(0)));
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
            // DownloadFilterByPhotoTags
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

        public DownloadFilterByPhotoTags()
        {
            InitializeComponent();
        }


        private void mSelectAllLinkLabel_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
        {
            // mSelectAll stays set for the whole method. Checking the filter box and each item
            // would otherwise fire CheckedChanged and ItemChecked once per item. Instead, one
            // UpdateSelectedTags is raised at the end with every tag.
            mSelectAll = true;
            mFilterCheckBox.Checked = true;
            TagListEventArgs te = new TagListEventArgs();
            foreach (ListViewItem eachSourceItem in mTagsList.Items)
            {
                eachSourceItem.Checked = true;
                te.tags.Add(eachSourceItem.Text);

            }
            if (UpdateSelectedTags != null)
            {
                UpdateSelectedTags(this, te);
            }
            mSelectAll = false;
        }

        /// <summary>
        /// These accessors hand out the inner controls so the owner can fill the list and show or
        /// hide the loading label.
        /// </summary>
        public Label GetLoadingTagLabel()
        {
            return mLoadingTagsLabel;
        }


        public ListView GetTagsListView()
        {
            return mTagsList;
        }

        public CheckBox GetFilterByTag()
        {
            return mFilterCheckBox;
        }

        public LinkLabel GetSelectAllLinkLabel()
        {
            return mSelectAllLinkLabel;
        }

        public LinkLabel GetSelectNoneLinkLabel()
        {
            return mSelectNoneLinkLabel;
        }

        /// <summary>
        /// Only unchecks the filter box; its CheckedChanged handler clears the items. Does nothing
        /// if the box is already off.
        /// </summary>
        private void mSelectNoneLinkLabel_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
        {
            if (mFilterCheckBox.Checked)
            {
                mFilterCheckBox.Checked = false;
            }
        }

        private void mTagsList_ItemChecked(object sender, System.Windows.Forms.ItemCheckedEventArgs e)
        {
            if (mDontFire)
            {
                if (mLoadingPrevSelection)
                {
                    mIsTagListCheckBoxChecked = true;
                    mFilterCheckBox.Checked = true;
                }
            }
            else
            {
                if (!mSelectAll)
                {
                    TagListEventArgs te = new TagListEventArgs();
                    // Set before the filter box may be checked below, so CheckedChanged does not
                    // check every tag.
                    mIsTagListCheckBoxChecked = true;

                    foreach (ListViewItem eachSourceItem in mTagsList.Items)
                    {
                        if (eachSourceItem.Checked)
                        {
                            te.tags.Add(eachSourceItem.Text);
                        }
                    }

                    // Item changes made by the filter box's own bulk loop are skipped here; that
                    // handler raises one UpdateTags itself.
                    if (!mIsFilterCheckBoxChecked)
                    {
                        if (e.Item.Checked)
                        {
                            mFilterCheckBox.Checked = true;
                            if (UpdateSelectedTags != null)
                            {
                                UpdateSelectedTags(this, te);
                            }
                        }

                        if (!e.Item.Checked)
                        {
                            // Unchecking the last tag turns the filter off. That raises UpdateTags
                            // with an empty list before the UpdateSelectedTags below, also empty.
                            if (te.tags.Count == 0 && mFilterCheckBox.Checked)
                            {
                                mFilterCheckBox.Checked = false;
                            }

                            if (UpdateSelectedTags != null)
                            {
                                UpdateSelectedTags(this, te);
                            }
                        }
                    }
                }
                mIsTagListCheckBoxChecked = false;
            }
            
        }

        private void mFilterCheckBox_CheckedChanged(object sender, System.EventArgs e)
        {
            mIsFilterCheckBoxChecked = true;
            TagListEventArgs te = new TagListEventArgs();
            if (!mSelectAll)
            {
                // Turning the filter off unchecks every tag and reports an empty list.
                if (!mFilterCheckBox.Checked)
                {
                    foreach (ListViewItem item in mTagsList.Items)
                    {
                        item.Checked = false;
                    }
                    if (UpdateTags != null)
                    {
                        UpdateTags(this, te);
                    }
                }
                else if (mFilterCheckBox.Checked && !mIsTagListCheckBoxChecked)
                {
                    foreach (ListViewItem item in mTagsList.Items)
                    {
                        item.Checked = true;
                        te.tags.Add(item.Text);
                    }
                    if (UpdateTags != null)
                    {
                        UpdateTags(this, te);
                    }
                }
            }
            mIsFilterCheckBoxChecked = false;
        }

    }
}
