using System;
using System.Collections;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Reflection;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Threading;
using System.Windows.Forms;
using Galvilix.BMU.Tools;
using Galvilix.EvriMex;
using Galvilix.EvriMex.DataAccess;
using Galvilix.EvriMex.MessageQueue;
using Galvilix.EvriMex.Providers;
using Galvilix.EvriMex.UI;
using Galvilix.EvriMex.Utility;
using Galvilix.Interop;
using Galvilix.Utility;
using Xunit;
using Message = Galvilix.EvriMex.MessageQueue.Message;
using static Gartelix.Tests.Tools;

namespace Gartelix.Tests
{
    /// <summary>
    /// The service's part for the tray monitor: an engine with one folder plan ("Docs"), published
    /// as the service publishes it, at the address GartelixBackup.exe.config names
    /// (ipc://GartelixServer/GartelixEngine).
    /// </summary>
    public class MonitorEngine : IDisposable
    {
        public readonly string Root = Tools.NewTempDir();
        public EngineController Engine;
        public Guid Plan;
        IpcChannel mChannel;

        readonly string mOldConfigHome = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
        static readonly string sRegistry = ConfigManager.Instance.PathToConfig(@"providers/RegisteredProviders.xml");
        readonly string mOldRegistry = File.ReadAllText(sRegistry);

