using System;
using System.Collections;
using System.IO;
using System.Windows.Forms;
using Galvilix.EvriMex;
using Galvilix.EvriMex.DataAccess;
using Galvilix.EvriMex.Providers;
using Galvilix.EvriMex.Utility;
using Galvilix.BMU.Login;
using Galvilix.Utility;
using Gartelix.Server.Providers;
using Microsoft.Samples.DPAPI;
using Xunit;
using Message = Galvilix.EvriMex.MessageQueue.Message;
using Settings = XMLSettings.Settings;

namespace Gartelix.Tests
{
    /// <summary>
    /// The sync and online providers (Gartelix.Server.Providers), each set up through its config
    /// panel and run as the engine loads it (RegisteredProvider, ProviderInstance). Needs a
    /// display (xvfb-run), MONO_IOMAP=all, and the servers of .ci/run.
    /// </summary>
    public class SyncProvidersTests : IDisposable
    {
        readonly ArrayList plans = new ArrayList();
        readonly Timer guard = new Timer();

        /// <summary>
        /// A window the code opens and nobody closes (a message box on the test's thread) is
        /// closed after 20 seconds, so the test fails instead of hanging.
        /// </summary>
        public SyncProvidersTests()
        {
            guard.Interval = 20000;
            guard.Tick += delegate
            {
                foreach (Form form in new ArrayList(Application.OpenForms))
                    form.Close();
            };
            guard.Start();
        }

        /// <summary>
        /// The sync plans' markers sit at the root of the folders' drive (_Gartelix/AutoSync).
        /// </summary>
        public void Dispose()
        {
            guard.Stop();
            foreach (string id in plans)
                File.Delete(Marker(id));
        }

        static string Marker(string id)
        {
            return Path.Combine(Path.Combine(Path.Combine(Directory.GetDirectoryRoot(Path.GetTempPath()), "_Gartelix"), "AutoSync"), id + ".jim");
        }
        static IProviderConfigPanel Panel(string providerName)
        {
            return (IProviderConfigPanel)RegisteredProvider.LoadProviderConfigPanel(RegisteredProvider.GetRegisteredProvider(providerName, "Backup"));
        }

        static Hashtable RuleConfig(string providerName)
        {
            Hashtable ruleConfig = new Hashtable();
            ruleConfig["provider_name"] = providerName;
            ruleConfig[providerName + "_rules"] = new ProcessingRules();
            ruleConfig["task"] = RuleTask.FIRSTRUN;
            return ruleConfig;
        }

        /// <summary>
        /// What the wizard does after the panel validated: the panel's settings become the plan's
        /// settings file, the panel checks the destination and commits them, the plan's rules (folders) join the rules, and the engine
        /// loads the plan.
        /// </summary>
        static ProviderInstance Commit(IProviderConfigPanel panel, string id, string providerName, Hashtable ruleConfig, Settings panelSettings)
        {
            string path = ConfigManager.Instance.PathToInstanceSettings(id);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.Copy(panelSettings.XMLFileName, path, true);
            Settings plan = new Settings(string.Empty, path);
            plan.SaveSettingStr("Instance", "ID", id);
            plan.SaveSettingStr("Instance", "Name", providerName);
            plan.SaveSettingStr("ProviderSettings", "InstanceID", id);
            ruleConfig["provider_instance_settings"] = plan;
            Assert.Equal(ProviderDestinationStatus.Available, panel.ValidateConfiguration(plan).ProviderDestinationStatus);
            Assert.True(panel.CommitConfiguration(ruleConfig));
            if (ruleConfig["configured_rules"] != null)
                ProcessingRulesHelper.AddRules(ProcessingRulesManager.Instance.Rules, (ProcessingRules)ruleConfig["configured_rules"]);
            return ProviderInstance.CreateProviderInstance(providerName, plan);
        }

        static string Write(string dir, string name, string text, int ageSeconds)
        {
            string path = Path.Combine(dir, name);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
            File.SetLastWriteTime(path, DateTime.Now.AddSeconds(-ageSeconds));
            return path;
        }

