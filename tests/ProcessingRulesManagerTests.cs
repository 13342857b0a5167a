using System;
using System.Data;
using System.IO;
using Galvilix.EvriMex;
using Galvilix.EvriMex.DataAccess;
using Xunit;

namespace Gartelix.Tests
{
    /// <summary>
    /// The service's rule set: BackupRules.xml at ProcessingRulesManager.PathToRules, matched
    /// against changed paths by RuleMatcher.
    /// </summary>
    public class ProcessingRulesManagerTests
    {
        [Fact]
        public void RulesLoadFromPathToRulesAndMatchPaths()
        {
            string dir = Tools.NewTempDir();
            string work = Path.Combine(dir, "Work");
            Directory.CreateDirectory(Path.Combine(work, "Temp"));
            Guid plan = Guid.NewGuid(), rule = Guid.NewGuid();

            ProcessingRules rules = new ProcessingRules();
            rules.ReadXml(Path.Combine(Tools.BinDir, @"config/DefaultRules.xml"));
            ProcessingRulesHelper.ReplaceProviderID(rules, Guid.Empty.ToString(), Guid.NewGuid().ToString().ToUpper());
            ProcessingRules.ProcessingRuleRow row = ProcessingRulesHelper.AddRuleWithFilters(rules, rule, true, false, "Backup", "Work", "Include", plan,
                new Galvilix.Utility.PathSpec(work, true, "Work", new string[] { "*.doc" }, new string[] { Path.Combine(work, "Temp") }));
            ProcessingRulesManager.PathToRules = Path.Combine(dir, "BackupRules.xml");
            rules.WriteXml(ProcessingRulesManager.PathToRules, XmlWriteMode.IgnoreSchema);
            ProcessingRulesManager.Instance.LoadRules();

            RuleMatch[] matches = RuleMatcher.RulesMatching(Path.Combine(work, "a.doc"), plan);
            Assert.Single(matches);
            Assert.Equal(rule, matches[0].RuleId);
            Assert.Equal("Work", ProcessingRulesManager.Instance.GetRule(matches[0]).Description);
            Assert.Empty(RuleMatcher.RulesMatching(Path.Combine(work, "a.txt"), plan));
            Assert.Empty(RuleMatcher.RulesMatching(Path.Combine(dir, "a.doc"), plan));

            // Removed from the file, the rule no longer matches once the rules are loaded again.
            rules.ProcessingRule.RemoveProcessingRuleRow(row);
            rules.WriteXml(ProcessingRulesManager.PathToRules, XmlWriteMode.IgnoreSchema);
            ProcessingRulesManager.Instance.LoadRules();
            Assert.Empty(RuleMatcher.RulesMatching(Path.Combine(work, "a.doc"), plan));
        }
    }
}
