using System;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Galvilix.BMU;
using Galvilix.BMU.Configuration;
using Galvilix.EvriMex;
using Galvilix.EvriMex.DataAccess;
using Galvilix.EvriMex.Providers;
using Galvilix.EvriMex.UI;
using Galvilix.Utility;
using Microsoft.Win32;
using Microsoft.Windows.Forms.Navigation;
using Xunit;
using Settings = XMLSettings.Settings;
using Timer = System.Windows.Forms.Timer;
using static Gartelix.Tests.Tools;

namespace Gartelix.Tests
{
    /// <summary>
    /// The configuration wizard (020) as the tray monitor opens it (ConfigWizard.RunConfigWizard),
    /// driven through its pages and dialogs by a script of steps, each run once the screen it
    /// needs is open. Needs a display (xvfb-run) and MONO_IOMAP=all.
    /// </summary>
    [CollectionDefinition("Configuration", DisableParallelization = true)]
    public class ConfigurationCollection
    {
    }

    [Collection("Configuration")]
    public class ConfigurationTests : IDisposable
    {
        // Each test moves the application data folder (NewUser); the next class gets it back. Mono's TLS reads its
        // trusted certificates from the folder it first sees, and the XMPP test trusts its certificate there.
        readonly string mOldConfigHome = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", mOldConfigHome);
        }

        /// <summary>
        /// Steps run in order on the UI thread, each as soon as its condition holds (a modal
        /// dialog a step opens does not stop the next steps). Messages shown are answered OK and
        /// kept.
        /// </summary>
        class Script
        {
            private Timer mTimer = new Timer();
            private ArrayList mSteps = new ArrayList();
            private int mNext = 0;
            public ArrayList Messages = new ArrayList();

            public Script()
            {
                mTimer.Interval = 150;
                mTimer.Tick += delegate
                {
                    foreach (Form form in Application.OpenForms)
                    {
                        if (form.GetType().FullName.StartsWith("System.Windows.Forms.MessageBox") && form.Visible)
                        {
                            Messages.Add(Label(form));
                            form.BeginInvoke(new MethodInvoker(delegate { form.DialogResult = DialogResult.OK; }));
                            return;
                        }
                    }
                    if (mNext < mSteps.Count)
                    {
                        object[] step = (object[])mSteps[mNext];
                        if (((Func<bool>)step[0])())
                        {
                            mNext++;
                            // On the thread of the form shown last (a dialog of a worker thread
                            // runs on that thread).
                            Form owner = Application.OpenForms[Application.OpenForms.Count - 1];
                            owner.BeginInvoke((Action)step[1]);
                        }
                    }
                };
            }

            public Script When(Func<bool> ready, Action act)
            {
                mSteps.Add(new object[] { ready, act });
                return this;
            }

            public Script OnPage<T>(Action<T> act) where T : Page
            {
                return When(() => Page() is T, () => act((T)Page()));
            }

            public Script OnDialog<T>(Action<T> act) where T : Form
            {
                return When(() => Open<T>() != null, () => act(Open<T>()));
            }

            public bool Done
            {
                get { return mNext == mSteps.Count; }
            }

            public void Start()
            {
                mTimer.Start();
            }

            public void Stop()
            {
                mTimer.Stop();
            }

