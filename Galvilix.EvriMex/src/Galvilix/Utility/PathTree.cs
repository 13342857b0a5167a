using System;
using System.Collections;
using System.IO;

namespace Galvilix.Utility
{
	/// <summary>
	/// The folders a set of rules covers, each with the file filters ("*.jpg") that apply in it,
	/// built from "folder\filter" entries.
	/// </summary>
	public class PathTree
	{
		private Hashtable mFolders = new Hashtable(StringComparer.OrdinalIgnoreCase);
		private bool mAllPaths = false;

		/// <summary>
		/// Set when a rule covers every drive ("*").
		/// </summary>
		public bool AllPaths
		{
			get { return mAllPaths; }
			set { mAllPaths = value; }
		}

		/// <summary>
		/// Adds "folder\filter"; a folder added once with subfolders keeps them.
		/// </summary>
		public void Add(string pathAndFilter, bool subFolders)
		{
			string folder = Path.GetDirectoryName(pathAndFilter);
			string filter = Path.GetFileName(pathAndFilter);
			PathSpec spec = (PathSpec)mFolders[folder];
			if (spec == null || (subFolders && !spec.SubFolders))
			{
				PathSpec wider = new PathSpec(folder, subFolders);
				if (spec != null)
				{
					foreach (string f in spec.Filters)
						wider.AddFilter(f);
				}
				spec = wider;
				mFolders[folder] = spec;
			}
			if (Array.IndexOf(spec.Filters, filter) < 0)
			{
				spec.AddFilter(filter);
			}
		}

		/// <summary>
		/// True if the file lies in a folder of the tree and its name fits a filter of that folder.
		/// </summary>
		public bool Matches(string path)
		{
			string name = Path.GetFileName(path);
			foreach (string filter in FiltersForPath(Path.GetDirectoryName(path)))
			{
				if (PathSpec.FilterMatches(filter, name))
					return true;
			}
			return false;
		}

		/// <summary>
		/// The filters of every folder that covers this folder.
		/// </summary>
		public ICollection FiltersForPath(string folder)
		{
			ArrayList filters = new ArrayList();
			foreach (PathSpec spec in mFolders.Values)
			{
				bool covers = spec.SubFolders ? PathSpec.PathContainsPath(spec.Path, folder)
					: PathSpec.PathContainsPath(spec.Path, folder) && PathSpec.PathContainsPath(folder, spec.Path);
				if (covers)
				{
					foreach (string f in spec.Filters)
					{
						if (!filters.Contains(f))
							filters.Add(f);
					}
				}
			}
			return filters;
		}

		/// <summary>
		/// The folders (PathSpec) that no other folder of the tree already covers with its
		/// subfolders.
		/// </summary>
		public ICollection MinimalPaths()
		{
			ArrayList result = new ArrayList();
			foreach (PathSpec spec in mFolders.Values)
			{
				bool covered = false;
				foreach (PathSpec other in mFolders.Values)
				{
					if (other != spec && other.SubFolders && PathSpec.PathContainsPath(other.Path, spec.Path))
					{
						covered = true;
						break;
					}
				}
				if (!covered)
					result.Add(spec);
			}
			return result;
		}
	}
}
