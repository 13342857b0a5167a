/*
 * Turns the photo and video checkboxes into UpdateFileType and UpdateVideoType events, passing the
 * checkbox's EventArgs through unchanged. Each handler raises its own event only when the other
 * handler is not already running.
 */
using System;
using System.Windows.Forms;

namespace Galvilix.BMU.Configuration
{
    public partial class DownloadFilterByFileType : UserControl
    {
        #region Public Events

        public event UpdateSelectedFileType UpdateFileType;
        public event UpdateSelectedVideoType UpdateVideoType;

        #endregion

        #region Private Variables

        bool mPhotosCheckBoxChecked;
        bool mVideosCheckBoxChecked;

        #endregion

        #region Public Functions

        #region Ctors

        public DownloadFilterByFileType()
        {
            InitializeComponent();
        }

        #endregion
        #endregion

        #region Event Handlers
        private void mPhotosCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            // The flag stays set while the event is raised, so if a subscriber toggles the video
            // box meanwhile, mVideoCheckBox_CheckedChanged sees the flag and stays silent.
            mPhotosCheckBoxChecked = true;
            if (!mVideosCheckBoxChecked)
            {
                if (UpdateFileType != null)
                {
                    UpdateFileType(this, e);
                }
            }
            mPhotosCheckBoxChecked = false;
        }

        private void mVideoCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            // This mirrors the photo guard, so a photo change made by an UpdateVideoType
            // subscriber raises no UpdateFileType.
            mVideosCheckBoxChecked = true;
            if (!mPhotosCheckBoxChecked)
            {
                if (UpdateVideoType != null)
                {
                    UpdateVideoType(this, e);
                }
            }
            mVideosCheckBoxChecked = false;
        }

        #endregion
    }
}