        ProviderInstance FolderSync(string left, string right, out string id)
        {
            id = Guid.NewGuid().ToString();
            plans.Add(id);
            IProviderConfigPanel panel = Panel("Gartelix.FileCopySync");
            panel.Initialize(null, true, left);
            ((Control)panel).Controls["mRightFolderTextBox"].Text = right;
            Hashtable ruleConfig = RuleConfig("Gartelix.FileCopySync");
            Assert.True(panel.ValidateSettings(id, "Docs", ruleConfig));
            return Commit(panel, id, "Gartelix.FileCopySync", ruleConfig, panel.SerializeSettings());
        }

        [Fact]
        public void FolderSyncKeepsTwoFoldersTheSame()
        {
            string root = Tools.NewTempDir();
            string left = Path.Combine(root, "left"), right = Path.Combine(root, "right");
            Write(left, "a.txt", "left a", 60);
            Write(left, "old.txt", "to move", 60);
            Write(right, "docs/b.txt", "right b", 60);
            Write(right, "gone.txt", "to delete", 60);
            Write(left, "both.txt", "as first synced", 60);
            string id;
            using (ProviderInstance plan = FolderSync(left, right, out id))
            {
                ISyncProvider sync = (ISyncProvider)plan.Provider;
                sync.Sync(false);
                Assert.Equal("left a", File.ReadAllText(Path.Combine(right, "a.txt")));
                Assert.Equal("right b", File.ReadAllText(Path.Combine(left, "docs/b.txt")));
                Assert.Equal(5, sync.GetBackedUpCount());

                // A new, a changed, a moved and a deleted file on either side, and a file changed
                // on both sides: the rule keeps both, the older as a numbered copy.
                Write(left, "new.txt", "new on the left", 0);
                Write(right, "docs/b.txt", "changed on the right", 0);
                File.Move(Path.Combine(left, "old.txt"), Path.Combine(left, "docs/moved.txt"));
                File.Delete(Path.Combine(right, "gone.txt"));
                Write(right, "both.txt", "changed on the right", 30);
                Write(left, "both.txt", "changed on the left", 0);
                sync.Sync(false);

                Assert.Equal("new on the left", File.ReadAllText(Path.Combine(right, "new.txt")));
                Assert.Equal("changed on the right", File.ReadAllText(Path.Combine(left, "docs/b.txt")));
                Assert.Equal("to move", File.ReadAllText(Path.Combine(right, "docs/moved.txt")));
                Assert.False(File.Exists(Path.Combine(right, "old.txt")));
                Assert.False(File.Exists(Path.Combine(left, "gone.txt")));
                foreach (string side in new string[] { left, right })
                {
                    Assert.Equal("changed on the left", File.ReadAllText(Path.Combine(side, "both.txt")));
                    Assert.Equal("changed on the right", File.ReadAllText(Path.Combine(side, "both (1).txt")));
                }
                Assert.Equal(6, sync.GetBackedUpCount());
                Assert.True(File.Exists(SyncUtilities.GetSnapshotDBPath(id) + id + "-snapshot.db3"));
            }
        }

        /// <summary>
        /// The sync manifest's total size, which a full sync adds to file by file, takes the new
        /// length of a file it holds already.
        /// </summary>
        [Fact]
        public void SnapshotTotalFollowsAChangedFileLength()
        {
            SyncSnapshot snapshot = new SyncSnapshot(Path.Combine(Tools.NewTempDir(), "snapshot.db3"));
            Assert.True(snapshot.Add(new SyncSnapshotEntry("/r/a.txt", "a.txt", DateTime.Now, 5, "")));
            Assert.Equal(5, snapshot.TotalFileSize);
            Assert.True(snapshot.Add(new SyncSnapshotEntry("/r/a.txt", "a.txt", DateTime.Now, 8, "")));
            Assert.Equal(8, snapshot.TotalFileSize);
        }

