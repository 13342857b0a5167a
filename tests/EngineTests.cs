using System;
using System.Collections;
using System.IO;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Threading;
using Galvilix.EvriMex;
using Galvilix.EvriMex.MessageQueue;
using Galvilix.EvriMex.Utility;
using Galvilix.EvriMex.DataAccess;
using Galvilix.EvriMex.Providers;
using Galvilix.Utility;
using Xunit;

namespace Gartelix.Tests
{
    /// <summary>
    /// A backup provider over a folder store, as the file-copy provider of the plug-in is: the
    /// engine loads it through RegisteredProvider (this assembly is signed with the product's key).
    /// </summary>
    public class FolderTestProvider : BackupProviderBase
    {
        /// <summary>While reset, the manifest's copy to the store waits, as on a slow destination.</summary>
        public static readonly ManualResetEvent ManifestGate = new ManualResetEvent(true);

        protected override IFileStore2 CreateFileStore()
        {
            return new GatedStore((string)mConfig["dest"], (string)mConfig["usermachine"], mInstanceID);
        }

        class GatedStore : FSFileStore2
        {
            public GatedStore(string baseDir, string userDir, string instanceID) : base(baseDir, userDir, instanceID) { }

            public override void PutFile(string sourceFile, bool bHidden)
            {
                if (Path.GetFileName(sourceFile) == "manifest.db3")
                    ManifestGate.WaitOne(30000);
                base.PutFile(sourceFile, bHidden);
            }
        }
    }

    /// <summary>
    /// These move the application data folder (XDG_CONFIG_HOME), as the Obveto tests do, so they
    /// run in that collection, one at a time.
    /// </summary>
    [Collection("Obveto")]
    public class EngineTests : IDisposable
    {
        /// <summary>
        /// Application data in a temp folder, this assembly registered as the plug-in of
        /// provider "Gartelix.FolderTest", and one plan of it backing up to a folder store.
        /// </summary>
        private readonly string mOldConfigHome = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
        private static readonly string sRegistry = ConfigManager.Instance.PathToConfig(@"providers/RegisteredProviders.xml");
        private readonly string mOldRegistry = File.Exists(sRegistry) ? File.ReadAllText(sRegistry) : null;

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", mOldConfigHome);
            // The shipped registry (the real plug-ins) comes back as it was.
            if (mOldRegistry == null)
                File.Delete(sRegistry);
            else
                File.WriteAllText(sRegistry, mOldRegistry);
        }

        internal static Guid MakePlan(string root, string dest)
        {
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(root, "config"));
            Directory.CreateDirectory(ConfigManager.Instance.AppDataPath(string.Empty));
            ProcessingRulesManager.PathToRules = Path.Combine(root, "BackupRules.xml");
            ProcessingRulesManager.Instance.LoadRules();

            string typeId = "5B2C5D6E-0F1A-4B2C-9D3E-4F5A6B7C8D9E";
            XMLSettings.Settings registry = new XMLSettings.Settings(string.Empty, ConfigManager.Instance.PathToConfig(@"providers/RegisteredProviders.xml"));
            registry.SaveSettingStr("Backup", "Gartelix.FolderTest", typeId);
            registry.SaveSettingStr(typeId, "Name", "Gartelix.FolderTest");
            registry.SaveSettingStr(typeId, "Friendly Name", "Folder");
            registry.SaveSettingStr(typeId, "Type", "Backup");
            registry.SaveSettingStr(typeId, "Assembly", Path.GetFileName(typeof(FolderTestProvider).Assembly.Location));
            registry.SaveSettingStr(typeId, "Class", typeof(FolderTestProvider).FullName);

