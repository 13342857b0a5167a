using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Threading;
using System.Windows.Forms;
using Galvilix.Interop;
using Xunit;

namespace Gartelix.Tests
{
    /// <summary>
    /// The launcher (JalbeNex.exe), the restore launcher (GartelixRestoreLauncher.exe) and the updater
    /// (ElneRel.exe), each started as a process from an install folder of its own (a copy of bin/:
    /// the programs start the ones they name beside Galvilix.Utility.dll), with its own update build
    /// type at the web stand-in on 127.0.0.1:8750. The programs they start are a recorder that writes
    /// its arguments to &lt;home&gt;/&lt;name&gt;.txt. Clicks are real X clicks (xdotool).
    /// </summary>
    public class LaunchersTests : IDisposable
    {
        const string Web = "http://127.0.0.1:8750/";
        const uint WM_CLOSE = 0x0010;
        static string sRecorder;
        readonly string dir, home = Tools.NewTempDir(), buildType;
        readonly System.Collections.Generic.List<Process> started = new System.Collections.Generic.List<Process>();

        public LaunchersTests()
        {
            dir = Install(out buildType);
        }

        public void Dispose()
        {
            foreach (Process process in started)
                if (!process.HasExited)
                    process.Kill();
            Directory.Delete(dir, true);
        }

        static string Install(out string buildType)
        {
            string dir = Tools.NewTempDir();
            foreach (string file in Directory.GetFiles(Tools.BinDir))
                if (!file.EndsWith(".pdb"))
                    File.Copy(file, Path.Combine(dir, Path.GetFileName(file)));
            foreach (string sub in new string[] { "config", "docs/en-US" })
            {
                Directory.CreateDirectory(Path.Combine(dir, sub));
                foreach (string file in Directory.GetFiles(Path.Combine(Tools.BinDir, sub)))
                    File.Copy(file, Path.Combine(dir, sub, Path.GetFileName(file)));
            }
            buildType = "launchers" + Guid.NewGuid().ToString("N");
            string settings = Path.Combine(dir, "config/BackMeUp.xml");
            File.WriteAllText(settings, File.ReadAllText(settings)
                .Replace("Name=\"BuildType\" Value=\"gartelix\"", "Name=\"BuildType\" Value=\"" + buildType + "\"")
                .Replace("<Section Name=\"Behavior\">", "<Section Name=\"Behavior\"><Key Name=\"UpdateTimerMSecs\" Value=\"8000\" />"));
            return dir;
        }

        static void Recorder(string path)
        {
            if (sRecorder == null)
            {
                string dir = Tools.NewTempDir();
                File.WriteAllText(Path.Combine(dir, "recorder.cs"), "class Recorder { static void Main(string[] args) { " +
                    "System.IO.File.WriteAllLines(System.IO.Path.Combine(System.Environment.GetEnvironmentVariable(\"RECORD_DIR\"), " +
                    "System.IO.Path.GetFileName(System.Environment.GetCommandLineArgs()[0]) + \".txt\"), args); } }");
                Process.Start("mcs", "-out:\"" + Path.Combine(dir, "recorder.exe") + "\" \"" + Path.Combine(dir, "recorder.cs") + "\"").WaitForExit();
                sRecorder = Path.Combine(dir, "recorder.exe");
            }
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.Copy(sRecorder, path, true);
        }

        Process Start(string exe, string args)
        {
            ProcessStartInfo info = new ProcessStartInfo("mono", "\"" + Path.Combine(dir, exe) + "\" " + args);
            info.UseShellExecute = false;
            info.WorkingDirectory = dir;
            info.EnvironmentVariables["HOME"] = home;
            info.EnvironmentVariables["XDG_CONFIG_HOME"] = Path.Combine(home, ".config");
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            info.EnvironmentVariables["RECORD_DIR"] = home;
            info.EnvironmentVariables["PATH"] = Path.Combine(home, "path") + ":" + Environment.GetEnvironmentVariable("PATH");
            started.Add(Process.Start(info));
            return started[started.Count - 1];
        }