        /// <summary>
        /// The last subfolder deleted on one side goes on the other too, but the synced folder
        /// itself stays.
        /// </summary>
        [Fact]
        public void FolderSyncKeepsTheSyncedFolderWhenItsLastSubfolderGoes()
        {
            string root = Tools.NewTempDir();
            string left = Path.Combine(root, "left"), right = Path.Combine(root, "right");
            Write(left, "docs/a.txt", "left a", 60);
            Directory.CreateDirectory(right);
            string id;
            using (ProviderInstance plan = FolderSync(left, right, out id))
            {
                ISyncProvider sync = (ISyncProvider)plan.Provider;
                sync.Sync(false);
                Assert.Equal("left a", File.ReadAllText(Path.Combine(right, "docs/a.txt")));
                Directory.Delete(Path.Combine(left, "docs"), true);
                sync.Sync(false);
                Assert.False(Directory.Exists(Path.Combine(right, "docs")));
                Assert.True(Directory.Exists(right), "the right folder itself is kept");
            }
        }

        /// <summary>
        /// A file deleted on both sides stays deleted; a file changed on one side and deleted on
        /// the other comes back; a watcher event copies the file at once and the event its copy
        /// raises is taken as an echo; a drive whose marker names another folder is not synced.
        /// </summary>
        [Fact]
        public void FolderSyncRulesForDeletionsEventsAndAnotherDrive()
        {
            string root = Tools.NewTempDir();
            string left = Path.Combine(root, "left"), right = Path.Combine(root, "right");
            Write(left, "both.txt", "deleted on both sides", 60);
            Write(left, "kept.txt", "as first synced", 60);
            Directory.CreateDirectory(right);
            string id;
            using (ProviderInstance plan = FolderSync(left, right, out id))
            {
                ISyncProvider sync = (ISyncProvider)plan.Provider;
                sync.Sync(false);
                File.Delete(Path.Combine(left, "both.txt"));
                File.Delete(Path.Combine(right, "both.txt"));
                Write(left, "kept.txt", "changed on the left", 0);
                File.Delete(Path.Combine(right, "kept.txt"));
                sync.Sync(false);
                Assert.False(File.Exists(Path.Combine(left, "both.txt")) || File.Exists(Path.Combine(right, "both.txt")));
                Assert.Equal("changed on the left", File.ReadAllText(Path.Combine(right, "kept.txt")));
                Assert.Equal(1, sync.GetBackedUpCount());

                Message msg = new Message();
                msg.Path = Write(left, "event.txt", "copied on its event", 0);
                msg.Name = "event.txt";
                msg.Type = Message.MessageTypes.Created;
                sync.HandleChangeEvent(msg);
                Assert.Equal("copied on its event", File.ReadAllText(Path.Combine(right, "event.txt")));
                Message echo = new Message();
                echo.Path = Path.Combine(right, "event.txt");
                echo.LastUpdatedTime = DateTime.Now;
                Assert.True(sync.IsFileJustSynced(echo));

                // The drive's marker names another folder for the right side (another disk under
                // that name): the plan waits for its own, and nothing is copied.
                new Settings(string.Empty, Marker(id)).SaveSettingStr("RightSection", "RightFolder", Path.Combine(root, "other"));
                Assert.Equal(StatusCode.JOB_NEED_MOUNT_RIGHT_DRIVE, sync.ReadyToSyncProcess(true));
                Write(left, "later.txt", "not copied", 0);
                sync.Sync(false);
                Assert.False(File.Exists(Path.Combine(right, "later.txt")));
            }
        }

