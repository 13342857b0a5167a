using System;
using System.IO;

namespace Galvilix.EvriMex
{
	/// <summary>
	/// Path helpers for LongPathFile and LongPathDirectory, which hand paths of any length to the
	/// wide kernel32 file functions: a drive path is given the \\?\ prefix those take.
	/// </summary>
	public class LongPath
	{
		public const int MAX_PATH = 260;
		private const string LongPathPrefix = @"\\?\";

		public static string PathToLongPath(string path)
		{
			if (path.Length >= 3 && path[1] == ':' && IsDirectorySeparator(path[2]))
			{
				return LongPathPrefix + path;
			}
			return path;
		}

		public static bool IsDirectorySeparator(char c)
		{
			return c == '\\' || c == '/';
		}

		/// <summary>
		/// The length of the root of path: "C:\" is 3, "\\server\share" its whole length, "/" 1.
		/// </summary>
		public static int GetRootLength(string path)
		{
			string root = Path.GetPathRoot(path);
			return root == null ? 0 : root.Length;
		}

		public static string InternalCombinePaths(string path1, string path2)
		{
			return Path.Combine(path1, path2);
		}

		public static string Combine(string path1, string path2)
		{
			return Path.Combine(path1, path2);
		}

		public static string GetDirectoryName(string path)
		{
			return Path.GetDirectoryName(path);
		}

		public static string GetFileName(string path)
		{
			return Path.GetFileName(path);
		}
	}
}