        /// <summary>The arguments the recorder named name got, or null when it did not run within seconds.</summary>
        string[] Recorded(string name, int seconds)
        {
            string file = Path.Combine(home, name + ".txt");
            for (int i = 0; i < seconds * 10 && !File.Exists(file); i++)
                Thread.Sleep(100);
            Thread.Sleep(200);
            return File.Exists(file) ? File.ReadAllLines(file) : null;
        }

        static int Window(string title, int seconds)
        {
            int window = User32.FindWindow(null, title);
            for (int i = 0; i < seconds * 10 && window == 0; i++)
            {
                Thread.Sleep(100);
                window = User32.FindWindow(null, title);
            }
            return window;
        }

        string Log(string program)
        {
            string text = "";
            foreach (string file in Directory.GetFiles(Path.Combine(home, ".config/Gartelix/AutoBackup/logs"), program + ".log*"))
                text += File.ReadAllText(file);
            return text;
        }

        static string Xdotool(string args)
        {
            Process xdotool = Process.Start(new ProcessStartInfo("xdotool", args) { UseShellExecute = false, RedirectStandardOutput = true });
            string output = xdotool.StandardOutput.ReadToEnd();
            xdotool.WaitForExit();
            return output;
        }

        /// <summary>Clicks the point (x, y) of the window with this title laid out as width x height, scaled to the size it has.</summary>
        static void Click(string title, int x, int y, int width, int height)
        {
            // The window is found by its title before it is shown and laid out: wait until it is visible.
            string window = Xdotool("search --sync --onlyvisible --name \"^" + title + "$\"").Split('\n')[0];
            Thread.Sleep(1000);
            string shell = Xdotool("getwindowgeometry --shell " + window);
            int actualWidth = int.Parse(shell.Split(new string[] { "WIDTH=" }, StringSplitOptions.None)[1].Split('\n')[0]);
            int actualHeight = int.Parse(shell.Split(new string[] { "HEIGHT=" }, StringSplitOptions.None)[1].Split('\n')[0]);
            Xdotool(string.Format("mousemove --window {0} {1} {2} click 1", window, x * actualWidth / width, y * actualHeight / height));
        }

        static void Post(string path, string form)
        {
            using (WebClient client = new WebClient())
            {
                client.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";
                client.UploadString(Web + path, form);
            }
        }

        /// <summary>Stands for the running monitor: a window named as BMUMonitorShell that notes the launcher's quit message.</summary>
        class MonitorWindow : Form
        {
            public readonly uint QuitMessage = User32.RegisterWindowMessage("QuitGartelixAutoBackup");
            public readonly ManualResetEvent Quit = new ManualResetEvent(false);

            protected override void WndProc(ref Message m)
            {
                if ((uint)m.Msg == QuitMessage)
                    Quit.Set();
                base.WndProc(ref m);
            }
        }

        [Fact]
        public void LauncherWithoutTheAdminValueShowsAccessDeniedAndEnds()
        {
            Recorder(Path.Combine(dir, "GartelixBackup.exe"));
            Process launcher = Start("JalbeNex.exe", "");
            int box = Window("Access to Gartelix denied", 60);
            Assert.NotEqual(0, box);
            User32.SendMessage(box, WM_CLOSE, 0, 0);
            Assert.True(launcher.WaitForExit(30000));
            Assert.Null(Recorded("GartelixBackup.exe", 1));
        }

