using System;

namespace Galvilix.EvriMex
{
	/// <summary>
	/// A rule that applies to a path: the plan (job) the rule belongs to and the rule's ID.
	/// </summary>
	[Serializable]
	public class RuleMatch
	{
		private Guid mJobId;
		private Guid mRuleId;

		public RuleMatch(Guid jobId, Guid ruleId)
		{
			mJobId = jobId;
			mRuleId = ruleId;
		}

		public Guid JobId
		{
			get { return mJobId; }
		}

		public Guid RuleId
		{
			get { return mRuleId; }
		}
	}
}
