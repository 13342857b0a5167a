using System;
using System.Collections;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Galvilix.BMU.Providers;
using Galvilix.EvriMex;
using Galvilix.EvriMex.DataAccess;
using Galvilix.EvriMex.MessageQueue;
using Galvilix.EvriMex.Providers;
using Galvilix.Utility;
using Microsoft.Samples.DPAPI;
using Xunit;
using Message = Galvilix.EvriMex.MessageQueue.Message;
using Settings = XMLSettings.Settings;
using Timer = System.Windows.Forms.Timer;
using static Gartelix.Tests.Tools;

namespace Gartelix.Tests
{
    /// <summary>
    /// The backup providers of Galvilix.BMU.Providers, each loaded as the program loads it: a plan
    /// names the provider, ProviderInstance finds it in providers/RegisteredProviders.xml and
    /// RegisteredProvider loads the signed plug-in (trust check in force); the plan's message sink
    /// hands it the files. Servers on 127.0.0.1: FTP :21 (stubs/servers/start.sh), the photo
    /// sites on the web stand-in :8750. The panels need a display (xvfb-run).
    /// </summary>
    public class ProvidersTests
    {
        static readonly string Web = "http://127.0.0.1:" + (Environment.GetEnvironmentVariable("GARTELIX_WEB_PORT") ?? "8750") + "/";
        const string FtpUser = "gtxftp";
        const string FtpPassword = "gtxftp-pass";

        readonly string dir = Tools.NewTempDir();

        string MakeFile(string name, byte[] content)
        {
            string path = Path.Combine(dir, name);
            File.WriteAllBytes(path, content);
            return path;
        }

        static byte[] Text(string text)
        {
            return System.Text.Encoding.UTF8.GetBytes(text);
        }

        static readonly byte[] Jpeg = { 0xFF, 0xD8, 0xFF, 0xE0, 1, 2, 3, 0xFF, 0xD9 };

        static string Protect(string password)
        {
            return DataProtection.ProtectData(password, "Galvilix.BMU.Providers.FTPBackupProvider", 5);
        }

        /// <summary>A plan's settings file in the instances folder, as the wizard writes it.</summary>
        static Settings Plan(string provider, params string[] providerSettings)
        {
            string id = Guid.NewGuid().ToString();
            Settings plan = new Settings(string.Empty, ConfigManager.Instance.PathToInstanceSettings(id));
            plan.SaveSettingStr("Instance", "ID", id);
            plan.SaveSettingStr("Instance", "Name", provider);
            plan.SaveSettingStr("Instance", "User Name", "Docs");
            for (int i = 0; i < providerSettings.Length; i += 2)
                plan.SaveSettingStr("ProviderSettings", providerSettings[i], providerSettings[i + 1]);
            return plan;
        }

        /// <summary>The plan's ProviderSettings with its id, as the panels hand them to CommitConfiguration.</summary>
        static Hashtable Config(Settings plan)
        {
            Hashtable config = new Hashtable();
            string[,] all = plan.GetSettingAll("ProviderSettings");
            for (int i = 0; i < all.GetLength(0); i++)
                config[all[i, 0]] = all[i, 1];
            config["InstanceID"] = plan.GetSettingStr("Instance", "ID", null);
            return config;
        }

        /// <summary>
        /// Queues the files as changes and runs the plan's sink until each has come out of it:
        /// the number handled (backed up or nothing to do); failed ones wait in the retry queue.
        /// </summary>
        static int Run(ProviderInstance plan, params string[] files)
        {
            int done = plan.OutputQueue.GetCount(), failed = plan.RetryQueue.GetCount();
            foreach (string file in files)
            {
                Message msg = new Message();
                msg.Path = file;
                msg.Name = Path.GetFileName(file);
                msg.Type = Message.MessageTypes.Created;
                plan.AddToPreInputQueue(msg, file);
            }
            plan.Sink.Start();
            for (int i = 0; i < 600 && plan.OutputQueue.GetCount() + plan.RetryQueue.GetCount() < done + failed + files.Length; i++)
                Thread.Sleep(100);
            plan.Sink.Stop(-1);
            return plan.OutputQueue.GetCount() - done;
        }