        /// <summary>
        /// The internet-disk panel filled in as a user does (it dials the server on port 21).
        /// </summary>
        static IProviderConfigPanel InternetDiskPanel(string left, string folder, string password, string id, Hashtable ruleConfig, out Settings settings)
        {
            IProviderConfigPanel panel = Panel("Gartelix.ObraNix");
            panel.Initialize(null, true, left);
            Control.ControlCollection controls = ((Control)panel).Controls;
            controls["mServerTextBox"].Text = "127.0.0.1";
            controls["mUserNameTextBox"].Text = "gtxftp";
            controls["mPasswordTextBox"].Text = password;
            controls["mDirectoryTextBox"].Text = folder;
            panel.SetJobName("Internet disk");
            Assert.True(panel.ValidateSettings(id, "Internet disk", ruleConfig));
            settings = panel.SerializeSettings();
            Assert.Equal(@"corp.example\gtxftp", settings.GetSettingStr("ProviderSettings", "user", null));
            return panel;
        }

        /// <summary>
        /// Runs drive on the next form of type T that opens (a dialog the code under test shows);
        /// a form of the test still open after 30 seconds is closed so the test fails instead of
        /// hanging.
        /// </summary>
        static void WhenOpen<T>(Action<T> drive) where T : Form
        {
            Timer poll = new Timer();
            poll.Interval = 100;
            DateTime start = DateTime.Now;
            // Forms already open (left by an earlier test) are not the one the code shows next.
            ArrayList before = new ArrayList(Application.OpenForms);
            poll.Tick += delegate
            {
                foreach (Form form in Application.OpenForms)
                {
                    if (before.Contains(form))
                        continue;
                    if (form.Visible && (form is T || DateTime.Now - start > TimeSpan.FromSeconds(30)))
                    {
                        poll.Stop();
                        try
                        {
                            if (form is T)
                                drive((T)form);
                        }
                        finally
                        {
                            if (form.Visible && !(form is T && form.DialogResult == DialogResult.OK))
                                form.Close();
                        }
                        return;
                    }
                }
            };
            poll.Start();
        }

        static T Find<T>(Control parent, Predicate<T> match) where T : Control
        {
            foreach (Control control in parent.Controls)
                if (control is T && match((T)control))
                    return (T)control;
            return null;
        }

        /// <summary>
        /// The user types a name and password into the sign-in window and signs in.
        /// </summary>
        internal static string SignIn(LoginWizard wizard, string user, string password)
        {
            Find<TextBox>(wizard, box => box.PasswordChar == 0).Text = user;
            Find<TextBox>(wizard, box => box.PasswordChar != 0).Text = password;
            ((Button)wizard.AcceptButton).PerformClick();
            return Find<Label>(wizard, label => label.ForeColor == System.Drawing.Color.Red).Text;
        }

        static void SignOut()
        {
            ConfigManager.Instance.UserName = string.Empty;
            ConfigManager.Instance.AccessToken = ConfigManager.Instance.AccessTokenSecret = string.Empty;
        }

