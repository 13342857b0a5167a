/*
 * Holds running file and byte counts. FSTally2Info is one tally with an optional per-extension
 * breakdown. FSTally2Collection pairs a Hashtable of tallies with a separate Total, and nothing
 * here recomputes Total from those entries.
 */
using System.Collections;
using System.Resources;
using System.Security;
using System.Security.Permissions;

namespace Galvilix.Utility
{
	/// <summary>
	/// Contains file count and total size of all files in a given directory
	/// </summary>
	public class FSTally2Collection
	{
		public FSTally2Info Total;
		public Hashtable TallyInformation;

		public FSTally2Collection()
		{
			this.TallyInformation = new Hashtable();
			this.Total = new FSTally2Info(0, 0);
		}

		public FSTally2Collection(Hashtable tallyInformation, FSTally2Info total)
		{
			this.TallyInformation = tallyInformation;
			this.Total = total;
		}
	}

	public class FSTally2Info
	{
		public long TotalBytes;
		public long TotalFiles;
		/// <summary>
		/// Extension (".jpg") to the TotalTally of the files of that type.
		/// </summary>
		public Hashtable FileTypeDistribution = new Hashtable();

		public FSTally2Info()
		{
		}

		public FSTally2Info(long bytes, long files)
		{
			this.TotalBytes = bytes;
			this.TotalFiles = files;
		}

		/// <summary>
		/// Parameter order is count then size, the reverse of the constructor's bytes then files.
		/// For example, new FSTally2Info(0, 0) followed by Add(3, 1500) gives TotalFiles 3 and
		/// TotalBytes 1500.
		/// </summary>
		public void Add(long count, long size)
		{
			this.TotalFiles += count;
			this.TotalBytes += size;
		}

	}
}
