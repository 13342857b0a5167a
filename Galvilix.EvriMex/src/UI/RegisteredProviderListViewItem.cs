/*
 * Wraps a provider's name, friendly name and description in a ListViewItem whose text is the name,
 * plus an owned ImageList of 48x48 images cut from one bitmap strip. The getters throw
 * ObjectDisposedException after Dispose, which disposes that ImageList.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Galvilix.EvriMex.UI
{
	/// <summary>
	/// Summary description for RegisteredProviderListViewItem.
	/// </summary>
	public class RegisteredProviderListViewItem : ListViewItem, IDisposable
	{
		private ImageList mImageList = new ImageList();
		private string mName;
		private string mFriendlyName;
		private string mDescription;
		private bool IsDisposed = false;

		public string Name
		{
			get
			{
				if (IsDisposed)
					throw new ObjectDisposedException("Object Disposed");
				return mName;
			}
		}
		public string FriendlyName
		{
			get
			{
				if (IsDisposed)
					throw new ObjectDisposedException("Object Disposed");
				return mFriendlyName;
			}
		}
		public string Description
		{
			get
			{
				if (IsDisposed)
					throw new ObjectDisposedException("Object Disposed");
				return mDescription;
			}
		}
		public ImageList Images
		{
			get
			{
				if (IsDisposed)
					throw new ObjectDisposedException("Object Disposed");
				return mImageList;
			}
		}


		public RegisteredProviderListViewItem()
		{
		}
		/// <summary>
		/// ListViewItem takes index as the image index into the owning ListView's image list, not
		/// into mImageList.
		/// </summary>
		public RegisteredProviderListViewItem(string name, string friendlyName, string description, Bitmap image, int index)
			:
			base(name, index)
		{
			mName = name;
			mFriendlyName = friendlyName;
			mDescription = description;

			mImageList.ImageSize = new Size(48,48);
			// The bitmap must be 48 pixels high and a multiple of 48 wide, or AddStrip rejects it.
			mImageList.Images.AddStrip(image);
		}
		#region IDisposable Members

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
		protected virtual void Dispose(bool disposing)
		{
			if(!IsDisposed)
			{
				if(disposing)
				{
					// Cleanup here...
					mImageList.Dispose();
				}
			}

			// Once this is set, later Dispose calls do nothing and every getter throws.
			IsDisposed = true;
		}
		#endregion
	}
}
