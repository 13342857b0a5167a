using System.Collections;

namespace Galvilix.BMU.Configuration
{
	/// <summary>
	/// Implementation of a Folder Rule, which persists the path of a folder
	/// together with its exceptions.
	/// </summary>
	public class FolderRule
	{
        /// <summary>
        /// Defaults to empty, never null, so callers can read it without a null check.
        /// </summary>
        public string Path = string.Empty;
        /// <summary>
        /// Untyped list; elements are cast by readers, and it starts empty rather than null.
        /// </summary>
        public ArrayList Exceptions = new ArrayList();
	}
}
