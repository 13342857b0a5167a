/*
 * Holds a photo count and a flag for whether it is enabled; the two properties are set
 * independently.
 */
namespace Galvilix.BMU.Configuration
{
	/// <summary>
	/// Summary description for SelectedPhotoCount.
	/// </summary>
	public class SelectedPhotoCount
	{
		private int		mPhotoCount;
		private bool	mPhotoCountEnabled;

		public bool		PhotoCountEnabled
		{
			get { return mPhotoCountEnabled; }
			set { mPhotoCountEnabled = value; }
		}

		public int PhotoCount
		{
			get { return mPhotoCount; }
			set { mPhotoCount = value; }
		}
	}
}
