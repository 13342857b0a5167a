using System;
using System.Security.Permissions;

namespace Galvilix.EvriMex.Providers
{
	/// <summary>
	/// Bridges Providers with the Service layer - used by ICopyPasteProvider and ICloudProvider only right now
	/// </summary>
	[Serializable]
	[PermissionSet(SecurityAction.InheritanceDemand, Name = "FullTrust")]
	[PermissionSet(SecurityAction.LinkDemand, Name = "FullTrust")]
	public class NotifyUserEventArgs : EventArgs
	{
		#region Enums

		/// <summary>
		/// Notification message flag
		/// </summary>
		public enum NotifyUserFlag
		{
			/// <summary>
			/// Info is 0, so a default or uninitialised flag reads as Info.
			/// </summary>
			Info = 0,

			Warning = 1,

			Error = 2,

			/// <summary>
			/// The type is [Serializable], and binary serialization stores an enum as its number,
			/// so renumbering these changes the flags read back from stored data.
			/// </summary>
			ConfigurationError = 3,

			/// <summary>
			/// Invalid password error
			/// </summary>
			InvalidPasswordError = 4,

			/// <summary>
			/// Event raised to notify the user if new files are bein downloaded
			/// </summary>
			NewFilesDownload = 5,

			/// <summary>
			/// Represents an error, this flag should be raised when a storage limit is exceeded
			/// </summary>
			StorageLimitError = 6
		}

		#endregion
		/// <summary>
		/// Url is String.Empty here, never null; only the four-argument constructor sets another
		/// value.
		/// </summary>
		public NotifyUserEventArgs(String caption, String message, NotifyUserFlag flag)
		{
			this.mCaption = caption;
			this.mMessage = message;
			this.mFlag = flag;
			this.mUrl = String.Empty;
		}

		/// <summary>
		/// Constructor to be used for the account limit error
		/// </summary>
		public NotifyUserEventArgs(String caption, String message, NotifyUserFlag flag, String url)
		{
			this.mCaption = caption;
			this.mMessage = message;
			this.mFlag = flag;
			// The url is stored as passed in, so it is null if the caller passes null.
			this.mUrl = url;
		}

		/// <summary>
		/// Holds the caption message we display to the user
		/// </summary>
		private String mCaption;

		/// <summary>
		/// Contains the message we display to the user
		/// </summary>
		private String mMessage;

		/// <summary>
		/// Holds the message type
		/// </summary>
		private NotifyUserFlag mFlag;

		private String mUrl = String.Empty;

		/// <summary>
		/// Caption flag to be tied to each event
		/// </summary>
		public String Caption
		{
			get { return mCaption; }
		}

		/// <summary>
		/// Message flag - to be tied to each event.  This is particularly used by the Account Limit Exception of the MRP provider
		/// to provide an upgrade url for a given account
		/// </summary>
		public String Url
		{
			get { return mUrl; }
		}

		/// <summary>
		/// Message description - to be tied to each event
		/// </summary>
		public String Message
		{
			get { return mMessage; }
		}

		/// <summary>
		/// Notification message flag - to be tied to each event
		/// </summary>
		public NotifyUserFlag Flag
		{
			get { return mFlag; }
		}

	}
}
