using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Threading;
using System.Windows.Forms;
using Galvilix.EvriMex;
using Galvilix.EvriMex.DataAccess;
using Galvilix.EvriMex.MessageQueue;
using Galvilix.EvriMex.Providers;
using Galvilix.EvriMex.UI;
using Galvilix.Utility;
using Restore;
using Xunit;
using Message = Galvilix.EvriMex.MessageQueue.Message;
using static Gartelix.Tests.Tools;

namespace Gartelix.Tests
{
    /// <summary>
    /// The restore wizard (GartelixRestore.exe) on the engine of the backup service (EvteVik.exe under
    /// mono-service, from tests/bin where EngineTests' folder provider is registered). The plan has
    /// backed up the test's folder Docs: report.txt in two versions and holiday.jpg, tagged "holiday".
    /// The wizard runs in this process and is driven through its pages' own controls and handlers.
    /// </summary>
    [Collection("Obveto")]
    public class RestoreTests : IDisposable
    {
        const string EngineUrl = "ipc://GartelixServer/GartelixEngine";
        readonly string mOldConfigHome = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
        // The temp folder is on the blacklist, so the backed up folder is in the home folder.
        readonly string mRoot = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "gtx-restore-" + Guid.NewGuid().ToString("N"));
        readonly string mDocs, mReport;
        // EngineTests.MakePlan registers their folder provider in the shipped registry; it comes back as it was.
        readonly string mRegistry = ConfigManager.Instance.PathToConfig(@"providers/RegisteredProviders.xml");
        readonly string mOldRegistry;
        int mPid;

        static RestoreTests()
        {
            // The engine calls back (plan list, status) over a port of this process, as it does the wizard's.
            Hashtable properties = new Hashtable();
            properties["name"] = properties["portName"] = "RestoreTests-" + Process.GetCurrentProcess().Id;
            BinaryServerFormatterSinkProvider server = new BinaryServerFormatterSinkProvider();
            server.TypeFilterLevel = System.Runtime.Serialization.Formatters.TypeFilterLevel.Full;
            ChannelServices.RegisterChannel(new System.Runtime.Remoting.Channels.Ipc.IpcChannel(properties, new BinaryClientFormatterSinkProvider(), server), false);
        }

        public RestoreTests()
        {
            mOldRegistry = File.Exists(mRegistry) ? File.ReadAllText(mRegistry) : null;
            mDocs = Path.Combine(mRoot, "Docs");
            mReport = Path.Combine(mDocs, "report.txt");
            Directory.CreateDirectory(mDocs);
            Directory.CreateDirectory(Path.Combine(mRoot, "store"));
            Guid id = EngineTests.MakePlan(mRoot, Path.Combine(mRoot, "store"));
            ProcessingRules rules = new ProcessingRules();
            ProcessingRulesHelper.AddRuleWithFilters(rules, Guid.NewGuid(), true, false, "Backup", "Docs", "Include", id,
                new PathSpec(mDocs, true, "Docs", new string[] { "*.*" }, new string[] { "holiday" }, new string[0]));
            rules.WriteXml(ConfigManager.Instance.AppDataPath("BackupRules.xml"), System.Data.XmlWriteMode.IgnoreSchema);
            TaggingDB.Instance.DbPath = ConfigManager.Instance.AppDataPath("tags.db3");
            TaggingDB.Instance.initializeDb();
            TaggingDB.Instance.InsertTags(new string[] { "holiday", "Keywords" }, Path.Combine(mDocs, "holiday.jpg"));
            File.WriteAllText(mReport, "version one");
            File.WriteAllText(Path.Combine(mDocs, "holiday.jpg"), "a photo");

            string lockFile = Path.Combine(mRoot, "lock");
            ProcessStartInfo info = new ProcessStartInfo("mono-service", "-l:" + lockFile + " -d:" + Path.GetDirectoryName(typeof(RestoreTests).Assembly.Location) + " EvteVik.exe");
            info.UseShellExecute = false;
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            Process.Start(info).WaitForExit();
            Assert.True(WaitFor(() => File.Exists(lockFile) && File.ReadAllText(lockFile).Trim().Length > 0));
            mPid = int.Parse(File.ReadAllText(lockFile).Trim());
            try
            {
                // The files are handed to the plan as the tray monitor's drag and drop does.
                IEngineController engine = ProxyEngineControllerFactory.Instance.GetEngineController(EngineUrl);
                Assert.True(WaitFor(() => engine.EnumMessageSinkControllers().Length == 1));
                IBackupProvider provider = (IBackupProvider)engine.EnumMessageSinkControllers()[0].GetProvider();
                engine.DragAndDrop(id, new ArrayList(new object[] { Dropped(mReport), Dropped(Path.Combine(mDocs, "holiday.jpg")) }));
                Assert.True(WaitFor(() => provider.FileExists(mReport) && provider.FileExists(Path.Combine(mDocs, "holiday.jpg"))));
                File.WriteAllText(mReport, "version two, longer");
                File.SetLastWriteTimeUtc(mReport, DateTime.UtcNow.AddMinutes(1));
                engine.DragAndDrop(id, new ArrayList(new object[] { Dropped(mReport) }));
                Assert.True(WaitFor(() => provider.EnumerateInstances(mReport, false).Length == 2));
            }
            catch
            {
                Dispose();
                throw;
            }
        }

