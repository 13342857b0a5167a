/*
 * Shows a checkable list of video tags under a filter check box and reports the user's choices
 * through two events: UpdateVideoTags when the filter box is toggled, and UpdateSelectedVideoTags
 * when tags are picked one by one or by Select All. The handlers change each other's controls, so
 * private flags mark which handler is running and keep the others from repeating work or raising
 * extra events. Callers set mDontFire, and with it mLoadingPrevSelection, while they fill in
 * checks themselves, so those checks raise no event.
 */
using System;
using System.Windows.Forms;

namespace Galvilix.BMU.Configuration
{
	public partial class DownloadFilterByVideoTags : UserControl
	{
		#region Events

		private UpdateVideoTagsCheckboxHandler mUpdateVideoTags;
		public event UpdateVideoTagsCheckboxHandler UpdateVideoTags
		{
			add { mUpdateVideoTags += value; }
			remove { mUpdateVideoTags -= value; }
		}

		private UpdateSelectedVideoTagsHandler mUpdateSelectedVideoTags;
        public event UpdateSelectedVideoTagsHandler UpdateSelectedVideoTags
		{
			add { mUpdateSelectedVideoTags += value; }
			remove { mUpdateSelectedVideoTags -= value; }
		}

        
		#endregion Events

		public DownloadFilterByVideoTags()
		{
			InitializeComponent();
		}

        /// <summary>
        /// Set only while the filter box handler runs, so the item checks it causes raise no
        /// per-item event.
        /// </summary>
        private bool mIsFilterCheckBoxChecked;
        /// <summary>
        /// Set while an item check is handled, so checking the filter box from there does not check
        /// every item.
        /// </summary>
        private bool mIsTagListCheckBoxChecked;
        /// <summary>
        /// Set during Select All so both handlers ignore the checks it makes and it raises a single
        /// event.
        /// </summary>
        private bool mSelectAll;
        public bool mDontFire;
        public bool mLoadingPrevSelection;

		private void mSelectAllLinkLabel_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
            mSelectAll = true;
            // With mSelectAll set, the filter box handler and each item check do nothing, so only
            // one UpdateSelectedVideoTags carrying every tag is raised below.
            mFilterCheckBox.Checked = true;
			VideoTagListEventArgs MyArgs = new VideoTagListEventArgs();

			foreach (ListViewItem SourceItem in mTagsList.Items)
			{
				SourceItem.Checked = true;
				MyArgs.tags.Add(SourceItem.Text);
			}

			if (mUpdateSelectedVideoTags != null)
            {
                mUpdateSelectedVideoTags.Invoke(this, MyArgs);
            }
            mSelectAll = false;
		}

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

		private void mSelectNoneLinkLabel_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			// Unchecking the filter box lets its handler clear every item and raise
			// UpdateVideoTags with an empty list; if it is already unchecked nothing happens.
			if (mFilterCheckBox.Checked)
            {
	            mFilterCheckBox.Checked = false;
            }
        }

		private void mTagsList_ItemChecked(object sender, ItemCheckedEventArgs e)
		{
            if (mDontFire)
            {
                // Restoring a saved selection: a checked item checks the filter box without that
                // handler checking every other item.
                if (mLoadingPrevSelection)
                {
				    mIsTagListCheckBoxChecked = true;
				    mFilterCheckBox.Checked = true;
			    }
		    }
            else
            {
                if (mSelectAll == false)
                {
                    VideoTagListEventArgs MyArgs = new VideoTagListEventArgs();
                    mIsTagListCheckBoxChecked = true;
                    //User checked in an individual item in the tag box
                    foreach (ListViewItem SourceItem in mTagsList.Items)
                    {
                        if(SourceItem.Checked)
                        {
                            MyArgs.tags.Add(SourceItem.Text);
                        }
                    }

                    //This condition would only be entered when the user click in the tag box and the filter checkbox has been unchecked
                    if (mIsFilterCheckBoxChecked == false)
                    { 
                        if (e.Item.Checked == true)
                        {
                            mFilterCheckBox.Checked = true;
                            if (mUpdateSelectedVideoTags != null) mUpdateSelectedVideoTags.Invoke(this, MyArgs);
                        }
                        if (e.Item.Checked == false)
                        {
                            // Example: with A and B checked, unchecking B sends [A]; unchecking A
                            // then leaves no tags, so the filter box is cleared too.
                            if (MyArgs.tags.Count == 0 && mFilterCheckBox.Checked == true)
                            {
                                mFilterCheckBox.Checked = false;
                            }

                            if (mUpdateSelectedVideoTags != null) mUpdateSelectedVideoTags.Invoke(this, MyArgs);
                        }
                    }
                }
                mIsTagListCheckBoxChecked = false;
            }
		}

		private void mFilterCheckBox_CheckedChanged(object sender, EventArgs e)
		{
			mIsFilterCheckBoxChecked = true;
			VideoTagListEventArgs MyArgs = new VideoTagListEventArgs();
            if (mSelectAll == false)
            {
                if (mFilterCheckBox.Checked == false)
                {
                    foreach (ListViewItem SourceItem in mTagsList.Items)
                    {
                        SourceItem.Checked = false;
                    }
                    if (mUpdateVideoTags != null) mUpdateVideoTags.Invoke(this, MyArgs);
                }
                else if (mFilterCheckBox.Checked && !mIsTagListCheckBoxChecked)
                {
                    foreach (ListViewItem SourceItem in mTagsList.Items)
                    {
                        SourceItem.Checked = true;
                        MyArgs.tags.Add(SourceItem.Text);
                    }
                    if (mUpdateVideoTags != null) mUpdateVideoTags.Invoke(this, MyArgs);
                }
            }
			mIsFilterCheckBoxChecked = false;
		}
	}
}
