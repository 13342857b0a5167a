/*
 * Holds a running byte total and file count that Add increases. Both start at zero unless the
 * two-argument constructor seeds them.
 */
namespace Galvilix.Utility
{
	/// <summary>
	/// Summary description for TotalTally.
	/// </summary>
	public class TotalTally
	{
		public ulong TotalBytes;
		public ulong TotalFiles;

		public TotalTally()
		{
			TotalBytes = 0;
			TotalFiles = 0;
		}
		public TotalTally(ulong bytes, ulong files)
		{
			TotalBytes = bytes;
			TotalFiles = files;
		}
		public void Add(ulong size, ulong count)
		{
			TotalBytes += size;
			TotalFiles += count;
		}
	}
}