        static string Restore(ProviderInstance plan, FileInstance version, string file, string to)
        {
            version.Name = file;
            Assert.Equal(ResultCode.Success, ((IBackupProvider)plan.Provider).Restore(file, version, to, new ArrayList(new string[] { string.Empty })));
            return File.ReadAllText(to);
        }

        static bool AnyFileHolds(string folder, string text)
        {
            foreach (string file in Directory.GetFiles(folder, "*", SearchOption.AllDirectories))
                if (File.ReadAllText(file).Contains(text))
                    return true;
            return false;
        }

        [Fact]
        public void FileCopyKeepsEncryptedVersionsAndRestoresEach()
        {
            string dest = Path.Combine(dir, "dest");
            Directory.CreateDirectory(dest);
            string file = MakeFile("report.txt", Text("first draft"));
            Settings settings = Plan("Galvilix.FileCopy", "dest", dest, "usermachine", "Docs", "secure", "True", "revisions", "3",
                "proxy_filecopy", "False", "encryption_password", Protect("s3cret"));
            FileCopyBackupProvider2.CommitConfiguration(Config(settings), false);

            using (ProviderInstance plan = ProviderInstance.CreateProviderInstance("Galvilix.FileCopy", settings))
            {
                Assert.Equal(1, Run(plan, file));
                File.WriteAllText(file, "second draft, longer");
                File.SetLastWriteTimeUtc(file, DateTime.UtcNow.AddMinutes(1));
                Assert.Equal(1, Run(plan, file));

                FileInstance[] versions = ((IBackupProvider)plan.Provider).EnumerateInstances(file, false);
                Assert.Equal(2, versions.Length);
                string[] restored = { Restore(plan, versions[0], file, Path.Combine(dir, "r0")), Restore(plan, versions[1], file, Path.Combine(dir, "r1")) };
                Array.Sort(restored);
                Assert.Equal(new[] { "first draft", "second draft, longer" }, restored);
                Assert.False(AnyFileHolds(dest, "draft"));
            }
        }

        [Theory]
        [InlineData("Galvilix.HardDisk")]
        [InlineData("Galvilix.RemovableStorage")]
        [InlineData("Galvilix.iPod")]
        public void DriveProvidersBackUpToTheDriveFolderAndRestore(string provider)
        {
            string drive = Path.Combine(dir, "drive");
            Directory.CreateDirectory(drive);
            string file = MakeFile("holiday.txt", Text("beach and hills"));
            Settings settings = Plan(provider, "dest", drive, "usermachine", "Docs", "secure", "False", "revisions", "2");
            FileCopyBackupProvider2.CommitConfiguration(Config(settings), false);

            using (ProviderInstance plan = ProviderInstance.CreateProviderInstance(provider, settings))
            {
                Assert.Equal(1, Run(plan, file));
                Assert.True(AnyFileHolds(Path.Combine(drive, "Gartelix"), "beach and hills"));
                FileInstance[] versions = ((IBackupProvider)plan.Provider).EnumerateInstances(file, false);
                Assert.Equal("beach and hills", Restore(plan, versions[0], file, Path.Combine(dir, "restored")));
            }
        }

        [Fact]
        public void FtpBacksUpToTheServerAndRestores()
        {
            string file = MakeFile("notes.txt", Text("minutes of the meeting"));
            Settings settings = Plan("Galvilix.FTP", "host", "127.0.0.1", "port", "21", "dir", "backups" + Guid.NewGuid().ToString("N").Substring(0, 8),
                "user", FtpUser, "password", Protect(FtpPassword), "usermachine", "Docs", "secure", "False", "revisions", "2");
            FTPBackupProvider.CommitConfiguration(Config(settings), false);

            using (ProviderInstance plan = ProviderInstance.CreateProviderInstance("Galvilix.FTP", settings))
            {
                Assert.Equal(1, Run(plan, file));
                FileInstance[] versions = ((IBackupProvider)plan.Provider).EnumerateInstances(file, false);
                Assert.Equal("minutes of the meeting", Restore(plan, versions[0], file, Path.Combine(dir, "restored")));
                // Restored over the file where it was, now a longer text: nothing of that is left.
                File.WriteAllText(file, "minutes of the meeting, with the notes added afterwards");
                Assert.Equal("minutes of the meeting", Restore(plan, versions[0], file, file));
            }
        }

