using System;
using System.Collections;
using System.IO;

using Galvilix.Utility;
using Galvilix.EvriMex.DataAccess;

namespace Galvilix.EvriMex
{
	/// <summary>
	/// Holds the rules of all plans, kept in BackupRules.xml at PathToRules (the service sets it;
	/// otherwise the application data folder's BackupRules.xml). Rules are read on first use and
	/// read again by LoadRules.
	/// </summary>
	public sealed class ProcessingRulesManager
	{
		public static readonly ProcessingRulesManager Instance = new ProcessingRulesManager();

		private static string sPathToRules;
		private ProcessingRules mRules;
		private object mSyncRoot = new object();

		private ProcessingRulesManager()
		{
		}

		public static string PathToRules
		{
			get
			{
				if (sPathToRules == null)
					sPathToRules = ConfigManager.Instance.AppDataPath("BackupRules.xml");
				return sPathToRules;
			}
			set { sPathToRules = value; }
		}

		public ProcessingRules Rules
		{
			get
			{
				lock (mSyncRoot)
				{
					if (mRules == null)
						LoadRules();
					return mRules;
				}
			}
		}

		/// <summary>
		/// Reads the rules file again; a missing file gives no rules. The per-plan rule cache of
		/// ProcessingRulesHelper is cleared.
		/// </summary>
		public void LoadRules()
		{
			lock (mSyncRoot)
			{
				ProcessingRules rules = new ProcessingRules();
				if (File.Exists(PathToRules))
					rules.ReadXml(PathToRules);
				mRules = rules;
				ProcessingRulesHelper.ClearFilteredRuleCache();
				DBG.INFO("ProcessingRulesManager::LoadRules() - " + rules.ProcessingRule.Count + " rules from " + PathToRules);
			}
		}

		/// <summary>
		/// Turns the application IDs of the rules into their file types (the user's own types
		/// first) and saves the rules when any rule changed.
		/// </summary>
		public void UpdateFilterToAllProviderRules()
		{
			lock (mSyncRoot)
			{
				if (ProcessingRulesHelper.UpdateFilterToProviderRule(Rules, false))
				{
					SafeSave.Save(mRules, PathToRules);
					ProcessingRulesHelper.ClearFilteredRuleCache();
				}
			}
		}

		public ProcessingRules.ProcessingRuleRow GetRule(RuleMatch match)
		{
			return ProcessingRulesHelper.GetRuleByRuleId(Rules, match);
		}

		/// <summary>
		/// The enabled rules, of the plan jobId or of every plan for Guid.Empty, with a path that
		/// holds path ("*" holds every path). RuleMatcher then applies the rules' subfolder
		/// settings, filters and exclusions.
		/// </summary>
		public RuleMatch[] RulesForPath(string path, Guid jobId)
		{
			ArrayList matches = new ArrayList();
			lock (mSyncRoot)
			{
				foreach (ProcessingRules.ProcessingRuleRow rule in Rules.ProcessingRule)
				{
					if (!rule.Enabled)
						continue;
					Guid ruleJobId = new Guid(rule.ProviderID);
					if (jobId != Guid.Empty && ruleJobId != jobId)
						continue;

					foreach (ProcessingRules.PathRow prow in rule.GetPathRows())
					{
						if (!prow.IsPath_textNull() && PathHolds(prow.Path_text, path))
						{
							matches.Add(new RuleMatch(ruleJobId, new Guid(rule.ID)));
							break;
						}
					}
				}
			}
			return (RuleMatch[])matches.ToArray(typeof(RuleMatch));
		}

		/// <summary>
		/// True when path is rulePath or lies under it, letter case ignored; either separator
		/// ends a folder.
		/// </summary>
		private static bool PathHolds(string rulePath, string path)
		{
			if (rulePath == "*")
				return true;
			string root = rulePath.TrimEnd('\\', '/');
			return path.StartsWith(root, StringComparison.OrdinalIgnoreCase) &&
				(path.Length == root.Length || path[root.Length] == '\\' || path[root.Length] == '/');
		}
	}
}