            private static string Label(Control form)
            {
                // Mono's message box paints its text itself.
                FieldInfo text = form.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic);
                if (text != null)
                    return (string)text.GetValue(form);
                foreach (Control c in form.Controls)
                    if (c is Label && c.Text.Length > 0)
                        return c.Text;
                return form.Text;
            }
        }

        static T Open<T>() where T : Form
        {
            foreach (Form form in Application.OpenForms)
                if (form is T && form.Visible)
                    return (T)form;
            return null;
        }

        static ConfigWizard Wizard()
        {
            return Open<ConfigWizard>();
        }

        static Page Page()
        {
            ConfigWizard wizard = Wizard();
            return wizard == null ? null : Field<Frame>(wizard, "mFrame").CurrentPage;
        }

        static void SetField(object owner, string name, object value)
        {
            owner.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(owner, value);
        }

        /// <summary>
        /// Runs a handler of the page or dialog as its control would (link clicks, list events).
        /// </summary>
        static void Handler(object owner, string name)
        {
            for (Type type = owner.GetType(); type != null; type = type.BaseType)
            {
                MethodInfo method = type.GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic);
                if (method != null)
                {
                    method.Invoke(owner, new object[] { owner, null });
                    return;
                }
            }
        }

        static void Next()
        {
            Wizard().mButton2.PerformClick();
        }

        /// <summary>
        /// Runs the wizard with the script; a wizard still open after a minute is closed so the
        /// test fails instead of hanging.
        /// </summary>
        static bool Run(Script script, Func<bool> wizard)
        {
            Timer guard = new Timer();
            guard.Interval = 60000;
            guard.Tick += delegate
            {
                guard.Stop();
                for (int i = Application.OpenForms.Count - 1; i >= 0; i--)
                    Application.OpenForms[i].Close();
            };
            guard.Start();
            script.Start();
            bool result = wizard();
            script.Stop();
            guard.Stop();
            return result;
        }

        /// <summary>
        /// Application data, plans and rules in a temp folder, as the monitor's user would have them.
        /// </summary>
        static string NewUser()
        {
            string root = Tools.NewTempDir();
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(root, "config"));
            Directory.CreateDirectory(ConfigManager.Instance.AppDataPath(string.Empty));
            // The plans' folder, as the install leaves it (the engine lists it on start).
            Directory.CreateDirectory(ConfigManager.Instance.InstanceDir);
            ProcessingRulesManager.PathToRules = Path.Combine(root, "BackupRules.xml");
            ProcessingRulesManager.Instance.LoadRules();
            return root;
        }

        static Hashtable NewPlanState(string providerName)
        {
            Hashtable state = new Hashtable();
            state["task"] = RuleTask.ConfigureProvider;
            state["configure_drive"] = 'C';
            state["provider_name"] = providerName;
            state["AutoShareTask"] = AutoShareTask.DataPersonal;
            return state;
        }

        /// <summary>
        /// What the monitor does with a plan the wizard made: the plan's settings go to the
        /// instance folder and its rules, under the plan's id, to the rules of all plans.
        /// </summary>
        static Guid SavePlan(Hashtable state, ProcessingRules rules)
        {
            Settings made = (Settings)state["provider_instance_settings"];
            Guid id = new Guid(made.GetSettingStr("ProviderSettings", "InstanceID", string.Empty));
            string path = ConfigManager.Instance.PathToInstanceSettings(id.ToString());
            // The plan's file is whole before it reaches the instance folder, where an engine may open it at once.
            made.SaveSettingStr("Instance", "ID", id.ToString());
            made.SaveSettingStr("Instance", "Name", (string)state["provider_name"]);
            made.SaveSettingStr("Instance", "User Name", (string)state["provider_instance_name"]);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.Copy(made.XMLFileName, path, true);
            ProcessingRulesHelper.ReplaceProviderID(rules, Guid.Empty.ToString(), id.ToString());
            ProcessingRulesHelper.AddRules(ProcessingRulesManager.Instance.Rules, rules);
            ProcessingRulesManager.Instance.Rules.WriteXml(ProcessingRulesManager.PathToRules);
            return id;
        }

        static bool WaitFor(Func<bool> condition)
        {
            for (int i = 0; i < 150 && !condition(); i++)
                Thread.Sleep(100);
            return condition();
        }

        /// <summary>
        /// A new plan named name on the provider's page, backing up source (only *.txt) to dest;
        /// choose answers the provider's question about the backups already at dest.
        /// </summary>
        static Hashtable NewPlan(ProcessingRules rules, string provider, string dest, string source, string name, Action<SelectStoreJobForm> choose)
        {
            Hashtable state = NewPlanState(provider);
            state["provider_instance_name"] = name;
            Script script = new Script()
                .OnPage<SelectProviderType2>(page =>
                {
                    object panel = Field<ProviderConfigPanelContainer>(page, "mProviderConfigPanelContainer").GetConfigPanel();
                    SetField(panel, "mBackupDestination", dest);
                    Field<RadioButton>(panel, "mAccessibleRadioButton").Checked = true;
                    Next();
                });
            if (choose != null)
                script.OnDialog<SelectStoreJobForm>(choose);
            script.OnPage<QuickPick3>(page =>
                {
                    if (source == null)
                        return;
                    Handler(page, "selectNoneLabel_LinkClicked");
                    Handler(page, "mAddFolderLink_LinkClicked");
                })
                .When(() => source == null || Open<AddFolderRuleDlg>() != null, () =>
                {
                    AddFolderRuleDlg dlg = Open<AddFolderRuleDlg>();
                    if (dlg == null)
                        return;
                    Field<TextBox>(dlg, "mFolderLocationTxtBox").Text = source;
                    Field<CheckBox>(dlg, "mFilterCheckBox").Checked = true;
                    Field<TextBox>(dlg, "mFileExtensionTextBox").Text = "*.txt";
                    Field<Button>(dlg, "mOkBtn").PerformClick();
                })
                .When(() => Open<AddFolderRuleDlg>() == null && Page() is QuickPick3, Next)
                .OnPage<Confirm>(page => Next());
            Assert.True(Run(script, () => ConfigWizard.RunConfigWizard(rules, state, true, false, null)), string.Join("; ", (string[])script.Messages.ToArray(typeof(string))));
            return state;
        }

        static BMUEngineController StartEngine(string root, ChangeManager watcher = null)
        {
            BMUEngineController engine = new BMUEngineController(Path.Combine(root, "BackMeUp.xml"));
            engine.ChangeManager = watcher ?? FSWatcherChangeManagerFactory.Instance.GetChangeManager();
            engine.Start();
            return engine;
        }

        /// <summary>The sync plan's marker at the root of its left folder's volume.</summary>
        static void DeleteMarker(string left, Guid id)
        {
            File.Delete(Path.Combine(Path.Combine(Path.Combine(Path.GetPathRoot(left), "_Gartelix"), "AutoSync"), id.ToString().ToUpper() + ".jim"));
        }

        [Fact]
        public void ReattachADetachedPlanFromItsDestination()
        {
            string root = NewUser();
            string source = Path.Combine(root, "letters");
            string dest = Path.Combine(root, "drive");
            Directory.CreateDirectory(source);
            Directory.CreateDirectory(dest);
            ProcessingRules rules = new ProcessingRules();
            Hashtable made = NewPlan(rules, "Galvilix.HardDisk", dest, source, "Letters", null);
            using (BMUEngineController engine = StartEngine(root))
            {
                Guid id = SavePlan(made, rules);
                // The engine keeps the plan's rules with its backups.
                engine.ProviderInstanceChanged(id, false);
                Assert.True(WaitFor(() => File.Exists(Path.Combine(dest, "Gartelix", "Letters", "EvriMex.ProcessingRules.mda"))));
                engine.Stop();
            }

            // On another computer (new application data) the same drive offers the plan again,
            // and its rules come back with it.
            NewUser();
            ProcessingRules reattached = new ProcessingRules();
            Hashtable state = NewPlan(reattached, "Galvilix.HardDisk", dest, null, "New plan", dlg =>
            {
                ListBox jobs = Field<ListBox>(dlg, "mJobsListBox");
                Assert.Equal("Letters", jobs.Items[1]);
                jobs.SelectedIndex = 1;
                Field<Button>(dlg, "mOKButton").PerformClick();
            });
            Assert.Equal("Letters", ((Settings)state["provider_instance_settings"]).GetSettingStr("ProviderSettings", "usermachine", string.Empty));
            Assert.Contains(PathSpec(reattached), p => p == source);
        }

        /// <summary>
        /// A drive the monitor is asked to configure (ConfigDrive): the hard disk provider is
        /// offered with the drive as the plan's destination, which is checked before the files
        /// are picked.
        /// </summary>
        [Fact]
        public void ConfigureADrive()
        {
            NewUser();
            Hashtable state = new Hashtable();
            state["task"] = RuleTask.NEWPROVIDER;
            state["configure_drive"] = 'C';
            state["provider_name"] = "Galvilix.HardDisk";
            state["AutoShareTask"] = AutoShareTask.DataPersonal;
            string shown = null;
            Script script = new Script();
            script.OnPage<SelectProviderType2>(page =>
                {
                    object panel = Field<ProviderConfigPanelContainer>(page, "mProviderConfigPanelContainer").GetConfigPanel();
                    shown = panel.GetType().Name + " " + Field<string>(panel, "mBackupDestination");
                    Field<RadioButton>(panel, "mAccessibleRadioButton").Checked = true;
                    Next();
                })
                .When(() => script.Messages.Count == 1, () => Wizard().mButton1.PerformClick());
            Assert.False(Run(script, () => ConfigWizard.RunConfigWizard(new ProcessingRules(), state, true, false, null)));
            Assert.Equal("HardDiskBackupProvider2ConfigPanelLANRAVEX C:\\", shown);
            // No drive C: on this machine: the panel's check of the destination answers.
            Assert.Equal(new string[] { "The selected destination does not exist.  Please re-select your destination." }, script.Messages.ToArray(typeof(string)));
        }

        /// <summary>
        /// The monitor's "change settings" on a plan (DoChangeSelectedSettings): its provider's
        /// panel opens with the plan's settings, and a new destination is saved to its settings file.
        /// </summary>
        [Fact]
        public void ChangeAPlansDestination()
        {
            string root = NewUser();
            string source = Path.Combine(root, "letters");
            string dest = Path.Combine(root, "backup");
            string moved = Path.Combine(root, "other");
            Directory.CreateDirectory(source);
            Directory.CreateDirectory(dest);
            Directory.CreateDirectory(moved);
            ProcessingRules rules = new ProcessingRules();
            Guid id = SavePlan(NewPlan(rules, "Galvilix.HardDisk", dest, source, "Letters", null), rules);

            Hashtable state = new Hashtable();
            state["task"] = RuleTask.CHANGESETTINGS;
            state["provider_instance_id"] = id.ToString();
            state["AutoShareTask"] = AutoShareTask.DataPersonal;
            string shown = null;
            Script script = new Script().OnPage<SelectProviderType2>(page =>
            {
                object panel = Field<ProviderConfigPanelContainer>(page, "mProviderConfigPanelContainer").GetConfigPanel();
                shown = Field<string>(panel, "mBackupDestination");
                SetField(panel, "mBackupDestination", moved);
                Next();
            });
            Assert.True(Run(script, () => ConfigWizard.RunConfigWizard(ProcessingRulesManager.Instance.Rules, state, false, false, null)), string.Join("; ", (string[])script.Messages.ToArray(typeof(string))));
            Assert.Equal(dest, shown);
            Settings plan = new Settings(string.Empty, ConfigManager.Instance.PathToInstanceSettings(id.ToString()));
            Assert.Equal(moved, plan.GetSettingStr("ProviderSettings", "dest", string.Empty));
            Assert.Equal("Letters", plan.GetSettingStr("ProviderSettings", "usermachine", string.Empty));
            Assert.Equal("Letters", plan.GetSettingStr("Instance", "User Name", string.Empty));
            Assert.Contains(PathSpec(ProcessingRulesManager.Instance.Rules), p => p == source);
        }

        static string[] PathSpec(ProcessingRules rules)
        {
            ArrayList paths = new ArrayList();
            foreach (PathSpec spec in ProcessingRulesHelper.PathsForRules(rules, true))
                paths.Add(spec.Path);
            return (string[])paths.ToArray(typeof(string));
        }

        /// <summary>
        /// A share plan's items (EditSharePlan): on an empty list the share-folder dialog opens by
        /// itself; Select, pressed while the dialog still counts the folder's photos, adds the folder,
        /// and the count, stopped, posts nothing to the closed dialog (that ended the program).
        /// </summary>
        [Fact]
        public void ShareAFolderPickedWhileTheDialogCountsItsPhotos()
        {
            NewUser();
            Hashtable state = new Hashtable();
            state["task"] = RuleTask.ListAndConfigure;
            state["AutoShareTask"] = AutoShareTask.Publisher;
            state["provider_instance_id"] = Guid.NewGuid().ToString();
            state["rules"] = new ProcessingRules();
            Settings settings = new Settings(string.Empty, Path.Combine(Tools.NewTempDir(), "plan.xml"));
            EditSharePlan edit = new EditSharePlan(0, settings, new ProcessingRules(), state);
            string picked = null;
            DateTime selected = DateTime.MaxValue;
            Script script = new Script()
                .OnDialog<SelectFolderShareDlg>(dlg =>
                {
                    picked = dlg.GetSelectedShareFolderNode().ShareFolderPath;
                    Field<Button>(dlg, "mSelectButton").PerformClick();
                    selected = DateTime.Now;
                })
                // The count ends a second after it starts.
                .When(() => DateTime.Now > selected.AddSeconds(2), () => edit.Close());
            Run(script, () => edit.ShowDialog() == DialogResult.OK);
            Assert.Equal(new[] { picked }, PathSpec((ProcessingRules)state["rules"]));
        }

        [Fact]
        public void ChangeWhatAPlanBacksUpOnTheQuickPickPage()
        {
            NewUser();
            ProcessingRules rules = new ProcessingRules();
            rules.ReadXml(ConfigManager.Instance.PathToConfig(@"config\DefaultRules.xml"));
            Guid id = Guid.NewGuid();
            ProcessingRulesHelper.ReplaceProviderID(rules, Guid.Empty.ToString(), id.ToString());
            Hashtable state = new Hashtable();
            state["task"] = RuleTask.RunQuickPick3;
            state["provider_instance_id"] = id.ToString();
            state["provider_name"] = "Galvilix.FileCopy";
            state["AutoShareTask"] = AutoShareTask.DataPersonal;
            Script script = new Script().OnPage<QuickPick3>(page =>
            {
                QuickPickListView list = Field<QuickPickListView>(page, "mQuickPickListView");
                foreach (QuickPickListViewItem item in list.Items)
                    item.Checked = item.Text == "Desktop";
                Next();
            });
            Assert.True(Run(script, () => ConfigWizard.RunConfigWizard(rules, state, false, false, null)));
            foreach (ProcessingRules.ProcessingRuleRow row in rules.ProcessingRule)
            {
                if (row.Action == "Include" && !row.Hidden)
                    Assert.Equal(row.Description == "Desktop", row.Enabled);
            }
        }

        /// <summary>
        /// A sync plan made from a folder picked in Explorer (RunSyncConfigWizardWithPath): the
        /// folder is the plan's left folder; no right folder, or one inside the left folder, gives
        /// the panel's message; with a folder of its own the plan is committed. Told of the plan,
        /// the engine syncs what the two folders hold both ways, then a file made in the right
        /// folder reaches the left.
        /// </summary>
        [Fact]
        public void CreateASyncPlanFromAPath()
        {
            string root = NewUser();
            // Watched folders, so not in the temp folder (on the blacklist).
            string home = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "gtx-sync-" + Guid.NewGuid().ToString("N"));
            string left = Path.Combine(home, "docs");
            string inside = Path.Combine(left, "inner");
            string right = Path.Combine(home, "copy");
            Directory.CreateDirectory(inside);
            Directory.CreateDirectory(right);
            File.WriteAllText(Path.Combine(inside, "plan.txt"), "sync me");
            File.WriteAllText(Path.Combine(right, "c.txt"), "from the right");
            Hashtable state = new Hashtable();
            state["task"] = RuleTask.Backup;
            state["provider_name"] = "Gartelix.FileCopySync";
            state["AutoShareTask"] = AutoShareTask.Sync;
            string picked = null;
            Script script = new Script();
            Func<Control> panel = () => (Control)Field<ProviderConfigPanelContainer>(Page(), "mProviderConfigPanelContainer").GetConfigPanel();
            // The folder sync panel answers the page's question for the plan's name with a
            // message of its own ("GetJobName: To be implemented") on each Next.
            Func<string[]> said = () => Array.FindAll((string[])script.Messages.ToArray(typeof(string)), m => !m.StartsWith("GetJobName"));
            script.OnPage<SelectProviderType2>(page =>
                {
                    picked = panel().Controls["mLeftFolderTextBox"].Text;
                    Next();
                })
                .When(() => said().Length == 1, () =>
                {
                    panel().Controls["mRightFolderTextBox"].Text = inside;
                    Next();
                })
                .When(() => said().Length == 2, () =>
                {
                    panel().Controls["mRightFolderTextBox"].Text = right;
                    Next();
                });
            ProcessingRules rules = new ProcessingRules();
            Assert.True(Run(script, () => ConfigWizard.RunSyncConfigWizardWithPath(rules, state, left, false, null)), string.Join("; ", (string[])script.Messages.ToArray(typeof(string))));
            Assert.Equal(left, picked);
            Assert.Equal(new string[] {
                "Please choose both folders.",
                "The folder " + inside + " is inside the folder " + left + ".\r\nPlease choose two separate folders." }, said());
            Assert.Contains(PathSpec(rules), p => p == right);

            // The engine takes one change from the watcher every SleepInterval (5 s unless set).
            new Settings(string.Empty, Path.Combine(root, "BackMeUp.xml")).SaveSettingInt("BackupController", "SleepInterval", 500);
            using (ChangeManager watcher = FSWatcherChangeManagerFactory.Instance.GetChangeManager())
            using (BMUEngineController engine = StartEngine(root, watcher))
            {
                // The watcher starts after the engine, as the service starts them.
                watcher.Start();
                Guid id = SavePlan(state, rules);
                try
                {
                    engine.ProviderInstanceChanged(id, true);
                    Assert.True(WaitFor(() => File.Exists(Path.Combine(right, "inner", "plan.txt")) && File.Exists(Path.Combine(left, "c.txt"))));
                    File.WriteAllText(Path.Combine(right, "f.txt"), "made on the right");
                    Assert.True(WaitFor(() => File.Exists(Path.Combine(left, "f.txt"))));
                    engine.Stop();
                }
                finally
                {
                    DeleteMarker(left, id);
                    Directory.Delete(home, true);
                }
            }
        }

        /// <summary>
        /// The internet disk sync as a user reaches it: the sync wizard on a folder for
        /// Gartelix.ObraNix, its panel filled in with the FTP server (dialled on port 21: the
        /// panel asks none). The plan it made syncs the folder with the server both ways.
        /// </summary>
        [Fact]
        public void CreateAnInternetDiskSyncPlan()
        {
            string root = NewUser();
            string left = Path.Combine(root, "disk");
            Directory.CreateDirectory(left);
            File.WriteAllText(Path.Combine(left, "l.txt"), "from this computer");
            string folder = "sync" + Guid.NewGuid().ToString("N").Substring(0, 8), site = "ftp://127.0.0.1/" + folder + "/";
            Hashtable state = new Hashtable();
            state["task"] = RuleTask.Backup;
            state["provider_name"] = "Gartelix.ObraNix";
            state["AutoShareTask"] = AutoShareTask.Sync;
            Script script = new Script().OnPage<SelectProviderType2>(page =>
            {
                Control panel = (Control)Field<ProviderConfigPanelContainer>(page, "mProviderConfigPanelContainer").GetConfigPanel();
                panel.Controls["mServerTextBox"].Text = "127.0.0.1";
                panel.Controls["mUserNameTextBox"].Text = "gtxftp";
                panel.Controls["mPasswordTextBox"].Text = "gtxftp-pass";
                panel.Controls["mDirectoryTextBox"].Text = folder;
                Next();
            });
            ProcessingRules rules = new ProcessingRules();
            Assert.True(Run(script, () => ConfigWizard.RunSyncConfigWizardWithPath(rules, state, left, false, null)), string.Join("; ", (string[])script.Messages.ToArray(typeof(string))));

            System.Net.WebClient ftp = new System.Net.WebClient();
            ftp.Credentials = new System.Net.NetworkCredential("gtxftp", "gtxftp-pass");
            ftp.UploadString(site + "r.txt", "from the internet disk");
            // As the monitor keeps a plan the wizard made: its settings in the instance folder and
            // its rules (its two folders) under the id the wizard gave it.
            Settings made = (Settings)state["provider_instance_settings"];
            string id = made.GetSettingStr("ProviderSettings", "InstanceID", string.Empty);
            string path = ConfigManager.Instance.PathToInstanceSettings(id);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.Copy(made.XMLFileName, path, true);
            Settings settings = new Settings(string.Empty, path);
            settings.SaveSettingStr("Instance", "ID", id);
            settings.SaveSettingStr("Instance", "Name", "Gartelix.ObraNix");
            ProcessingRulesHelper.ReplaceProviderID(rules, Guid.Empty.ToString(), id);
            ProcessingRulesHelper.AddRules(ProcessingRulesManager.Instance.Rules, rules);
            try
            {
                using (ProviderInstance plan = ProviderInstance.CreateProviderInstance("Gartelix.ObraNix", settings))
                    ((ISyncProvider)plan.Provider).Sync(false);
                Assert.Equal("from the internet disk", File.ReadAllText(Path.Combine(left, "r.txt")));
                Assert.Equal("from this computer", ftp.DownloadString(site + "l.txt"));
            }
            finally
            {
                DeleteMarker(left, new Guid(id));
            }
        }

        /// <summary>
        /// The download filters of a share (FilteringOptionsDlg, as the monitor opens it for a
        /// share the user receives) read the share's feed from the share site's stand-in and count
        /// the photos that tags, star rating and age select, and the videos that tags and size
        /// select (only items of their own type); the choices go into the plan's settings.
        /// </summary>
        [Fact]
        public void DownloadFiltersSelectTheRightPhotosAndVideos()
        {
            NewUser();
            string owner = "ann" + Guid.NewGuid().ToString("N").Substring(0, 8) + "@example.org";
            // The share site's address comes with the service's configuration.
            using (HttpConnect connect = new HttpConnect())
                Assert.True(connect.ConfigureServerUrls(connect.GetServerUrls()));
            string[][] items = {
                new[] { "a.jpg", "image/jpeg", "2097152", "family,beach", "5", "2" },
                new[] { "b.jpg", "image/jpeg", "1048576", "work", "2", "1" },
                new[] { "c.jpg", "image/jpeg", "3145728", "family", "3", "40" },
                new[] { "d.mov", "video/quicktime", "9437184", "family", "5", "1" },
                new[] { "e.png", "image/png", "1048576", "", "4", "10" },
                new[] { "v2.avi", "video/x-msvideo", "31457280", "work", "2", "10" },
                new[] { "v3.mp4", "video/mp4", "4194304", "family", "4", "3" } };
            foreach (string[] item in items)
            {
                System.Collections.Specialized.NameValueCollection values = new System.Collections.Specialized.NameValueCollection();
                values["owner"] = owner;
                values["share"] = "Holiday";
                values["name"] = item[0];
                values["type"] = item[1];
                values["length"] = item[2];
                values["tags"] = item[3];
                values["ratings"] = item[4];
                values["uploaddate"] = DateTime.Now.AddDays(-int.Parse(item[5])).ToString("s");
                new System.Net.WebClient().UploadValues(ConfigManager.Instance.Gallery_Base_Url + "/item", values);
            }
            ShareSummary share = new ShareSummary();
            share.user_name = owner;
            share.share_name = "Holiday";
            share.is_public = "1";
            share.image_count = "4";
            share.image_size = "7340032";
            share.video_count = "1";
            share.video_size = "9437184";

            ArrayList counts = new ArrayList();
            Func<DownladPhotoFilterDlg> photos = Open<DownladPhotoFilterDlg>;
            Func<DownloadPhotoFilterControl> filter = () => Field<DownloadPhotoFilterControl>(photos(), "downloadPhotoFilterControl");
            Func<DownladVideoFilterDlg> videos = Open<DownladVideoFilterDlg>;
            Func<DownloadVideoFilterControl> videoFilter = () => Field<DownloadVideoFilterControl>(videos(), "downloadVideoFilterControl");
            FilteringOptionsDlg options = null;
            Script script = new Script()
                .OnDialog<FilteringOptionsDlg>(dlg => Handler(dlg, "linkLabel1_LinkClicked"))
                // The feed is read and its tags listed.
                .When(() => photos() != null && filter().GetTagListView().Items.Count == 3 && Field<Button>(photos(), "mSelectButton").Enabled, () =>
                {
                    counts.Add(photos().mSelectedPhotos);
                    OnlyTag(filter().GetFilterByTag(), filter().GetTagListView(), "family");
                    counts.Add(photos().mSelectedPhotos);
                    StarRatingControl stars = filter().GetDownloadFilterByRatingControl().GetStarRatingControl();
                    stars.SelectedStar = 4;
                    Handler(filter().GetDownloadFilterByRatingControl(), "mStarRatingControl_Click");
                    counts.Add(photos().mSelectedPhotos);
                    filter().GetFilterByTag().Checked = false;
                    counts.Add(photos().mSelectedPhotos);
                    filter().GetDownloadFilterByRatingDayCountTextBox().Text = "7";
                    filter().GetDownloadFilterByRatingDayCountCheckBox().Checked = true;
                    counts.Add(photos().mSelectedPhotos);
                    Field<Button>(photos(), "mSelectButton").PerformClick();
                })
                .When(() => photos() == null, () => Handler(Open<FilteringOptionsDlg>(), "linkLabel2_LinkClicked"))
                .When(() => videos() != null && videoFilter().GetTagListView().Items.Count == 2 && Field<Button>(videos(), "mSelectButton").Enabled, () =>
                {
                    counts.Add(videos().mSelectedVideo);
                    OnlyTag(videoFilter().GetFilterByTag(), videoFilter().GetTagListView(), "family");
                    counts.Add(videos().mSelectedVideo);
                    videoFilter().GetDownloadFilterByVideoSizeTextBox().Text = "5";
                    videoFilter().GetDownloadFilterByVideoSizeCheckBox().Checked = true;
                    counts.Add(videos().mSelectedVideo);
                    videoFilter().GetFilterByTag().Checked = false;
                    videoFilter().GetDownloadFilterByVideoSizeTextBox().Text = "10";
                    counts.Add(videos().mSelectedVideo);
                    Field<Button>(videos(), "mSelectButton").PerformClick();
                })
                .When(() => videos() == null, () =>
                {
                    options = Open<FilteringOptionsDlg>();
                    options.mButton1.PerformClick();
                });
            Assert.True(Run(script, () => new FilteringOptionsDlg(share).ShowDialog() == DialogResult.OK));
            // All four photos (not the video), the two of the family, the one of those with four
            // stars or more, both such photos, the one of those from the last week.
            // Then all three videos, the two of the family, the one of those of 5 MB or less, the
            // two videos of 10 MB or less.
            Assert.Equal(new object[] { 4L, 2L, 1L, 2L, 1L, 3L, 2L, 1L, 2L }, counts.ToArray());
            Assert.Equal("True", options.mRuleConfig["PhotoStarRatingEnable"]);
            Assert.Equal("4", options.mRuleConfig["PhotoStarRating"]);
            Assert.Equal("True", options.mRuleConfig["PhotoAgeEnable"]);
            Assert.Equal("7", options.mRuleConfig["PhotoAge"]);
            Assert.Equal("False", options.mRuleConfig["PhotoTagsEnable"]);
            Assert.Equal("True", options.mRuleConfig["VideoFileSizeEnable"]);
            Assert.Equal("10", options.mRuleConfig["VideoFileSize"]);
            Assert.Equal("False", options.mRuleConfig["VideoTagsEnable"]);
        }

        static void OnlyTag(CheckBox filter, ListView tags, string only)
        {
            filter.Checked = true;
            foreach (ListViewItem tag in tags.Items)
                tag.Checked = tag.Text == only;
        }

        /// <summary>
        /// A backup scan cancelled by the user reports Cancelled as its end, and no Done.
        /// </summary>
        [Fact]
        public void ACancelledBackupScanIsNotReportedDone()
        {
            ArrayList types = new ArrayList();
            Galvilix.BMU.BusinessLogic.BackupCommand command = new Galvilix.BMU.BusinessLogic.BackupCommand(new ArrayList(), new ProcessingRules(), null);
            command.Notify += (sender, e) => types.Add((int)e.Type);
            command.Cancel();
            command.Run();
            Assert.True(WaitFor(() => command.Done));
            Field<Thread>(command, "mThread").Join();
            Assert.Equal(new object[] { (int)Galvilix.BMU.BusinessLogic.BackupCommand.MessageTypes.Cancelled }, types.ToArray());
        }

        /// <summary>
        /// The quick pick page checks what is added to a plan and gives the code's messages: a
        /// file type without its type, dot or description, a folder rule without a folder or with
        /// a missing one. The plan is then given up.
        /// </summary>
        [Fact]
        public void TheQuickPickPageChecksWhatIsAdded()
        {
            string root = NewUser();
            string dest = Path.Combine(root, "backup");
            Directory.CreateDirectory(dest);
            string missing = Path.Combine(root, "missing");
            Hashtable state = NewPlanState("Galvilix.FileCopy");
            state["provider_instance_name"] = "Letters";
            Script script = new Script();
            Func<int, bool> answered = n => script.Messages.Count == n;
            script.OnPage<SelectProviderType2>(page =>
                {
                    object panel = Field<ProviderConfigPanelContainer>(page, "mProviderConfigPanelContainer").GetConfigPanel();
                    SetField(panel, "mBackupDestination", dest);
                    Field<RadioButton>(panel, "mAccessibleRadioButton").Checked = true;
                    Next();
                })
                .OnPage<QuickPick3>(page => Handler(page, "mAddApplicationLink_LinkClicked"))
                .OnDialog<CustomQuickPick>(dlg => Field<Button>(dlg, "mOKButton").PerformClick())
                .When(() => answered(1), () =>
                {
                    Field<TextBox>(Open<CustomQuickPick>(), "mFileExtensionTextBox").Text = "doc";
                    Field<Button>(Open<CustomQuickPick>(), "mOKButton").PerformClick();
                })
                .When(() => answered(2), () =>
                {
                    Field<TextBox>(Open<CustomQuickPick>(), "mFileExtensionTextBox").Text = ".doc";
                    Field<Button>(Open<CustomQuickPick>(), "mOKButton").PerformClick();
                })
                .When(() => answered(3), () => Field<Button>(Open<CustomQuickPick>(), "mCancelButton").PerformClick())
                .When(() => Open<CustomQuickPick>() == null, () => Handler(Page(), "mAddFolderLink_LinkClicked"))
                .OnDialog<AddFolderRuleDlg>(dlg => Field<Button>(dlg, "mOkBtn").PerformClick())
                .When(() => answered(4), () =>
                {
                    Field<TextBox>(Open<AddFolderRuleDlg>(), "mFolderLocationTxtBox").Text = missing;
                    Field<Button>(Open<AddFolderRuleDlg>(), "mOkBtn").PerformClick();
                })
                .When(() => answered(5), () => Field<Button>(Open<AddFolderRuleDlg>(), "mCancelBtn").PerformClick())
                .When(() => Open<AddFolderRuleDlg>() == null, () => Wizard().mButton1.PerformClick())
                .OnPage<SelectProviderType2>(page => Wizard().mButton1.PerformClick());
            Assert.False(Run(script, () => ConfigWizard.RunConfigWizard(new ProcessingRules(), state, true, false, null)));
            Assert.Equal(new string[] {
                "Please enter a file type.",
                "A file type must begin with a period, as in .doc.",
                "Please enter a description for these files.",
                "Please choose a folder.",
                "The folder " + missing + " does not exist." }, script.Messages.ToArray(typeof(string)));
        }

        /// <summary>
        /// A user of the online service signs up and signs in through the form AutoShareEnticePage
        /// opens (RegisterUser), against the service's stand-in; a wrong password gets the
        /// service's answer in the sign-in failure form.
        /// </summary>
        [Fact]
        public void RegisterAUserAndSignIn()
        {
            NewUser();
            AsOnlineUser(RegisterAndSignIn);
        }

        /// <summary>
        /// Invitations to a Sharing Circle (EditSharePlan in its invitations-only form, as for a
        /// circle the user publishes): members of the user's other circles are picked from the
        /// address book of circles (ImportEmailFromSCDlg), read from the online service's
        /// stand-in; the invitations then sent reach the circle there.
        /// </summary>
        [Fact]
        public void InviteMembersOfAnotherCircle()
        {
            NewUser();
            AsOnlineUser(() =>
            {
                string me = SignUp();
                using (WebClientManager web = new WebClientManager())
                {
                    // The circles as the share provider makes them, with their first invitations.
                    Assert.True(new ResponseParser(web.DoCreateShare(me, "Family", "", "bob@example.org,carol@example.org", "Photos", "Hi", "", "0", 0, "", "", "", true, false, 0)).isValidStatus());
                    Assert.True(new ResponseParser(web.DoCreateShare(me, "Friends", "", "dan@example.org", "Photos", "Hi", "", "0", 0, "", "", "", true, false, 0)).isValidStatus());
                }
                Hashtable state = new Hashtable();
                state["task"] = RuleTask.ModifyMembership;
                state["AutoShareTask"] = AutoShareTask.Publisher;
                state["rules"] = new ProcessingRules();
                state["provider_instance_name"] = "Friends";
                state["InviteEmailList"] = "dan@example.org";
                Settings settings = new Settings(string.Empty, Path.Combine(Tools.NewTempDir(), "plan.xml"));
                settings.SaveSettingStr("ProviderSettings", "AutoShareTask", "PUBLISH");
                EditSharePlan edit = new EditSharePlan(-1, settings, new ProcessingRules(), state);
                Func<ImportEmailFromSCDlg> circles = Open<ImportEmailFromSCDlg>;
                Script script = new Script()
                    .OnDialog<EditSharePlan>(dlg => Field<ComboBox>(dlg.GetInvitationList(), "mModEmailsComboBox").SelectedIndex = 3)
                    // The circles are ticked once they are all loaded (the loading pumps events after adding them).
                    .When(() => circles() != null && Field<ListView>(circles(), "lvPublishedPlans").Items.Count == 2 && !Field<bool>(circles(), "mbLoadingCircles"),
                        () => Field<ListView>(circles(), "lvPublishedPlans").Items[0].Checked = true)
                    .When(() => circles() != null && Field<ListView>(circles(), "lvEmailList").CheckedItems.Count == 2,
                        () => Field<Button>(circles(), "mButton1").PerformClick())
                    .When(() => circles() == null, () => edit.mDoneButton.PerformClick());
                Assert.True(Run(script, () => edit.ShowDialog() == DialogResult.OK));
                string invited = edit.GetInvitationList().EmailList;
                // The circle's active members are listed (none yet: dan is only invited), then the two picked.
                string[] picked = invited.Split(',');
                Array.Sort(picked);
                Assert.Equal(new[] { "bob@example.org", "carol@example.org" }, picked);
                using (WebClientManager web = new WebClientManager())
                {
                    web.DoCreateShare(me, "Friends", "", invited, "Photos", "Hi", "", "0", 0, "", "", "", false, false, 0);
                    ShareDetails friends = new ResponseParser(web.DoGetShareDetails("Friends", 0)).getShareDetails();
                    Assert.Contains("bob@example.org", friends.recipients);
                    Assert.Contains("carol@example.org", friends.recipients);
                }
            });
        }

        static void AsOnlineUser(Action act)
        {
            // The sign-in is kept in the registry and in ConfigManager: the values from before come
            // back afterwards (a key is opened afresh each time, as Mono's registry handles go stale).
            const string path = @"Software\Gartelix\AutoBackup\CurrentVersion";
            Hashtable saved = new Hashtable();
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(path))
                foreach (string name in key.GetValueNames())
                    saved[name] = key.GetValue(name);
            ConfigManager config = ConfigManager.Instance;
            string[] tokens = { config.AccessToken, config.AccessTokenSecret, config.ConsumerKey, config.ConsumerSecret };
            try
            {
                act();
            }
            finally
            {
                config.AccessToken = tokens[0];
                config.AccessTokenSecret = tokens[1];
                config.ConsumerKey = tokens[2];
                config.ConsumerSecret = tokens[3];
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey(path))
                {
                    foreach (string name in key.GetValueNames())
                        if (!saved.ContainsKey(name))
                            key.DeleteValue(name, false);
                    foreach (DictionaryEntry value in saved)
                        key.SetValue((string)value.Key, value.Value);
                }
            }
        }

        static void RegisterAndSignIn()
        {
            ConfigManager config = ConfigManager.Instance;
            string email = SignUp();

            string failure = null;
            config.AccessToken = config.AccessTokenSecret = null;
            Script wrong = new Script()
                .OnDialog<RegisterUser>(dlg => SignIn(dlg, email, "wrong1"))
                .OnDialog<LoginFailedForm>(dlg =>
                {
                    failure = Field<Label>(dlg, "mMessageLabel").Text;
                    dlg.DialogResult = DialogResult.Cancel;
                })
                .When(() => failure != null, () => Open<RegisterUser>().Close());
            Assert.False(Run(wrong, () => new RegisterUser().ShowDialog() == DialogResult.OK));
            Assert.StartsWith("Incorrect user name or password", failure);

            Script signIn = new Script().OnDialog<RegisterUser>(dlg => SignIn(dlg, email, "secret1"));
            Assert.True(Run(signIn, () => new RegisterUser().ShowDialog() == DialogResult.OK));
            Assert.Equal(email, config.ClientEmail);
            Assert.Equal("Ann", config.FirstName);
        }

        static string SignUp()
        {
            ConfigManager config = ConfigManager.Instance;
            config.AccessToken = config.AccessTokenSecret = config.ConsumerKey = config.ConsumerSecret = null;
            string email = "ann" + Guid.NewGuid().ToString("N").Substring(0, 8) + "@example.org";

            Script signUp = new Script().OnDialog<RegisterUser>(dlg =>
            {
                Field<TextBox>(dlg, "mUserNameTextBox").Text = email;
                Field<TextBox>(dlg, "mPasswordTextBox").Text = "secret1";
                Field<TextBox>(dlg, "mVerifyPasswordTextBox").Text = "secret1";
                Field<TextBox>(dlg, "mFirstNameTextBox").Text = "Ann";
                Field<TextBox>(dlg, "mLastNameTextBox").Text = "Tester";
                Field<Button>(dlg, "mSubmitButton").PerformClick();
            });
            Assert.True(Run(signUp, () => new RegisterUser().ShowDialog() == DialogResult.OK), string.Join("; ", (string[])signUp.Messages.ToArray(typeof(string))));
            Assert.Equal(email, config.UserName);
            Assert.False(string.IsNullOrEmpty(config.AccessToken));
            return email;
        }

        static void SignIn(RegisterUser dlg, string email, string password)
        {
            Field<TextBox>(dlg, "mExEmailTextBox").Text = email;
            Field<TextBox>(dlg, "mExPasswordTextBox").Text = password;
            Field<Button>(dlg, "mExistingButton").PerformClick();
        }
    }
}