        [Fact]
        public void LauncherAsksTheMonitorToQuitAndStartsItWithTheUpdate()
        {
            Recorder(Path.Combine(dir, "GartelixBackup.exe"));
            // The installer's part: the admin value under the registry base, set through the registry.
            Process.Start(new ProcessStartInfo("csharp", "-e 'Microsoft.Win32.Registry.CurrentUser.CreateSubKey(@\"Software\\Gartelix\\AutoBackup\").SetValue(\"admin\", \"1\");'")
                { UseShellExecute = false, EnvironmentVariables = { ["HOME"] = home } }).WaitForExit();
            string url = Web + "update/files/GartelixSetup.exe";
            Post("update/release", "build_type=" + buildType + "&number=1.0.7.0&description=" + Uri.EscapeDataString("Faster \"backups\"") + "&url=" + Uri.EscapeDataString(url));

            MonitorWindow monitor = new MonitorWindow();
            monitor.Text = "BMUMonitorShell";
            new Thread(delegate() { Application.Run(monitor); }).Start();
            try
            {
                Assert.NotEqual(0, Window("BMUMonitorShell", 30));
                // A value with a space reaches the monitor as one argument.
                Assert.True(Start("JalbeNex.exe", "-silent -configureDrive \"/media/My Disk\"").WaitForExit(60000));
                Assert.True(monitor.Quit.WaitOne(5000));
                Assert.Equal(new string[] { "--silent", "--configureDrive", "/media/My Disk", "-Update=True", "-url=" + url, "-ver=1.0.7.0", "-Desc=Faster 'backups'" },
                    Recorded("GartelixBackup.exe", 10));
            }
            finally
            {
                monitor.BeginInvoke(new MethodInvoker(monitor.Close));
            }
        }

        [Fact]
        public void RestoreLauncherSecondStartEndsAtOnce()
        {
            Process first = Start("GartelixRestoreLauncher.exe", "");
            Assert.NotEqual(0, Window("Restore files", 60));
            Assert.True(Start("GartelixRestoreLauncher.exe", "").WaitForExit(30000));
            Assert.False(first.HasExited);
        }

        [Fact]
        public void RestoreLauncherHelpOpensAndStandardRestoreStartsTheWizard()
        {
            Recorder(Path.Combine(dir, "GartelixRestore.exe"));
            // CheapHelp hands the guide to iexplore.exe, found on the PATH: here a script that notes its argument.
            string browser = Path.Combine(home, "path/iexplore.exe");
            Directory.CreateDirectory(Path.GetDirectoryName(browser));
            File.WriteAllText(browser, "#!/bin/sh\nprintf '%s\\n' \"$@\" > \"$RECORD_DIR/iexplore.exe.txt\"\n");
            Process.Start("chmod", "+x \"" + browser + "\"").WaitForExit();
            Process launcher = Start("GartelixRestoreLauncher.exe", "");
            Assert.NotEqual(0, Window("Restore files", 60));
            Click("Restore files", 52, 302, 460, 322);
            Assert.Equal(new string[] { "file://" + dir + "/docs/en-US/GartelixAutoBackupUserGuide.en-US.htm#Restoring_backed-up_files" },
                Recorded("iexplore.exe", 20));
            Click("Restore files", 382, 146, 460, 322);
            Assert.NotNull(Recorded("GartelixRestore.exe", 20));
            Assert.True(launcher.WaitForExit(20000));
        }

        [Fact]
        public void RestoreLauncherOneClickRestoreIsNotInstalledHere()
        {
            Process launcher = Start("GartelixRestoreLauncher.exe", "");
            Assert.NotEqual(0, Window("Restore files", 60));
            Click("Restore files", 382, 220, 460, 322);
            Assert.True(launcher.WaitForExit(20000));
            Assert.Contains("Application doesn't exist: " + Path.Combine(dir, "GartelixOneClickRestore.exe"), Log("DorlaNo.exe"));
        }

        [Fact]
        public void UpdaterWithoutUpdateEnds()
        {
            Assert.True(Start("ElneRel.exe", "").WaitForExit(60000));
            Assert.Contains("update result = NoUpdates", Log("ElneRel.exe"));
        }

