/*
 * Wraps a star-rating picker and a "Filter By Ratings" checkbox and reports changes through two
 * events. A star click that picks a new rating ticks the checkbox and raises UpdateSelectedRating;
 * unticking the checkbox outside a star click resets the rating to 0 and raises UpdateRating. Both
 * events carry a RatingListEventArgs holding one rating.
 */
using System;
using System.Windows.Forms;

namespace Galvilix.BMU.Configuration
{
    public partial class DowloadFilterByRatings : UserControl
    {
        #region Public Events

        public event UpdateSelectedRatingsHandler UpdateSelectedRating;
        public event UpdateRatingsCheckboxHandler UpdateRating;

        #endregion

        #region Private Variables

        long mRating;
        bool mIsSelectedStar;

        #endregion

        #region Public Ctors

        public DowloadFilterByRatings()
        {
            InitializeComponent();
        }

        #endregion

        #region Private Methods

        private void mStarRatingControl_Click(object sender, EventArgs e)
        {
            // Set for the length of the click, so the checkbox handler skips its reset path if it
            // fires during this click.
            mIsSelectedStar = true;
            // Clicking the star already reported raises nothing: with mRating 3, a click on star 3
            // is ignored, while a click on star 4 ticks the box and reports 4.
            if (mStarRatingControl.SelectedStar != mRating)
            {
                mFilterByRatingsCheckBox.Checked = true;
                mRating = mStarRatingControl.SelectedStar;
                RatingListEventArgs ratingControlEventArgs = new RatingListEventArgs();
                ratingControlEventArgs.rating.Add(mRating);
                if (UpdateSelectedRating != null)
                {
                    UpdateSelectedRating(this, ratingControlEventArgs);
                }
            }
            mIsSelectedStar = false;
        }

        #endregion

        #region Event Handlers
        private void mFilterByRatingsCheckBox_CheckedChanged(object sender, EventArgs e)
        {          
            // Only an untick that no star click caused clears the stars and reports 0.
            if (!mFilterByRatingsCheckBox.Checked && !mIsSelectedStar)
            {
                mRating = 0;
                mStarRatingControl.SelectedStar = (int)mRating;
                RatingListEventArgs ratingControlEventArgs = new RatingListEventArgs();
                ratingControlEventArgs.rating.Add(mRating);
                if (UpdateRating != null)
                {
                    UpdateRating(this, ratingControlEventArgs);
                }
            }
        }
        #endregion
    }
}
