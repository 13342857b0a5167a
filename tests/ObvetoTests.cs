using System;
using System.Collections;
using System.Data.SQLite;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Galvilix.EvriMex;
using Galvilix.EvriMex.Utility;
using Galvilix.Utility;
using Microsoft.Win32;
using Obveto.Example;
using Xunit;
using Message = Galvilix.EvriMex.MessageQueue.Message;

namespace Gartelix.Tests
{
    /// <summary>
    /// A temp APPDATA (XDG_CONFIG_HOME) as the product leaves it: the tag database, a backup plan
    /// of Docs\report.txt, backed up by the engine (which wrote the plan's manifest.db3), and a share plan.
    /// </summary>
    public class ObvetoFixture : IDisposable
    {
        public readonly string Root, Docs, Report, Photo;
        public readonly string TagDb;
        public readonly Guid Plan;
        private readonly string oldConfigHome = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
        private readonly string registry = ConfigManager.Instance.PathToConfig(@"providers/RegisteredProviders.xml");
        private readonly string oldRegistry;

        public ObvetoFixture()
        {
            oldRegistry = File.Exists(registry) ? File.ReadAllText(registry) : null;
            Root = Tools.NewTempDir();
            Docs = Path.Combine(Root, "Docs");
            Directory.CreateDirectory(Docs);
            Report = Path.Combine(Docs, "report.txt");
            File.WriteAllText(Report, "report");
            Photo = Path.Combine(Docs, "photo.jpg");
            using (Bitmap bitmap = new Bitmap(4, 4))
                bitmap.Save(Photo, ImageFormat.Jpeg);

            Directory.CreateDirectory(Path.Combine(Root, "store"));
            Plan = EngineTests.MakePlan(Root, Path.Combine(Root, "store"));
            using (EngineController engine = new EngineController(Path.Combine(Root, "BackMeUp.xml")))
            {
                engine.ChangeManager = FSWatcherChangeManagerFactory.Instance.GetChangeManager();
                engine.Start();
                Message msg = new Message();
                msg.Path = Report;
                msg.Name = "report.txt";
                msg.Type = Message.MessageTypes.Created;
                engine.DragAndDrop(Plan, new ArrayList(new object[] { msg }));
                Assert.True(EngineTests.WaitFor(() => engine.GetProviderInstanceHUD(Plan).GetBackedUpCount() == 1));
                engine.Stop();
            }

            string product = Path.Combine(Root, "config", "Gartelix", "AutoBackup");
            // The engine made the tag database.
            TagDb = Path.Combine(product, "tags.db3");
            Sql(TagDb, "INSERT INTO tags (tag_value, type_id, last_update) VALUES ('holiday', 4, @p0)", DateTime.Now.AddDays(-1));

            string share = Path.Combine(product, "instances", "Share1");
            Directory.CreateDirectory(share);
            File.WriteAllText(Path.Combine(share, "Share1.xml"), "<ApplicationSettings>"
                + "<Section Name=\"Instance\"><Key Name=\"Name\" Value=\"Galvilix.Lanbetra\"/></Section>"
                + "<Section Name=\"ProviderSettings\"><Key Name=\"usermachine\" Value=\"My Share1\"/></Section></ApplicationSettings>");
        }

        /// <summary>Runs one statement; gives the first column of the first row, or the new row id.</summary>
        public static long Sql(string db, string sql, params object[] values)
        {
            using (SQLiteConnection conn = new SQLiteConnection("Data Source=" + db))
            {
                conn.Open();
                SQLiteCommand cmd = conn.CreateCommand();
                cmd.CommandText = sql;
                for (int i = 0; i < values.Length; i++)
                    cmd.Parameters.AddWithValue("@p" + i, values[i]);
                if (sql.StartsWith("SELECT"))
                    return Convert.ToInt64(cmd.ExecuteScalar());
                cmd.ExecuteNonQuery();
                return conn.LastInsertRowId;
            }
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", oldConfigHome);
            if (oldRegistry == null)
                File.Delete(registry);
            else
                File.WriteAllText(registry, oldRegistry);
        }
    }

    [CollectionDefinition("Obveto", DisableParallelization = true)]
    public class ObvetoCollection : ICollectionFixture<ObvetoFixture> { }

