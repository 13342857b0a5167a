using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Galvilix.EvriMex;
using Galvilix.EvriMex.DataAccess;
using Galvilix.EvriMex.MessageQueue;
using Galvilix.EvriMex.Providers;
using Galvilix.EvriMex.UI;
using Galvilix.Utility;
using Xunit;
using Message = Galvilix.EvriMex.MessageQueue.Message;
using Settings = XMLSettings.Settings;
using static Gartelix.Tests.Tools;

namespace Gartelix.Tests
{
    /// <summary>
    /// The EvriMex dialogs (028 UI), each opened as its caller opens it and driven through its own
    /// buttons and handlers. Needs a display (xvfb-run) and MONO_IOMAP=all.
    /// </summary>
    public class DialogsTests
    {
        /// <summary>
        /// Shows the dialog modally and runs drive once it is on screen; a dialog still open after
        /// 20 seconds is closed so the test fails instead of hanging.
        /// </summary>
        static DialogResult Show(Form dialog, Action drive)
        {
            Timer guard = new Timer();
            guard.Interval = 20000;
            guard.Tick += delegate { guard.Stop(); dialog.Close(); };
            dialog.Shown += delegate { guard.Start(); drive(); };
            DialogResult result = dialog.ShowDialog();
            guard.Stop();
            return result;
        }

        static void After(int milliseconds, Action action)
        {
            Timer timer = new Timer();
            timer.Interval = milliseconds;
            timer.Tick += delegate { timer.Stop(); action(); };
            timer.Start();
        }

        static void Click(object owner, string button)
        {
            Field<Button>(owner, button).PerformClick();
        }

        /// <summary>
        /// A folder outside the system temp folder, which the blacklist hides from the browsers.
        /// </summary>
        /// <summary>
        /// In the home folder: the browser and the tally leave out the temp folder (Blacklist),
        /// where a checkout, and so the bin folder, may lie.
        /// </summary>
        static string NewFolderTree()
        {
            string dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "dialogs-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(dir, "Photos"));
            Directory.CreateDirectory(Path.Combine(dir, "Music"));
            return dir;
        }

        [Fact]
        public void PasswordDialogsReturnThePasswordTheUserTyped()
        {
            // A mistake keeps the dialog open on its message, for a second try.
            SetPasswordDialog set = new SetPasswordDialog();
            string message = null;
            Assert.Equal(DialogResult.OK, Show(set, delegate
            {
                set.Password.Text = "s3cret";
                Field<TextBox>(set, "mConfirmTextBox").Text = "s3cert";
                After(500, delegate { Form box = Application.OpenForms[Application.OpenForms.Count - 1]; message = Field<string>(box, "msgbox_text"); box.Close(); });
                Click(set, "btnOK");
                After(500, delegate { Field<TextBox>(set, "mConfirmTextBox").Text = "s3cret"; Click(set, "btnOK"); });
            }));
            Assert.Equal("The two passwords are not the same. Please type them again.", message);
            Assert.Equal("s3cret", set.Password.Text);

            AskPassword ask = new AskPassword();
            Assert.Equal(DialogResult.OK, Show(ask, delegate { ask.Password.Text = "s3cret"; Click(ask, "btnOK"); }));

            AddPasswordDialog add = new AddPasswordDialog(Path.Combine("Data", "budget.xls"));
            Assert.Contains("budget.xls", Field<Label>(add, "label1").Text);
            Assert.Equal(DialogResult.Cancel, Show(add, delegate { Click(add, "mCancelButton"); }));
        }

        [Fact]
        public void PromptsReportTheUsersChoice()
        {
            OverwriteFileDlg overwrite = new OverwriteFileDlg("report.doc");
            Assert.Equal(DialogResult.OK, Show(overwrite, delegate
            {
                Assert.Contains("report.doc", Field<Label>(overwrite, "label1").Text);
                Click(overwrite, "mYesToAllButton");
            }));
            Assert.Equal("YesToAll", overwrite.result);

            OutOfSpaceForm outOfSpace = new OutOfSpaceForm();
            outOfSpace.EnableMIBOption = false;
            Assert.Equal(OutOfSpaceForm.Action.CleanUp, outOfSpace.SelectedAction);
            Assert.Equal(DialogResult.OK, Show(outOfSpace, delegate
            {
                Field<RadioButton>(outOfSpace, "mQuickPickRadioButton").Checked = true;
                Click(outOfSpace, "mOKButton");
            }));
            Assert.Equal(OutOfSpaceForm.Action.QuickPick, outOfSpace.SelectedAction);

            StartBackgroundServiceDlg start = new StartBackgroundServiceDlg();
            start.Message = "Start the background service?";
            start.UpdateLocation();
            Assert.Equal(DialogResult.Yes, Show(start, delegate { Field<CustomButton>(start, "mYesButton").PerformClick(); }));

            SelectStoreJobForm jobs = new SelectStoreJobForm(new string[] { "Laptop", "Desktop" }, "Office");
            Assert.Equal(DialogResult.OK, Show(jobs, delegate
            {
                Field<ListBox>(jobs, "mJobsListBox").SelectedIndex = 2;
                Click(jobs, "mOKButton");
            }));
            Assert.Equal("Desktop", jobs.JobName);

            UserAccountsDlg accounts = new UserAccountsDlg(new string[] { "anna", "anna.b" });
            Assert.Equal(DialogResult.OK, Show(accounts, delegate
            {
                Field<ListBox>(accounts, "mAccountsListBox").SelectedIndex = 1;
                Click(accounts, "mOKButton");
            }));
            Assert.Equal("anna.b", accounts.mUser);
        }

