/*
 * Holds a rating value and a flag for whether rating selection is enabled; the two are
 * independent.
 */
namespace Galvilix.BMU.Configuration
{
	/// <summary>
	/// Summary description for SelectedPhotoRating.
	/// </summary>
	public class SelectedPhotoRating
	{
		private double mPhotoRating;
		private bool mPhotoRatingEnabled;

		public bool PhotoRatingEnabled
		{
			get { return mPhotoRatingEnabled; }
			set { mPhotoRatingEnabled = value; }
		}

		public double Rating
		{
			get { return mPhotoRating; }
			set { mPhotoRating = value; }
		}
	}
}
