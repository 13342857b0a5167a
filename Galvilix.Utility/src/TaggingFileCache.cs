using System;
using System.Collections;

namespace Galvilix.Utility
{
	/// <summary>
	/// The tags of the files looked at lately, so a file is not read again for each rule. Each
	/// entry remembers whether its tags came from the file (source 0) or the tag database
	/// (source 1).
	/// </summary>
	public class TaggingFileCache
	{
		public const int FromFile = 0;
		public const int FromDatabase = 1;

		private class Entry
		{
			public ArrayList Tags = new ArrayList();
			public bool FromFile;
			public bool FromDatabase;
			public int Rating;
			public string Comment;
		}

		public static readonly TaggingFileCache Instance = new TaggingFileCache();

		private Hashtable mFiles = new Hashtable();

		private TaggingFileCache()
		{
		}

		private Entry GetEntry(string path, int source)
		{
			string key = path.ToLower();
			Entry entry = (Entry)mFiles[key];
			if (entry == null)
			{
				entry = new Entry();
				mFiles[key] = entry;
			}
			if (source == FromDatabase)
				entry.FromDatabase = true;
			else
				entry.FromFile = true;
			return entry;
		}

		private Entry FindEntry(string path)
		{
			return (Entry)mFiles[path.ToLower()];
		}

		public void AddFile(string path, int source)
		{
			lock (this)
			{
				GetEntry(path, source);
			}
		}

		public void AddTagInfo(string path, string tagType, string tag, int source)
		{
			lock (this)
			{
				string tagKey = (tagType + ":" + tag).ToLower();
				Entry entry = GetEntry(path, source);
				if (!entry.Tags.Contains(tagKey))
					entry.Tags.Add(tagKey);
			}
		}

		public bool FileIsCached(string path)
		{
			lock (this)
			{
				return FindEntry(path) != null;
			}
		}

		public bool CachedFromFile(string path)
		{
			lock (this)
			{
				Entry entry = FindEntry(path);
				return entry != null && entry.FromFile;
			}
		}

		public bool CachedFromDatabase(string path)
		{
			lock (this)
			{
				Entry entry = FindEntry(path);
				return entry != null && entry.FromDatabase;
			}
		}

		/// <summary>
		/// Tags compare without regard to case.
		/// </summary>
		public bool FileContainsTag(string path, string tagType, string tag)
		{
			lock (this)
			{
				Entry entry = FindEntry(path);
				return entry != null && entry.Tags.Contains((tagType + ":" + tag).ToLower());
			}
		}

		public void SetRatingInfo(string path, int rating)
		{
			lock (this)
			{
				GetEntry(path, FromFile).Rating = rating;
			}
		}

		public void SetCommentInfo(string path, string comment)
		{
			lock (this)
			{
				GetEntry(path, FromFile).Comment = comment;
			}
		}

		public int GetFileRating(string path)
		{
			lock (this)
			{
				Entry entry = FindEntry(path);
				return entry == null ? 0 : entry.Rating;
			}
		}
	}
}
