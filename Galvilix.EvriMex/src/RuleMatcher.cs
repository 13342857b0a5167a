/*
 * Finds the processing-rule matches that apply to a file or directory path. RulesMatching
 * normalizes the path and asks ProcessingRulesManager.Instance for candidate matches.
 * FilterMatchResults then checks each rule's path rows against the caller's original path. Exclude
 * rules, and directory paths equal to a provider's exclusion path, put that match's JobId on an
 * exclude list, and every kept match with that JobId is dropped. CreatePathSpecFromPathRow builds
 * the PathSpec used for each comparison from the rule's path, exceptions, file types, tags and
 * rating.
 */
using System;
using System.Collections;
using System.IO;
using Galvilix.Utility;
using Galvilix.EvriMex.DataAccess;

namespace Galvilix.EvriMex
{
	public class RuleMatcher
	{
		/// <summary>
		/// All members are static, so no instances are made.
		/// </summary>
		private RuleMatcher()
		{
			
		}

		public static RuleMatch[] RulesMatching(string path)
		{
			return RuleMatcher.RulesMatching(path, Guid.Empty);
		}

		public static RuleMatch[] RulesMatching(string path, Guid jobId)
		{
			if (path == null)
			{
				throw new ArgumentNullException("path");
			}
			// An empty path yields an empty array without consulting the rules manager.
			if (path.Length == 0)
			{
				return new RuleMatch[0];
			}

			// The lookup uses the normalized path, but filtering below uses the original path with
			// its casing and trailing separator.
			string tweakedPath = TweakPath(path);
			RuleMatch[] matches = ProcessingRulesManager.Instance.RulesForPath(tweakedPath, jobId);
			matches = FilterMatchResults(matches, path);
			return matches;
		}

		private static RuleMatch[] FilterMatchResults(RuleMatch[] matches, string path)
		{
			ArrayList list = new ArrayList();
			//paths that are to be excluded from processing are added here.
			ArrayList excludeProviders = new ArrayList();
			
			foreach (RuleMatch match in matches)
			{
				ProcessingRules.ProcessingRuleRow ruleRow = ProcessingRulesManager.Instance.GetRule(match);

				foreach (ProcessingRules.PathRow pathRow in ruleRow.GetPathRows())
				{
					PathSpec ps = CreatePathSpecFromPathRow(pathRow);

					// A path ending in a backslash never reaches MatchesPath and falls to the
					// directory branch. The first path row that matches decides the rule, and
					// break stops scanning its other rows.
					if (path.EndsWith("\\") == false && ps.MatchesPath(path))
					{
						//add paths that are to be excluded from processing
						if (ruleRow.Action.ToLower() == "exclude")
						{
							excludeProviders.Add(match.JobId);
							break;
						}
						else
						{
							list.Add(match);
							break;
						}
					}
					else if (File.Exists(path) == false && Path.GetExtension(path) == string.Empty)
					{
						//end directory path with slash to compare with matching exclusion path
						//of export agent rule
						if (path.EndsWith("\\") == false)
							path += "\\";

						//Get the rule related to the current provider only
						ProcessingRules rule = ProcessingRulesHelper.FilterByProviderID(ProcessingRulesManager.Instance.Rules, match.JobId.ToString(), false);
						// This runs for a path that is not an existing file and has no extension.
						// The appended backslash lets C:\Data equal an exclusion path C:\Data\
						// ignoring case. path keeps the backslash for the later matches in the
						// loop.
						PathSpec[] pathSpecs = ProcessingRulesHelper.ExclusionPathsForRules(rule);
						foreach (PathSpec pathSpec in pathSpecs)
						{
							// UNC paths need to be case-insensitive when comparing.
							if (path.ToLower() == pathSpec.Path.ToLower())
							{
								excludeProviders.Add(match.JobId);
							}
						}

						// A non-exclude rule is kept here even if its provider was just excluded;
						// the removal pass below drops it.
						if (ruleRow.Action.ToLower() != "exclude")
							list.Add(match);
						break;
					}
				}
			}

			// After RemoveAt, count is decremented so the item shifted into that index is checked
			// too. For example, with list [A, B] and A's JobId excluded, B moves to index 0 and is
			// still tested.
			if (excludeProviders.Count > 0)
			{
				//remove all matching rules that are to be excluded
				for (int count = 0; count < list.Count; count++)
				{
					foreach (Guid providerId in excludeProviders)
					{
						if (((RuleMatch)list[count]).JobId == providerId)
						{
							list.RemoveAt(count);
							count--;
							break;
						}
					}
				}
			}

			return (RuleMatch[])list.ToArray(typeof(RuleMatch));
		}

		private static PathSpec CreatePathSpecFromPathRow(ProcessingRules.PathRow prow)
		{
			// When the subfolders column is null, it defaults to true.
			PathSpec ps = new PathSpec(prow.Path_text,
				prow.IssubfoldersNull() ? true : prow.subfolders, String.Empty);
			// Exceptions and filters come from the parent rule, so every path row of one rule gets
			// the same ones.
			foreach (ProcessingRules.ExceptionRow erow in prow.ProcessingRuleRow.GetExceptionRows())
			{
				ps.AddException(erow.Exception_Column);
			}
			foreach (ProcessingRules.FiltersRow frow in prow.ProcessingRuleRow.GetFiltersRows())
			{
				foreach (ProcessingRules.FileTypesRow ftrow in frow.GetFileTypesRows())
				{
					foreach (ProcessingRules.TypeRow trow in ftrow.GetTypeRows())
					{
						ps.AddFilter(trow.Type_text);
					}
				}
				foreach (ProcessingRules.TagsRow t in frow.GetTagsRows())
				{
					foreach (ProcessingRules.TagRow tr in t.GetTagRows())
					{
						ps.AddTag(tr.Tag_text);
					}
				}
				foreach (ProcessingRules.RatingsRow r in frow.GetRatingsRows())
				{
					ProcessingRules.RatingRow[] rvals = r.GetRatingRows();
					if (rvals.Length > 0)
					{
						// Only the first rating of each ratings row is passed, and SetRating is
						// called once per non-empty ratings row, in order.
						ps.SetRating(rvals[0].Rating_Value);
					}
				}
			}
			return ps;
		}

		private static string TweakPath(string path)
		{
			// TrimEnd strips every trailing separator, so C:\Data\\ becomes c:\data.
			return path.TrimEnd(Path.DirectorySeparatorChar).ToLower();
		}
	}
}
