/*
 * Holds a provider's name, friendly name, type name and description, plus an owned ImageList of
 * 48x48 images, in a ListViewItem whose text is the name. UI code can read these details back from
 * a selected entry. Every getter throws ObjectDisposedException once Dispose has run, and Dispose
 * releases the ImageList.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Galvilix.EvriMex.UI
{
	/// <summary>
	/// Summary description for RegisteredProviderComboBoxItem.
	/// </summary>
	public class RegisteredProviderComboBoxItem : ListViewItem, IDisposable
	{
		private bool IsDisposed = false;

		private ImageList mImageList = new ImageList();
		private string mName;
		private string mTypeName;
		private string mFriendlyName;
		private string mDescription;


		public string TypeName
		{
			get
			{
				if (IsDisposed)
					throw new ObjectDisposedException("RegisteredProviderComboBox");
				return mTypeName;
			}
		}
		public string Name
		{
			get
			{
				if (IsDisposed)
					throw new ObjectDisposedException("RegisteredProviderComboBox");
				return mName;
			}
		}
		public string FriendlyName
		{
			get
			{
				if (IsDisposed)
					throw new ObjectDisposedException("RegisteredProviderComboBox");
				return mFriendlyName;
			}
		}
		public string Description
		{
			get
			{
				if (IsDisposed)
					throw new ObjectDisposedException("RegisteredProviderComboBox");
				return mDescription;
			}
		}
		public ImageList Images
		{
			get
			{
				if (IsDisposed)
					throw new ObjectDisposedException("RegisteredProviderComboBox");
				return mImageList;
			}
		}


		/// <summary>
		/// Leaves every string null and the image list empty, so the getters return null.
		/// </summary>
		public RegisteredProviderComboBoxItem()
		{
		}
		public RegisteredProviderComboBoxItem(string name, string friendlyName, string typeName, string description, Bitmap image)
			:
			base(name)
		{
			mName = name;
			mFriendlyName = friendlyName;
			mTypeName = typeName;
			mDescription = description;

			mImageList.ImageSize = new Size(48,48);
			// AddStrip cuts the bitmap into 48-pixel-wide images, so the bitmap must be 48 pixels
			// high and a multiple of 48 wide; a 144x48 strip gives three images.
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