        [Fact]
        public void OnlineBackupSignsInBacksUpAndRestores()
        {
            // A new account, then not signed in: the panel asks for the account first.
            string[] signedIn = { ConfigManager.Instance.UserName, ConfigManager.Instance.AccessToken, ConfigManager.Instance.AccessTokenSecret };
            string user = "u" + Guid.NewGuid().ToString("N").Substring(0, 12);
            try
            {
                SignOut();
                Assert.Equal("0", new OnlineUserRegistration().CreateNewAccount(user + "@example.org", user, "Ann", "Tester", "secret-pw", true, 3).ErrorCode);
                SignOut();
                string wrongPassword = null;
                WhenOpen<LoginWizard>(wizard =>
                {
                    wrongPassword = SignIn(wizard, user, "not-the-password");
                    SignIn(wizard, user, "secret-pw");
                });
                IProviderConfigPanel panel = Panel("Gartelix.Server.Providers.BackupOnline");
                panel.Initialize(null, true, string.Empty);
                Assert.Equal("The password for " + user + " is not correct.", wrongPassword);
                Assert.Equal(user, ConfigManager.Instance.UserName);

                string id = Guid.NewGuid().ToString(), planName = "plan" + id.Substring(0, 8);
                Hashtable ruleConfig = RuleConfig("Gartelix.Server.Providers.BackupOnline");
                Assert.True(panel.ValidateSettings(id, planName, ruleConfig));
                string root = Tools.NewTempDir();
                string file = Write(root, "report.txt", "kept online", 60);
                using (ProviderInstance plan = Commit(panel, id, "Gartelix.Server.Providers.BackupOnline", ruleConfig, panel.SerializeSettings()))
                {
                    Assert.False(BackupOnlineProvider.ValidateJobName(planName));
                    IBackupProvider provider = (IBackupProvider)plan.Provider;
                    Message msg = new Message();
                    msg.Path = file;
                    msg.Name = "report.txt";
                    msg.Type = Message.MessageTypes.Created;
                    Assert.Equal(ResultCode.Success, provider.Backup(msg));
                    // Changed and backed up again: the store keeps the older version beside the new one.
                    Write(root, "report.txt", "kept online, then changed", 0);
                    msg.Type = Message.MessageTypes.Changed;
                    Assert.Equal(ResultCode.Success, provider.Backup(msg));
                    FileInstance[] versions = provider.EnumerateInstances(file, false);
                    Assert.Equal(2, versions.Length);
                    string restored = Path.Combine(root, "restored.txt");
                    foreach (FileInstance version in versions)
                    {
                        version.Name = file;
                        Assert.Equal(ResultCode.Success, provider.Restore(file, version, restored, new ArrayList(new string[] { string.Empty })));
                        Assert.Equal(version.Length == 11 ? "kept online" : "kept online, then changed", File.ReadAllText(restored));
                    }
                }
            }
            finally
            {
                ConfigManager.Instance.UserName = signedIn[0];
                ConfigManager.Instance.AccessToken = signedIn[1];
                ConfigManager.Instance.AccessTokenSecret = signedIn[2];
            }
        }

        static string Refused(IProviderConfigPanel panel, string right)
        {
            ((Control)panel).Controls["mRightFolderTextBox"].Text = right;
            string caption = null;
            WhenOpen<Form>(form => caption = form.Text);
            Assert.False(panel.ValidateSettings(Guid.NewGuid().ToString(), "Docs", RuleConfig("Gartelix.FileCopySync")));
            return caption;
        }

        [Fact]
        public void FolderPanelRefusesTheSameOrANestedFolder()
        {
            string left = Path.Combine(Tools.NewTempDir(), "left");
            Directory.CreateDirectory(Path.Combine(left, "inner"));
            IProviderConfigPanel panel = Panel("Gartelix.FileCopySync");
            panel.Initialize(null, true, left);
            Assert.Equal("Same folder", Refused(panel, left));
            Assert.Equal("Folder inside the other", Refused(panel, Path.Combine(left, "inner")));
        }

        [Fact]
        public void FtpSiteRefusesAWrongPasswordAndTakesThePlainLogIn()
        {
            string left = Path.Combine(Tools.NewTempDir(), "left");
            Directory.CreateDirectory(left);
            Settings settings;
            IProviderConfigPanel panel = InternetDiskPanel(left, "sync", "wrong", Guid.NewGuid().ToString(), RuleConfig("Gartelix.ObraNix"), out settings);
            string caption = null;
            WhenOpen<Form>(form => caption = form.Text);
            Assert.Equal(ProviderDestinationStatus.DestinationUnavailable, panel.ValidateConfiguration(settings).ProviderDestinationStatus);
            Assert.Equal("Log-in failed", caption);

            // The same site with the plain FTP log-in and the right password.
            settings.SaveSettingStr("ProviderSettings", "user", "gtxftp");
            settings.SaveSettingStr("ProviderSettings", "password", DataProtection.ProtectData("gtxftp-pass", "Galvilix.BMU.Providers.FTPBackupProvider", 5));
            Assert.Equal(ProviderDestinationStatus.Available, FTPSyncProvider.ValidateConfiguration(settings).ProviderDestinationStatus);
        }
    }
}
