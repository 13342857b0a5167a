/*
 * Declares the delegate signatures for events and callbacks: remote events, Outlook item
 * completion, progress, sharing news, balloon clicks and file copying; handlers must match these
 * parameter lists.
 */
using System;
using DevComponents.DotNetBar;

using Galvilix.Model;

namespace Galvilix.Utility
{
		public delegate void RemoteEventArrivedHandler(EventArgs msg);		
		public delegate void OutlookItemProcessed();
		
		#region ProgressBarTools
		public delegate void ProgressEventHandler(object sender, ProgressEventArgs args);
		#endregion
		#region Sharing
		public delegate void ShareAccountNewsHandler(ShareAccountNews accountNews);
		public delegate void NotifyLinkClickedHandler(ShareUserNews userNews, bool IsDeclined);
		public delegate void ShareUserNewsHandler(ShareUserNews userNews);
		public delegate void ShareFeedHandler(ShareFeed shareFeed);
		#endregion
		#region Notifications
		public delegate void NotifyUserHandler(object sender, NotifyIconExOnClickBalloonArgs args);
		#endregion
		#region FileHandling
		#region CopyFileCallback
		/// <summary>
		/// Gets the source and destination files, caller state and byte counts; the
		/// CopyFileCallbackAction it returns decides whether copying goes on.
		/// </summary>
		public delegate CopyFileCallbackAction CopyFileCallback(
			System.IO.FileInfo source, System.IO.FileInfo destination,
			object state, long totalFileSize, long totalBytesTransferred);
		#endregion
		#endregion
}
