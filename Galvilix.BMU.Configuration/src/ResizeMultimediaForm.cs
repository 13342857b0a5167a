using System.Windows.Forms;

namespace Galvilix.BMU.Configuration
{
    public partial class ResizeMultimediaForm : DevComponents.DotNetBar.Office2007Form
    {
        #region Constructors

        /// <summary>
        /// The two values preselect the photo and video sizes shown when the dialog opens.
        /// </summary>
        public ResizeMultimediaForm(string defaultPhotoResizeValue, string defaultVideoResizeValue)
        {
            // Must run first: it creates mResizeMultimedia, which the two setters below use.
            InitializeComponent();
            SetPhotoResizeValue(defaultPhotoResizeValue);
            SetVideoResizeValue(defaultVideoResizeValue);

        }

        #endregion

        #region Methods

        /// <summary>
        /// Sets the initial photo resize value in the ResizeMultimedia control.
        /// </summary>
        /// <param name="photoResizeValue">The default value for the photo component.</param>
        private void SetPhotoResizeValue(string photoResizeValue)
        {
            mResizeMultimedia.SetSelectedPhotoSize(photoResizeValue);
        }

        /// <summary>
        /// Sets the initial video resize value in the ResizeMultimedia control.
        /// </summary>
        /// <param name="videoResizeValue">The default value for the video component.</param>
        private void SetVideoResizeValue(string videoResizeValue)
        {
            mResizeMultimedia.SetSelectedVideoSize(videoResizeValue);
        }


        /// <summary>
        /// Gets the selected value from the control.
        /// </summary>
        public string GetPhotoResizeValue()
        {
            // Returns the control's current selection and does not check which button closed the
            // dialog.
            return mResizeMultimedia.GetSelectedPhotoSize();
        }

        /// <summary>
        /// Gets the selected value from the control.
        /// </summary>
        public string GetVideoResizeValue()
        {
            return mResizeMultimedia.GetSelectedVideoSize();
        }

        #endregion


    }
}