        [Fact]
        public void FtpWithAWrongPasswordIsALoginError()
        {
            Settings settings = Plan("Galvilix.FTP", "host", "127.0.0.1", "port", "21", "dir", "backups", "user", FtpUser, "password", Protect("wrong"));
            Assert.Throws<LoginException>(() => FTPBackupProvider.CommitConfiguration(Config(settings), false));
        }

        [Theory]
        [InlineData("Galvilix.NOOP", 2)]
        [InlineData("Galvilix.NOOPNoManifest", 0)]
        public void NoopCountsEveryFileAndWritesNothing(string provider, int inManifest)
        {
            string[] files = { MakeFile("a.txt", Text("a")), MakeFile("b.doc", Text("b")) };
            using (ProviderInstance plan = ProviderInstance.CreateProviderInstance(provider, Plan(provider)))
            {
                Assert.Equal(2, Run(plan, files));
                Assert.Equal(inManifest, ((IBackupProvider)plan.Provider).GetBackedUpCount());
            }
            Assert.Equal(2, Directory.GetFiles(dir, "*", SearchOption.AllDirectories).Length);
        }

        [Fact]
        public void GalleryUploadsThePhotosToTheAlbum()
        {
            string user = "g" + Guid.NewGuid().ToString("N").Substring(0, 10);
            NameValueCollection form = new NameValueCollection();
            form["uname"] = user;
            form["password"] = "pw";
            new WebClient().UploadValues(Web + "gallery/register", form);
            string[] files = { MakeFile("beach.jpg", Jpeg), MakeFile("notes.txt", Text("not a photo")) };

            using (ProviderInstance plan = ProviderInstance.CreateProviderInstance("Galvilix.Gallery", Plan("Galvilix.Gallery",
                "GalleryURL", Web + "gallery/", "UserName", user, "Password", "pw", "AlbumName", "Summer Trip")))
            {
                Assert.Equal(2, Run(plan, files));
                Assert.Equal(1, ((IBackupProvider)plan.Provider).GetBackedUpCount());
            }
            Assert.True(File.Exists(files[0]));

            GalleryClient.GalleryProtocol site = new GalleryClient.GalleryProtocol(Web + "gallery/");
            Assert.True(site.doLogin(user, "pw"));
            TextWriter console = Console.Out;
            StringWriter properties = new StringWriter();
            Console.SetOut(properties);
            try
            {
                Assert.True(site.doAlbumProperties("summer_trip"));
            }
            finally
            {
                Console.SetOut(console);
            }
            Assert.Contains("title=Summer Trip", properties.ToString());
            Assert.Contains("item_count=1", properties.ToString());
        }

        [Fact]
        public void LanbetraUploadsJpegsAndTheSiteRejectsOtherContent()
        {
            string email = "l" + Guid.NewGuid().ToString("N").Substring(0, 10) + "@example.org";
            NameValueCollection form = new NameValueCollection();
            form["email"] = email;
            form["password"] = "pw";
            new WebClient().UploadValues(Web + "lanbetra/register", form);
            Assert.False(LanbetraBackupProvider.CheckLogin(Web.TrimEnd('/'), email, "wrong"));
            Assert.True(LanbetraBackupProvider.CheckLogin(Web.TrimEnd('/'), email, "pw"));

            string[] files = { MakeFile("beach.jpg", Jpeg), MakeFile("song.mp3", Text("not a photo")), MakeFile("fake.jpg", Text("not a jpeg")) };
            using (ProviderInstance plan = ProviderInstance.CreateProviderInstance("Galvilix.Lanbetra", Plan("Galvilix.Lanbetra",
                "UserEmail", email, "Password", "pw", "Job Name", "Holiday")))
            {
                Assert.Equal(2, Run(plan, files));
                Assert.Equal(1, plan.RetryQueue.GetCount());
                Assert.Equal(files[2], plan.RetryQueue.Dequeue().Path);
            }
        }

