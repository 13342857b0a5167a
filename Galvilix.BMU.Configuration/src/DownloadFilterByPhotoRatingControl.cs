using System;
using System.Windows.Forms;

using Galvilix.BMU.Configuration;
using Galvilix.BMU.Payload;
using Galvilix.Util;

namespace Galvilix.BMU.Configuration
{
    /////////////////////////////////////////////////////////////////
    // Configurable options for a photo subscription.
    /////////////////////////////////////////////////////////////////
    public partial class DownloadFilterByPhotoRatingControl : UserControl
    {
        //////////////////////////////////////////////////////////////
        // The event that is sent when a star is clicked 
        // to select how many stars are supposed to be visible in the control
        //////////////////////////////////////////////////////////////
        public event UpdateSelectedRatingHandler UpdateSelectedRating = null;

        //////////////////////////////////////////////////////////////
        // The event that is sent when the checkbox is cleared 
        // and the rating is reset to zero
        //////////////////////////////////////////////////////////////
        public event UpdateRatingCheckboxHandler UpdateRating = null;

        private long mRating = 0;
        /// <summary>
        /// True only while a star click is being handled, so that CheckedChanged events raised
        /// during that time leave the rating alone.
        /// </summary>
        private bool mIsSelectedStar = false;

        /////////////////////////////////////////////////////////////////
        // default constructor
        /////////////////////////////////////////////////////////////////
        public  DownloadFilterByPhotoRatingControl()
        {
            InitializeComponent();
        }

        #region Member Functions

        //////////////////////////////////////////////////////////////
        // This method accesses the private component star rating filter
        // checkbox and exposes it publicly
        //////////////////////////////////////////////////////////////
        public CheckBox GetFilterByRatingCheckBox()
        {
            // Returns the live checkbox, so changing Checked through it runs the same
            // CheckedChanged handler.
            return mRatingCheckbox;
        }

        //////////////////////////////////////////////////////////////
        // This method accesses the private component star rating 
        // control and exposes it publicly
        //////////////////////////////////////////////////////////////
        public  StarRatingControl GetStarRatingControl()
        {
            // Setting SelectedStar through this reference does not update mRating, which changes
            // only on a star click or when the box is cleared.
            return mStarRatingControl;
        }


        #endregion

        #region Private Event Functions

        //////////////////////////////////////////////////////////////
        // This function handles the event for the checkbox.
        //////////////////////////////////////////////////////////////
        private void mRatingCheckbox_CheckedChanged(object sender, EventArgs e)
        {
            //////////////////////////////////////////////////////////////
            // if the checkbox is not checked and the star control was not
            // clicked, then the mRating is zero, and UpdateRating is
            // raised with a RatingListEventArgs
            //////////////////////////////////////////////////////////////
            if (mRatingCheckbox.Checked == false && mIsSelectedStar == false)
            {
                // Reached only when the box is cleared outside a star click. Checking the box by
                // itself raises no event and keeps the current stars.
                mRating = 0;
                // mRating is zero here, so narrowing it to int cannot overflow.
                mStarRatingControl.SelectedStar = (int)mRating;

                //////////////////////////////////////////////////////////////
                // RatingListEventArgs instantiated and mRating added to list
                //////////////////////////////////////////////////////////////
                RatingListEventArgs tRatingListEventArgs = new RatingListEventArgs();
                // The list always carries exactly one value, here zero, meaning no rating filter.
                tRatingListEventArgs.rating.Add(mRating);

                //////////////////////////////////////////////////////////////
                // UpdateRating is fired 
                //////////////////////////////////////////////////////////////
                if (UpdateRating != null)
                {
                    UpdateRating(this, tRatingListEventArgs);
                }
            }
        }

        //////////////////////////////////////////////////////////////
        // This function handles the click event on
        // the star control.
        //////////////////////////////////////////////////////////////
        private void mStarRatingControl_Click(object sender, EventArgs e)
        {
            //////////////////////////////////////////////////////////////
            // setting mIsselectedStar is to used as an avoidance of overlap
            // with mRatingCheckbox_CheckedChanged and because of context
            // of where the star was selected on the control (will be used in
            // mRatingCheckbox_CheckedChanged)
            //////////////////////////////////////////////////////////////
            mIsSelectedStar = true;

            //////////////////////////////////////////////////////////////
            // if the stars are different than the current star setting in 
            // the control
            //////////////////////////////////////////////////////////////
            if (mStarRatingControl.SelectedStar != mRating)
            {
                //////////////////////////////////////////////////////////////
                // the checkbox is checked and the rating set equal to the star rating
                // privates will be used as a basis for event handling
                //////////////////////////////////////////////////////////////
                mRatingCheckbox.Checked = true;
                // Checking the box raises CheckedChanged at once, but that handler only acts on an
                // unchecked box, so the rating is still taken from the stars.
                mRating = mStarRatingControl.SelectedStar;

                //////////////////////////////////////////////////////////////
                // instantiate new RatingListEventArgs and add the changes in
                // star rating
                //////////////////////////////////////////////////////////////
                RatingListEventArgs tRatingListEventArgs = new RatingListEventArgs();
                // Clicking the star count already stored changes nothing and raises no event.
                tRatingListEventArgs.rating.Add(mRating);

                //////////////////////////////////////////////////////////////
                //fire off the selected star update 
                //////////////////////////////////////////////////////////////
                if (UpdateSelectedRating != null)
                {
                    // Handlers run while mIsSelectedStar is still true, so if one of them clears
                    // the checkbox, the rating is not reset and UpdateRating is not raised.
                    UpdateSelectedRating(this, tRatingListEventArgs);
                }
            }

            //////////////////////////////////////////////////////////////
            //reset selected star flag
            //////////////////////////////////////////////////////////////
            mIsSelectedStar = false;

        }

        #endregion
    }


}
