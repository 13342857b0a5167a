using System;
using System.IO;

namespace Galvilix.EvriMex
{
	/// <summary>
	/// Path handling for names past MAX_PATH, which System.IO refuses: the "\\?\" prefix the
	/// Win32 calls want, and splitting and joining without System.IO's checks.
	/// </summary>
	public class LongPath
	{
		public const int MAX_PATH = 260;

		private LongPath() { }

		public static bool IsDirectorySeparator(char c)
		{
			return c == '\\' || c == '/';
		}

		/// <summary>
		/// Length of the root: 3 for "C:\x", 2 for "C:x", the "\\server\share" part of a UNC
		/// path, 1 for "\x" or "/x", 0 for a relative path.
		/// </summary>
		public static int GetRootLength(string path)
		{
			int i = 0;
			int length = path.Length;
			if (length >= 1 && IsDirectorySeparator(path[0]))
			{
				i = 1;
				if (length >= 2 && IsDirectorySeparator(path[1]))
				{
					i = 2;
					int parts = 2;
					while (i < length && (!IsDirectorySeparator(path[i]) || --parts > 0))
						i++;
				}
			}
			else if (length >= 2 && path[1] == ':')
			{
				i = 2;
				if (length >= 3 && IsDirectorySeparator(path[2]))
					i++;
			}
			return i;
		}

		/// <summary>
		/// The Win32 form of a path: "C:\x" becomes "\\?\C:\x", "\\server\share\x" becomes
		/// "\\?\UNC\server\share\x". Paths already in that form, and other paths, stay as they are.
		/// </summary>
		public static string PathToLongPath(string path)
		{
			if (path.StartsWith(@"\\?\"))
				return path;
			if (path.StartsWith(@"\\"))
				return @"\\?\UNC\" + path.Substring(2);
			if (path.Length >= 2 && path[1] == ':')
				return @"\\?\" + path;
			return path;
		}

		public static string GetDirectoryName(string path)
		{
			if (path == null)
				return null;
			int root = GetRootLength(path);
			int i = path.Length;
			while (i > root && !IsDirectorySeparator(path[i - 1]))
				i--;
			if (i <= root)
				return path.Length > root ? path.Substring(0, root) : null;
			return path.Substring(0, i - 1);
		}

		public static string GetFileName(string path)
		{
			if (path == null)
				return null;
			int i = path.Length;
			while (i > 0 && !IsDirectorySeparator(path[i - 1]) && path[i - 1] != ':')
				i--;
			return path.Substring(i);
		}

		/// <summary>
		/// Joins two parts with one separator between them, checking neither.
		/// </summary>
		public static string InternalCombinePaths(string path1, string path2)
		{
			if (path1.Length == 0)
				return path2;
			if (path2.Length == 0)
				return path1;
			if (IsDirectorySeparator(path1[path1.Length - 1]) || path1[path1.Length - 1] == ':')
				return path1 + path2;
			return path1 + Path.DirectorySeparatorChar + path2;
		}

		/// <summary>
		/// As InternalCombinePaths, except that a rooted second part stands alone.
		/// </summary>
		public static string Combine(string path1, string path2)
		{
			if (path2.Length > 0 && GetRootLength(path2) > 0)
				return path2;
			return InternalCombinePaths(path1, path2);
		}
	}
}