        #region config panels

        /// <summary>The panel of a registered provider, loaded from providers/ and put on a form.</summary>
        static IProviderConfigPanel Panel(string provider)
        {
            object panel = RegisteredProvider.LoadProviderConfigPanel(RegisteredProvider.GetRegisteredProvider(provider, "Backup"));
            Form host = new Form();
            host.Controls.Add((UserControl)panel);
            host.Show();
            return (IProviderConfigPanel)panel;
        }

        /// <summary>
        /// ValidateSettings; the caption of the message box it shows (closed at once), or null when
        /// it accepts the settings.
        /// </summary>
        static string Validate(IProviderConfigPanel panel, Hashtable ruleConfig, bool byType = false)
        {
            string caption = "(refused with no message)";
            Form host = ((UserControl)panel).FindForm();
            Timer close = new Timer();
            close.Interval = 200;
            close.Tick += delegate
            {
                foreach (Form form in Application.OpenForms)
                    if (form != host && form.Visible && form.Modal)
                    {
                        caption = byType ? form.GetType().Name : form.Text;
                        form.DialogResult = DialogResult.Cancel;
                        return;
                    }
            };
            close.Start();
            bool valid = panel.ValidateSettings(Guid.NewGuid().ToString(), "Docs", ruleConfig);
            close.Stop();
            return valid ? null : caption;
        }

        static Hashtable Rules(string provider)
        {
            Hashtable rules = new Hashtable();
            rules["task"] = RuleTask.NEWPROVIDER;
            rules["provider_name"] = provider;
            return rules;
        }

        [Fact]
        public void FtpPanelValidatesItsFieldsAndCommitsToTheServer()
        {
            IProviderConfigPanel panel = Panel("Galvilix.FTP");
            panel.Initialize(null, true, string.Empty);
            Assert.Equal("Server Required", Validate(panel, Rules("Galvilix.FTP")));

            string folder = "panel" + Guid.NewGuid().ToString("N").Substring(0, 8);
            Field<TextBox>(panel, "mServerTextBox").Text = "127.0.0.1";
            Field<TextBox>(panel, "mDirectoryTextBox").Text = folder;
            Field<TextBox>(panel, "mUserNameTextBox").Text = FtpUser;
            Assert.Equal("Password Required", Validate(panel, Rules("Galvilix.FTP")));
            Field<TextBox>(panel, "mPasswordTextBox").Text = FtpPassword;
            Field<TextBox>(panel, "mVersionCountTextBox").Text = "0";
            Assert.Equal("Invalid Versions", Validate(panel, Rules("Galvilix.FTP")));
            Field<TextBox>(panel, "mVersionCountTextBox").Text = "2";
            // The panel asks no port: it dials 21, where the test server listens.
            Assert.Null(Validate(panel, Rules("Galvilix.FTP")));

            Settings settings = panel.SerializeSettings();
            Assert.Equal("3", settings.GetSettingStr("ProviderSettings", "revisions", null));
            Assert.True(panel.CommitConfiguration(settings, RuleTask.NEWPROVIDER, false));
            Assert.Single(FTPBackupProvider.GetExistingJobList("127.0.0.1", 21, FtpUser, FtpPassword, folder));
        }