        [Fact]
        public void FolderBrowserListsFoldersAndMakesANewOne()
        {
            string root = NewFolderTree();
            try
            {
                DriveFolderBrowser browser = new DriveFolderBrowser(root);
                TreeView tree = Field<TreeView>(browser, "treeView1");
                Assert.Equal(2, tree.Nodes[0].Nodes.Count);
                TreeNode photos = tree.Nodes[0].Nodes[tree.Nodes[0].Nodes[0].Text == "Photos" ? 0 : 1];
                Assert.Equal("Photos", photos.Text);
                Assert.Equal(DialogResult.OK, Show(browser, delegate
                {
                    tree.SelectedNode = photos;
                    WhenOpen<AddNewFolder>(delegate (AddNewFolder name)
                    {
                        Field<TextBox>(name, "mNewFolderTextBox").Text = "Holidays";
                        Click(name, "mOkButton");
                    });
                    Click(browser, "mNewFolder");
                    Click(browser, "selectBtn");
                }));
                Assert.True(Directory.Exists(Path.Combine(root, Path.Combine("Photos", "Holidays"))));
                Assert.Equal("Holidays", browser.info.Name);

                // The network browser lists the computers the SMB browse list has; with none,
                // nothing can be selected.
                NetworkBrowser network = new NetworkBrowser();
                Assert.Equal(DialogResult.Cancel, Show(network, delegate
                {
                    After(1500, delegate { Click(network, "mCloseButton"); });
                }));
                Assert.Null(network.SelectedPath);
                Assert.False(Field<Button>(network, "mSelectButton").Enabled);
            }
            finally
            {
                Directory.Delete(root, true);
            }
        }

        [Fact]
        public void ViewersShowAnImageAndABackupsFileTree()
        {
            string dir = Tools.NewTempDir();
            string picture = Path.Combine(dir, "wide.png");
            using (System.Drawing.Bitmap bitmap = new System.Drawing.Bitmap(400, 200))
            {
                bitmap.Save(picture, System.Drawing.Imaging.ImageFormat.Png);
            }
            ImageViewer viewer = new ImageViewer();
            viewer.LoadImage(picture, 100, 100);
            Assert.Equal(picture, viewer.ImageLocation);
            Assert.Equal(new System.Drawing.Size(100, 50), viewer.Image.Size);

            IManifest manifest = SqlManifestFactory.Instance.GetManifest(Path.Combine(dir, "manifest.db3"), SqlManifestFactory.SQLITE_STORE_TYPE, true);
            DateTime t0 = new DateTime(2020, 1, 2, 3, 4, 5, DateTimeKind.Utc);
            manifest.AddFileInstance(@"C:\Data", new FileInstance("a.txt", "c1", FileAttributes.Archive, t0, t0, 10, 0));
            manifest.AddFileInstance(@"C:\Data", new FileInstance("a.txt", "c2", FileAttributes.Archive, t0, t0.AddDays(1), 12, 0));
            BackupManifestTreeView tree = new BackupManifestTreeView();
            tree.Manifest = manifest;
            TreeNode data = tree.Nodes[0].Nodes[0];
            Assert.Equal("Data", data.Text);
            tree.Nodes[0].Expand();
            data.Expand();
            TreeNode file = data.Nodes[0];
            Assert.Equal("a.txt", file.Text);
            Assert.Equal(2, file.Nodes.Count);
            file.Checked = true;
            Assert.Equal(@"C:\Data\a.txt", tree.GetCheckedItems()[0]);
            manifest.CloseDbConnection();
        }