        /// <summary>Publishes an update the updater downloads itself; with installer, the server holds it.</summary>
        string Publish(string installer)
        {
            string name = "GartelixSetup" + Guid.NewGuid().ToString("N") + ".exe";
            if (installer != null)
                using (WebClient client = new WebClient())
                    client.UploadData(Web + "update/files/" + name, "PUT", File.ReadAllBytes(installer));
            Post("update/release", "build_type=" + buildType + "&number=1.0.9.0&direct_download=True&url=" + Uri.EscapeDataString(Web + "update/files/" + name));
            return name;
        }

        [Fact]
        public void UpdaterDownloadsTheUpdateAndInstallsItAndStartedAgainChecksAgain()
        {
            Recorder(Path.Combine(home, "setup.exe"));
            string installer = Publish(Path.Combine(home, "setup.exe"));
            Process updater = Start("ElneRel.exe", "");
            Assert.NotEqual(0, Window("Gartelix update", 60));
            Assert.True(File.Exists(Path.Combine(home, ".config/Gartelix/AutoBackup/temp", installer)));
            Click("Gartelix update", 207, 98, 400, 124);
            Assert.NotNull(Recorded(installer, 30));
            Assert.True(updater.WaitForExit(30000));

            // The install is over, so the next start checks again and offers the update still published.
            Start("ElneRel.exe", "");
            Assert.NotEqual(0, Window("Gartelix update", 60));
            Assert.DoesNotContain("Dowloading update right now", Log("ElneRel.exe"));
        }

        [Fact]
        public void UpdaterInstallsAnUpdateDownloadedBefore()
        {
            // The server does not hold this installer: only the copy downloaded before can be installed.
            string installer = Publish(null);
            Recorder(Path.Combine(home, ".config/Gartelix/AutoBackup/temp", installer));
            Start("ElneRel.exe", "");
            Assert.NotEqual(0, Window("Gartelix update", 60));
            Click("Gartelix update", 207, 98, 400, 124);
            Assert.NotNull(Recorded(installer, 30));
        }

        [Fact]
        public void UpdaterEndsWhenTheUpdateCannotBeDownloadedAndLeavesTheMonitorRunning()
        {
            // The server does not hold the installer offered, and none was downloaded before.
            Publish(null);
            // A copy of sleep under the name of the config's ProcessName stands for the running monitor.
            string fake = Path.Combine(home, "GartelixBackup");
            File.Copy("/bin/sleep", fake);
            Process.Start("chmod", "+x \"" + fake + "\"").WaitForExit();
            Process monitor = Process.Start(fake, "300");
            started.Add(monitor);
            Assert.True(Start("ElneRel.exe", "").WaitForExit(60000));
            Assert.False(monitor.HasExited, "the running monitor was ended");
            Assert.DoesNotContain("launching updates from", Log("ElneRel.exe"));
        }

        [Fact]
        public void UpdaterRemindsLaterOnlyWhenTheTimeHasPassed()
        {
            // config/BackMeUp.xml of the install folder: remind after Behavior/UpdateTimerMSecs = 8 s.
            Recorder(Path.Combine(home, "setup.exe"));
            string installer = Publish(Path.Combine(home, "setup.exe"));
            Start("ElneRel.exe", "");
            Assert.NotEqual(0, Window("Gartelix update", 60));
            Click("Gartelix update", 329, 98, 400, 124);
            for (int i = 0; i < 50 && User32.FindWindow(null, "Gartelix update") != 0; i++)
                Thread.Sleep(100);

            Process second = Start("ElneRel.exe", "");
            for (int i = 0; i < 300 && !Log("ElneRel.exe").Contains("Not yet time to remind user"); i++)
                Thread.Sleep(100);
            Assert.Contains("Not yet time to remind user", Log("ElneRel.exe"));
            Assert.Equal(0, User32.FindWindow(null, "Gartelix update"));
            second.Kill();

            // The first one's reminder comes when the time has passed.
            Assert.NotEqual(0, Window("Gartelix update", 30));
            Assert.Null(Recorded(installer, 0));
        }
    }
}
