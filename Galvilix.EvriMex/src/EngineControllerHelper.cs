using System;
using System.Collections;

namespace Galvilix.EvriMex
{
	/// <summary>
	/// Answers which plans, and by which of their rules, a path belongs to (through RuleMatcher).
	/// </summary>
	public class EngineControllerHelper
	{
		public static readonly EngineControllerHelper Instance = new EngineControllerHelper();

		private EngineControllerHelper()
		{
		}

		public class ProviderRulePair
		{
			private Guid mProviderId;
			private Guid mRuleId;

			public ProviderRulePair(Guid providerId, Guid ruleId)
			{
				mProviderId = providerId;
				mRuleId = ruleId;
			}

			public Guid ProviderId { get { return mProviderId; } }
			public Guid RuleId { get { return mRuleId; } }
		}

		public ProviderRulePair[] GetProviderRulePairsForFile(string path)
		{
			RuleMatch[] matches = RuleMatcher.RulesMatching(path);
			ProviderRulePair[] pairs = new ProviderRulePair[matches.Length];
			for (int i = 0; i < matches.Length; i++)
			{
				pairs[i] = new ProviderRulePair(matches[i].JobId, matches[i].RuleId);
			}
			return pairs;
		}

		/// <summary>
		/// Each plan once, however many of its rules the path matches.
		/// </summary>
		public Guid[] GetProviderIDsForFile(string path)
		{
			ArrayList ids = new ArrayList();
			foreach (RuleMatch match in RuleMatcher.RulesMatching(path))
			{
				if (!ids.Contains(match.JobId))
				{
					ids.Add(match.JobId);
				}
			}
			return (Guid[])ids.ToArray(typeof(Guid));
		}
	}
}
