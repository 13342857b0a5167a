/*
 * Holds selected tag strings and an enable flag. SelectedPhotoTag returns the live list that
 * AddTag appends to, and duplicates are kept.
 */
using System.Collections;

namespace Galvilix.BMU.Configuration
{
	/// <summary>
	/// Summary description for SelectedPhotoTags.
	/// </summary>
	public class SelectedPhotoTags
	{
		private ArrayList	mSelectedPhotoTag = new ArrayList();
		private bool		mPhotoTagEnabled;

		public ArrayList SelectedPhotoTag
		{
			get { return mSelectedPhotoTag; }
		}

		public bool PhotoTagEnabled
		{
			get { return mPhotoTagEnabled; }
			set { mPhotoTagEnabled = value; }
		}

		public void AddTag(string t)
		{
			mSelectedPhotoTag.Add(t);
		}
	}
}
