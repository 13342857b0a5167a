using System;
using System.IO;

namespace Galvilix.EvriMex.Utility
{
	/// <summary>
	/// MyDocument is 0 and LeftSide is 0, so unset values of these enums mean those members.
	/// </summary>
	public enum FolderSelectType
	{
		MyDocument,
		MyPicture,
		MyMusic,
		MyVideos,
		MSOffice,
		MSOutlook,
		Financial
	}

	public enum SyncSide
	{
		LeftSide,
		RightSide,
		Left = LeftSide,
		Right = RightSide
	}

	[Serializable]
	public delegate	void FSWatcherEventHandler(object sender, FileSystemEventArgs args);

	[Serializable]
	public delegate void FSWatcherErrorHandler(object sender, FSWatcherErrorArgs args);

	[Serializable]
	public delegate void FileTallyEventHandler(object sender, FileTallyEventArgs args);
	
}
