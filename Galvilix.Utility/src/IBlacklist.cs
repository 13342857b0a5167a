/*
 * Declares one check of whether a given path is blacklisted.
 */
using Galvilix.UI;

using Microsoft.Win32;

namespace Galvilix.Utility
{
		public interface IBlacklist
		{
				bool IsBlacklisted(string path);
		}
}
