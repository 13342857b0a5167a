using System;
using System.Collections;

namespace Galvilix.EvriMex.Utility
{
	public enum AutoDownloadFilterBySizeOptions
	{
		Kb,
		Mb,
		Gb
	}

	/// <summary>
	/// Which items of a subscribed share feed RSSFeedPoll downloads. Each b... flag turns on the
	/// value beside it; logic is "AND" or "OR" over the turned-on conditions.
	/// </summary>
	public class DownloadFilter
	{
		public bool bSize;
		public int size;
		public string sizeType;
		public bool bTags;
		public ArrayList tags;
		public bool bRating;
		public double rating;
		public bool bCount;
		public int count;
		public bool bAge;
		public int age;
		public bool bFiletype;
		public string filetype;
		public bool bLogic;
		public string logic;
	}

	public class PhotoFilter : DownloadFilter
	{
	}

	public class VideoFilter : DownloadFilter
	{
	}
}