        static Message Dropped(string path)
        {
            Message msg = new Message();
            msg.Path = path;
            msg.Name = Path.GetFileName(path);
            msg.Type = Message.MessageTypes.Created;
            return msg;
        }

        public void Dispose()
        {
            Process.Start("kill", "-9 " + mPid).WaitForExit();
            WaitFor(() => !Directory.Exists("/proc/" + mPid));
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", mOldConfigHome);
            if (mOldRegistry == null)
                File.Delete(mRegistry);
            else
                File.WriteAllText(mRegistry, mOldRegistry);
            Directory.Delete(mRoot, true);
        }

        static bool WaitFor(Func<bool> condition)
        {
            for (int i = 0; i < 300 && !condition(); i++)
                Thread.Sleep(100);
            return condition();
        }

        /// <summary>Runs a page's handler as its control raises it.</summary>
        static void Raise(object owner, string handler, EventArgs e)
        {
            owner.GetType().GetMethod(handler, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(owner, new object[] { null, e });
        }

        /// <summary>Runs drive on the next form that matches, once it is on screen (a modal dialog the wizard opens).</summary>
        static void WhenOpen(Func<Form, bool> match, Action<Form> drive)
        {
            System.Windows.Forms.Timer poll = new System.Windows.Forms.Timer();
            poll.Interval = 100;
            poll.Tick += delegate
            {
                foreach (Form form in new System.Collections.ArrayList(Application.OpenForms))
                {
                    if (form.Visible && match(form))
                    {
                        poll.Stop();
                        drive(form);
                        return;
                    }
                }
            };
            poll.Start();
        }

        static string MessageText(Form box)
        {
            return (string)box.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(box);
        }

        /// <summary>
        /// Starts the wizard as RestoreWizard.Main does and runs drive on its home page once it is shown;
        /// a wizard still open after a minute is closed so the test fails instead of hanging. Its port
        /// (BriroZo) is closed after it, as its process's end closes it.
        /// </summary>
        internal static RestoreWizard Run(Action<RestoreWizard, RestoreSelection4> drive)
        {
            RestoreWizard wizard = new RestoreWizard(new ArgumentsParser(new string[0]));
            System.Windows.Forms.Timer guard = new System.Windows.Forms.Timer();
            guard.Interval = 60000;
            guard.Tick += delegate { guard.Stop(); wizard.Close(); };
            wizard.Shown += delegate
            {
                guard.Start();
                drive(wizard, (RestoreSelection4)wizard.HomePage);
                if (!wizard.IsDisposed)
                    wizard.Close();
            };
            try
            {
                Application.Run(wizard);
            }
            finally
            {
                guard.Stop();
                IChannel channel = ChannelServices.GetChannel("BriroZo");
                if (channel != null)
                    ChannelServices.UnregisterChannel(channel);
            }
            return wizard;
        }

        /// <summary>The listed files as "name in location".</summary>
        internal static string[] Listed(RestoreSelection4 page)
        {
            System.Collections.Generic.List<string> listed = new System.Collections.Generic.List<string>();
            foreach (ListViewItem item in Field<ListView>(page, "mFileListView").Items)
                listed.Add(item.Text + " in " + item.SubItems[1].Text);
            listed.Sort(StringComparer.Ordinal);
            return listed.ToArray();
        }

        /// <summary>Selects the listed files given as "name in location" and only those.</summary>
        internal static void Select(RestoreSelection4 page, params string[] files)
        {
            foreach (ListViewItem item in Field<ListView>(page, "mFileListView").Items)
                item.Selected = Array.IndexOf(files, item.Text + " in " + item.SubItems[1].Text) >= 0;
        }

        [Fact]
        public void ListsTheJobsAndBrowsesTheFilesAndTheirVersions()
        {
            Run((wizard, page) =>
            {
                ImageCombo jobs = Field<ImageCombo>(page, "mJobs");
                Assert.Equal(1, jobs.Items.Count);
                Assert.Equal("Docs", jobs.Items[0].ToString());
                Assert.Equal(new string[] { "holiday.jpg in " + mDocs, "report.txt in " + mDocs, "report.txt in 1 version earlier" }, Listed(page));
                foreach (ListViewItem item in Field<ListView>(page, "mFileListView").Items)
                    if (item.SubItems[1].Text == "1 version earlier")
                        Assert.Equal("11 bytes", item.SubItems[2].Text);

                // The rule's box toggled with the space key before any mouse click in the tree.
                TreeView rules = Field<TreeView>(page, "mQuickPickListTreeView");
                rules.SelectedNode = rules.Nodes[0];
                typeof(Control).GetMethod("OnKeyDown", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(rules, new object[] { new KeyEventArgs(Keys.Space) });
                Assert.False(rules.Nodes[0].Checked);
            });
        }

        /// <summary>
        /// With a second plan listed, a mouse move over the job list measures the name under the
        /// pointer: the whole of a name wider than the list shows as its tip, a short one has none.
        /// </summary>
        [Fact]
        public void AMouseMoveOverTheJobListTipsANameWiderThanTheList()
        {
            string name = "Letters, photos, tax papers and music of the whole family, kept for years on the old computer in the study";
            Guid second = EngineTests.MakePlan(mRoot, Path.Combine(mRoot, "store"));
            new XMLSettings.Settings(string.Empty, ConfigManager.Instance.PathToInstanceSettings(second.ToString())).SaveSettingStr("Instance", "User Name", name);
            // The monitor tells the engine of a new plan, as after its wizard.
            IEngineController engine = ProxyEngineControllerFactory.Instance.GetEngineController(EngineUrl);
            engine.ConfigMessageSink(second);
            Assert.True(WaitFor(() => engine.EnumMessageSinkControllers().Length == 2));
            Run((wizard, page) =>
            {
                ImageCombo jobs = Field<ImageCombo>(page, "mJobs");
                MethodInfo move = typeof(Control).GetMethod("OnMouseMove", BindingFlags.Instance | BindingFlags.NonPublic);
                foreach (string job in new string[] { "Docs", name })
                {
                    System.Drawing.Rectangle item = jobs.GetItemRectangle(jobs.FindStringExact(job));
                    move.Invoke(jobs, new object[] { new MouseEventArgs(MouseButtons.None, 0, item.X + 2, item.Y + 2, 0) });
                    Assert.Equal(job == name ? name : "", Field<ToolTip>(jobs, "mToolTip").GetToolTip(jobs));
                }
            });
        }

        /// <summary>
        /// The service stops while the wizard shows a plan with no files yet: the search's scan of
        /// the backup fails, and its error box answered with Cancel leaves the wizard on its page.
        /// </summary>
        [Fact]
        public void AScanErrorAnsweredWithCancelLeavesTheWizardOpen()
        {
            Directory.CreateDirectory(Path.Combine(mRoot, "store2"));
            Guid second = EngineTests.MakePlan(mRoot, Path.Combine(mRoot, "store2"));
            new XMLSettings.Settings(string.Empty, ConfigManager.Instance.PathToInstanceSettings(second.ToString())).SaveSettingStr("Instance", "User Name", "Empty");
            IEngineController engine = ProxyEngineControllerFactory.Instance.GetEngineController(EngineUrl);
            engine.ConfigMessageSink(second);
            Assert.True(WaitFor(() => engine.EnumMessageSinkControllers().Length == 2));
            string error = null;
            Run((wizard, page) =>
            {
                ImageCombo jobs = Field<ImageCombo>(page, "mJobs");
                jobs.SelectedIndex = jobs.FindStringExact("Empty");
                Assert.Empty(Listed(page));
                Process.Start("kill", "-9 " + mPid).WaitForExit();
                Assert.True(WaitFor(() => !Directory.Exists("/proc/" + mPid)));
                WhenOpen(f => f.GetType().FullName.StartsWith("System.Windows.Forms.MessageBox"), f =>
                {
                    error = MessageText(f);
                    f.BeginInvoke(new MethodInvoker(delegate { f.DialogResult = DialogResult.Cancel; }));
                });
                Field<Button>(page, "mSearchButton").PerformClick();
                Assert.Same(page, wizard.HomePage.Frame.CurrentPage);
            });
            Assert.Equal("The backup could not be read completely. Press OK to go on with the files found so far.", error);
        }

        [Fact]
        public void SearchesTheFilesByNameAndByTag()
        {
            Run((wizard, page) =>
            {
                Field<TextBox>(page, "mFileNameTextBox").Text = "REP";
                Field<Button>(page, "mSearchButton").PerformClick();
                Assert.Equal(new string[] { "report.txt in " + mDocs, "report.txt in 1 version earlier" }, Listed(page));

                Field<TextBox>(page, "mFileNameTextBox").Text = string.Empty;
                WhenOpen(f => f is TagsListForm && Field<ListView>(f, "mTagsListView").Items.Count > 0, f =>
                {
                    Field<ListView>(f, "mTagsListView").Items[0].Checked = true;
                    Field<Button>(f, "mSearchButton").PerformClick();
                });
                Raise(page, "mTagSearchLink_LinkClicked", new LinkLabelLinkClickedEventArgs(null));
                Assert.Equal(new string[] { "holiday.jpg in " + mDocs }, Listed(page));
            });
        }

        [Fact]
        public void RestoresChosenFilesAndAnOlderVersionToAnotherFolder()
        {
            string target = Path.Combine(mRoot, "restored");
            Directory.CreateDirectory(target);
            Run((wizard, page) =>
            {
                // This folder picked but its dialog cancelled: Restore asks for the folder again and,
                // cancelled again, stays on the page.
                Select(page, "holiday.jpg in " + mDocs);
                int asked = 0;
                Action<Form> cancel = f => { asked++; ((Button)Array.Find(Controls(f), c => c is Button && c.Text == "Cancel")).PerformClick(); };
                WhenOpen(f => f.Text == "Browse For Folder", cancel);
                Field<RadioButton>(page, "mUserSelectRadioBtn").PerformClick();
                WhenOpen(f => f.Text == "Browse For Folder", cancel);
                Field<Button>(wizard, "button3").PerformClick();
                Assert.Equal(2, asked);
                Assert.Same(page, wizard.HomePage.Frame.CurrentPage);

                RestoreTo(wizard, page, target, "holiday.jpg in " + mDocs, "report.txt in 1 version earlier");
                Assert.True(Field<RadioButton>(page, "mUserSelectRadioBtn").Checked);
                RestoreComplete complete = (RestoreComplete)wizard.HomePage.Frame.CurrentPage;
                Assert.Equal("RESTORE COMPLETE", Field<Label>(complete, "mRestoreStatus").Text);
                Assert.Equal("2 files restored to " + target, Field<LinkLabel>(complete, "mRestoreLocation").Text);
            });
            string restored = Path.Combine(target, mDocs.TrimStart('/'));
            Assert.Equal("version one", File.ReadAllText(Path.Combine(restored, "report.txt")));
            Assert.Equal("a photo", File.ReadAllText(Path.Combine(restored, "holiday.jpg")));
        }

        /// <summary>Restores the listed files given as "name in location" to target, picked in the page's folder browser.</summary>
        internal static void RestoreTo(RestoreWizard wizard, RestoreSelection4 page, string target, params string[] files)
        {
            Select(page, files);
            Field<FolderBrowserDialog>(page, "mFolderBrowserDialog").SelectedPath = target;
            WhenOpen(f => f.Text == "Browse For Folder", f => ((Button)Array.Find(Controls(f), c => c is Button && c.Text == "OK")).PerformClick());
            Raise(page, "mThisFolderLink_LinkClicked", new LinkLabelLinkClickedEventArgs(null));
            Field<Button>(wizard, "button3").PerformClick();
        }

        static Control[] Controls(Control parent)
        {
            System.Collections.Generic.List<Control> all = new System.Collections.Generic.List<Control>();
            foreach (Control child in parent.Controls)
            {
                all.Add(child);
                all.AddRange(Controls(child));
            }
            return all.ToArray();
        }

        [Fact]
        public void RestoresAnOlderVersionToItsPlaceAskingWhetherToOverwriteAndGoesBackAndExits()
        {
            RestoreWizard closed = Run((wizard, page) =>
            {
                Field<RadioButton>(page, "mOriginalRadioBtn").Checked = true;
                Select(page, "report.txt in 1 version earlier");
                WhenOpen(f => f is OverwriteFileDlg, f => Field<Button>(f, "mNoButton").PerformClick());
                Field<Button>(wizard, "button3").PerformClick();
                Assert.Equal("version two, longer", File.ReadAllText(mReport));
                RestoreComplete complete = (RestoreComplete)wizard.HomePage.Frame.CurrentPage;
                Assert.Equal("0 files restored to the original location.", Field<LinkLabel>(complete, "mRestoreLocation").Text);
                Assert.Equal("Back to Restore", Field<Button>(wizard, "button1").Text);

                Field<Button>(wizard, "button1").PerformClick();
                Assert.Same(page, wizard.HomePage.Frame.CurrentPage);
                Select(page, "report.txt in 1 version earlier");
                WhenOpen(f => f is OverwriteFileDlg, f => Field<Button>(f, "mYesButton").PerformClick());
                Field<Button>(wizard, "button3").PerformClick();
                Assert.Equal("version one", File.ReadAllText(mReport));
                complete = (RestoreComplete)wizard.HomePage.Frame.CurrentPage;
                Assert.Equal("1 file restored to the original location.", Field<LinkLabel>(complete, "mRestoreLocation").Text);
                Assert.Equal("Exit", Field<Button>(wizard, "button3").Text);
                Field<Button>(wizard, "button3").PerformClick();
            });
            Assert.True(closed.IsDisposed || !closed.Visible);
        }

        [Fact]
        public void AJobWhoseStoreIsOfflineGivesTheMessage()
        {
            Run((wizard, page) =>
            {
                Directory.Move(Path.Combine(mRoot, "store"), Path.Combine(mRoot, "store.offline"));
                Field<RadioButton>(page, "mOriginalRadioBtn").Checked = true;
                Select(page, "holiday.jpg in " + mDocs);
                string message = null;
                WhenOpen(f => f.GetType().Name == "MessageBoxForm", f => { message = MessageText(f); f.Close(); });
                Field<Button>(wizard, "button3").PerformClick();
                Assert.Equal("The backup destination of this job is not available.\nConnect it and try again.", message);
                Assert.Same(page, wizard.HomePage.Frame.CurrentPage);
            });
        }

        [Fact]
        public void ASecondStartIsRefused()
        {
            string log = ConfigManager.Instance.AppDataPath(Path.Combine("logs", RollingTextWriterTraceListener.CurrentLogFileName("GartelixRestore.exe.log", DateTime.Now)));
            Process first = StartWizard(), second = null;
            try
            {
                Assert.True(WaitFor(() => File.Exists(log) && File.ReadAllText(log).Contains("InitializeRemoting")));
                second = StartWizard();
                Assert.True(WaitFor(() => File.ReadAllText(log).Contains("Another instance of the Restore Wizard is already running")));
                Assert.Single(File.ReadAllLines(log), line => line.Contains("InitializeRemoting"));
            }
            finally
            {
                first.Kill();
                if (second != null && !second.HasExited)
                    second.Kill();
            }
        }

        Process StartWizard()
        {
            ProcessStartInfo info = new ProcessStartInfo("mono", "GartelixRestore.exe");
            info.UseShellExecute = false;
            info.WorkingDirectory = Tools.BinDir;
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            return Process.Start(info);
        }
    }
}