        public MonitorEngine()
        {
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Root, "config"));
        }

        /// <summary>The plan and the engine, published.</summary>
        public void Start()
        {
            Directory.CreateDirectory(Path.Combine(Root, "store"));
            Plan = EngineTests.MakePlan(Root, Path.Combine(Root, "store"));
            mChannel = new IpcChannel("GartelixServer");
            ChannelServices.RegisterChannel(mChannel, false);
            Engine = new EngineController(Path.Combine(Root, "BackMeUp.xml"));
            Engine.ChangeManager = FSWatcherChangeManagerFactory.Instance.GetChangeManager();
            Engine.Start();
            // An earlier test's shell may have taken a reference of the real service's engine (uri "GartelixEngine")
            // from its events: Mono keeps that client identity under the same uri until the uri is dialled again,
            // and would refuse this engine the name. Only this process is both the service's client and an engine host.
            Hashtable uris = (Hashtable)typeof(RemotingServices).GetField("uri_hash", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            lock (uris)
                if (uris["GartelixEngine"] != null && uris["GartelixEngine"].GetType().Name == "ClientIdentity")
                    uris.Remove("GartelixEngine");
            RemotingServices.Marshal(Engine, "GartelixEngine");
        }

        public void Dispose()
        {
            if (Engine != null)
            {
                RemotingServices.Disconnect(Engine);
                Engine.Stop();
                Engine.Dispose();
                ChannelServices.UnregisterChannel(mChannel);
            }
            File.WriteAllText(sRegistry, mOldRegistry);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", mOldConfigHome);
        }

        /// <summary>A second plan, as the wizard leaves one: its settings, then the engine is told.</summary>
        public Guid AddPlan()
        {
            Guid id = EngineTests.MakePlan(Root, Path.Combine(Root, "store"));
            Engine.ProviderInstanceChanged(id, false);
            return id;
        }
    }

    /// <summary>
    /// The tray monitor's jobs: the program started from bin/ as a process, and its shell driven in
    /// this process as BMUMonitorApp drives it, attached to the engine over IPC. Dialogs are
    /// answered by a timer on the test's thread.
    /// </summary>
    [Collection("Obveto")]
    public class MonitorTests : IDisposable
    {
        const string Web = "http://127.0.0.1:8750/";
        readonly MonitorEngine service = new MonitorEngine();
        readonly HybridDictionary options = new HybridDictionary(true);
        BMUMonitorShell shell;

        public MonitorTests()
        {
            // The trial the installer writes; the shell is made before the plan exists.
            TimeBomb.CreateRegistryTimeBomb(31);
            options["no_ui"] = true;
            shell = new BMUMonitorShell(options);
        }

        public void Dispose()
        {
            foreach (System.Windows.Forms.Timer timer in answers)
                timer.Stop();
            foreach (Form form in new ArrayList(Application.OpenForms))
                if (form != shell)
                    form.Dispose();
            shell.Dispose();
            service.Dispose();
        }

        /// <summary>The shell started as BMUMonitorApp.DoMain starts it, without the splash window.</summary>
        BMUMonitorShell Shell()
        {
            service.Start();
            shell.Show();
            shell.Hide();
            return shell;
        }

        static T Open<T>() where T : Form
        {
            foreach (Form form in Application.OpenForms)
                if (form is T)
                    return (T)form;
            return null;
        }

        static bool Pump(Func<bool> condition, int seconds = 10)
        {
            for (int i = 0; i < seconds * 10 && !condition(); i++)
            {
                Application.DoEvents();
                Thread.Sleep(100);
            }
            return condition();
        }

        /// <summary>Once a window of type T opens, hands it to answer (on the UI thread).</summary>
        readonly ArrayList answers = new ArrayList();

        void Answer<T>(Action<T> answer) where T : Form
        {
            answers.Add(WhenOpen(answer));
        }

        static void Click(Control control)
        {
            typeof(Control).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(control, new object[] { EventArgs.Empty });
        }

        /// <summary>GartelixBackup.exe from bin/, in a home of its own; a new machine has a registry of its own too.</summary>
        static Process Start(string home, string args, bool newMachine = false)
        {
            ProcessStartInfo info = new ProcessStartInfo("mono", "GartelixBackup.exe " + args);
            info.UseShellExecute = false;
            info.WorkingDirectory = Tools.BinDir;
            info.EnvironmentVariables["HOME"] = home;
            info.EnvironmentVariables["XDG_CONFIG_HOME"] = Path.Combine(home, ".config");
            if (newMachine)
                info.EnvironmentVariables["MONO_REGISTRY_PATH"] = Path.Combine(home, "registry");
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            return Process.Start(info);
        }

        static string Log(string home)
        {
            return File.ReadAllText(Directory.GetFiles(Path.Combine(home, ".config/Gartelix/AutoBackup/logs"), "GartelixBackup.exe.log*")[0]);
        }

        [Fact]
        public void ProgramStartsInTheInstallersTrialOnceAndQuitsOnTheLaunchersMessage()
        {
            // The backup service, started as the README starts it, with one plan.
            Directory.CreateDirectory(Path.Combine(service.Root, "store"));
            EngineTests.MakePlan(service.Root, Path.Combine(service.Root, "store"));
            int pid = ServiceTests.StartService(service.Root);
            // A new account: no plan settings yet.
            string home = Tools.NewTempDir();
            // As the launcher starts it when an update is out.
            Process monitor = Start(home, "--no_ui -Update=True -url=" + Web + "download -ver=1.2.0.0 -Desc=Faster");
            try
            {
                Assert.True(Pump(() => User32.FindWindow(null, "BMUMonitorShell") != 0, 60));
                Process second = Start(home, "--no_ui");
                bool secondEnded = second.WaitForExit(60000);
                if (!secondEnded)
                    second.Kill();
                Assert.True(secondEnded);
                Assert.False(monitor.HasExited);
                // It serves the user's folders to the service's file-copy provider, at the address the provider dials.
                FSFileStore2Factory factory = (FSFileStore2Factory)Activator.GetObject(typeof(FSFileStore2Factory), "pipe://EvriMex_FS2Proxy/EvriMex_FSFileStore2Factory");
                Assert.True(Pump(() => { try { return factory.GetFileStore(Path.Combine(service.Root, "store"), "user.machine") != null; } catch (IOException) { return false; } }, 60));

                User32.SendMessage(User32.FindWindow(null, "BMUMonitorShell"), User32.RegisterWindowMessage("QuitGartelixAutoBackup"), 0, 0);
                Assert.True(monitor.WaitForExit(60000));
            }
            finally
            {
                if (!monitor.HasExited)
                    monitor.Kill();
                Process.Start("kill", pid.ToString()).WaitForExit();
                Assert.True(Pump(() => !Directory.Exists("/proc/" + pid), 30));
            }
            string log = Log(home);
            Assert.DoesNotContain("Software expired", log);
            Assert.Contains("Quit message received", log);
            Assert.Contains("CheckBackupPlans() - 1 backup plans", log);
            Assert.Contains("DoMain() - Update is available: " + Web + "download", log);
            // The plan information reached the product's web service (the stand-in on 127.0.0.1:8750).
            Assert.Contains("LogPlanInformation() - Plan information sent", log);
        }
        [Fact]
        public void AStartWithoutTheTrialRecordShowsTheTrialAsExpired()
        {
            // A new machine that the installer did not pass: no trial record, no plans.
            string home = Tools.NewTempDir();
            Process monitor = Start(home, "--no_ui", true);
            try
            {
                Assert.True(Pump(() => User32.FindWindow(null, "Gartelix AutoBackup Monitor evaluation") != 0, 60));
            }
            finally
            {
                monitor.Kill();
            }
            Assert.Contains("NotifyIfExpired() - Software expired", Log(home));
        }

        [Fact]
        public void WithoutPlansTheConfigurationWizardOpens()
        {
            BMUMonitorShell s = Shell();
            File.Delete(ConfigManager.Instance.PathToInstanceSettings(service.Plan.ToString()));
            service.Engine.ProviderInstanceChanged(service.Plan, false);
            Assert.True(Pump(() => s.EngineController.EnumMessageSinkControllers().Length == 0, 30));
            string title = null;
            Answer<Galvilix.BMU.Configuration.ConfigWizard>(wizard =>
            {
                title = wizard.Text;
                wizard.Close();
            });
            s.ConfigureIfNecessary();
            Assert.False(string.IsNullOrEmpty(title));
        }

        static void ClickLink(LinkLabel link)
        {
            typeof(LinkLabel).GetMethod("OnLinkClicked", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(link, new object[] { new LinkLabelLinkClickedEventArgs(link.Links[0]) });
        }

        static Microsoft.Windows.Forms.Navigation.Page Page(Galvilix.BMU.Configuration.ConfigWizard wizard)
        {
            return Field<Microsoft.Windows.Forms.Navigation.Frame>(wizard, "mFrame").CurrentPage;
        }

        /// <summary>
        /// File -> New backup plan as the user goes through it: the wizard opens on the provider's page,
        /// where the plan's folder is picked; choose does Next and answers what it asks, then Next and Done.
        /// </summary>
        void NewBackupPlan(string dest, Action<Galvilix.BMU.Configuration.ConfigWizard> choose)
        {
            Answer<Galvilix.BMU.Configuration.ConfigWizard>(wizard =>
            {
                object panel = Field<ProviderConfigPanelContainer>(Page(wizard), "mProviderConfigPanelContainer").GetConfigPanel();
                Answer<DriveFolderBrowser>(browser =>
                {
                    TreeView tree = Field<TreeView>(browser, "treeView1");
                    TreeNode node = tree.Nodes[0];
                    foreach (string folder in dest.Substring(1).Split('/'))
                    {
                        node.Expand();
                        foreach (TreeNode child in node.Nodes)
                            if (child.Text == folder)
                                node = child;
                    }
                    tree.SelectedNode = node;
                    Field<Button>(browser, "selectBtn").PerformClick();
                });
                ClickLink(Field<LinkLabel>(panel, "mBackupDestinationLinkLabel"));
                choose(wizard);
                wizard.mButton2.PerformClick();
                wizard.mButton2.PerformClick();
            });
            // A wizard still open after two minutes is closed, so the test fails instead of hanging.
            System.Windows.Forms.Timer guard = new System.Windows.Forms.Timer();
            guard.Interval = 120000;
            guard.Tick += delegate { for (int i = Application.OpenForms.Count - 1; i >= 0; i--) if (Application.OpenForms[i] != shell) Application.OpenForms[i].Close(); };
            answers.Add(guard);
            guard.Start();
            Field<MenuItem>(Open<GartelixMain>(), "mNewBackupMenuItem").PerformClick();
            guard.Stop();
        }

        /// <summary>
        /// A new user's plan, made as the user makes it: the plan's folder, then the page's own ticks
        /// and Done. The monitor saves the plan, the backup service (started as the README starts it)
        /// backs a file of My Documents up into the plan's folder, and no nameless plan is left. After a reinstall
        /// (the account's plans and rules gone, the destination kept) a new plan on the same folder goes
        /// on with that backup, chosen in the Existing Backups dialog: the restore wizard lists what it
        /// held, the older version too, and restores that version, decrypted with the plan's own key.
        /// </summary>
        [Fact]
        public void ANewUserMakesAPlanFromFileNewBackupPlanAndAfterAReinstallGoesOnWithItsBackup()
        {
            // A new account as the installer leaves it; the temp folder is on the blacklist, so the
            // user's folders are in the home folder.
            Directory.CreateDirectory(ConfigManager.Instance.InstanceDir);
            ProcessingRulesManager.PathToRules = ConfigManager.Instance.AppDataPath("BackupRules.xml");
            ProcessingRulesManager.Instance.LoadRules();
            string home = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "gtx-" + Guid.NewGuid().ToString("N"));
            string letters = Path.Combine(home, "letters");
            string aunt = Path.Combine(letters, "aunt.txt");
            // The plan's folder is outside My Documents (the home folder here), as on another disk.
            string dest = Path.Combine(Path.GetDirectoryName(Environment.GetFolderPath(Environment.SpecialFolder.Personal)), "gtx-backup-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(letters);
            Directory.CreateDirectory(dest);
            File.WriteAllText(aunt, "Dear aunt");
            // A copy in a folder of its own: the store will hold its content, but not its folder.
            Directory.CreateDirectory(Path.Combine(letters, "copies"));
            File.WriteAllText(Path.Combine(letters, "copies", "aunt.txt"), "Dear aunt");
            int pid = ServiceTests.StartService(service.Root);
            string counted = null;
            try
            {
                shell.Show();
                shell.Hide();
                shell.ShowBackupMonitor();
                NewBackupPlan(dest, wizard =>
                {
                    // A drive's plan is secure: Next asks for the password that encrypts it.
                    Answer<Galvilix.EvriMex.UI.SetPasswordDialog>(dialog =>
                    {
                        dialog.Password.Text = "aunt-pw";
                        Field<TextBox>(dialog, "mConfirmTextBox").Text = "aunt-pw";
                        ((Button)dialog.AcceptButton).PerformClick();
                    });
                    wizard.mButton2.PerformClick();
                    // What to back up: the page's own ticks (My Documents, My Pictures), and its count of their files.
                    ListViewItem docs = Field<QuickPickListView>(Page(wizard), "mQuickPickListView").Items[0];
                    Pump(() => docs.SubItems[1].Text.Length > 0 && docs.SubItems[1].Text != "0", 30);
                    counted = docs.Text + ": " + docs.SubItems[1].Text;
                });
                Assert.Matches("^My Documents: [1-9]", counted);

                // Encrypted in the destination under its own name, and so is the copy.
                Assert.True(Pump(() => Directory.GetFiles(dest, "*aunt.txt*", SearchOption.AllDirectories).Length == 2, 60));
                Assert.NotEqual("Dear aunt", File.ReadAllText(Directory.GetFiles(dest, "*aunt.txt*", SearchOption.AllDirectories)[0]));
                IMessageSinkController plan = Assert.Single(shell.EngineController.EnumMessageSinkControllers());
                Assert.Equal(Environment.UserName + "." + Environment.MachineName, plan.GetName());
                // Plans are folders: no nameless plan file (instances/.xml) beside them.
                Assert.Empty(Directory.GetFiles(ConfigManager.Instance.InstanceDir));
                // One folder for the plan: its settings and its manifest side by side, as the shell extension reads them.
                string planDir = Assert.Single(Directory.GetDirectories(ConfigManager.Instance.InstanceDir));
                Assert.True(Pump(() => File.Exists(Path.Combine(planDir, "manifest.db3"))));
                // "Send my settings", ticked on the confirm page, sent the plan's settings and rules.
                Assert.True(Pump(() => new WebClient().DownloadString(Web + "errors/cases").Contains(Path.GetFileName(dest)), 30));

                // A second version, then the plan's manifest is kept in its backup once the pass is done.
                File.WriteAllText(aunt, "Dear aunt, again");
                Assert.True(Pump(() => ((IBackupProvider)plan.GetProvider()).EnumerateInstances(aunt, false).Length == 2, 60));
                string stored = Path.Combine(Path.GetDirectoryName(Directory.GetFiles(dest, "*.jim", SearchOption.AllDirectories)[0]), "manifest.db3");
                Assert.True(Pump(() => File.Exists(stored) && File.GetLastWriteTimeUtc(stored) >= File.GetLastWriteTimeUtc(Path.Combine(planDir, "manifest.db3")), 30));

                // A reinstall: the monitor and the service stop, the account's plans and rules are
                // gone, the destination stays; then the service and the monitor start again.
                Open<GartelixMain>().Dispose();
                shell.Dispose();
                Process.Start("kill", pid.ToString()).WaitForExit();
                Assert.True(Pump(() => !Directory.Exists("/proc/" + pid), 30));
                Directory.Delete(ConfigManager.Instance.InstanceDir, true);
                Directory.CreateDirectory(ConfigManager.Instance.InstanceDir);
                File.Delete(ProcessingRulesManager.PathToRules);
                ProcessingRulesManager.Instance.LoadRules();
                pid = ServiceTests.StartService(service.Root);
                shell = new BMUMonitorShell(options);
                shell.Show();
                shell.Hide();
                shell.ShowBackupMonitor();
                NewBackupPlan(dest, wizard =>
                {
                    // The destination holds the old plan's backup: the user goes on with it, giving its password.
                    Answer<SelectStoreJobForm>(form =>
                    {
                        Field<ListBox>(form, "mJobsListBox").SelectedIndex = 1;
                        Field<Button>(form, "mOKButton").PerformClick();
                    });
                    Answer<AskPassword>(dialog =>
                    {
                        dialog.Password.Text = "aunt-pw";
                        ((Button)dialog.AcceptButton).PerformClick();
                    });
                    wizard.mButton2.PerformClick();
                });
                // Once the new plan has taken the job's manifest back, the restore wizard lists what the job held.
                Assert.True(Pump(() => Array.Exists(shell.EngineController.EnumMessageSinkControllers(), p => ((IBackupProvider)p.GetProvider()).FileExists(aunt)), 60));
                string[] listed = null;
                string restored = Path.Combine(home, "restored");
                Directory.CreateDirectory(restored);
                RestoreTests.Run((wizard, page) =>
                {
                    listed = RestoreTests.Listed(page);
                    RestoreTests.RestoreTo(wizard, page, restored, "aunt.txt in 1 version earlier");
                });
                Assert.Contains("aunt.txt in " + letters, listed);
                Assert.Contains("aunt.txt in 1 version earlier", listed);
                Assert.Equal("Dear aunt", File.ReadAllText(Path.Combine(restored, letters.TrimStart('/'), "aunt.txt")));
            }
            finally
            {
                Process.Start("kill", pid.ToString()).WaitForExit();
                Assert.True(Pump(() => !Directory.Exists("/proc/" + pid), 30));
                Directory.Delete(home, true);
                Directory.Delete(dest, true);
            }
        }

        /// <summary>
        /// The shell extension's request (a Pro install watches for it): add a folder to a plan. The monitor
        /// adds it to the plan's rules and takes the request away.
        /// </summary>
        [Fact]
        public void ShellExtensionRequestAddsAFolderToThePlan()
        {
            typeof(BMUMonitorShell).GetField("mProductLevel", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(shell, "33E4843A-9FFD-4696-B776-17479D844DC4");
            BMUMonitorShell s = Shell();
            string folder = Path.Combine(service.Root, "Photos");
            RegistryConfigInfo registry = RegistryConfigInfo.Instance;
            registry.SetValue(registry.ShellExtKey, RegistryConfigInfo.ABShellExtRequest, "<?xml version=\"1.0\"?><addb plan=\"" + service.Plan + ".xml\" path=\"" + folder + "\" />");
            Assert.True(Pump(() => Array.Exists(ProcessingRulesHelper.GetPathsForInstance(ProcessingRulesManager.Instance.Rules, service.Plan), p => p.Path == folder + "\\")));
            Assert.Equal(string.Empty, registry.GetValue(registry.ShellExtKey, RegistryConfigInfo.ABShellExtRequest, string.Empty));
        }

        [Fact]
        public void TrayMenuPausesAndResumesAllAndKeepsItsOptions()
        {
            BMUMonitorShell s = Shell();
            MenuItem pause = Field<MenuItem>(s, "mSuspendBackupsMenuItem");
            Field<MenuItem>(s, "mResumeManuallyMenuItem").PerformClick();
            Assert.True(Pump(() => service.Engine.GetStatus() == StatusCode.Suspended));
            Assert.Equal(0, pause.MenuItems.Count);
            pause.PerformClick();
            Assert.True(Pump(() => service.Engine.GetStatus() != StatusCode.Suspended));
            Field<MenuItem>(s, "mSystemIdleMenuItem").PerformClick();
            Assert.True(Pump(() => service.Engine.GetStatus() == StatusCode.Suspended));
            Assert.True(Field<System.Windows.Forms.Timer>(s, "mSystemIdleTimer").Enabled);
            pause.PerformClick();
            Assert.True(Pump(() => service.Engine.GetStatus() != StatusCode.Suspended));

            MenuItem summary = Field<MenuItem>(s, "mShowDailySummaryMenuItem");
            bool shown = summary.Checked;
            summary.PerformClick();
            Assert.Equal((!shown).ToString(), ConfigManager.Instance.GetSettingStr(ConfigManager.ConfigFile.User, "Behavior", "ShowDailySummary", ""));
            MenuItem autoDelete = Field<MenuItem>(s, "mAutoDeleteMenuItem");
            Answer<MsgBox>(box => box.DialogResult = DialogResult.Cancel);
            autoDelete.PerformClick();
            Assert.False(autoDelete.Checked);
            Answer<MsgBox>(box => box.DialogResult = DialogResult.OK);
            autoDelete.PerformClick();
            Assert.Equal(bool.TrueString, ConfigManager.Instance.GetSettingStr(ConfigManager.ConfigFile.User, "Behavior", "AutoDelete", ""));

            Field<MenuItem>(s, "mSendLogFilesMenuItem").PerformClick();
            Assert.Contains("Log files of " + Environment.MachineName, new WebClient().DownloadString(Web + "errors/cases"));
            Answer<MsgBox>(box => box.DialogResult = DialogResult.Cancel);
            Field<MenuItem>(s, "mExitMenuItem").PerformClick();
            Assert.False(s.ShuttingDown);
        }

        [Fact]
        public void ManagerWindowShowsThePlanItsLogAndOnlyTheOptionsOfThisEdition()
        {
            BMUMonitorShell s = Shell();
            s.ShowBackupMonitor();
            GartelixMain main = Open<GartelixMain>();
            BackupDestinationActivityPanel panel = (BackupDestinationActivityPanel)Assert.Single(Field<FlowLayoutPanel>(main, "mPlansPanel").Controls);
            Assert.Equal("Docs", panel.DestinationName);
            // Verify and pause are the Pro edition's: this product level hides them.
            Assert.False(Field<PictureBox>(panel, "mVerifyOption").Visible);
            Assert.False(Field<PictureBox>(panel, "mPauseScheduleOption").Visible);
            panel.Select();
            Assert.True(Pump(() => main.SelectedBackupPlan == panel));

            bool hide = Convert.ToBoolean(ConfigManager.Instance.GetSettingStr(ConfigManager.ConfigFile.Monitor, "Behavior", "HideTransientErrors", bool.TrueString));
            Answer<ErrorLogDlg>(dialog =>
            {
                // Hiding them warns first.
                if (!hide)
                    Answer<MsgBox>(box => box.DialogResult = DialogResult.OK);
                Field<CheckBox>(dialog, "mHideTransientCheckBox").Checked = !hide;
                Click(Field<Control>(dialog, "mCloseButton"));
            });
            Click(Field<PictureBox>(panel, "mShowLogOption"));
            Assert.Equal((!hide).ToString(), ConfigManager.Instance.GetSettingStr(ConfigManager.ConfigFile.Monitor, "Behavior", "HideTransientErrors", ""));
        }

        /// <summary>
        /// A Pro plan's panel: verify now, a daily schedule and back up now, cancel; change files and
        /// settings (the wizard on the plan), change password, open the destination, clear the log.
        /// </summary>
        [Fact]
        public void ProPlanPanelVerifiesSchedulesBacksUpChangesThePlanAndClearsItsLog()
        {
            typeof(BMUMonitorShell).GetField("mProductLevel", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(shell, "33E4843A-9FFD-4696-B776-17479D844DC4");
            BMUMonitorShell s = Shell();
            s.ShowBackupMonitor();
            GartelixMain main = Open<GartelixMain>();
            BackupDestinationActivityPanel panel = (BackupDestinationActivityPanel)Field<FlowLayoutPanel>(main, "mPlansPanel").Controls[0];
            ProxyMessageSinkController msc = (ProxyMessageSinkController)panel.MessageSinkController;
            string plan = service.Plan.ToString();
            panel.Select();
            Assert.True(Pump(() => main.SelectedBackupPlan == panel));
            Assert.True(Field<PictureBox>(panel, "mVerifyOption").Visible && Field<PictureBox>(panel, "mPauseScheduleOption").Visible);

            // While all is paused the verification waits to run.
            Assert.True(Pump(() => !msc.NeedsVerification(), 30));
            Field<MenuItem>(s, "mResumeManuallyMenuItem").PerformClick();
            Assert.True(Pump(() => service.Engine.GetStatus() == StatusCode.Suspended));
            Click(Field<PictureBox>(panel, "mVerifyOption"));
            Assert.True(msc.NeedsVerification());
            Field<MenuItem>(s, "mSuspendBackupsMenuItem").PerformClick();

            // 3 PM turned into a schedule: the plan waits until then, back up now runs it and keeps the schedule.
            Answer<MsgBox>(box => box.DialogResult = DialogResult.Yes);
            Field<MenuItem>(panel, "m3PM").PerformClick();
            Assert.True(msc.IsScheduled() && msc.IsPaused());
            Assert.Equal(s.CalculateResumeTime(DateTime.Today.AddHours(15)), DateTime.Parse(InstanceManager.Instance.GetSettingStr(plan, "Instance", "PauseUntilTime", ""), System.Globalization.CultureInfo.InvariantCulture));
            Click(Field<PictureBox>(panel, "mVerifyOption"));
            Assert.True(Pump(() => !msc.IsPaused()) && msc.IsScheduled());
            Field<MenuItem>(panel, "mCancelPause").PerformClick();
            Assert.False(msc.IsScheduled());
            Assert.Equal("", InstanceManager.Instance.GetSettingStr(plan, "Instance", "PauseUntilTime", ""));

            foreach (string option in new string[] { "mChangeFilesOption", "mChangeSettingsOption" })
            {
                string title = null;
                Answer<Galvilix.BMU.Configuration.ConfigWizard>(wizard =>
                {
                    title = wizard.Text;
                    wizard.Close();
                });
                Click(Field<PictureBox>(panel, option));
                Assert.False(string.IsNullOrEmpty(title), option);
            }

            Answer<Galvilix.EvriMex.UI.SetPasswordDialog>(dialog =>
            {
                dialog.Password.Text = Field<TextBox>(dialog, "mConfirmTextBox").Text = "n3w-Secret";
                ((Button)dialog.AcceptButton).PerformClick();
            });
            Click(Field<PictureBox>(panel, "mEncryptedOption"));
            Assert.Equal("n3w-Secret", Microsoft.Samples.DPAPI.DataProtection.UnprotectData(new XMLSettings.Settings(string.Empty, msc.PathToSettings()).GetSettingStr("ProviderSettings", "encryption_password", "")));

            // The destination opens in the desktop's file manager (xdg-open, here one that notes what it opens).
            string opener = Path.Combine(service.Root, "bin");
            Directory.CreateDirectory(opener);
            File.WriteAllText(Path.Combine(opener, "xdg-open"), "#!/bin/sh\necho \"$1\" > " + opener + "/opened\n");
            Process.Start("chmod", "+x " + opener + "/xdg-open").WaitForExit();
            string path = Environment.GetEnvironmentVariable("PATH");
            Environment.SetEnvironmentVariable("PATH", opener + ":" + path);
            typeof(BackupDestinationActivityPanel).GetField("mProviderType", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(panel, "Galvilix.FileCopy");
            Click(Field<PictureBox>(panel, "mDestinationPic"));
            Environment.SetEnvironmentVariable("PATH", path);
            Assert.True(Pump(() => File.Exists(opener + "/opened")));
            Assert.Equal(Path.Combine(service.Root, "store"), File.ReadAllText(opener + "/opened").Trim());

            // A file error in the plan's log, cleared from the log window.
            SQLiteFileError errors = new SQLiteFileError(string.Format(@"{0}\instances\{1}\{1}-errors.db3", ConfigManager.Instance.AppDataPath(""), plan));
            AutoBackupErrorItem error = new AutoBackupErrorItem();
            error.FileName = Path.Combine(service.Root, "locked.doc");
            error.FileTimeStamp = DateTime.Now;
            error.ErrorID = 1;
            errors.Add(error);
            int listed = 0;
            Answer<ErrorLogDlg>(dialog =>
            {
                listed = Field<ListView>(dialog, "mListView").Items.Count;
                Click(Field<Control>(dialog, "mClearAllButton"));
                Click(Field<Control>(dialog, "mCloseButton"));
            });
            Click(Field<PictureBox>(panel, "mShowLogOption"));
            Assert.Equal(1, listed);
            Assert.Empty(errors.GetAll());
        }

        static string[] Restores()
        {
            return Array.FindAll(Directory.GetDirectories("/proc"), d => { try { return File.ReadAllText(d + "/cmdline").Contains("GartelixRestore.exe"); } catch (IOException) { return false; } });
        }

        /// <summary>
        /// Restore from the manager's menu starts the restore program; the iTunes offer, without an
        /// online account, asks to sign in first and makes no plan when the user does not.
        /// </summary>
        [Fact]
        public void RestoreStartsTheRestoreProgramAndTheiTunesOfferAsksToSignIn()
        {
            BMUMonitorShell s = Shell();
            s.ShowBackupMonitor();
            // Only the restore program this click starts: another run's may be open on the machine.
            string[] before = Restores();
            Field<MenuItem>(Open<GartelixMain>(), "mRestoreMenuItem").PerformClick();
            bool started = Pump(() => Restores().Length > before.Length, 30);
            foreach (string restore in Restores())
                if (Array.IndexOf(before, restore) < 0)
                    Process.Start("kill", Path.GetFileName(restore)).WaitForExit();
            Assert.True(started);

            // Not signed in, whatever an earlier test left in the registry.
            string signedIn = ConfigManager.Instance.UserName;
            ConfigManager.Instance.UserName = string.Empty;
            iTunesBackupToastMsg offer = new iTunesBackupToastMsg(s);
            offer.Display();
            Field<CheckBox>(offer, "mShowAtStartUpCheckBox").Checked = false;
            bool signIn = false;
            Answer<Galvilix.BMU.Login.LoginWizard>(wizard =>
            {
                signIn = true;
                Answer<MsgBox>(box => box.DialogResult = DialogResult.Cancel);
                wizard.DialogResult = DialogResult.Cancel;
            });
            Click(Field<Control>(offer, "mBackupOnlineBtn"));
            ConfigManager.Instance.UserName = signedIn;
            Assert.True(signIn);
            Assert.True(offer.IsDisposed && !offer.CreatedBackup);
            Assert.Single(s.EngineController.EnumMessageSinkControllers());
            Assert.Equal(bool.FalseString, ConfigManager.Instance.GetSettingStr(ConfigManager.ConfigFile.USER, "Behavior", "ShowiTunesBackupTips", ""));
        }

        [Fact]
        public void EngineEventsShowAPlanAddedAFileSentAndAPlanRemoved()
        {
            BMUMonitorShell s = Shell();
            s.ShowBackupMonitor();
            GartelixMain main = Open<GartelixMain>();
            Control.ControlCollection plans = Field<FlowLayoutPanel>(main, "mPlansPanel").Controls;
            Guid added = service.AddPlan();
            Assert.True(Pump(() => plans.Count == 2, 30), "plan added");

            string file = Path.Combine(service.Root, "report.txt");
            File.WriteAllText(file, "quarterly figures");
            Message msg = new Message();
            msg.Path = file;
            msg.Name = "report.txt";
            msg.Type = Message.MessageTypes.Created;
            service.Engine.DragAndDrop(added, new ArrayList(new object[] { msg }));
            Assert.True(Pump(() => Field<Label>(main, "mActivityLabel").Text == "report.txt sent to Docs", 30), "file sent: " + Field<Label>(main, "mActivityLabel").Text);

            BackupDestinationActivityPanel second = null;
            foreach (BackupDestinationActivityPanel panel in plans)
                if (panel.MessageSinkController.GetMessageSinkId() == added)
                    second = panel;
            second.Select();
            Assert.True(Pump(() => main.SelectedBackupPlan == second), "selected");
            Press("Yes");
            Click(Field<PictureBox>(second, "mRemoveBackupOption"));
            Assert.Equal("/Yes/No", mButtons);
            Assert.True(Pump(() => plans.Count == 1, 30), "plan removed");
            Assert.False(File.Exists(ConfigManager.Instance.PathToInstanceSettings(added.ToString())));
            Assert.True(Pump(() => service.Engine.GetProviderInstanceHUD(added) == null, 30), "gone from the engine");
            // Its files stay in the destination.
            Assert.Single(Directory.GetFiles(Path.Combine(service.Root, "store"), "report.txt", SearchOption.AllDirectories));
        }

        /// <summary>The buttons the last message box showed ("/OK/Cancel").</summary>
        string mButtons;

        /// <summary>Once a message box opens, notes the buttons it shows and presses the one that reads text.</summary>
        void Press(string text)
        {
            Answer<MsgBox>(box =>
            {
                mButtons = "";
                Control press = null;
                foreach (string name in new string[] { "mOKButton", "mCancelButton" })
                {
                    Control button = Field<Control>(box, name);
                    if (button.Visible)
                        mButtons += "/" + button.Text;
                    if (button.Visible && button.Text == text)
                        press = button;
                }
                if (press == null)
                    box.Close();
                else
                    Click(press);
            });
        }

        /// <summary>Exit asks OK or Cancel: Cancel keeps the monitor, OK ends it.</summary>
        [Fact]
        public void ExitEndsTheMonitorOnOKOnly()
        {
            BMUMonitorShell s = Shell();
            MenuItem exit = Field<MenuItem>(s, "mExitMenuItem");
            Press("Cancel");
            exit.PerformClick();
            Assert.Equal("/OK/Cancel", mButtons);
            Assert.False(s.ShuttingDown || s.IsDisposed);
            Press("OK");
            exit.PerformClick();
            // The quit message Application.Exit posts ends the program's message loop; here it is taken off the queue.
            Application.DoEvents();
            Assert.True(s.ShuttingDown && s.IsDisposed);
        }

        [Fact]
        public void TrialFormsShowTheDaysLeftAndPurchaseStaysUnpaid()
        {
            BMUMonitorShell s = Shell();
            string days = null;
            Answer<EvalForm>(form =>
            {
                days = Field<Label>(form, "mEvaluationVersionLabel").Text;
                Answer<MsgBox>(box => box.DialogResult = DialogResult.OK);
                Field<Button>(form, "mBuyNowBtn").PerformClick();
                form.Close();
            });
            s.ShowEvalForm();
            Assert.Contains("left in your evaluation period", days);
            Assert.False(s.IsRegistered());
            Assert.Equal(string.Empty, ConfigManager.Instance.ProductKey);
        }

        [Fact]
        public void UpdateAlertWelcomePageAndAboutBoxOpen()
        {
            BMUMonitorShell s = Shell();
            s.ShowUpdateAlert("Faster backups", Web + "download", "1.2.0.0");
            Assert.True(Pump(() => Open<UpdateAlertForm>() != null && Open<UpdateAlertForm>().Visible));
            Assert.Equal("1.2.0.0", Open<UpdateAlertForm>().Version);
            s.ShowBMUWelcomePage();
            Assert.True(Pump(() => Open<BMUWelcomePage>() != null && Open<BMUWelcomePage>().Visible));
            Answer<AboutBox>(about => about.Close());
            s.DoAbout();
        }

        /// <summary>
        /// The online offer the monitor shows at its start, to a user with an account who is not
        /// signed in: financial files picked and the offer turned off at startup, the user signs in
        /// (a wrong password first), the offer makes an online plan, and the backup service (its own
        /// process) backs the user's tax file up into the account.
        /// </summary>
        [Fact]
        public void OnlineOfferSignsInMakesAnOnlinePlanAndTheServiceBacksItsFilesUpOnline()
        {
            ConfigManager config = ConfigManager.Instance;
            string[] signedIn = { config.UserName, config.AccessToken, config.AccessTokenSecret };
            string user = "u" + Guid.NewGuid().ToString("N").Substring(0, 12);
            // A new account, made while no one is signed in; then not signed in.
            config.UserName = config.AccessToken = config.AccessTokenSecret = string.Empty;
            Assert.Equal("0", new OnlineUserRegistration().CreateNewAccount(user + "@example.org", user, "Ann", "Tester", "secret-pw", true, 3).ErrorCode);
            config.UserName = config.AccessToken = config.AccessTokenSecret = string.Empty;
            string taxes = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "taxes-" + user + ".qif");
            File.WriteAllText(taxes, "!Type:Bank");
            // The service as the README starts it, on this account's plans and rules (where the monitor
            // keeps them too; other tests point the rules elsewhere).
            Directory.CreateDirectory(config.InstanceDir);
            ProcessingRulesManager.PathToRules = config.AppDataPath("BackupRules.xml");
            ProcessingRulesManager.Instance.LoadRules();
            int pid = ServiceTests.StartService(service.Root);
            try
            {
                shell.Show();
                shell.Hide();
                shell.DoAlertsAtStartup();
                OnlineBackupToastMsg offer = Open<OnlineBackupToastMsg>();
                Click(Field<CheckBox>(offer, "mFinancialFilesCheckBox"));
                Click(Field<CheckBox>(offer, "mShowAtStartUpCheckBox"));
                string wrongPassword = null;
                Answer<Galvilix.BMU.Login.LoginWizard>(wizard =>
                {
                    wrongPassword = SyncProvidersTests.SignIn(wizard, user, "not-the-password");
                    SyncProvidersTests.SignIn(wizard, user, "secret-pw");
                });
                Answer<InitialOnlineBackupMsg>(msg => msg.Close());
                Click(Field<Control>(offer, "mBackupOnlineBtn"));
                Assert.Equal("The password for " + user + " is not correct.", wrongPassword);
                Assert.True(offer.IsDisposed);
                Assert.Equal(bool.FalseString, config.GetSettingStr(ConfigManager.ConfigFile.UserSettingsXml, "Behavior", "ShowOnlineBackupTips", ""));

                IMessageSinkController[] plans = null;
                Assert.True(Pump(() => (plans = shell.EngineController.EnumMessageSinkControllers()).Length == 1, 30), "plan loaded");
                string restored = Path.Combine(service.Root, "restored.qif");
                using (S3HttpFileStore store = new S3HttpFileStore(plans[0].GetName(), plans[0].GetMessageSinkId().ToString(), false, 1))
                {
                    Assert.True(Pump(() => Array.IndexOf(store.EnumAllFiles(string.Empty), taxes) >= 0, 120), "tax file backed up");
                    // The monitor's plan information opened the new plan's manifest first; it lists the file, as the restore wizard reads it.
                    Galvilix.EvriMex.Providers.IBackupProvider provider = (Galvilix.EvriMex.Providers.IBackupProvider)plans[0].GetProvider();
                    // The file reaches the store just before its row: the manifest refuses a file it does not hold yet.
                    Assert.True(Pump(() => { try { return provider.EnumerateInstances(taxes, false).Length == 1; } catch (ArgumentException) { return false; } }), "in the manifest");
                    FileInfo info = new FileInfo(taxes);
                    store.Restore(taxes, new FileInstance(taxes, FileChecksum.Calculate(taxes), info.Attributes, info.CreationTimeUtc,
                        info.LastWriteTimeUtc, info.Length, 1), restored, new ArrayList { string.Empty });
                }
                Assert.Equal("!Type:Bank", File.ReadAllText(restored));

                // The manager window's row: the items stored and the space they take, and the 2 GB account's free space.
                shell.ShowBackupMonitor();
                BackupDestinationActivityPanel row = (BackupDestinationActivityPanel)Assert.Single(Field<FlowLayoutPanel>(Open<GartelixMain>(), "mPlansPanel").Controls);
                Assert.True(Pump(() => Field<Label>(row, "mFreeSpaceLabel").Text == "2 GB free", 30), Field<Label>(row, "mFreeSpaceLabel").Text);
                // The row asks the service again each tick; the size shows once the service reports the used space.
                Assert.True(Pump(() => System.Text.RegularExpressions.Regex.IsMatch(Field<Label>(row, "mFilesBackedUpLabel").Text, @"^[1-9]\d* items? stored \(\d+(\.\d+)? (bytes|KB)\)$"), 30),
                    Field<Label>(row, "mFilesBackedUpLabel").Text);
            }
            finally
            {
                Process.Start("kill", pid.ToString()).WaitForExit();
                Assert.True(Pump(() => !Directory.Exists("/proc/" + pid), 30));
                File.Delete(taxes);
                config.UserName = signedIn[0];
                config.AccessToken = signedIn[1];
                config.AccessTokenSecret = signedIn[2];
            }
        }
    }
}