        [Fact]
        public void ProcessingQueueShowsTheQueuedFiles()
        {
            string dir = Tools.NewTempDir();
            string file = Path.Combine(dir, "notes.txt");
            File.WriteAllText(file, "twelve bytes");
            SQLiteMessageQueue queue = new SQLiteMessageQueue(Path.Combine(dir, "sourceq.db3"));
            Message change = new Message();
            change.Path = file;
            change.Name = "notes.txt";
            change.Type = Message.MessageTypes.Created;
            queue.Enqueue(change, file);

            Form owner = new Form();
            ProcessingQueueDetailsForm details = new ProcessingQueueDetailsForm(owner, "Processing Queue:");
            details.Show();
            details.LoadQueue(queue, 0);
            ListView list = Field<ListView>(details, "mListView");
            Assert.Equal("notes.txt", list.Items[0].SubItems[1].Text);
            list.Items[0].Selected = true;
            typeof(ProcessingQueueDetailsForm).GetMethod("mListView_Click", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(details, new object[] { list, EventArgs.Empty });
            Assert.Equal(file, Field<Label>(details, "mPathLabel").Text);
            Assert.Equal("12 bytes", Field<Label>(details, "mSizeLabel").Text);
            details.Close();
        }

        [Fact]
        public void RssSelectionAddsAFeedAndSavesTheChoice()
        {
            RssSelection rss = new RssSelection();
            ListView feeds = Field<ListView>(rss, "listViewRss");
            Assert.Equal(DialogResult.OK, Show(rss, delegate
            {
                Assert.True(feeds.Items.Count > 0);
                WhenOpen<RssAddRemove>(delegate (RssAddRemove add)
                {
                    Field<TextBox>(add, "textBoxRss").Text = "Local news";
                    Field<TextBox>(add, "textBoxUrl").Text = "http://127.0.0.1/news.rss";
                    Click(add, "mOKBtn");
                });
                typeof(RssSelection).GetMethod("linkLabelAdd_LinkClicked", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(rss, new object[] { null, null });
                Field<ComboBox>(rss, "comboBoxArticlesNumber").SelectedItem = "10";
                Click(rss, "btnOK");
            }));
            Assert.Equal("Local news", feeds.Items[0].SubItems[1].Text);
            rss.SaveRssSetttings();
            Assert.Equal("http://127.0.0.1/news.rss,True", ConfigManager.Instance.GetSettingStr(ConfigManager.ConfigFile.UserPrefs, "RssSites", "Local news", null));
            Assert.Equal(10, ConfigManager.Instance.GetSettingInt(ConfigManager.ConfigFile.UserPrefs, "Setting", "NumArticles", 0));
        }

        [Fact]
        public void QuickPickListShowsRulesAndCountsANewPick()
        {
            string root = NewFolderTree();
            try
            {
                File.WriteAllText(Path.Combine(root, Path.Combine("Photos", "a.jpg")), "0123456789");
                File.WriteAllText(Path.Combine(root, Path.Combine("Photos", "b.txt")), "01234");
                ProcessingRules rules = new ProcessingRules();
                rules.ReadXml(ConfigManager.Instance.PathToConfig(Path.Combine("config", "DefaultRules.xml")));
                Form page = new Form();
                QuickPickListView picks = new QuickPickListView();
                picks.CheckBoxes = true;
                page.Controls.Add(picks);
                page.Show();
                picks.Rules = rules;
                int includes = 0;
                foreach (ProcessingRules.ProcessingRuleRow row in rules.ProcessingRule)
                    if (row.Action == "Include" && (row.IsHiddenNull() || !row.Hidden)) includes++;
                Assert.Equal(includes, picks.Items.Count);

                QuickPickListViewItem first = (QuickPickListViewItem)picks.Items[0];
                first.Checked = !first.Checked;
                Assert.Equal(first.Checked, first.Row.Enabled);

                PathSpec folder = new PathSpec(Path.Combine(root, "Photos"), true, string.Empty, new string[] { "*.jpg" }, new string[0]);
                QuickPickListViewItem photos = picks.AddQuickPick2(folder, "Photos", true, true, "Backup");
                Assert.Equal("Photos", photos.Row.Description);
                DateTime end = DateTime.Now.AddSeconds(20);
                while ((photos.Tallying || photos.Totals.TotalFiles == 0) && DateTime.Now < end)
                    Application.DoEvents();
                Assert.Equal(1, photos.Totals.TotalFiles);
                Assert.Equal(10, photos.Totals.TotalBytes);
                picks.SelectNone();
                photos.Checked = true;
                Assert.Equal(10, picks.TotalSelectedTallyInfo.TotalBytes);
                page.Close();
            }
            finally
            {
                Directory.Delete(root, true);
            }
        }
        [Fact]
        public void ApplicationListsOfferTheKnownApplications()
        {
            KnownApplications apps = KnownApplicationsHelper.Instance.KnownApplications;
            Assert.True(apps.Application.Rows.Count > 0);
            KnownApplicationsListView list = new KnownApplicationsListView();
            list.CheckBoxes = true;
            list.ShowNewApplicationItem = true;
            list.Apps = apps;
            Assert.Equal(apps.Application.Rows.Count + 1, list.Items.Count);
            Assert.Contains("*.jpg", list.FindAppItemByID("4510D4AF-2510-402C-80B5-BAE99A74DDEE").SubItems[1].Text);

            AddApplicationForm add = new AddApplicationForm();
            Assert.Equal(DialogResult.OK, Show(add, delegate
            {
                Field<ListView>(add, "mMajorAppsListView").Items[0].Selected = true;
                Click(add, "mOKButton");
            }));
            Assert.IsType<KnownApplications.ApplicationRow>(add.SelectedType);
        }

        [Fact]
        public void ProviderListsShowTheIconsAndTheContainerHostsTheConfigPanel()
        {
            // This signed test assembly stands as a registered provider, with the blank icon and
            // TestConfigPanel as its publish panel.
            string file = ConfigManager.Instance.PathToConfig(Path.Combine("providers", "RegisteredProviders.xml"));
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            string saved = File.Exists(file) ? File.ReadAllText(file) : null;
            string id = "5C0D6B6E-6A41-4E51-9A55-3F1D2C3B4A59";
            try
            {
                Settings providers = new Settings(string.Empty, file);
                providers.SaveSettingStr(ConfigManager.Instance.ProductType, "Galvilix.DialogsTest", id);
                providers.SaveSettingStr(id, "Name", "Galvilix.DialogsTest");
                providers.SaveSettingStr(id, "Friendly Name", "Test Destination");
                providers.SaveSettingStr(id, "Description", "Test Destination");
                providers.SaveSettingStr(id, "Type", "Backup");
                providers.SaveSettingStr(id, "Assembly", Path.Combine("..", "Gartelix.Tests.dll"));
                providers.SaveSettingStr(id, "PublishConfigPanelClass", typeof(TestConfigPanel).FullName);

                RegisteredProviderComboBox combo = new RegisteredProviderComboBox();
                combo.RegisteredProviders = providers;
                RegisteredProviderComboBoxItem item = null;
                foreach (RegisteredProviderComboBoxItem candidate in combo.Items)
                    if (candidate.Tag as string == id) item = candidate;
                Assert.Equal("Test Destination", item.FriendlyName);
                Assert.Equal(1, item.Images.Images.Count);
                RegisteredProviderListView list = new RegisteredProviderListView();
                list.RegisteredProviders = providers;
                Assert.Equal(list.Items.Count, list.SmallImageList.Images.Count);

                ProviderConfigPanelContainer container = new ProviderConfigPanelContainer();
                container.Settings = new Settings(string.Empty, Path.Combine(Tools.NewTempDir(), "plan.xml"));
                container.SetProvider("Galvilix.DialogsTest", ConfigManager.Instance.ProductType);
                Assert.Equal("Test Destination", container.GetProviderFriendlyName());
                Assert.Equal(new Guid(id), container.GetID());
                Assert.Same(container.Controls[0], container.GetConfigPanel());
                Assert.Equal("Photos", container.GetJobName());
                Assert.Equal(Environment.UserName, container.Serialize().GetSettingStr("ProviderSettings", "EnvUserName", null));
            }
            finally
            {
                if (saved == null)
                    File.Delete(file);
                else
                    File.WriteAllText(file, saved);
            }
        }
    }

    /// <summary>
    /// The config panel of the test provider: Initialize names the job, SerializeSettings keeps
    /// the settings it was given.
    /// </summary>
    public class TestConfigPanel : UserControl, IProviderConfigPanel
    {
        Settings mSettings;
        string mJobName;

        public void Initialize(Settings settings, bool creating, string driveLetter) { mSettings = settings; mJobName = "Photos"; }
        public void Initialize(Settings settings, bool creating, System.Collections.Hashtable ruleConfig) { mSettings = settings; }
        public string GetJobName() { return mJobName; }
        public void SetJobName(string name) { mJobName = name; }
        public string GetTask() { return null; }
        public void HideOptionsPanel() { }
        public bool ValidateSettings(string instanceID, string instanceName, System.Collections.Hashtable ruleConfig) { return true; }
        public bool IsV1Job() { return false; }
        public bool IsPasswordValid(string jobPassword) { return true; }
        public Galvilix.EvriMex.Utility.SpaceInfo GetSpaceInformation(Settings config) { return null; }
        public Galvilix.EvriMex.Utility.SpaceInfo ValidateConfiguration(Settings config) { return null; }
        public Settings SerializeSettings() { return mSettings; }
        public bool CommitConfiguration(Settings settings, RuleTask task, bool bCopyOneClick) { return true; }
        public bool CommitConfiguration(System.Collections.Hashtable config) { return true; }
    }
}
