/*
 * Holds an age value and a flag for whether it is enabled; nothing here checks one property
 * against the other.
 */
namespace Galvilix.BMU.Configuration
{
	/// <summary>
	/// Summary description for SelectedPhotoAge.
	/// </summary>
	public class SelectedPhotoAge
	{
		private int mPhotoAge;
		private bool mPhotoAgeEnabled;

		public bool PhotoAgeEnabled
		{
			get { return mPhotoAgeEnabled; }
			set { mPhotoAgeEnabled = value; }
		}

		public int PhotoAge
		{
			get { return mPhotoAge; }
			set { mPhotoAge = value; }
		}
	}
}
