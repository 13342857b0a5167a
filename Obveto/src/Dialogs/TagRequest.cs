using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using Obveto.Util;
using Settings = Obveto.Properties.Settings;

namespace Obveto.Dialogs
{
    /// <summary>
    /// Asks for a new tag, or one of the existing tags (filtered by text), and tags the selected
    /// files with it the same way the recent-tag menu items do.
    /// </summary>
    public class TagRequest : System.Windows.Forms.Form
    {
        private System.Windows.Forms.Label mEnterTagLabel;
        private System.Windows.Forms.TextBox mNewTag;
        private System.Windows.Forms.Label mChooseTagLabel;
        private System.Windows.Forms.Label mFilterLabel;
        private System.Windows.Forms.TextBox mFilter;
        private System.Windows.Forms.ListBox mTags;
        private System.Windows.Forms.Button mOkButton;
        private System.Windows.Forms.Button mCancelButton;

        private ArrayList filePaths;
        private ArrayList existingTags;

        public TagRequest(ArrayList FilePaths)
        {
            InitializeComponent();

            filePaths = FilePaths;
            this.Text = Settings.Current.CptAddTag;
            mEnterTagLabel.Text = Settings.Current.LblEnterTag;
            mChooseTagLabel.Text = Settings.Current.LblChooseTag;
            mFilterLabel.Text = Settings.Current.LblFilter;
            mOkButton.Text = Settings.Current.BtnOK;
            mCancelButton.Text = Settings.Current.BtnCancel;

            // Newest first, as in the menu; SelectTags gives null when the database fails.
            existingTags = Configuration.Tag.SelectTags(int.MaxValue);
            if (existingTags == null)
                existingTags = new ArrayList();
            FillTags();
        }

        private void FillTags()
        {
            mTags.Items.Clear();
            foreach (string tag in existingTags)
            {
                if (tag.IndexOf(mFilter.Text, StringComparison.CurrentCultureIgnoreCase) >= 0)
                    mTags.Items.Add(tag);
            }
        }

        #region Windows Form Designer generated code
        private void InitializeComponent()
        {
            this.mEnterTagLabel = new System.Windows.Forms.Label();
            this.mNewTag = new System.Windows.Forms.TextBox();
            this.mChooseTagLabel = new System.Windows.Forms.Label();
            this.mFilterLabel = new System.Windows.Forms.Label();
            this.mFilter = new System.Windows.Forms.TextBox();
            this.mTags = new System.Windows.Forms.ListBox();
            this.mOkButton = new System.Windows.Forms.Button();
            this.mCancelButton = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // mEnterTagLabel
            // 
            this.mEnterTagLabel.Location = new System.Drawing.Point(12, 12);
            this.mEnterTagLabel.Name = "mEnterTagLabel";
            this.mEnterTagLabel.Size = new System.Drawing.Size(260, 18);
            // 
            // mNewTag
            // 
            this.mNewTag.Location = new System.Drawing.Point(12, 32);
            this.mNewTag.MaxLength = 63;
            this.mNewTag.Name = "mNewTag";
            this.mNewTag.Size = new System.Drawing.Size(260, 20);
            // 
            // mChooseTagLabel
            // 
            this.mChooseTagLabel.Location = new System.Drawing.Point(12, 64);
            this.mChooseTagLabel.Name = "mChooseTagLabel";
            this.mChooseTagLabel.Size = new System.Drawing.Size(260, 18);
            // 
            // mFilterLabel
            // 
            this.mFilterLabel.Location = new System.Drawing.Point(12, 88);
            this.mFilterLabel.Name = "mFilterLabel";
            this.mFilterLabel.Size = new System.Drawing.Size(50, 18);
            // 
            // mFilter
            // 
            this.mFilter.Location = new System.Drawing.Point(68, 86);
            this.mFilter.Name = "mFilter";
            this.mFilter.Size = new System.Drawing.Size(204, 20);
            this.mFilter.TextChanged += new System.EventHandler(this.mFilter_TextChanged);
            // 
            // mTags
            // 
            this.mTags.Location = new System.Drawing.Point(12, 112);
            this.mTags.Name = "mTags";
            this.mTags.Size = new System.Drawing.Size(260, 108);
            // 
            // mOkButton
            // 
            this.mOkButton.Location = new System.Drawing.Point(116, 230);
            this.mOkButton.Name = "mOkButton";
            this.mOkButton.Size = new System.Drawing.Size(75, 23);
            this.mOkButton.Click += new System.EventHandler(this.mOkButton_Click);
            // 
            // mCancelButton
            // 
            this.mCancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.mCancelButton.Location = new System.Drawing.Point(197, 230);
            this.mCancelButton.Name = "mCancelButton";
            this.mCancelButton.Size = new System.Drawing.Size(75, 23);
            this.mCancelButton.Click += new System.EventHandler(this.mCancelButton_Click);
            // 
            // TagRequest
            // 
            this.AcceptButton = this.mOkButton;
            this.CancelButton = this.mCancelButton;
            this.ClientSize = new System.Drawing.Size(284, 265);
            this.Controls.Add(this.mEnterTagLabel);
            this.Controls.Add(this.mNewTag);
            this.Controls.Add(this.mChooseTagLabel);
            this.Controls.Add(this.mFilterLabel);
            this.Controls.Add(this.mFilter);
            this.Controls.Add(this.mTags);
            this.Controls.Add(this.mOkButton);
            this.Controls.Add(this.mCancelButton);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "TagRequest";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion

        #region Private methods

        private void mFilter_TextChanged(object sender, EventArgs e)
        {
            FillTags();
        }

        /// <summary>
        /// A typed tag is created unless it already exists; otherwise the chosen tag is moved to
        /// the front. The files are then tagged on a pool thread, as the menu does.
        /// </summary>
        private void mOkButton_Click(object sender, EventArgs e)
        {
            string tag = mNewTag.Text.Trim();
            if (tag.Length > 0)
            {
                if (Configuration.Tag.checkTag(tag))
                {
                    MessageBox.Show(this, Settings.Current.TagRequestDuplicateError, this.Text);
                    return;
                }
                Configuration.Tag.InsertTag(tag);
            }
            else if (mTags.SelectedItem != null)
            {
                tag = (string)mTags.SelectedItem;
                Configuration.Tag.UpdateTag(tag);
            }
            else
            {
                MessageBox.Show(this, Settings.Current.TagRequestBlankError, this.Text);
                return;
            }
            Logger.DBG.INFO("TagRequest: tagging " + filePaths.Count + " file(s) with " + tag);
            MultipleTagInserter tagProcess = new MultipleTagInserter(Configuration.Tag.MultipleInsertFileTag);
            tagProcess.BeginInvoke(filePaths, tag, null, null);
            this.Close();
        }

        private void mCancelButton_Click(object sender, EventArgs e)
        {
            this.Close();
        }
        #endregion
    }
}