        [Fact]
        public void DrivePanelsValidateTheDestinationAndVersionsAndCommitTheStore()
        {
            string disk = Path.Combine(dir, "disk");
            Directory.CreateDirectory(disk);
            IProviderConfigPanel hardDisk = Panel("Galvilix.HardDisk");
            hardDisk.Initialize(null, true, string.Empty);
            Assert.Equal("Destination doesn't exist.", Validate(hardDisk, Rules("Galvilix.HardDisk")));
            hardDisk.GetType().GetField("mBackupDestination", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(hardDisk, disk);
            Field<TextBox>(hardDisk, "mVersionCountTextBox").Text = "many";
            Assert.Equal("Invalid Versions", Validate(hardDisk, Rules("Galvilix.HardDisk")));
            Field<TextBox>(hardDisk, "mVersionCountTextBox").Text = "4";
            Assert.Null(Validate(hardDisk, Rules("Galvilix.HardDisk")));
            Settings settings = hardDisk.SerializeSettings();
            Assert.Equal("False", settings.GetSettingStr("ProviderSettings", "proxy_filecopy", null));
            Assert.True(hardDisk.CommitConfiguration(settings, RuleTask.NEWPROVIDER, false));
            Assert.Equal(new[] { "Docs" }, FileCopyBackupProvider2.GetExistingStoreInstanceNames(disk));
            // Started from a folder that holds a folder of the plan's name, the program still lists the plan.
            string cwd = Environment.CurrentDirectory;
            Directory.CreateDirectory(Path.Combine(dir, "Docs"));
            Environment.CurrentDirectory = dir;
            try { Assert.Equal(new[] { "Docs" }, FileCopyBackupProvider2.GetExistingStoreInstanceNames(disk)); }
            finally { Environment.CurrentDirectory = cwd; }
            // A destination that holds backups asks which one to continue; cancelling keeps the panel open.
            IProviderConfigPanel again = Panel("Galvilix.HardDisk");
            again.Initialize(null, true, string.Empty);
            again.GetType().GetField("mBackupDestination", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(again, disk);
            Field<TextBox>(again, "mVersionCountTextBox").Text = "4";
            Assert.Equal(typeof(Galvilix.EvriMex.UI.SelectStoreJobForm).Name, Validate(again, Rules("Galvilix.HardDisk"), true));

            foreach (string provider in new[] { "Galvilix.RemovableStorage", "Galvilix.iPod" })
            {
                string drive = Path.Combine(dir, provider);
                Directory.CreateDirectory(drive);
                Settings stored = new Settings(string.Empty, Path.Combine(dir, provider + ".xml"));
                stored.SaveSettingStr("ProviderSettings", "dest", drive);
                IProviderConfigPanel panel = Panel(provider);
                panel.Initialize(stored, true, string.Empty);
                Field<TextBox>(panel, "mVersionCountTextBox").Text = "0";
                Assert.Equal("Invalid Versions", Validate(panel, Rules(provider)));
                Assert.Null(Validate(panel, Rules(provider)));
                Assert.True(panel.CommitConfiguration(panel.SerializeSettings(), RuleTask.NEWPROVIDER, false));
                Assert.Equal(new[] { "Docs" }, FileCopyBackupProvider2.GetExistingStoreInstanceNames(drive));
            }
        }

        [Fact]
        public void GalleryAndDiscardPanelsCommitTheirSettings()
        {
            IProviderConfigPanel gallery = Panel("Galvilix.Gallery");
            gallery.Initialize(null, true, string.Empty);
            Field<TextBox>(gallery, "mPasswordTextBox").Text = string.Empty;
            Assert.Equal("(refused with no message)", Validate(gallery, Rules("Galvilix.Gallery")));
            Field<TextBox>(gallery, "mPasswordTextBox").Text = "pw";
            Assert.Null(Validate(gallery, Rules("Galvilix.Gallery")));
            Settings settings = gallery.SerializeSettings();
            Assert.Equal("Docs", settings.GetSettingStr("ProviderSettings", "usermachine", null));
            Assert.Equal("pw", settings.GetSettingStr("ProviderSettings", GalleryBackupProvider.kConfig_Password, null));
            Assert.True(gallery.CommitConfiguration(settings, RuleTask.NEWPROVIDER, false));

            IProviderConfigPanel discard = Panel("Galvilix.NOOP");
            discard.Initialize(null, true, string.Empty);
            Assert.Null(Validate(discard, Rules("Galvilix.NOOP")));
            Assert.Equal("Docs", discard.GetJobName());
            Assert.True(discard.CommitConfiguration(discard.SerializeSettings(), RuleTask.NEWPROVIDER, false));
        }

        #endregion
    }
}
