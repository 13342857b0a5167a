using System;
using System.Diagnostics;
using System.IO;
using Galvilix.Utility;
using Microsoft.Win32;
using Xunit;

namespace Gartelix.Tests
{
    /// <summary>DraveDor.exe's four commands, each run as its own process on data made here.</summary>
    public class DraveDorTests
    {
        static string Run(string arg, string home)
        {
            ProcessStartInfo info = new ProcessStartInfo("mono", "\"" + Path.Combine(Tools.BinDir, "DraveDor.exe") + "\" " + arg);
            info.UseShellExecute = false;
            info.EnvironmentVariables["HOME"] = home;
            info.EnvironmentVariables["XDG_CONFIG_HOME"] = Path.Combine(home, ".config");
            info.EnvironmentVariables["XDG_DATA_HOME"] = Path.Combine(home, ".local/share");
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            using (Process p = Process.Start(info))
                p.WaitForExit(60000);
            string logs = Path.Combine(home, ".local/share/temp/logs");
            string text = "";
            foreach (string f in Directory.GetFiles(logs, "DraveDor.exe.log*"))
                text += File.ReadAllText(f);
            return text;
        }

        [Fact]
        public void RemoveDeletesDataAndInstancesAndLogsIt()
        {
            string home = Tools.NewTempDir();
            string instances = Path.Combine(home, ".config/Gartelix/AutoBackup/instances/plan1");
            Directory.CreateDirectory(instances);
            File.WriteAllText(Path.Combine(instances, "plan1.xml"), "<plan/>");
            string log = Run("--r", home);
            Assert.False(Directory.Exists(Path.Combine(home, ".config/Gartelix")));
            Assert.Contains("About to remove path", log);
        }

        [Fact]
        public void KillEndsTheNamedProcesses()
        {
            string home = Tools.NewTempDir();
            // App.config names GartelixBackup; a copy of sleep under that name stands for it.
            string fake = Path.Combine(home, "GartelixBackup");
            File.Copy("/bin/sleep", fake);
            File.SetAttributes(fake, FileAttributes.Normal);
            Process.Start("chmod", "+x \"" + fake + "\"").WaitForExit();
            Process victim = Process.Start(fake, "300");
            try
            {
                string log = Run("--k", home);
                Assert.True(victim.WaitForExit(5000));
                Assert.Contains("Quit Gartelix AutoBackup processes.", log);
            }
            finally
            {
                if (!victim.HasExited)
                    victim.Kill();
            }
        }

        [Fact]
        public void MigrationMovesOlderPlans()
        {
            string home = Tools.NewTempDir();
            // AppName AutoBackup: plans of 2.5 under CommonApplicationData move to the data folder.
            string common = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            string old = Path.Combine(common, "Gartelix/AutoBackup/instances/p1");
            Directory.CreateDirectory(old);
            File.WriteAllText(Path.Combine(old, "p1.xml"), "<plan/>");
            string log = Run("--m", home);
            Assert.True(File.Exists(Path.Combine(home, ".config/Gartelix/AutoBackup/instances/p1/p1.xml")));
            Assert.False(Directory.Exists(Path.Combine(common, "Gartelix/AutoBackup")));
            Assert.Contains("update from Gartelix Autobackup 2.5.", log);
        }

        [Fact]
        public void LaunchSurveyOpensTheUninstallUrl()
        {
            string home = Tools.NewTempDir();
            string page = Path.Combine(home, "survey.sh");
            string mark = Path.Combine(home, "opened");
            File.WriteAllText(page, "#!/bin/sh\ntouch \"" + mark + "\"\n");
            Process.Start("chmod", "+x \"" + page + "\"").WaitForExit();
            string saved = Environment.GetEnvironmentVariable("HOME");
            // Where and as the monitor's SetRegistry writes it.
            RegistryConfigInfo registry = RegistryConfigInfo.Instance;
            registry.SetValue(Registry.Users, registry.UsersRegistryBase, RegistryConfigInfo.UninstallURL, page);
            try
            {
                string log = Run("--l", home);
                Assert.Contains("Launch survey page.", log);
                Assert.True(File.Exists(mark));
            }
            finally
            {
                registry.DeleteValue(Registry.Users, registry.UsersRegistryBase, RegistryConfigInfo.UninstallURL);
            }
        }
    }
}
