/*
 * Keeps a per-pair tally of what a sync comparison found and what it did, as public int counters
 * that callers increment directly. Reset zeroes every counter, and the constructor runs it.
 * AnyUpdate and ToStringBuilder test the same nine counters; the newer, missing and
 * missing-directory counters are not part of that test. ToString returns a localized summary from
 * the FormStrings resources: one text when all nine are zero, another otherwise.
 */
using System;
using System.Security.Permissions;
using System.Text;
using System.Windows.Forms;

namespace Galvilix.EvriMex.Utility
{
	/// <summary>
	/// To be used for collecting the stats individual SynchDataPair.
	/// Every SynchDataPair has instance of SyncPairStats drills down
	/// statistics about each specific pair processed
	/// </summary>
	[Serializable]
	[PermissionSet(SecurityAction.LinkDemand, Name = "FullTrust")]
	[PermissionSet(SecurityAction.InheritanceDemand, Name = "FullTrust")]
	public class SyncPairStats
	{
		public int numIdenticals;
		public int numLeftIsNewer;
		public int numRightIsNewer;
		public int numLeftIsMissing;
		public int numRightIsMissing;
		public int numLeftDirIsMissing;
		public int numRightDirIsMissing;
		public int numRenameLeft;
		public int numRenameRight;
		public int numConflicts;
		public int numDeleteLeft;
		public int numDeleteRight;
		public int numCopyRightToLeft;
		public int numCopyLeftToRight;
		public int numDirsCreated;

		public SyncPairStats()
		{
			Reset();
		}

		/// <summary>
		/// Resets all the stats
		/// </summary>
		public void Reset()
		{
			// Zeroes all fifteen counters. A new counter must be added here as well, or it keeps
			// its old value across Reset.
			numIdenticals = 0;
			numLeftIsNewer = 0; 
			numRightIsNewer = 0;
			numLeftIsMissing = 0;
			numRightIsMissing = 0; 
			numLeftDirIsMissing = 0;
			numRightDirIsMissing = 0; 
			numRenameLeft = 0;
			numRenameRight = 0;
			numConflicts = 0;
			numDeleteLeft = 0;
			numDeleteRight = 0; 

			numCopyRightToLeft = 0; 
			numCopyLeftToRight = 0; 
			numDirsCreated = 0;
		}

		public override string ToString()
		{
			return ToStringBuilder().ToString();
		}

		/// <summary>
		/// Determines if any update was performed
		/// </summary>
		public bool AnyUpdate()
		{
			// Example: numLeftIsNewer = 3 with everything else zero returns false, while
			// numIdenticals = 5 alone returns true, because identical files are one of the nine
			// counters tested.
			if(numIdenticals == 0 && numConflicts == 0 && numCopyRightToLeft == 0
				&& numCopyLeftToRight == 0 && numDirsCreated == 0 && numDeleteRight == 0
				&& numDeleteLeft == 0 && numRenameLeft == 0 && numRenameRight == 0)
			{
				return false;
			}
			else
			{
				return true;
			}
		}

		public StringBuilder ToStringBuilder()
		{

            // Looks up text by key in this assembly's FormStrings resources for the current UI
            // culture.
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager("Galvilix.EvriMex.FormStrings", System.Reflection.Assembly.GetExecutingAssembly());

            StringBuilder sb = new StringBuilder();

			if(numIdenticals == 0 && numConflicts == 0 && numCopyRightToLeft == 0
				&& numCopyLeftToRight == 0 && numDirsCreated == 0 && numDeleteRight == 0
				&& numDeleteLeft == 0 && numRenameLeft == 0 && numRenameRight == 0)
			{
				// Only a fixed message is appended; none of the counter values appear in the
				// output.
				sb.AppendFormat(resources.GetString("NoFilesUpdated.Text"));
			}
			else
			{

				sb.AppendFormat(resources.GetString("SyncCompleted.Text"));
			}
			return sb;
		}

	}
}
