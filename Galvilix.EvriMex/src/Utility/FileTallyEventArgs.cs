using System;

namespace Galvilix.EvriMex.Utility
{
	/// <summary>
	/// Raised by FileTallyCommand for each file it counts: the rule the file fell under, that
	/// rule's tally so far and the tally of all rules, in bytes.
	/// </summary>
	public class FileTallyEventArgs : EventArgs
	{
		private ProcessingRule mRule;
		private long mTally;
		private long mTotal;

		public FileTallyEventArgs(ProcessingRule rule, long tally, long total)
		{
			mRule = rule;
			mTally = tally;
			mTotal = total;
		}

		public ProcessingRule Rule { get { return mRule; } }
		public long Tally { get { return mTally; } }
		public long Total { get { return mTotal; } }
	}
}
