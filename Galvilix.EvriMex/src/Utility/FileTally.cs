/*
 * Defines folder categories and sync sides, each with alias names sharing values, plus
 * serializable delegates for file-watcher events, watcher errors and file tallies.
 */
using System;
using System.IO;

namespace Galvilix.EvriMex.Utility
{
	public enum FolderSelectType
	{
		MyDocument,
		MyPicture,
		MyMusic,
		MyVideos,
		MSOffice,
		MSOutlook,
		Financial,
		// the sync panels' names
		MyDocs = MyDocument, MyPhotos = MyPicture, MyPictures = MyPicture, MyVideo = MyVideos, Outlook = MSOutlook,
		/// <summary>
		/// Unknown equals MyDocument (0), so an unknown folder cannot be told apart from the
		/// documents folder.
		/// </summary>
		Unknown = MyDocument
	}

	public enum SyncSide
	{
		LeftSide,
		RightSide,
		Left = LeftSide,
		Right = RightSide,
		// the sync providers' names: a side, or the direction from it
		left = LeftSide, right = RightSide, LeftToRight = LeftSide, RightToLeft = RightSide
	}

	[Serializable]
	public delegate	void FSWatcherEventHandler(object sender, FileSystemEventArgs args);

	[Serializable]
	public delegate void FSWatcherErrorHandler(object sender, FSWatcherErrorArgs args);

	[Serializable]
	public delegate void FileTallyEventHandler(object sender, FileTallyEventArgs args);
	
}