    /// <summary>
    /// The context menu as Explorer drives it (through the example host ExplorerHost), on files and a
    /// folder in the fixture's plans. Requests go to the registry for the tray monitor.
    /// </summary>
    [Collection("Obveto")]
    public class ObvetoTests
    {
        const string RequestKey = @"Software\Gartelix\AutoBackup\CurrentVersion\ShellExtension";
        const string SyncKey = @"Software\Gartelix\AutoSync\CurrentVersion\ShellExtension";
        readonly ObvetoFixture data;

        public ObvetoTests(ObvetoFixture data)
        {
            this.data = data;
        }

        static ExplorerHost Menu(Action<ExplorerHost> initialize)
        {
            ExplorerHost host = new ExplorerHost();
            initialize(host);
            host.QueryContextMenu();
            return host;
        }

        static string Texts(ExplorerHost host)
        {
            return string.Join("|", host.Items.ConvertAll(e => e.Text).ToArray());
        }

        /// <summary>The tray monitor's window, which the menu looks for by title.</summary>
        static Form Monitor(string title)
        {
            Form window = new Form();
            window.Text = title;
            IntPtr handle = window.Handle;
            return window;
        }

        static string ReadRequest(string key, string name)
        {
            using (RegistryKey k = Registry.CurrentUser.CreateSubKey(key))
            {
                object value = k.GetValue(name);
                k.DeleteValue(name, false);
                return (string)value;
            }
        }

        static Form OpenForm(string typeName)
        {
            foreach (Form form in Application.OpenForms)
                if (form.GetType().Name == typeName)
                    return form;
            return null;
        }

        static bool WaitFor(Func<bool> done)
        {
            for (int i = 0; i < 100 && !done(); i++)
                Thread.Sleep(100);
            return done();
        }

        [Fact]
        public void FileMenuListsRecentTagsAndTheVersionsOfBackupPlansOnly()
        {
            string menu = Texts(Menu(h => h.Select(data.Report)));
            Assert.Contains("|holiday|", menu);
            Assert.Contains("|More...|", menu);
            Assert.Contains("|Restore from user.machine|", menu);
            Assert.DoesNotContain("My Share1", menu);
            Assert.EndsWith("|Help|About", menu);
            // The same name in a folder of the backed-up path is no version of the file.
            string other = Path.Combine(data.Root, "report.txt");
            File.WriteAllText(other, "other");
            Assert.DoesNotContain("Restore from", Texts(Menu(h => h.Select(other))));
        }

        [Fact]
        public void FolderBackgroundMenuListsThePlansFoundByPlanLocator()
        {
            ExplorerHost host = Menu(h => h.OpenFolder(data.Docs));
            Assert.Equal("Gartelix|Backup|Add to user.machine|Share|Add to My Share1|Sync|Add to a New Sync Plan...||Back In Time...||Help|About", Texts(host));
            Assert.True(host.Items.Find(e => e.Text == "Back In Time...").Enabled);
        }

        [Fact]
        public void RecentTagGoesToTheTagDatabaseAndIntoThePhoto()
        {
            Menu(h => h.Select(data.Report, data.Photo)).Invoke("holiday");
            string photo = ExplorerHost.ShellPath(data.Photo);
            Assert.True(WaitFor(() => ObvetoFixture.Sql(data.TagDb, "SELECT count(*) FROM file_tags WHERE file_path IN (@p0, @p1)",
                ExplorerHost.ShellPath(data.Report), photo) == 2));
            Assert.True(WaitFor(() => Encoding.ASCII.GetString(File.ReadAllBytes(data.Photo)).Contains("holiday")));
        }

        [Fact]
        public void NewTagFromTheTagRequestForm()
        {
            Menu(h => h.Select(data.Report)).Invoke("More...");
            Form form = OpenForm("TagRequest");
            form.Controls["mNewTag"].Text = "trip";
            ((Button)form.Controls["mOkButton"]).PerformClick();
            Assert.True(WaitFor(() => ObvetoFixture.Sql(data.TagDb, "SELECT count(*) FROM file_tags f, tags t WHERE f.tag_id = t.tag_id AND t.tag_value = 'trip' AND t.type_id = 4 AND f.file_path = @p0",
                ExplorerHost.ShellPath(data.Report)) == 1));
        }

