using System;
using System.Collections;
using System.IO;

namespace Galvilix.Utility
{
	/// <summary>
	/// A folder a rule takes, with or without its subfolders, the file types, tags and rating
	/// it is filtered by and the paths below it that it leaves out.
	/// </summary>
	[Serializable]
	public class PathSpec
	{
		private string mPath;
		private bool mSubFolders;
		private string mFriendlyName;
		private ArrayList mFilters = new ArrayList();
		private ArrayList mTags = new ArrayList();
		private ArrayList mExceptions = new ArrayList();
		private int mRating = 0;

		public PathSpec(string path, bool subFolders)
			: this(path, subFolders, string.Empty)
		{
		}

		public PathSpec(string path, bool subFolders, string friendlyName)
		{
			mPath = path;
			mSubFolders = subFolders;
			mFriendlyName = friendlyName;
		}

		public PathSpec(string path, bool subFolders, string friendlyName, string[] filters, string[] exceptions)
			: this(path, subFolders, friendlyName, filters, new string[0], 0, exceptions)
		{
		}

		public PathSpec(string path, bool subFolders, string friendlyName, string[] filters, string[] tags, string[] exceptions)
			: this(path, subFolders, friendlyName, filters, tags, 0, exceptions)
		{
		}

		public PathSpec(string path, bool subFolders, string friendlyName, string[] filters, int rating, string[] exceptions)
			: this(path, subFolders, friendlyName, filters, new string[0], rating, exceptions)
		{
		}

		/// <summary>
		/// ratings holds the rating as text, e.g. { "3" }; an empty array means no rating.
		/// </summary>
		public PathSpec(string path, bool subFolders, string friendlyName, string[] filters, string[] tags, string[] ratings, string[] exceptions)
			: this(path, subFolders, friendlyName, filters, tags, ratings.Length > 0 ? int.Parse(ratings[0]) : 0, exceptions)
		{
		}

		public PathSpec(string path, bool subFolders, string friendlyName, string[] filters, string[] tags, int rating, string[] exceptions)
			: this(path, subFolders, friendlyName)
		{
			mFilters.AddRange(filters);
			mTags.AddRange(tags);
			mRating = rating;
			mExceptions.AddRange(exceptions);
		}

		public string Path
		{
			get { return mPath; }
		}

		public bool AutoPublish { get; set; }

		public bool SubFolders
		{
			get { return mSubFolders; }
		}

		public string FriendlyName
		{
			get { return mFriendlyName; }
		}

		public string[] Filters
		{
			get { return (string[])mFilters.ToArray(typeof(string)); }
		}

		public string[] Tags
		{
			get { return (string[])mTags.ToArray(typeof(string)); }
		}

		public string[] Exceptions
		{
			get { return (string[])mExceptions.ToArray(typeof(string)); }
		}

		/// <summary>
		/// The lowest star rating a file needs; 0 for no rating filter.
		/// </summary>
		public int Rating
		{
			get { return mRating; }
		}

		public void AddFilter(string filter)
		{
			mFilters.Add(filter);
		}

		public void AddTag(string tag)
		{
			mTags.Add(tag);
		}

		public void AddException(string exception)
		{
			mExceptions.Add(exception);
		}

		public void SetRating(int rating)
		{
			mRating = rating;
		}

		/// <summary>
		/// True if the path is this folder or lies in it (directly, unless SubFolders), lies in
		/// none of the exceptions and, being a file, fits one of the filters (if any).
		/// </summary>
		public bool MatchesPath(string path)
		{
			if (!PathContainsPath(mPath, path))
				return false;
			string p = Normalize(path);
			if (!mSubFolders && p != Normalize(mPath) && p.Substring(0, p.LastIndexOf('\\')) != Normalize(mPath))
				return false;
			foreach (string exception in mExceptions)
			{
				if (PathContainsPath(exception, path))
					return false;
			}
			// The filters are file filters: a folder is not held to them.
			if (mFilters.Count == 0 || System.IO.Directory.Exists(path))
				return true;
			string name = System.IO.Path.GetFileName(p);
			foreach (string filter in mFilters)
			{
				if (FilterMatches(filter, name))
					return true;
			}
			return false;
		}

		/// <summary>
		/// A file-name filter as the file system reads it: "*" any run of characters, "?" one,
		/// "*.*" every name.
		/// </summary>
		public static bool FilterMatches(string filter, string name)
		{
			if (filter == "*.*" || filter == "*")
				return true;
			string pattern = "^" + System.Text.RegularExpressions.Regex.Escape(filter).Replace("\\*", ".*").Replace("\\?", ".") + "$";
			return System.Text.RegularExpressions.Regex.IsMatch(name, pattern, System.Text.RegularExpressions.RegexOptions.IgnoreCase);
		}

		private static string Normalize(string path)
		{
			return path.Replace('/', '\\').TrimEnd('\\').ToLower();
		}

		/// <summary>
		/// True if path is folder or lies below it; case and the kind of separator do not count.
		/// </summary>
		public static bool PathContainsPath(string folder, string path)
		{
			string f = Normalize(folder);
			string p = Normalize(path);
			return p == f || p.StartsWith(f + "\\");
		}

		/// <summary>
		/// True if path is the folder or lies below it.
		/// </summary>
		public static bool ComparePath(string path, string folder)
		{
			return PathContainsPath(folder, path);
		}

		/// <summary>
		/// True for system, hidden and temporary folders, which are not watched.
		/// </summary>
		public static bool PathIsSysHiddenTemp(string dir)
		{
			FileAttributes attributes = File.GetAttributes(dir);
			if ((attributes & (FileAttributes.System | FileAttributes.Hidden | FileAttributes.Temporary)) != 0)
				return true;
			return PathContainsPath(System.IO.Path.GetTempPath(), dir);
		}
	}
}