            Guid id = Guid.NewGuid();
            XMLSettings.Settings plan = new XMLSettings.Settings(string.Empty, Path.Combine(Path.Combine(ConfigManager.Instance.InstanceDir, id.ToString()), id + ".xml"));
            plan.SaveSettingStr("Instance", "ID", id.ToString());
            plan.SaveSettingStr("Instance", "Name", "Gartelix.FolderTest");
            plan.SaveSettingStr("Instance", "User Name", "Docs");
            plan.SaveSettingStr("ProviderSettings", "dest", dest);
            plan.SaveSettingStr("ProviderSettings", "usermachine", "user.machine");
            // The destination as the configuration wizard leaves it.
            using (FSFileStore2 store = new FSFileStore2(dest, "user.machine", id.ToString()))
            {
                store.InitJob(string.Empty, null, BackupProviderBase.sDummyEncryptionPassword, false);
            }
            return id;
        }

        internal static bool WaitFor(Func<bool> condition)
        {
            for (int i = 0; i < 100 && !condition(); i++)
                Thread.Sleep(100);
            return condition();
        }

        [Fact]
        public void EngineLoadsThePlanBacksUpAndPauses()
        {
            string root = Tools.NewTempDir();
            string dest = Path.Combine(root, "store");
            Directory.CreateDirectory(dest);
            Guid id = MakePlan(root, dest);
            string file = Path.Combine(root, "report.txt");
            File.WriteAllText(file, "quarterly figures");

            using (EngineController engine = new EngineController(Path.Combine(root, "BackMeUp.xml")))
            {
                engine.ChangeManager = FSWatcherChangeManagerFactory.Instance.GetChangeManager();
                engine.Start();
                IProviderInstanceHUD hud = engine.GetProviderInstanceHUD(id);
                Assert.Equal("Docs", hud.GetName());

                Message msg = new Message();
                msg.Path = file;
                msg.Name = "report.txt";
                msg.Type = Message.MessageTypes.Created;
                FolderTestProvider.ManifestGate.Reset();
                engine.DragAndDrop(id, new ArrayList(new object[] { msg }));
                Assert.True(WaitFor(() => hud.GetProcessedCount() == 1));
                Assert.Equal(1, hud.GetBackedUpCount());
                // Once the pass is done the plan copies its manifest to the store.
                Assert.True(WaitFor(() => hud.IsCopyingManifest()));
                FolderTestProvider.ManifestGate.Set();
                Assert.True(WaitFor(() => !hud.IsCopyingManifest()));

                IBackupProvider provider = (IBackupProvider)hud.GetProvider();
                FileInstance[] versions = provider.EnumerateInstances(file, false);
                Assert.Single(versions);
                string restored = Path.Combine(root, "restored.txt");
                versions[0].Name = file;
                Assert.Equal(ResultCode.Success, provider.Restore(file, versions[0], restored, new ArrayList(new string[] { string.Empty })));
                Assert.Equal("quarterly figures", File.ReadAllText(restored));

                engine.Pause(id, 1000);
                Assert.True(hud.IsPaused());
                Assert.Equal(StatusCode.Suspended, hud.GetStatus() & StatusCode.BaseStatus);
                engine.Resume(id);
                Assert.False(hud.IsPaused());
                engine.Stop();
            }
        }

        [Fact]
        public void WatchedChangeIsRoutedByTheRulesToItsPlan()
        {
            // The temp folder is on the blacklist, so the watched folder is in the home folder.
            string root = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "gtx-watch-" + Guid.NewGuid().ToString("N"));
            string docs = Path.Combine(root, "Docs");
            Directory.CreateDirectory(docs);
            Guid plan = Guid.NewGuid();
            ProcessingRules rules = new ProcessingRules();
            ProcessingRulesHelper.AddRuleWithFilters(rules, Guid.NewGuid(), true, false, "Backup", "Docs", "Include", plan,
                new PathSpec(docs, true, "Docs", new string[] { "*.txt" }, new string[0]));
            ProcessingRulesManager.PathToRules = Path.Combine(root, "BackupRules.xml");
            rules.WriteXml(ProcessingRulesManager.PathToRules, System.Data.XmlWriteMode.IgnoreSchema);
            ProcessingRulesManager.Instance.LoadRules();

            ArrayList changes = ArrayList.Synchronized(new ArrayList());
            using (ChangeManager watcher = FSWatcherChangeManagerFactory.Instance.GetChangeManager())
            {
                watcher.NotifyDelay = 200;
                watcher.Notify += delegate(object sender, ChangeManagerEventArgs e) { changes.Add(e.ChangeMessage.Path); };
                watcher.PathsToWatch = ProcessingRulesHelper.PathsForRules(ProcessingRulesManager.Instance.Rules, false);
                watcher.Start();
                File.WriteAllText(Path.Combine(docs, "a.txt"), "x");
                Assert.True(WaitFor(() => changes.Contains(Path.Combine(docs, "a.txt"))));
                watcher.Stop();
            }

            Assert.Equal(new Guid[] { plan }, EngineControllerHelper.Instance.GetProviderIDsForFile(Path.Combine(docs, "a.txt")));
            Assert.Empty(EngineControllerHelper.Instance.GetProviderIDsForFile(Path.Combine(docs, "a.doc")));
            Assert.Empty(EngineControllerHelper.Instance.GetProviderIDsForFile(Path.Combine(root, "a.txt")));
            Directory.Delete(root, true);
        }

        [Fact]
        public void ProxyEngineControllerReachesTheEngineOverIpc()
        {
            string root = Tools.NewTempDir();
            string dest = Path.Combine(root, "store");
            Directory.CreateDirectory(dest);
            Guid id = MakePlan(root, dest);
            string port = "engine-" + Guid.NewGuid().ToString("N");
            IpcChannel channel = new IpcChannel(port);
            ChannelServices.RegisterChannel(channel, false);
            try
            {
                using (EngineController engine = new EngineController(Path.Combine(root, "BackMeUp.xml")))
                {
                    engine.ChangeManager = FSWatcherChangeManagerFactory.Instance.GetChangeManager();
                    engine.Start();
                    RemotingServices.Marshal(engine, "Engine");

                    using (ProxyEngineController proxy = new ProxyEngineController("ipc://" + port + "/Engine"))
                    {
                        Assert.Equal(StatusCode.Idle, proxy.GetStatus() & StatusCode.BaseStatus);
                        IMessageSinkController[] plans = proxy.EnumMessageSinkControllers();
                        Assert.Single(plans);
                        Assert.Equal(id, plans[0].GetMessageSinkId());
                        Assert.Equal("Docs", plans[0].GetName());

                        proxy.Pause();
                        Assert.True(WaitFor(() => proxy.GetStatus() == StatusCode.Suspended));
                        proxy.Resume();
                        Assert.True(WaitFor(() => (proxy.GetStatus() & StatusCode.BaseStatus) == StatusCode.Idle));
                    }
                    RemotingServices.Disconnect(engine);
                    engine.Stop();
                }
            }
            finally
            {
                ChannelServices.UnregisterChannel(channel);
            }
        }

        [Fact]
        public void FolderStoreKeepsVersionsAndRestoresThem()
        {
            string dir = Tools.NewTempDir();
            string source = Path.Combine(dir, "a.txt");
            string dest = Path.Combine(dir, "store");
            Directory.CreateDirectory(dest);
            File.WriteAllText(source, "one");

            using (FSFileStore2 store = new FSFileStore2(dest, "user.machine", string.Empty))
            {
                store.InitJob(string.Empty, null, BackupProviderBase.sDummyEncryptionPassword, false);
                Assert.True(store.Connect(string.Empty, null));
                PutFile(store, source);
                File.WriteAllText(source, "two, longer");
                File.SetLastWriteTimeUtc(source, DateTime.UtcNow.AddMinutes(1));
                PutFile(store, source);

                StoreFileInstance[] versions = store.EnumInstances(source);
                Assert.Equal(2, versions.Length);
                string restored = Path.Combine(dir, "restored.txt");
                foreach (StoreFileInstance v in versions)
                {
                    store.GetInstance(v, restored);
                    Assert.Equal(v.Length == 3 ? "one" : "two, longer", File.ReadAllText(restored));
                }
            }
        }

        private static void PutFile(FSFileStore2 store, string path)
        {
            FileInfo info = new FileInfo(path);
            StoreFileInstance inst = new StoreFileInstance(path, FileChecksum.Calculate(path), info.Attributes,
                info.CreationTimeUtc, info.LastWriteTimeUtc, info.Length, 0);
            store.PutInstance(inst, path, false, store.IsFileBackedUp(inst, path), false);
        }
    }
}