        [Fact]
        public void RestoringAFileVersionHandsARequestToTheMonitor()
        {
            using (Monitor("BMUMonitorShell"))
            {
                ExplorerHost host = Menu(h => h.Select(data.Report));
                int restore = host.Items.FindIndex(e => e.Text == "Restore from user.machine");
                host.Invoke(host.Items[restore + 1]);
            }
            string request = ReadRequest(RequestKey, "Request");
            Assert.Matches("<rstf plan=\"" + data.Plan + ".xml\" path=\"[^\"]*\\\\Docs\\\\report.txt\" fileid=\"1\" manifest=\"[^\"]*\\\\instances\\\\" + data.Plan + "\\\\manifest.db3\" />", request);
        }

        [Fact]
        public void AddingAFolderToABackupPlanAndASharePlan()
        {
            string docs = ExplorerHost.ShellPath(data.Docs);
            using (Monitor("BMUMonitorShell"))
            {
                ExplorerHost host = Menu(h => h.Select(data.Docs));
                host.Invoke("Add to user.machine");
                Assert.EndsWith("<addb plan=\"" + data.Plan + ".xml\" path=\"" + docs + "\" />", ReadRequest(RequestKey, "Request"));
                host.Invoke("Add to My Share1");
                Assert.EndsWith("<addp plan=\"Share1.xml\" path=\"" + docs + "\" />", ReadRequest(RequestKey, "Request"));
            }
        }

        [Fact]
        public void RestoringAFolderHandsItsId()
        {
            using (Monitor("BMUMonitorShell"))
                Menu(h => h.Select(data.Docs)).Invoke("Back In Time...");
            string request = ReadRequest(RequestKey, "Request");
            // One dirs row a piece of the path, the root's first; the engine deletes no file, so no deletion date.
            int dirs = ExplorerHost.ShellPath(data.Docs).Split('\\').Length;
            Assert.Matches("<rstd plan=\"" + data.Plan + ".xml\" path=\"[^\"]*\\\\Docs\" dirid=\"" + dirs + "\" manifest=\"[^\"]*manifest.db3\" deletiondate=\"\" />", request);
        }

        [Fact]
        public void AddingAFolderToANewAutoSyncPlan()
        {
            using (Monitor("AutoSyncMonitorShell"))
                Menu(h => h.OpenFolder(data.Docs)).Invoke("Add to a New Sync Plan...");
            Assert.Equal(ExplorerHost.ShellPath(data.Docs), ReadRequest(SyncKey, "UserSelectedPath"));
        }

        [Fact]
        public void WithoutTheMonitorsTheNotRunningDialogsOpenAndNothingIsRequested()
        {
            Application.DoEvents(); // sends the X server the closing of monitor windows of other tests
            ExplorerHost host = Menu(h => h.OpenFolder(data.Docs));
            host.Invoke("Add to user.machine");
            host.Invoke("Add to a New Sync Plan...");
            Assert.Null(ReadRequest(RequestKey, "Request"));
            Assert.Null(ReadRequest(SyncKey, "UserSelectedPath"));
            OpenForm("AutoBackupInfo").Close();
            OpenForm("AutoSyncInfo").Close();
        }

        [Fact]
        public void HelpOpensTheUserGuideOfTheInstalledProduct()
        {
            // Mono opens a document by running it, so the guide here records that it was opened.
            string install = Tools.NewTempDir(), opened = Path.Combine(install, "opened");
            string guide = Path.Combine(install, "docs", "GartelixAutoBackupUserGuide.htm");
            Directory.CreateDirectory(Path.GetDirectoryName(guide));
            File.WriteAllText(guide, "#!/bin/sh\ntouch '" + opened + "'\n");
            Process.Start("chmod", "+x " + guide).WaitForExit();
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Gartelix\AutoBackupPro\CurrentVersion"))
            {
                key.SetValue("InstallDir", install);
                Menu(h => h.Select(data.Report)).Invoke("Help");
                Assert.True(WaitFor(() => File.Exists(opened)));
                key.DeleteValue("InstallDir");
            }
        }

        [Fact]
        public void AboutOpensTheAboutBox()
        {
            Menu(h => h.Select(data.Report)).Invoke("About");
            Form about = OpenForm("AboutBox");
            Assert.Equal("Version: 4.0.0.114", about.Controls["mVersion"].Text);
            about.Close();
        }
    }
}
