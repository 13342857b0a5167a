/*
 * Static helpers read and edit a typed ProcessingRules DataSet. In it, each rule row carries
 * Enabled, an Action ("Include" or "Exclude"), a ProviderID, path rows, filter child rows (file
 * types, tags, ratings) and exception rows. Rule paths are resolved into PathSpec lists for file
 * watching and tree building, file paths are matched against the enabled rules, and rule rows are
 * added, rewritten, copied, merged and deleted. File-type filters come from the known-application
 * table when a rule has a non-empty application ID, and from the rule's own filter rows otherwise.
 * FilterByProviderID keeps per-provider copies in a static cache, and ClearFilteredRuleCache must
 * be called after the rules change.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.Configuration;
using System.Collections;
using System.Collections.Specialized;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using System.Security.Permissions;
using System.IO;
using System.Diagnostics;
using System.Windows.Forms;

using Galvilix.Utility;
using Galvilix.EvriMex.Utility;
using Galvilix.EvriMex.DataAccess;
namespace Galvilix.EvriMex
{


    /// <summary>
    /// Under code access security, callers that link to this class and classes that derive from it
    /// must both have full trust.
    /// </summary>
    [PermissionSet(SecurityAction.LinkDemand, Name = "FullTrust"),
    PermissionSet(SecurityAction.InheritanceDemand, Name = "FullTrust")]
        public class ProcessingRulesHelper
    {

        /// <summary>
        /// Resource manager over the FormStrings resources of the executing assembly;
        /// AddDrivesToRule builds its own instance rather than reading this one.
        /// </summary>
        private System.Resources.ResourceManager resourcesFormStrings = new System.Resources.ResourceManager("Galvilix.EvriMex.FormStrings", System.Reflection.Assembly.GetExecutingAssembly());

		/// <summary>
		/// Public and static but not const, so other code reads the value at run time and can also
		/// change it.
		/// </summary>
		public static int CurrentRulesVersion = 2;

		/// <summary>
		/// Provider rules per provider ID
		/// </summary>
		private static Hashtable mFilteredProviderRules = new Hashtable();	

        /// <summary>
        /// Builds the distinct set of resolved paths from enabled rules: every action, or only
        /// Include when includeRulesOnly is set. Paths are keyed ignoring case. When two rules
        /// yield the same path, a stored entry with SubFolders set is kept; otherwise the later
        /// entry replaces it. Example: rule A gives "C:\Docs" without subfolders, B gives "c:\docs"
        /// with them, then C gives "C:\Docs" without: B replaces A and C is skipped. The result
        /// order follows Hashtable enumeration, not rule order.
        /// </summary>
        public static Galvilix.Utility.PathSpec[] PathsForRules(ProcessingRules rules, bool includeRulesOnly)
        {
            Hashtable pathTable = CollectionsUtil.CreateCaseInsensitiveHashtable();

            foreach (ProcessingRules.ProcessingRuleRow rule in rules.ProcessingRule)
            {
                if (rule.Enabled) 
                { 
                    if (!includeRulesOnly || rule.Action == "Include")
                    {
                        // GetPathsForRule expands "*" and "[Any]" into fixed drives and resolves
                        // special paths, so the keys are real locations rather than rule text.
                        Galvilix.Utility.PathSpec[] pathsForRule = ProcessingRulesHelper.GetPathsForRule(rule);
                        foreach (Galvilix.Utility.PathSpec path in pathsForRule)
                        {
                            if (pathTable.ContainsKey(path.Path))
                            {
                                Galvilix.Utility.PathSpec candidate = (Galvilix.Utility.PathSpec)pathTable[path.Path];
                                if (candidate.SubFolders)
                                    continue;
                            }

                            pathTable[path.Path] = path;
                        }
                    }
                }
            }

            ArrayList pathList = new ArrayList();
            foreach (Galvilix.Utility.PathSpec path in pathTable.Values)
            {
                pathList.Add(path);
            }

            return (Galvilix.Utility.PathSpec[])pathList.ToArray(typeof(Galvilix.Utility.PathSpec));
        }

        /// <summary>
        /// Collects the paths of enabled Exclude rules that exclude every file under them,
        /// deduplicated with the same SubFolders preference as PathsForRules. A rule that excludes
        /// only some file types leaves its folders with files that still pass, so its paths are not
        /// returned.
        /// </summary>
        public static Galvilix.Utility.PathSpec[] ExclusionPathsForRules(ProcessingRules rules)
        {
            Hashtable pathTable = CollectionsUtil.CreateCaseInsensitiveHashtable();

            foreach (ProcessingRules.ProcessingRuleRow rule in rules.ProcessingRule)
            {
                if (rule.Enabled && rule.Action == "Exclude")
                {
                    string[] filters = ProcessingRulesHelper.GetFilters(rule);
                    // Example: filters {} or {"*.*"} or {"*"} pass; {"*.jpg"} is skipped, and so
                    // is {"*", "*.tmp"}, because any list of two or more counts as partial.
                    if(filters.Length > 1 || (filters.Length == 1 && (filters[0] != "*" && filters[0] != "*.*")))
                        continue;

                    Galvilix.Utility.PathSpec[] pathsForRule = ProcessingRulesHelper.GetPathsForRule(rule);
                    foreach (Galvilix.Utility.PathSpec path in pathsForRule)
                    {
                        if (pathTable.ContainsKey(path.Path))
                        {
                            Galvilix.Utility.PathSpec candidate = (Galvilix.Utility.PathSpec)pathTable[path.Path];
                            if (candidate.SubFolders)
                                continue;
                        }

                        pathTable[path.Path] = path;
                    }
                }
            }

            ArrayList pathList = new ArrayList();
            foreach (Galvilix.Utility.PathSpec path in pathTable.Values)
            {
                pathList.Add(path);
            }

            return (Galvilix.Utility.PathSpec[])pathList.ToArray(typeof(Galvilix.Utility.PathSpec));
        }

        /// <summary>
        /// Runs two passes. First, each three-character candidate (a drive root such as "C:\") is
        /// dropped unless some disabled Exclude rule with empty or wildcard-only filters lists that
        /// same path, compared ignoring case. Second, among the survivors, any path that begins
        /// with another survivor's text is dropped as redundant. An exception in the first pass is
        /// logged, and the second pass still runs on the candidates not yet marked.
        /// </summary>
        public static Galvilix.Utility.PathSpec[] RemovePathsExcludedByAllRules(Galvilix.Utility.PathSpec[] candidatePaths, ProcessingRules rules)
        {
            Hashtable ignorePaths = CollectionsUtil.CreateCaseInsensitiveHashtable();
            try
            {
                foreach (Galvilix.Utility.PathSpec iPath in candidatePaths)
                {
                    // Only drive roots such as "C:\" take part in the first pass; longer paths go
                    // straight to the redundancy check.
                    if (iPath.Path.Length == 3)
                    {
                        bool driveExcludedInAllRules = false;
                        foreach (ProcessingRules.ProcessingRuleRow rule in rules.ProcessingRule)
                        {
                            // Enabled rules play no part in this test; only disabled exclusions
                            // that cover whole drives are looked at.
                            if (rule.Enabled == false && rule.Action == "Exclude")
                            {
                                //enhancement for #409 - when any drive in the rule's path has been disabled, leave this path on the list to be watched even though it does not get any data from here.
                                string[] filters = ProcessingRulesHelper.GetFilters(rule);
                                if (filters.Length > 1 || (filters.Length == 1 && (filters[0] != "*" && filters[0] != "*.*")))
                                    continue;
                                Galvilix.Utility.PathSpec[] pathsForRule = ProcessingRulesHelper.GetPathsForRule(rule);
                                foreach (Galvilix.Utility.PathSpec iPathInRule in pathsForRule)
                                {
                                    if (String.Compare(iPathInRule.Path, iPath.Path, true) == 0)
                                    {
                                        driveExcludedInAllRules = true;
                                    }
                                }
                            }
                        }

                        // The flag stays false when no qualifying disabled rule names this root,
                        // and that is the case that marks the root for removal.
                        if (driveExcludedInAllRules == false)
                        {
                            ignorePaths[iPath.Path] = iPath;
                            DBG.INFO("Drive " + iPath.Path + " is disabled in all rules. Removing from file watcher candidate list.");
                        }
                    }
                }
            }
            catch (Exception e)
            {
                DBG.ERROR(e.ToString());
            }
            ArrayList allPathList = new ArrayList();
            foreach (Galvilix.Utility.PathSpec iAllPaths in candidatePaths)
            {
                if (ignorePaths.Contains(iAllPaths.Path) == false)
                {
                    allPathList.Add(iAllPaths);
                }
            }
            // The first pass's entries are already filtered out of allPathList, so the table is
            // emptied and reused to collect the redundant paths.
            ignorePaths.Clear();
            foreach (Galvilix.Utility.PathSpec thisPath in allPathList)
            {
                foreach (Galvilix.Utility.PathSpec path in allPathList)
                {
                    // StartsWith is a case-sensitive text comparison. With "C:\" and "C:\Users\"
                    // both present, "C:\Users\" is marked and "C:\" stays.
                    if (thisPath != path && path.Path.StartsWith(thisPath.Path) && !ignorePaths.Contains(path))
                    {
                        DBG.INFO("Path " + path.Path + " is redundant. Removing from file watcher candidate list.");
                        ignorePaths[path.Path] = path;
                    }
                }
            }
            // Removal waits until both loops finish, because changing an ArrayList while it is
            // being enumerated throws InvalidOperationException.
            foreach (Galvilix.Utility.PathSpec path in ignorePaths.Values)
            {
                allPathList.Remove(path);
            }
            return (Galvilix.Utility.PathSpec[])allPathList.ToArray(typeof(Galvilix.Utility.PathSpec));
        }

        /// <summary>
        /// For an Include rule, adds one tree entry for each path row and filter, combining the
        /// path with the pattern: "D:\Photos" with "*.jpg" gives "D:\Photos\*.jpg". Rules with any
        /// other action leave the tree unchanged. A null subfolders value counts as false.
        /// </summary>
        public static void PopulatePathTree(Galvilix.Utility.PathTree tree, ProcessingRules.ProcessingRuleRow rule)
        {
            // A null rule fails the assertion, and execution then throws NullReferenceException at
            // rule.Action.
            Trace.Assert(rule != null);

            if(rule.Action != "Include")
               return;

            string[] filters = ProcessingRulesHelper.GetFilters(rule);
            // No filters means every file, so the single pattern "*.*" is used.
            if(filters == null || filters.Length == 0)
                filters = new string[] { "*.*" };

            foreach (ProcessingRules.PathRow prow in rule.GetPathRows())
            {

                bool subfolders = !prow.IssubfoldersNull() && prow.subfolders;
                string path = string.Empty;
                // A null path is logged and left empty. Path.Combine with an empty first part
                // returns the second part, so the entry becomes the bare pattern, such as "*.*".
                if (prow.IsPath_textNull())
                {
                    DBG.ERROR("Encountered a null path in rule: " + rule.ID);
                }
                else
                {
                    path = prow.Path_text;
                }

                // A "*" path marks the tree as covering everything and adds every fixed drive with
                // each filter, for example "C:\*.*" and "D:\*.*". The return ends the whole
                // method, so path rows after this one in the same rule are not added.
                if(path == "*")
                {
                    tree.AllPaths = true;
                    IEnumerable drives = (IEnumerable)Galvilix.Utility.MDriveInfo.GetAllDrives();
                    foreach( MDriveInfo drv in drives )
                    {
                        if( drv.DriveType == MDriveInfo.DeviceType.Fixed )
                        {
                            foreach( string filter in filters )
                            {
                                tree.Add(Path.Combine(drv.Name, filter), subfolders);
                            }
                        }
                    }

                    return;
                }

                foreach(string filter in filters)
                {
                    tree.Add(Path.Combine(path, filter), subfolders);
                }


            }

        }


        /// <summary>
        /// Same as the three-argument overload with isFile set to false.
        /// </summary>
        public static ProcessingRules.ProcessingRuleRow[] MatchRules(ProcessingRules rules, string path)
        {
            return MatchRules(rules, path, false);
        }

        /// <summary>
        /// Walks enabled rules in table order and keeps those whose paths match. Include matches
        /// are collected unless the path is blacklisted. The first matching non-Include rule ends
        /// the search and is returned alone, which drops any Include rules collected before it.
        /// Example: with Include A, Exclude B and Include C all matching, the result is {B}. An
        /// empty array means nothing matched, or every Include match was blacklisted.
        /// </summary>
        public static ProcessingRules.ProcessingRuleRow[] MatchRules(ProcessingRules rules, string path, bool isFile)
        {
            ArrayList matchedRules = new ArrayList();

            foreach (ProcessingRules.ProcessingRuleRow rule in rules.ProcessingRule)
            {
                if (rule.Enabled && RuleMatchesPath(rule, path, isFile))
                {
                    if (rule.Action == "Include")
                    {
                        // The blacklist only filters Include matches; a matching exclusion is
                        // still returned for a blacklisted path.
                        if (Blacklist.Instance.IsBlacklisted(path) == false)
                        {
                            matchedRules.Add(rule);
                        }
                    }
                    else
                        return new ProcessingRules.ProcessingRuleRow[] { rule };
                }
            }
            
            return (ProcessingRules.ProcessingRuleRow[])matchedRules.ToArray(typeof(ProcessingRules.ProcessingRuleRow));
        }

        //
        // Given a rules collection, return the ids of all jobs for which there is a rule.
        //
        public static ArrayList GetJobIDs(ProcessingRules rules)
        {
            ArrayList jobIDs = new ArrayList();
            foreach (ProcessingRules.ProcessingRuleRow rule in rules.ProcessingRule)
            {
                // IDs are upper-cased before the duplicate check, so "abc" and "ABC" give one
                // entry. That upper-cased text is the cache key that MatchWithAllRules later hands
                // to FilterByProviderID.
                string id = rule.ProviderID.ToUpper();
                if (!jobIDs.Contains(id))
                    jobIDs.Add(id);
            }

            return jobIDs;
        }

        //
        // Given a ruleset that would include _some_ rules that do not have
        // IDs or are not enabled, then return the set of all rules that result
        // from filtering by job ID then eliminating disabled rules.
        //
        public static ProcessingRules.ProcessingRuleRow[] MatchWithAllRules(ProcessingRules rules, string sFile, bool isFile)
        {
           
            // Collects the matched rules of every job found in rules.
            ArrayList joblessRules = new ArrayList();

            ArrayList jobIDs = GetJobIDs(rules);
            foreach (string jobID in jobIDs)
            {
                // Each job's rule set comes from the static cache without copying, so the returned
                // rows belong to cached DataSets rather than to rules. A cache entry built from an
                // earlier rule set is reused until ClearFilteredRuleCache runs.
                ProcessingRules rs = FilterByProviderID(rules, jobID, false);

                if (rs != null)
                {
                    ProcessingRules.ProcessingRuleRow[] matchedRules = MatchRules(rs, sFile, isFile);
                    // MatchRules returns either Include rows only or one lone non-Include row.
                    // When that lone row is an Exclude, the break below fires before it is added,
                    // and the job contributes nothing.
                    if (matchedRules.Length > 0)
                    { // don't get Include rules if Exclude rule exists
                        foreach (ProcessingRules.ProcessingRuleRow rule in matchedRules)
                        {
                            if (rule.Action == "Exclude")
                            {
                                DBG.VERBOSE(string.Format("RuleId: {0}\n\tExclude: File \"{1}\" on \"{2}\" rule",rule.ProviderID, sFile, rule.Description));
                                break;
                            }
                            joblessRules.Add(rule);
                        }                        
                    }
                }
            }

            // only the enabled rules for each job
            return (ProcessingRules.ProcessingRuleRow[])joblessRules.ToArray(typeof(ProcessingRules.ProcessingRuleRow));
        }

        /// <summary>
        /// Reassigns ProviderID in place on the matching rows, comparing IDs ignoring case. An
        /// empty originalProviderID matches every rule, so the whole set moves to newProviderID.
        /// Copies already held in the FilterByProviderID cache are not touched.
        /// </summary>
        public static void ReplaceProviderID(ProcessingRules rules, string originalProviderID, string newProviderID)
        {
            foreach (ProcessingRules.ProcessingRuleRow row in rules.ProcessingRule)
            {
                if (originalProviderID.Length == 0 || String.Compare(originalProviderID, row.ProviderID, true) == 0)
                {
                    row.ProviderID = newProviderID;
                }
            }
        }

        /// <summary>
        /// Rewrites each non-null path text in place with its resolved special-path value, writing
        /// back only non-empty results. Path rows with null text are logged as errors and left
        /// unchanged.
        /// </summary>
        public static void ReplaceVirtualDirsWithRealOnes(ProcessingRules rules)
        {
            foreach(ProcessingRules.ProcessingRuleRow row in rules.ProcessingRule)
            {
                foreach(ProcessingRules.PathRow prow in row.GetPathRows())
                {
                    if (! prow.IsPath_textNull())
                    {
                        try
                        { 
                            // A path that is not a special path throws ArgumentException and keeps
                            // its literal text. So does a special folder this system lacks (System and
                            // Program Files under Mono): its name holds no real path, where an empty
                            // path would hold every one and reads back as none.
                            string real = SpecialPaths.GetSpecialPath(prow.Path_text);
                            if (!String.IsNullOrEmpty(real))
                                prow.Path_text = real;
                        }
                        catch(ArgumentException e)
                        {
                            DBG.WARNING(e.ToString());
                        }
                        // Skips the error log below, which is meant only for rows whose path text
                        // is null.
                        continue;
                    }

                    DBG.ERROR("Encountered null path row for rule: " + row.ID);
                }
            }

        }



        /// <summary>
        /// Selects rules whose ProviderID equals the instance GUID in upper-case form, which is the
        /// form AddRuleWithFilters and AddRuleWithApplicationID write. Only enabled Include rules
        /// are kept. Each of their path rows becomes a PathSpec that carries the literal path with
        /// a trailing backslash, the rule's filters and its exceptions.
        /// </summary>
        public static Galvilix.Utility.PathSpec[] GetPathsForInstance(ProcessingRules rules, Guid instanceID)
        {
            string instanceStr = instanceID.ToString().ToUpper();
            ArrayList paths = new ArrayList();

            DataRow[] pathRows = rules.ProcessingRule.Select("ProviderID = '" + instanceStr + "'");

            foreach (DataRow row in pathRows)
            {
                ProcessingRules.ProcessingRuleRow prow = (ProcessingRules.ProcessingRuleRow)row;
                if(!prow.Enabled || prow.Action != "Include")
                    continue;

                foreach(ProcessingRules.PathRow iprow in prow.GetPathRows())
                {
                    paths.Add(ProcessingRulesHelper.PathSpecFromPathRow(iprow, prow));
                }


            }

            return (Galvilix.Utility.PathSpec[])paths.ToArray(typeof(Galvilix.Utility.PathSpec));

        }

        /// <summary>
        /// Keeps the literal text of every path row, with no drive expansion or special-path
        /// resolution. PathSpecFromPathRow adds a trailing backslash and attaches the rule's
        /// filters and exceptions. A null path row yields an empty PathSpec instead of being
        /// skipped. Disabled and Exclude rules are not filtered out here.
        /// </summary>
        public static Galvilix.Utility.PathSpec[] GetActualPathsForRule(ProcessingRules.ProcessingRuleRow row)
        {
            ArrayList paths = new ArrayList();

            ProcessingRules.PathRow[] prows = row.GetPathRows();
            foreach (ProcessingRules.PathRow prow in prows)
            {
                paths.Add(ProcessingRulesHelper.PathSpecFromPathRow(prow, row));
            }

            return (Galvilix.Utility.PathSpec[])paths.ToArray(typeof(Galvilix.Utility.PathSpec));
        }

        /// <summary>
        /// Resolves a rule's rows to real locations: "*" or "[Any]" expands to every fixed drive
        /// except A:\, and any other text goes through SpecialPaths.GetSpecialPath. The resulting
        /// PathSpecs hold only the path and subfolder flag, with no filters or exceptions. A row
        /// whose resolution throws ArgumentException or returns null is left out, so the result can
        /// be shorter than the row list.
        /// </summary>
        public static Galvilix.Utility.PathSpec[] GetPathsForRule(ProcessingRules.ProcessingRuleRow row)
        {
            ArrayList paths = new ArrayList();

            ProcessingRules.PathRow[] prows = row.GetPathRows();
            foreach (ProcessingRules.PathRow prow in prows)
            {
                // A special folder this system lacks ([System], [ProgramFiles] here) was left with no path.
                if (prow.IsPath_textNull())
                    continue;
                string literalPath = prow.Path_text;

                if (literalPath == "*" || literalPath == "[Any]")
                {
                    IEnumerable drives = (IEnumerable)Galvilix.Utility.MDriveInfo.GetAllDrives();
                    foreach (MDriveInfo drv in drives)
                    {
                        // Drive A:\ is skipped by name, compared ignoring case, even when it is
                        // reported as fixed.
                        if (String.Compare(drv.Name, "A:\\", true) != 0 && drv.DriveType == MDriveInfo.DeviceType.Fixed)
                        {
                            paths.Add(new Galvilix.Utility.PathSpec(drv.Name, prow.subfolders));
                        }
                    }
                }
                else
                {
                    try
                    {
                        string actualPath = Galvilix.Utility.SpecialPaths.GetSpecialPath(literalPath);
                        if (actualPath != null)
                            paths.Add(new Galvilix.Utility.PathSpec(actualPath, prow.subfolders));
                    }
                    catch(ArgumentException e)
                    {
                        DBG.ERROR("Special Path is null - " + e.ToString());
                    }

                }
            }

            return (Galvilix.Utility.PathSpec[])paths.ToArray(typeof(Galvilix.Utility.PathSpec));
        }

		/// <summary>
		/// Returns the raw text of the first path row with no resolution. A rule with no path rows
		/// makes the index throw IndexOutOfRangeException.
		/// </summary>
		public static string GetLiteralPathForRow(ProcessingRules.ProcessingRuleRow row)
		{
			ProcessingRules.PathRow[] prows = row.GetPathRows();
			// well, we have to return something, so... just return the first one
			return prows[0].Path_text;
		}


        /// <summary>
        /// Looks up sRule in the default rule set, matching IDs ignoring case, and returns the file
        /// types of that rule's application. GetDefaultRule(null) formats the null name as empty
        /// text, so it first tries "config\.DefaultRules.xml" and falls back to
        /// "config\DefaultRules.xml" when that file is absent. An unknown rule or an empty-GUID
        /// application gives an empty array. The rule's own filter rows are never consulted here.
        /// </summary>
        public static string[] GetDefaultFilters(string sRule)
        {
            string[] extensions = new string[0];
            string applicationID = null;
            
            ProcessingRules rules = ProcessingRulesHelper.GetDefaultRule(null);
            foreach (ProcessingRules.ProcessingRuleRow row in rules.ProcessingRule)            
            {
                if (String.Compare(sRule, row.ID, true) == 0)
                {
                    applicationID = row.ApplicationID;
                    break;
                }
            }
            
            if(applicationID != null  && applicationID != Guid.Empty.ToString())
                extensions = KnownApplicationsHelper.Instance.GetFileTypes(new Guid(applicationID));

            return extensions;
        }

		/// <summary>
		/// Reports whether the filters restrict file types. Examples: {} gives false, {"*"} or
		/// {"*.*"} gives false, {"*.jpg"} gives true, and {"*", "*.*"} gives true because any list
		/// of two or more counts.
		/// </summary>
		public static bool HasFilters(ProcessingRules.ProcessingRuleRow rule)
		{
            bool hasFilters = false;
			string[] filters = GetFilters(rule);
			if(filters.Length == 0)
				hasFilters = false;
			else if(filters.Length == 1)
			{
                if (filters[0] == "*.*" || filters[0] == "*")
                    hasFilters = false;
                else
                    hasFilters = true;
			}
            else
                hasFilters = true;

            return hasFilters;
			
		}

        /// <summary>
        /// A non-empty application ID takes priority: file types come from KnownApplicationsHelper
        /// and the rule's own rows are ignored. Otherwise types are read down the chain
        /// ProcessingRule, Filters, FileTypes, Type. Each FileTypes row rebuilds the array, so with
        /// several of them only the last one visited is returned. No rows gives an empty array,
        /// which PopulatePathTree treats as "*.*" and HasFilters treats as no filter.
        /// </summary>
        public static string[] GetFilters(ProcessingRules.ProcessingRuleRow rule)
        {
            string[] extensions = new string[0];
            string applicationID = null;

            // Checking IsNull by column name avoids the typed getter, which throws
            // StrongTypingException when the value is DBNull.
            if(!rule.IsNull("ApplicationID"))
                applicationID = rule.ApplicationID;

            if(applicationID != null && applicationID != Guid.Empty.ToString())
            {
                extensions = KnownApplicationsHelper.Instance.GetFileTypes(new Guid(applicationID));
            }
            else
            {
                DataRow[] FilterRows = rule.GetChildRows("ProcessingRule_Filters");

                foreach (DataRow parent in FilterRows)
                {
                    DataRow[] FileTypeRows = parent.GetChildRows("Filters_FileTypes");

                    foreach (DataRow child in FileTypeRows)
                    {
                        ProcessingRules.FileTypesRow ftr = (ProcessingRules.FileTypesRow)child;

                        ProcessingRules.TypeRow[] types = ftr.GetTypeRows();

                        extensions = new string[types.Length];

                        int i = 0;
                        foreach (ProcessingRules.TypeRow tr in types)
                        {
                            extensions[i++] = tr.Type_text;
                        }
                    }
                }
            }

            return extensions;
        }
        /// <summary>
        /// Only enabled Include rules can report tags. The result is true when any Tags row under
        /// any Filters row has at least one Tag row. The break leaves only the innermost loop, but
        /// hasTag is never reset, so the result is the same.
        /// </summary>
        public static bool HasTags(ProcessingRules.ProcessingRuleRow rule)
        {
            bool hasTag = false;
            if (rule.Enabled && rule.Action == "Include")
            {
                foreach (ProcessingRules.FiltersRow frows in rule.GetFiltersRows())
                {
                    foreach (ProcessingRules.TagsRow trows in frows.GetTagsRows())
                    {
                        ProcessingRules.TagRow[] rows = trows.GetTagRows();
                        for (int i = 0; i < rows.Length; i++)
                        {
                            hasTag = true;
                            break;
                        }
                    }
                }
            }
            return hasTag;
        }
        /// <summary>
        /// Returns every Tag text of an enabled Include rule in row order, keeping duplicates.
        /// Disabled and Exclude rules give an empty array.
        /// </summary>
        public static string[] GetTags(ProcessingRules.ProcessingRuleRow rule)
        {
            ArrayList tags = new ArrayList();
            if (rule.Enabled && rule.Action == "Include")
            {
                foreach (ProcessingRules.FiltersRow frows in rule.GetFiltersRows())
                {
                    foreach (ProcessingRules.TagsRow trows in frows.GetTagsRows())
                    {
                        foreach (ProcessingRules.TagRow tRow in trows.GetTagRows())
                        {
                            tags.Add(tRow.Tag_text);
                        }
                    }
                }
            }
            return (string[])tags.ToArray(typeof(string));
        }
        /// <summary>
        /// True when an enabled Include rule has a Ratings row with at least one Rating row; the
        /// break stops only the inner loop.
        /// </summary>
        public static bool HasRating(ProcessingRules.ProcessingRuleRow rule)
        {
            bool hasRating = false;
            if (rule.Enabled && rule.Action == "Include")
            {
                foreach (ProcessingRules.FiltersRow frows in rule.GetFiltersRows())
                {
                    foreach (ProcessingRules.RatingsRow rrows in frows.GetRatingsRows())
                    {
                        ProcessingRules.RatingRow[] rows = rrows.GetRatingRows();
                        if (rows.Length > 0)
                        {
                            hasRating = true;
                            break;
                        }
                    }
                }
            }
            return hasRating;
        }
        /// <summary>
        /// Returns the first Rating value of the last Ratings row that has one: Ratings rows
        /// holding [3] and [5] give 5. No rating gives 0, so a stored 0 cannot be told from a
        /// missing rating; HasRating separates the two cases.
        /// </summary>
        public static int GetRating(ProcessingRules.ProcessingRuleRow rule)
        {
            int returnedRating = 0;
            if (rule.Enabled && rule.Action == "Include")
            {
                foreach (ProcessingRules.FiltersRow frows in rule.GetFiltersRows())
                {
                    foreach (ProcessingRules.RatingsRow rrows in frows.GetRatingsRows())
                    {
                        ProcessingRules.RatingRow[] rows = rrows.GetRatingRows();
                        if (rows.Length > 0)
                        {
                            returnedRating = rows[0].Rating_Value;
                        }
                    }
                }
            }
            return returnedRating;
        }

        /// <summary>
        /// Deletes the Type, FileTypes and Filters rows, children before parents, but only for
        /// rules without a non-empty application ID. Rows added since the last AcceptChanges
        /// disappear at once; older rows stay in the Deleted state until changes are accepted.
        /// </summary>
        public static void RemoveFilters(ProcessingRules.ProcessingRuleRow rule)
        {
            string applicationID = null;

            if(!rule.IsNull("ApplicationID"))
                applicationID = rule.ApplicationID;

            //we can only remove filters if applicationID is null/NA
            if(applicationID != null && applicationID != Guid.Empty.ToString())
                return;

            DataRow[] FilterRows = rule.GetChildRows("ProcessingRule_Filters");

            foreach (DataRow parent in FilterRows)
            {
                DataRow[] FileTypeRows = parent.GetChildRows("Filters_FileTypes");

                foreach (DataRow child in FileTypeRows)
                {
                    ProcessingRules.FileTypesRow ftr = (ProcessingRules.FileTypesRow)child;

                    ProcessingRules.TypeRow[] types = ftr.GetTypeRows();

                    foreach (ProcessingRules.TypeRow tr in types)
                    {
                        tr.Delete();
                    }

                    ftr.Delete();
                }
                parent.Delete();
            }
        }

        /// <summary>
        /// Returns a copy that holds only the rows whose ID matches one of ruleIds, ignoring case;
        /// the input is untouched. Here keep is true for rows to remove. Rows are collected first
        /// and removed afterwards so the table is not changed while it is being enumerated. An
        /// empty ruleIds gives an empty copy.
        /// </summary>
        public static ProcessingRules FilterByRuleIds(ProcessingRules rules, string[] ruleIds)
        {
            ProcessingRules returnedRules = CopyHack(rules);

            ArrayList rowsToBeDeleted = new ArrayList();

            foreach (ProcessingRules.ProcessingRuleRow row in returnedRules.ProcessingRule)
            {
                bool keep = true;
                foreach(string iid in ruleIds)
                {
                    if(String.Compare(iid, row.ID, true) == 0)
                    {
                        keep = false;
                        break;
                    }
                }

                if (keep)
                    rowsToBeDeleted.Add(row);
            }

            foreach (ProcessingRules.ProcessingRuleRow row in rowsToBeDeleted)
            {
                returnedRules.ProcessingRule.RemoveProcessingRuleRow(row);
            }

            return returnedRules;
        }

        /// <summary>
        /// Builds, once per providerID, a copy of rules holding only that provider's rows and
        /// stores it in mFilteredProviderRules. Later calls with the same ID return the stored set
        /// whatever rules object is passed, until ClearFilteredRuleCache runs. Keys are
        /// case-sensitive even though rows are matched ignoring case, so "abc" and "ABC" build two
        /// entries. With makeCopy false the caller gets the cached object itself, and edits to it
        /// persist for every later caller.
        /// </summary>
        public static ProcessingRules FilterByProviderID(ProcessingRules rules, string providerID, bool makeCopy)
        {

            if (mFilteredProviderRules.Contains(providerID) == false)
            {

                ProcessingRules returnedRules = CopyHack(rules);

                ArrayList rowsToBeDeleted = new ArrayList();

                foreach (ProcessingRules.ProcessingRuleRow row in returnedRules.ProcessingRule)
                {
                    if (String.Compare(providerID, row.ProviderID, true) != 0)
                    {
                        rowsToBeDeleted.Add(row);
                    }
                }

                foreach (ProcessingRules.ProcessingRuleRow row in rowsToBeDeleted)
                {
                    returnedRules.ProcessingRule.RemoveProcessingRuleRow(row);
                }

                mFilteredProviderRules[providerID] = returnedRules;
            }

            ProcessingRules retVal = ((ProcessingRules)mFilteredProviderRules[providerID]);

            if (makeCopy)
                return ProcessingRulesHelper.CopyHack(retVal);
            else
                return retVal;

        }

        /// <summary>
        /// Builds a Rules element with the two resize attributes and one Folder element for each
        /// enabled Include rule that resolves to at least one path; only the first resolved path is
        /// written. The element's outer XML is returned, or an empty string when no Folder was
        /// added. Example Folder attributes: desc "Photos", path "D:\Photos", subfolders "True",
        /// types "*.jpg,*.png".
        /// </summary>
        public static string GenerateRulesToPublish(ProcessingRules rules, string photoResize, string videoResize)
        {
            string RuleForPublish = string.Empty;
            string trimmedString = string.Empty;
            XmlDocument myXmlDocument = new XmlDocument();
            XmlElement Root = myXmlDocument.CreateElement("Rules");
            Root.SetAttribute("photoresize", photoResize);
            Root.SetAttribute("videoresize", videoResize);

                foreach (ProcessingRules.ProcessingRuleRow Rule in rules.ProcessingRule)
                {
                    //we need to limit the search to rules with action Include.
                    if (Rule.Enabled && Rule.Action == "Include")
                    {
                        XmlElement childFolder = myXmlDocument.CreateElement("Folder");
                        // Trailing backslashes are trimmed: "D:\Photos\" becomes "D:\Photos", and
                        // a root "C:\" becomes "C:".
                        trimmedString = Rule.Description.TrimEnd(new char[] { '\\' });
                        childFolder.SetAttribute("desc", trimmedString);
                        // This is always "True", because disabled rules are skipped above.
                        childFolder.SetAttribute("enabled", Rule.Enabled.ToString());
                        childFolder.SetAttribute("hidden", Rule.Hidden.ToString());
                        childFolder.SetAttribute("ruletype", Rule.RuleType);

						Galvilix.Utility.PathSpec[] paths = GetPathsForRule(Rule);

						if(paths.Length > 0)
						{
							string trimmedPath = paths[0].Path.TrimEnd(new char[] { '\\' });
							childFolder.SetAttribute("path", trimmedPath);
							childFolder.SetAttribute("subfolders", paths[0].SubFolders.ToString());
							childFolder.SetAttribute("autopublish", paths[0].AutoPublish.ToString());
 
							try
							{
								if (Rule.GetFiltersRows().Length > 0)
								{
									foreach (ProcessingRules.FiltersRow frows in Rule.GetFiltersRows())
									{
										if (frows.GetFileTypesRows().Length > 0)
										{
											// Types from every FileTypes row of this Filters row
											// are joined with commas and the final comma is
											// trimmed. With several Filters rows, each later one
											// overwrites the attribute.
											string fileTypes = string.Empty;
											foreach (ProcessingRules.FileTypesRow ftrows in frows.GetFileTypesRows())
											{
												foreach (ProcessingRules.TypeRow ttrows in ftrows.GetTypeRows())
												{
													fileTypes += ttrows.Type_text + ",";
												}
                           
											}
											fileTypes = fileTypes.TrimEnd(new char[] { ',' });
											if (fileTypes != string.Empty)
											{
												childFolder.SetAttribute("types", fileTypes);                                
											}
										}
										if (frows.GetTagsRows().Length > 0)
										{
											// Takes only the first Tag of each Tags row and joins
											// them with no separator: Tags rows [a, b] and [c]
											// give "ac".
											string outTags = string.Empty;
											foreach (ProcessingRules.TagsRow trows in frows.GetTagsRows())
											{
												ProcessingRules.TagRow[] rows = trows.GetTagRows();
												if (rows.Length > 0)
												{
													outTags += rows[0].Tag_text;
												}
											}
											if (outTags != String.Empty)
											{
												childFolder.SetAttribute("tags", outTags);
											}
										}
										if (frows.GetRatingsRows().Length > 0)
										{
											// The last Ratings row that has a Rating row wins.
											string outRating = string.Empty;
											foreach (ProcessingRules.RatingsRow rrows in frows.GetRatingsRows())
											{
												ProcessingRules.RatingRow[] rows = rrows.GetRatingRows();
												if (rows.Length > 0)
												{
													outRating = rows[0].Rating_Value.ToString();
												}
											}
											if (outRating != String.Empty)
											{
												childFolder.SetAttribute("ratings", outRating);
											}

										}
									}
								}
							}
							catch(Exception e)
							{
								// A failure while reading filters is logged, and the Folder is
								// still appended with its path attributes.
								DBG.ERROR(e.ToString());
							}
							Root.AppendChild(childFolder);
						}
					}
				}


			if (Root.HasChildNodes)
			{
				RuleForPublish = Root.OuterXml;
			}
            
            return RuleForPublish;
        }

		/// <summary>
		/// Empties the per-provider cache so the next FilterByProviderID call rebuilds its copy
		/// from the rules it is given.
		/// </summary>
		public static void ClearFilteredRuleCache()
		{
			mFilteredProviderRules.Clear();
		}

        /// <summary>
        /// Copies rules1, then reads rules2's data, without schema, into that copy; both inputs are
        /// left unchanged.
        /// </summary>
        public static ProcessingRules MergeRules(ProcessingRules rules1, ProcessingRules rules2)
        {
            ProcessingRules returnedRules = ProcessingRulesHelper.CopyHack(rules1);

            using (MemoryStream stream = new MemoryStream())
            {
                rules2.WriteXml(stream, XmlWriteMode.IgnoreSchema);
                stream.Seek(0, SeekOrigin.Begin);
                returnedRules.ReadXml(stream);
                stream.Close();
            }

            return returnedRules;
        }

        /// <summary>
        /// Reads newRules' rows into baseRules in place. EnforceConstraints is switched off first
        /// and never switched back on, so baseRules keeps running without constraint checks after
        /// the call.
        /// </summary>
        public static void AddRules(ProcessingRules baseRules, ProcessingRules newRules)
        {
                 using (MemoryStream stream = new MemoryStream())
                {
                    newRules.WriteXml(stream, XmlWriteMode.IgnoreSchema);
            stream.Seek(0, SeekOrigin.Begin);
                    baseRules.EnforceConstraints = false;
            baseRules.ReadXml(stream);
            stream.Close();
        }
        }

		/// <summary>
		/// this is a HACK because DataSets are fucking retarded when it comes to testing equality,
		/// and we have less time to code and test a suitable refactoring than is required to make
		/// the semantics of DataSet equality do what they should.
		/// </summary>
		/// <param name="rules"></param>
		/// <returns></returns>
        public static ProcessingRules CopyHack(ProcessingRules rules)
        {
            // Round-trips the data through XML without schema into a fresh typed set, whose schema
            // comes from the ProcessingRules class. The copy shares no row objects with the input,
            // so an edit on one does not touch the other.
            ProcessingRules returnedRules = new ProcessingRules();

            using (MemoryStream stream = new MemoryStream())
            {
                rules.WriteXml(stream, XmlWriteMode.IgnoreSchema);
                stream.Seek(0, SeekOrigin.Begin);
                returnedRules.ReadXml(stream);
                stream.Close();
            }

            return returnedRules;
        }

        /// <summary>
        /// Beginning with version .22 sp1 rules version 2, all providers must have an exclude rule with filter: *.*
        /// this method upgrades the rules so that these exclusion rules are added if they are not present in the current rule set
        /// </summary>
        /// <param name="rules"></param>
        /// <returns></returns>
        public static bool UpgradeRules(ProcessingRules rules, string pathToDefaultConfig)
        {
            // Returns true only when exclusion rules were added. If the set already holds any
            // Exclude rule in the namespace, nothing changes and false is returned. Any exception
            // is logged and also gives false, including a constraint failure when
            // EnforceConstraints is turned back on.
            bool retVal;

            try
            {
                // XmlDataDocument stays in sync with the DataSet, so elements appended to it
                // become rows in rules.
                XmlDataDocument xDoc = new XmlDataDocument(rules);
                XmlNamespaceManager nsManager = new XmlNamespaceManager(xDoc.NameTable);
                nsManager.AddNamespace("p", "http://tempuri.org/ProcessingRules.xsd");
                // XPath needs the "p" prefix bound to the rules namespace; an unprefixed name
                // would match only elements that have no namespace.
                XmlNodeList contactNodes = xDoc.DocumentElement.SelectNodes("descendant::p:ProcessingRule[p:Action='Exclude']", nsManager);

                if (contactNodes.Count == 0)
                {
                    XmlDocument defaultConfigDoc = new XmlDocument();
                    defaultConfigDoc.Load(pathToDefaultConfig);
                    // The same namespace manager resolves "p" in the default file, so that file's
                    // rules must use the same namespace to be found.
                    XmlNodeList defaultExclusionRules = defaultConfigDoc.DocumentElement.SelectNodes("descendant::p:ProcessingRule[p:Action='Exclude']", nsManager);

                    Hashtable providerIdsInCurrentConfig = new Hashtable();
                    XmlNodeList processingRuleElements = xDoc.DocumentElement.GetElementsByTagName("ProcessingRule");
                    foreach (XmlElement processingRule in processingRuleElements)
                    {
                        // Keying by ProviderID text gives each provider the defaults once, however
                        // many rules it has. Example: provider X with three rules and Y with one
                        // give two keys, and two default exclusion rules then append four rules.
                        providerIdsInCurrentConfig[processingRule["ProviderID"].InnerText] = processingRule;
                    }

                    try
                    {
                        // Constraints are off while rows arrive through the document. The finally
                        // block turns them back on, which checks every row at once.
                        rules.EnforceConstraints = false;
                        //move each of the exclude rules to the end of the appropriate lists
                        foreach (XmlElement exclusionRule in defaultExclusionRules)
                        {
                            // ImportNode brings the default file's node into xDoc. Each provider
                            // then gets its own CloneNode, because appending a single node again
                            // would move it rather than add it.
                            XmlElement importedExclusionRule = (XmlElement)xDoc.ImportNode(exclusionRule, true);

                            //append each of the exclude rules to the end of each agent's rule set
                            foreach (string jobId in providerIdsInCurrentConfig.Keys)
                            {
                                XmlElement ruleToAdd = (XmlElement)importedExclusionRule.CloneNode(true);
                                // Only ProviderID is rewritten. Every other field, including the
                                // rule ID, is copied from the default, so each provider's copy
                                // carries the same rule ID.
                                ruleToAdd["ProviderID"].InnerText = jobId;
                                xDoc.DocumentElement.AppendChild(ruleToAdd);
                            }
                        }
                    }
                    finally
                    {
                        rules.EnforceConstraints = true;
                    }

                    retVal = true;
                }
                else
                {
                    retVal = false;
                }
            }
            catch (Exception ex)
            {
                DBG.ERROR("Failed to upgrade rules: " + ex.ToString());
                retVal = false;
            }


            return retVal;
        }


        /// <summary>
        /// A null path is logged and yields a PathSpec with empty text and no subfolders. Otherwise
        /// the text is normalized to end in a backslash, and the rule's filters and exceptions are
        /// attached.
        /// </summary>
        private static Galvilix.Utility.PathSpec PathSpecFromPathRow(ProcessingRules.PathRow prow, ProcessingRules.ProcessingRuleRow rule)
        {
            if (prow.IsPath_textNull())
            {
                DBG.ERROR("Encountered null path in rule: " + rule.ID);
                return new Galvilix.Utility.PathSpec(string.Empty, false, string.Empty);
            }

            // Exceptions belong to the rule, not the path row, so every path of a rule shares the
            // same list.
            ArrayList exceptions = new ArrayList();
            foreach (ProcessingRules.ExceptionRow erow in rule.GetExceptionRows())
            {
                exceptions.Add(erow.Exception_Column);
            }

            string path;

            // "*" is kept without a backslash, "C:\Photos" becomes "C:\Photos\", and "C:\Photos\"
            // is left unchanged.
            if (prow.Path_text == "*")
                path = "*";
            else if(prow.Path_text.EndsWith("\\"))
                path = prow.Path_text;
            else
                path = prow.Path_text + "\\";

             return new Galvilix.Utility.PathSpec(path,
                                            prow.subfolders,
                                            string.Empty,
                                            ProcessingRulesHelper.GetFilters(rule),
                                            (string[])exceptions.ToArray(typeof(string)));
        }


        private static bool RuleMatchesPath(ProcessingRules.ProcessingRuleRow rule, string path)
        {
            return RuleMatchesPath(rule, path, false);
        }

        /// <summary>
        /// True when any of the rule's paths, with its filters and exceptions, matches according to
        /// PathSpec.MatchesPath. The rule's Enabled and Action are not checked here; MatchRules
        /// checks them.
        /// </summary>
        private static bool RuleMatchesPath(ProcessingRules.ProcessingRuleRow rule, string path, bool isFile)
        {
            foreach (ProcessingRules.PathRow prow in rule.GetPathRows())
            {
                Galvilix.Utility.PathSpec pathSpec = PathSpecFromPathRow(prow, rule);
                if(pathSpec.MatchesPath(path))
                    return true;

            }
            return false;

        }



        /// <summary>
        /// Given a virtual directory such as MyDocuments, determine whether this path still exists as a rule.
        /// </summary>
        /// <param name="rules"></param>
        /// <param name="path"></param>
        /// <returns>true or false specifying whether path exists as a rule.</returns>
        public static bool PathInRule(ProcessingRules rules, string path)
        {
            // See if this path exists as a source path in any of the rules
            foreach (ProcessingRules.PathRow pathRow in rules.Path)
            {
                // Matching is an exact, case-sensitive text comparison, and a trailing backslash
                // is tolerated one way only. "C:\Docs" matches a stored "C:\Docs" or "C:\Docs\",
                // but "C:\Docs\" does not match a stored "C:\Docs". Stored special-path names are
                // compared as text and not resolved.
                if (pathRow.ProcessingRuleRow.Enabled && pathRow.ProcessingRuleRow.Action == "Include")
                {
                    if (path.Equals(pathRow.Path_text) || pathRow.Path_text.Equals(path + "\\"))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Does the same test for one rule. Each path row's parent is this rule, so a disabled or
        /// non-Include rule always gives false.
        /// </summary>
        public static bool PathInRule(ProcessingRules.ProcessingRuleRow row, string path)
        {
            ProcessingRules.PathRow[] pathRow = row.GetPathRows();
            foreach (ProcessingRules.PathRow prow in pathRow)
            {
                if (prow.ProcessingRuleRow.Enabled && prow.ProcessingRuleRow.Action == "Include")
                {
                    if (path.Equals(prow.Path_text) || prow.Path_text.Equals(path + "\\"))
                    {
                        return true;
                    }
                }
            }

            return false;
        }


        public static bool PathInRuleIgnoreTagExt(ProcessingRules rules, string path)
        {
            bool retVal = false;
            // See if this path exists as a source path in any of the rules
            foreach (ProcessingRules.PathRow pathRow in rules.Path)
            {
                // Rules count only when they have neither tags nor real filters. HasFilters also
                // counts application-derived types, so a rule tied to an application with specific
                // file types is skipped.
                if (pathRow.ProcessingRuleRow.Enabled && pathRow.ProcessingRuleRow.Action == "Include")
                {
                    if (ProcessingRulesHelper.HasTags(pathRow.ProcessingRuleRow) == false && ProcessingRulesHelper.HasFilters(pathRow.ProcessingRuleRow) == false)
                    {
                        if (path.Equals(pathRow.Path_text) || pathRow.Path_text.Equals(path + "\\"))
                        {
                            retVal = true;
                            break;
                        }
                    }
                }
            }

            return retVal;
        }
        public static bool PathInRuleIgnoreTagRating(ProcessingRules rules, string path)
        {
            bool retVal = false;
            // See if this path exists as a source path in any of the rules
            foreach (ProcessingRules.PathRow pathRow in rules.Path)
            {
                // File-type filters don't matter here; only rules without tags and without a
                // rating count.
                if (pathRow.ProcessingRuleRow.Enabled && pathRow.ProcessingRuleRow.Action == "Include")
                {
                    if (ProcessingRulesHelper.HasTags(pathRow.ProcessingRuleRow) == false &&
                        ProcessingRulesHelper.HasRating(pathRow.ProcessingRuleRow) == false)
                    {
                        if (path.Equals(pathRow.Path_text) || pathRow.Path_text.Equals(path + "\\"))
                        {
                            retVal = true;
                            break;
                        }
                    }
                }
            }

            return retVal;
        }

        /// <summary>
        /// Applies the same test as RuleMatchesPath: true once any path row's PathSpec matches
        /// folderPath.
        /// </summary>
        private static bool PathMatchesRulePaths(ProcessingRules.ProcessingRuleRow rule, string folderPath)
        {
            foreach (ProcessingRules.PathRow pathrow in rule.GetPathRows())
            {
                Galvilix.Utility.PathSpec pathSpec = PathSpecFromPathRow(pathrow, rule);
                if (pathSpec.MatchesPath(folderPath))
                    return true;
            }

            return false;
        }

		/// <summary>
		/// Turns a wildcard pattern into an anchored, case-insensitive regex: "*.jpg" becomes
		/// "^.*\.jpg$". Only dots are escaped, so other regex characters in expression keep their
		/// regex meaning. "?" becomes ".?", which matches zero or one character. A null or empty
		/// file gives false.
		/// </summary>
		private static bool FileMatchesExpression(string file, string expression)
		{
			if(file == null || file.Length == 0)
				return false;

			//
			// Convert expression into regexp format, preserving * as wildcard
			//
			string regex = string.Format("^{0}$", expression.Replace(".", "\\.")); 
			// Dots are escaped before "*" is replaced, so the dots inserted by ".*" are not
			// escaped themselves.
			regex = regex.Replace("*", ".*");
			regex = regex.Replace("?", ".?");

			Regex thisExpression = new Regex(regex, RegexOptions.IgnoreCase);
			return thisExpression.IsMatch(file);
        }



        /// <summary>
        /// Lower-cases both paths and compares their FileUtilities.SplitPath segments in order. The
        /// result is true when every outer segment matches, or an empty outer segment is reached
        /// first. It is false when the inner path runs out first or a segment differs. Equal paths
        /// count as contained.
        /// </summary>
        public static bool PathContainsPath(string outerPath, string innerPath)
        {
            string[] outerSplit = FileUtilities.SplitPath(outerPath.ToLower());
            string[] innerSplit = FileUtilities.SplitPath(innerPath.ToLower());

            for (int i = 0; i < outerSplit.Length; i++)
            {
                if (outerSplit[i] == "")
                    return true;

                if (i >= innerSplit.Length)
                    return false;

                if (String.Compare(outerSplit[i], innerSplit[i], true) != 0)
                    return false;
            }

            return true;
        }


		/// <summary>
		/// For each fixed drive, adds an Exclude rule over the drive root with subfolders. Its
		/// description is the localized "FilesInDrive.Text" string formatted with the drive name.
		/// The new rows are added to providerRules without being accepted.
		/// </summary>
		public static void AddDrivesToRule(ProcessingRules providerRules, string providerID, bool bInclude, string ruleType)
		{
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager("Galvilix.EvriMex.FormStrings", System.Reflection.Assembly.GetExecutingAssembly());

			// The UI culture change stays on the calling thread after return. A missing
			// CurrentUICulture setting makes CultureInfo throw before the try, so that exception
			// propagates.
			System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo(System.Configuration.ConfigurationManager.AppSettings["CurrentUICulture"]);

			try
			{
				// An ArgumentException here or from any call in the loop is logged and ends the
				// method; rules already added stay in place.
				string systemDrive = SpecialPaths.GetSpecialPath("[SystemDrive]");
				IEnumerable drives = (IEnumerable)Galvilix.Utility.MDriveInfo.GetAllDrives();

				foreach( MDriveInfo drv in drives )
				{
					if( drv.DriveType == MDriveInfo.DeviceType.Fixed )
					{
						// For example, "C:\" becomes "C:" ("/" stays "/"), which is formatted
						// into the description.
						string driveLetter = drv.Name.TrimEnd('\\');     
						bool includeSubfolders = false;         

						// By argument position, includeSubfolders (false) fills the isEnabled
						// slot, so each rule is created disabled and not hidden, with Guid.Empty
						// as its provider.
						AddRuleWithFilters(providerRules,
							Guid.NewGuid(),
							includeSubfolders,
							false,
							ruleType,
							string.Format(resources.GetString("FilesInDrive.Text"), driveLetter),
							"Exclude",
							Guid.Empty,
							new Galvilix.Utility.PathSpec(drv.Name, true));
					}
				}
			}
			catch(ArgumentException e)
			{
				DBG.ERROR("ProcessingRulesHelper::AddDrivesToRule: Special Path is null - " + e.ToString());
			}
		}   

		/// <summary>
		/// Wraps the single path in an array for the main overload.
		/// </summary>
		public static ProcessingRules.ProcessingRuleRow AddRuleWithFilters(ProcessingRules rules,
				Guid ruleId,
				bool isEnabled,
				bool isHidden,
				string ruleType,
				string description,
				string action,
				Guid providerId,
				Galvilix.Utility.PathSpec path)
		{
			return AddRuleWithFilters(rules, ruleId, isEnabled, isHidden, ruleType, description, action, providerId, new Galvilix.Utility.PathSpec[] { path });
		}


		/// <summary>
		/// Adds a rule row with upper-cased IDs and a null application ID, so its filters come from
		/// its own rows. It adds one Path row per spec, then one Filters row with one FileTypes row
		/// listing paths[0].Filters. Tags and a non-zero rating also come from paths[0] only, while
		/// exceptions from every path attach to the rule. An empty paths array throws at paths[0]
		/// after the rule row has already been added.
		/// </summary>
		public static ProcessingRules.ProcessingRuleRow AddRuleWithFilters
			(ProcessingRules rules,
			Guid ruleId,
			bool isEnabled,
			bool isHidden,
			String ruleType,
			String description,
			string action,
			Guid providerId,
			Galvilix.Utility.PathSpec[] paths)
		{
			ProcessingRules.ProcessingRuleRow processRow = rules.ProcessingRule.AddProcessingRuleRow(
				ruleId.ToString().ToUpper(),
				isEnabled,
				isHidden,
				ruleType,
				description,
				action,
				providerId.ToString().ToUpper(),
				null);

			foreach (Galvilix.Utility.PathSpec p in paths)
			{
				rules.Path.AddPathRow(p.SubFolders, p.Path, processRow);
			}

			ProcessingRules.FiltersRow filtersRow = rules.Filters.AddFiltersRow(processRow);
			ProcessingRules.FileTypesRow fileTypesRow = rules.FileTypes.AddFileTypesRow(filtersRow);

			// An empty Filters array leaves the FileTypes row without Type rows, which GetFilters
			// reads back as an empty array.
			foreach( string filter in paths[0].Filters )
			{
                rules.Type.AddTypeRow(true, false, filter, fileTypesRow);
			}

			if(paths[0].Tags.Length > 0)
			{
				ProcessingRules.TagsRow tagsRow = rules.Tags.AddTagsRow(filtersRow);
				foreach( string filter in paths[0].Tags )
				{
					rules.Tag.AddTagRow(tagsRow, filter);
				}
			}

			if(paths[0].Rating != 0)
			{
				ProcessingRules.RatingsRow ratingRow = rules.Ratings.AddRatingsRow(filtersRow);
				rules.Rating.AddRatingRow( ratingRow, paths[0].Rating);
			}

			foreach (Galvilix.Utility.PathSpec p in paths)
			{
				foreach(string ex in p.Exceptions)
				{
					rules.Exception.AddExceptionRow(ex, processRow);
				}
			}


			return processRow;
		}

        
        /// <summary>
        /// Wraps the single path in an array for the main overload.
        /// </summary>
        public static ProcessingRules.ProcessingRuleRow AddRuleWithApplicationID
            (ProcessingRules rules,
            Guid ruleId,
            bool isEnabled,
            bool isHidden,
            string ruleType,
            string description,
            string action,
            Guid providerId,
            Galvilix.Utility.PathSpec path,
            Guid applicationId)
        {
            return AddRuleWithApplicationID(rules,
            ruleId,
            isEnabled,
            isHidden,
            ruleType,
            description,
            action,
            providerId,
            new Galvilix.Utility.PathSpec[] { path },
            applicationId);       	
        }


        /// <summary>
        /// Adds the rule with an upper-cased application ID and no filter rows, so GetFilters takes
        /// the file types from the application. Exceptions from each path attach to the rule. An
        /// empty paths array leaves a rule with no path rows.
        /// </summary>
        public static ProcessingRules.ProcessingRuleRow AddRuleWithApplicationID
            (ProcessingRules rules,
            Guid ruleId,
            bool isEnabled,
            bool isHidden,
            String ruleType,
            String description,
            string action,
            Guid providerId,
            Galvilix.Utility.PathSpec[] paths,
            Guid applicationId)
        {
            ProcessingRules.ProcessingRuleRow processRow = rules.ProcessingRule.AddProcessingRuleRow(
                ruleId.ToString().ToUpper(),
                isEnabled,
                isHidden,
                ruleType,
                description,
                action,
                providerId.ToString().ToUpper(),
                applicationId.ToString().ToUpper());

            foreach (Galvilix.Utility.PathSpec p in paths)
            {
                rules.Path.AddPathRow(p.SubFolders, p.Path, processRow);

                foreach(string ex in p.Exceptions)
                {
                    rules.Exception.AddExceptionRow(ex, processRow);
                }
            }

            return processRow;
        }


		/// <summary>
		/// Rule IDs are compared ignoring case, so stored upper-case IDs match lower-case input.
		/// </summary>
		public static bool IsRuleItemExist(ProcessingRules Rules, string ProcessingRuleID)
		{
			bool retVal = false;
			foreach (ProcessingRules.ProcessingRuleRow sRow in Rules.ProcessingRule)
			{
                if (String.Compare(sRow.ID, ProcessingRuleID,true) == 0)
				{
					retVal = true;
					break;
				} 
			}
			return retVal;
		}

        /// <summary>
        /// True when a rule of the plan carries the attribute (a marker such as "[iTunesPurchased]"
        /// kept among the rule's exceptions).
        /// </summary>
        public static bool ProviderRuleMatchesAttribute(ProcessingRules rules, string providerID, string attribute)
        {
            foreach (ProcessingRules.ProcessingRuleRow rule in rules.ProcessingRule)
            {
                if (string.Compare(rule.ProviderID, providerID, true) != 0)
                {
                    continue;
                }
                foreach (ProcessingRules.ExceptionRow exception in rule.GetExceptionRows())
                {
                    // The attribute must match exactly, case included, while the provider ID
                    // ignores case. A rule counts whatever its Enabled or Action value is.
                    if (exception.Exception_Column == attribute)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Returns the first rule whose ID and ProviderID both equal the match's RuleId and JobId
        /// text, ignoring case so that lower-case text matches stored upper-case IDs. Returns null
        /// when no rule matches.
        /// </summary>
        public static ProcessingRules.ProcessingRuleRow GetRuleByRuleId(ProcessingRules Rules, RuleMatch match )
        {
            foreach (ProcessingRules.ProcessingRuleRow sRow in Rules.ProcessingRule)
            {
                if (String.Compare(sRow.ID, match.RuleId.ToString(), true) == 0)
                {
                    if (String.Compare(sRow.ProviderID, match.JobId.ToString(), true) == 0)
                    {
                        return sRow;
                    }
                } 
            }
            return null;
        }

		/// <summary>
		/// Loads the provider-specific default file when it exists and the shared file otherwise.
		/// For example, providerName "Foo" tries "config\Foo.DefaultRules.xml" first, then
		/// "config\DefaultRules.xml". ReadXml throws when neither file can be read.
		/// </summary>
		public static ProcessingRules GetDefaultRule(string providerName)
		{
            ProcessingRules DefaultRules = new ProcessingRules();
            StringBuilder SBufPath = new StringBuilder();
            SBufPath.AppendFormat(@"config\{0}.DefaultRules.xml",providerName);
            string strDefaultPath = ConfigManager.Instance.PathToConfig(SBufPath.ToString());
            if(!File.Exists(strDefaultPath))
                strDefaultPath = ConfigManager.Instance.PathToConfig(@"config\DefaultRules.xml");
            DefaultRules.ReadXml(strDefaultPath);
            return DefaultRules;
        }

        /// <summary>
        /// Replaces a rule's paths: existing path rows are deleted, then one row per spec is added
        /// with its subfolder flag.
        /// </summary>
        public static void UpdateRulePaths(ProcessingRules rules, ProcessingRules.ProcessingRuleRow rule, Galvilix.Utility.PathSpec[] paths)
        {
            ProcessingRules.PathRow[] existingPaths = rule.GetPathRows();
            foreach(ProcessingRules.PathRow existing in existingPaths)
                existing.Delete();
            foreach(Galvilix.Utility.PathSpec path in paths)
                rules.Path.AddPathRow(path.SubFolders, path.Path, rule);
        }


        /// <summary>
        /// Tests only the item itself, checking for a file first and then a directory, against the
        /// Hidden, System or Temporary attributes. A drive root never counts, and a missing path
        /// gives false.
        /// </summary>
        private static bool PathIsSysHiddenTemp(string path)
        {
            FileInfo fi = new FileInfo(path);
            if (fi.Exists)
            {
                if ((fi.Attributes & (System.IO.FileAttributes.Hidden | System.IO.FileAttributes.System | System.IO.FileAttributes.Temporary)) != 0)
                {
                    return true;
                }
            }
            else
            {
                DirectoryInfo di = new DirectoryInfo(path);
                if (di.Exists)
                {
                    if (String.Compare(di.FullName, di.Root.FullName, true) == 0)
                        return false;

                    if ((di.Attributes & (System.IO.FileAttributes.Hidden | System.IO.FileAttributes.System | System.IO.FileAttributes.Temporary)) != 0)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Check if any part of the specified path is a temporary, hidden or system object - invalid for agent snapshot
        ///
        /// Basepath can be * or must terminate with \
        /// </summary>
        /// <param name="path"></param>
        public static bool AnyPartOfPathIsSysHiddenTemp(string path, string basePath)
        {
            // Walks up from path one level per recursive call until it reaches evalbase; the base
            // itself and anything above it are never tested. Example: path "C:\A\B\f.txt" with
            // base "C:\A\" checks f.txt, then "C:\A\B", then stops at "C:\A". Missing segments are
            // stripped as text until an existing ancestor appears.
            try
            {
                string evalpath = path.TrimEnd(new char[] { '\\' });
                string evalbase = basePath;
                // A "*" base becomes the path's drive root, so the walk stops at the root; "C:\"
                // trims to "C:".
                if (basePath == "*")
                    evalbase = Path.GetPathRoot(path);
                evalbase = evalbase.TrimEnd(new char[] { '\\' });

                // Both sides lose trailing backslashes and are compared ignoring case, so "C:\A"
                // and "c:\a\" count as equal.
                if (String.Compare(evalpath, evalbase, true) == 0)
                    return false;

                FileInfo fi = new FileInfo(path);
                if (fi.Exists)
                {
                    if ((fi.Attributes & (System.IO.FileAttributes.Hidden | System.IO.FileAttributes.System | System.IO.FileAttributes.Temporary)) != 0)
                    {
                        return true;
                    }

                    return AnyPartOfPathIsSysHiddenTemp(fi.Directory.FullName, evalbase);
                }
                else
                {
                    DirectoryInfo di = new DirectoryInfo(path);
                    if (di.Exists)
                    {
                        if (String.Compare(di.FullName, di.Root.FullName, true) == 0)
                            return false;

                        if ((di.Attributes & (System.IO.FileAttributes.Hidden | System.IO.FileAttributes.System | System.IO.FileAttributes.Temporary)) != 0)
                        {
                            return true;
                        }

                        DirectoryInfo parentdi = di.Parent;
                        if (parentdi == null)
                            return false;

                        return AnyPartOfPathIsSysHiddenTemp(parentdi.FullName, evalbase);
                    }
                    else // path not found, strip off last dir and continue
                    {
                        // Example: a missing "C:\A\x\f.txt" retries as "C:\A\x", then "C:\A". Text
                        // with no backslash gives false.
                        int idx = path.LastIndexOf(@"\");
                        if (idx == -1)
                            return false;
                        return AnyPartOfPathIsSysHiddenTemp(path.Substring(0, idx), evalbase);
                    }
                }
            }
            catch (System.Exception e)
            {
                // Any exception, such as an invalid path or denied access, is logged, and the
                // method returns false.
                DBG.INFO(e.ToString());
            }

            return false;
        }

        /// <summary>
        /// Adds a new Filters row with one FileTypes row and leaves existing Filters rows in place;
        /// RemoveFilters clears them first when replacing. A null or empty extensions list adds
        /// "*.*".
        /// </summary>
        public static void AddFiltersToRule(ProcessingRules rules, ProcessingRules.ProcessingRuleRow row, string[] extensions)
        {
            ProcessingRules.FiltersRow filtersRow1 = rules.Filters.AddFiltersRow(row);
            ProcessingRules.FileTypesRow fileTypesRow1 = rules.FileTypes.AddFileTypesRow(filtersRow1);
            if (extensions == null || extensions.Length == 0)
            {
                rules.Type.AddTypeRow(true, false, "*.*", fileTypesRow1);
            }
            else
            {
                foreach (string m in extensions)
                {
                    rules.Type.AddTypeRow(true, false, m, fileTypesRow1);
                }
            }
        }


        public static void DeleteRules(Hashtable ruleConfig)
        {
            // Reads the rule set from the "rules" key; a missing key or a null value only logs and
            // returns.
            ProcessingRules rules = ruleConfig.ContainsKey("rules") ? (ProcessingRules)ruleConfig["rules"] : null;
            if (rules == null)
            {
                DBG.INFO("No processing rules in hashtable");
                return;
            }

            // Without "provider_instance_id", the text of Guid.Empty is used as the instance ID.
            string providerInstanceId = !ruleConfig.ContainsKey("provider_instance_id") ? (Guid.Empty.ToString()) : (string)ruleConfig["provider_instance_id"];

            DeleteRules(rules, providerInstanceId);
        }

        public static void DeleteRules(ProcessingRules rules, string instanceID)
        {
            // The ID is escaped before going into the Select expression, so a quote in it cannot
            // end the literal early.
            DataRow[] rows = rules.ProcessingRule.Select("ProviderID = '" + EscapeSelectValue(instanceID) + "'");
            foreach (DataRow row in rows)
            {
                ProcessingRules.ProcessingRuleRow prow = (ProcessingRules.ProcessingRuleRow)row;
                prow.Delete();
            }
			
            // AcceptChanges commits every pending change in the whole DataSet, not only these
            // deletions: deleted rows are removed for good, and other rows lose their Added or
            // Modified state.
            rules.AcceptChanges();
        }

        /// <summary>
        /// Turns each rule with a non-null ApplicationID into one with explicit filter rows, then
        /// clears the ID. Extensions are computed before the ID is cleared, because GetFilters
        /// reads it. Default rules use the application's types. Other rules prefer UserRuleDefine's
        /// list for the rule ID and fall back to GetFilters when that list is empty. retVal holds
        /// the outcome for the last rule processed that had an application ID, or false when no
        /// rule had one.
        /// </summary>
        public static bool UpdateFilterToProviderRule(ProcessingRules rules, bool bDefaultRule)
        {
            bool retVal = false;
            string[] extensions;
            foreach (ProcessingRules.ProcessingRuleRow row in rules.ProcessingRule)
            {
                if (!row.IsApplicationIDNull())
                {
                    try
                    {
                        extensions = new string[0];
                        if (bDefaultRule)
                        {
                            extensions = ProcessingRulesHelper.GetFilters(row);
                        }
                        else
                        {
                            extensions = UserRuleDefine.Instance.GetFileTypeExtensions(row.ID, true);
                            if (extensions.Length == 0)
                            {
                                extensions = ProcessingRulesHelper.GetFilters(row);
                            }
                        }
                        ProcessingRulesHelper.RemoveFilters(row);
                        ProcessingRulesHelper.AddFiltersToRule(rules, row, extensions);
                        row.ApplicationID = null;
                        retVal = true;
                    }
                    catch (Exception)
                    {
                        retVal = false;
                    }
                }
            }
            return retVal;
        }

        public static int GetSelectedDocTypeCount(ProcessingRules rules, string instanceID)
        {
            int docTypesSelected = 0;
            // Counts only enabled Include rules of the instance; the ID is escaped for the Select
            // literal.
            DataRow[] rows = rules.ProcessingRule.Select(String.Format("ProviderID = '{0}' AND Action = 'Include'", EscapeSelectValue(instanceID)));
            foreach (DataRow row in rows)
            {
                ProcessingRules.ProcessingRuleRow prow = (ProcessingRules.ProcessingRuleRow)row;
                if (prow.Enabled)
                {
                    docTypesSelected++;
                }
            }
            return docTypesSelected;
        }
        /// <summary>
        /// True only when the rule with this fixed ID is among the instance's Include rules and is
        /// enabled.
        /// </summary>
        public static bool IsOutlookEnabled(ProcessingRules rules, string instanceID)
        {
            bool retVal = false;
            DataRow[] rows = rules.ProcessingRule.Select(String.Format("ProviderID = '{0}' AND Action = 'Include'", EscapeSelectValue(instanceID)));
            foreach (DataRow row in rows)
            {
                ProcessingRules.ProcessingRuleRow prow = (ProcessingRules.ProcessingRuleRow)row;
                // This ID comparison ignores case, like the other ID lookups in this class.
                if (String.Compare(prow.ID, "53626F3D-382A-4fbf-9B4E-D5161555E963", true) == 0 && prow.Enabled)
                {
                    // prow.Enabled is always true at this point, so retVal becomes true.
                    retVal = prow.Enabled;
                    break;
                }
            }
            return retVal;
        }

        /// <summary>
        /// Same check across every provider and action.
        /// </summary>
        public static bool IsOutlookEnabled(ProcessingRules rules)
        {
            bool retVal = false;
            foreach (ProcessingRules.ProcessingRuleRow prow in rules.ProcessingRule)
            {
                if (String.Compare(prow.ID, "53626F3D-382A-4fbf-9B4E-D5161555E963", true) == 0 && prow.Enabled)
                {
                    retVal = prow.Enabled;
                    break;
                }
            }
            return retVal;
        }

        /// <summary>
        /// Doubles single quotes so the value stays inside a quoted Select literal: "a'b" becomes
        /// "a''b". Null passes through, and string concatenation then inserts it as empty text.
        /// </summary>
        private static string EscapeSelectValue(string value)
        {
            if (value == null)
                return null;
            return value.Replace("'", "''");
        }

	}
	
}
