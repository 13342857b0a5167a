using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.Remoting;
using System.Threading;
using Galvilix.EvriMex;
using Galvilix.EvriMex.DataAccess;
using Galvilix.EvriMex.Providers;
using Galvilix.EvriMex.Utility;
using Galvilix.Utility;
using Gartelix.Server;
using Gartelix.Shared;
using Microsoft.Samples.Runtime.Remoting.Channels.Pipe;
using Xunit;

namespace Gartelix.Tests
{
    /// <summary>
    /// The backup service EvteVik.exe, started by mono-service as the README starts it, from tests/bin (where
    /// EngineTests' folder provider is registered), on plans in a temp application data folder. The test
    /// process reaches it as the tray monitor does, with a pipe channel of its own for the engine's callbacks.
    /// </summary>
    [Collection("Obveto")]
    public class ServiceTests : IDisposable
    {
        const string EngineUrl = "ipc://GartelixServer/GartelixEngine";
        readonly string mOldConfigHome = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
        // The temp folder is on the blacklist, so the plan's folder is in the home folder.
        readonly string mRoot = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "gtx-svc-" + Guid.NewGuid().ToString("N"));
        static readonly string sRegistry = ConfigManager.Instance.PathToConfig(@"providers/RegisteredProviders.xml");
        readonly string mOldRegistry = File.ReadAllText(sRegistry);
        int mPid;

        static ServiceTests()
        {
            PipeChannelRemotingRegistrar.Instance.RegisterChannel("ServiceTests-" + Process.GetCurrentProcess().Id);
        }

        public void Dispose()
        {
            if (mPid != 0)
                Stop("-9");
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", mOldConfigHome);
            // The shipped registry (the real plug-ins) comes back as it was.
            File.WriteAllText(sRegistry, mOldRegistry);
            Directory.Delete(mRoot, true);
        }

        static bool WaitFor(Func<bool> condition)
        {
            for (int i = 0; i < 300 && !condition(); i++)
                Thread.Sleep(100);
            return condition();
        }

        void Start(string registry = null)
        {
            mPid = StartService(mRoot, registry);
        }

        /// <summary>mono-service -l:lock -d:bin EvteVik.exe, then waits until the engine answers; the service's pid.</summary>
        internal static int StartService(string root, string registry = null)
        {
            string lockFile = Path.Combine(root, "lock");
            File.Delete(lockFile);
            ProcessStartInfo info = new ProcessStartInfo("mono-service", "-l:" + lockFile + " -d:" + Path.GetDirectoryName(typeof(ServiceTests).Assembly.Location) + " EvteVik.exe");
            info.UseShellExecute = false;
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            if (registry != null)
                info.EnvironmentVariables["MONO_REGISTRY_PATH"] = registry;
            Process.Start(info).WaitForExit();
            Assert.True(WaitFor(() => File.Exists(lockFile) && File.ReadAllText(lockFile).Trim().Length > 0));
            EngineController engine = (EngineController)Activator.GetObject(typeof(EngineController), EngineUrl);
            Assert.True(WaitFor(() => { try { return engine.GetStatus() != StatusCode.Stopped; } catch (RemotingException) { return false; } }));
            return int.Parse(File.ReadAllText(lockFile).Trim());
        }

        /// <summary>kill (the service stops) or kill -9 (it dies), as the README stops it.</summary>
        void Stop(string signal)
        {
            Process.Start("kill", signal + " " + mPid).WaitForExit();
            Assert.True(WaitFor(() => !Directory.Exists("/proc/" + mPid)));
            mPid = 0;
        }

        [Fact]
        public void ServiceStartsWithItsPlansAndTheMonitorReadsTheEngine()
        {
            Directory.CreateDirectory(Path.Combine(mRoot, "store"));
            Guid id = EngineTests.MakePlan(mRoot, Path.Combine(mRoot, "store"));
            Start();
            using (ProxyEngineController engine = new ProxyEngineController(EngineUrl))
            {
                // A first contact that fails leaves the proxy Stopped until its next poll, as the monitor's does.
                Assert.True(WaitFor(() => (engine.GetStatus() & StatusCode.BaseStatus) == StatusCode.Idle && engine.EnumMessageSinkControllers().Length > 0));
                IMessageSinkController[] plans = engine.EnumMessageSinkControllers();
                Assert.Single(plans);
                Assert.Equal(id, plans[0].GetMessageSinkId());
                Assert.Equal("Docs", plans[0].GetName());
            }
            Stop(string.Empty);
        }

        [Fact]
        public void PlanBacksUpWhenItsFolderChangesAndWhenAskedAndPausesAndResumes()
        {
            string docs = Path.Combine(mRoot, "Docs");
            Directory.CreateDirectory(docs);
            Directory.CreateDirectory(Path.Combine(mRoot, "store"));
            Guid id = EngineTests.MakePlan(mRoot, Path.Combine(mRoot, "store"));
            ProcessingRules rules = new ProcessingRules();
            ProcessingRulesHelper.AddRuleWithFilters(rules, Guid.NewGuid(), true, false, "Backup", "Docs", "Include", id,
                new PathSpec(docs, true, "Docs", new string[] { "*.txt" }, new string[0]));
            rules.WriteXml(ConfigManager.Instance.AppDataPath("BackupRules.xml"), System.Data.XmlWriteMode.IgnoreSchema);
            File.WriteAllText(Path.Combine(docs, "before.txt"), "written while the service was stopped");
            Start();
            using (ProxyEngineController engine = new ProxyEngineController(EngineUrl))
            {
                Assert.True(WaitFor(() => engine.EnumMessageSinkControllers().Length > 0));
                IMessageSinkController plan = engine.EnumMessageSinkControllers()[0];
                engine.VerifyMessageSink(id, true);
                Assert.True(WaitFor(() => plan.GetBackedUpCount() == 1));

                File.WriteAllText(Path.Combine(docs, "after.txt"), "written while it runs");
                Assert.True(WaitFor(() => plan.GetBackedUpCount() == 2));

                engine.Pause();
                Assert.True(WaitFor(() => engine.GetStatus() == StatusCode.Suspended));
                engine.Resume();
                Assert.True(WaitFor(() => (engine.GetStatus() & StatusCode.BaseStatus) == StatusCode.Idle));
            }
            Stop(string.Empty);

            // Changed while the service is stopped: after a restart the plan keeps both versions, as the restore wizard lists them.
            File.WriteAllText(Path.Combine(docs, "before.txt"), "changed while the service was stopped");
            Start();
            using (ProxyEngineController engine = new ProxyEngineController(EngineUrl))
            {
                Assert.True(WaitFor(() => engine.EnumMessageSinkControllers().Length > 0));
                IBackupProvider provider = (IBackupProvider)engine.EnumMessageSinkControllers()[0].GetProvider();
                engine.VerifyMessageSink(id, true);
                Assert.True(WaitFor(() => provider.EnumerateInstances(Path.Combine(docs, "before.txt"), false).Length == 2));
            }
            Stop(string.Empty);
        }

        [Fact]
        public void CleanShutdownMarkerStaysOnlyWhenTheServiceDies()
        {
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(mRoot, "config"));
            Directory.CreateDirectory(ConfigManager.Instance.InstanceDir);
            Start();
            Assert.True(CleanShutdownMemento.Exists("CleanShutdown"));
            Stop(string.Empty);
            Assert.False(CleanShutdownMemento.Exists("CleanShutdown"));

            Start();
            Stop("-9");
            Assert.True(CleanShutdownMemento.Exists("CleanShutdown"));
            // The next start finds it, and a clean stop clears it
            Start();
            Stop(string.Empty);
            Assert.False(CleanShutdownMemento.Exists("CleanShutdown"));

            // A user who may not write HKEY_USERS (here, as root, a file where its folder would be) keeps the marker too
            string hive = Path.Combine(mRoot, "hive");
            File.WriteAllText(hive, string.Empty);
            Start(hive);
            Assert.True(CleanShutdownMemento.Exists("CleanShutdown"));
            Stop(string.Empty);
            Assert.False(CleanShutdownMemento.Exists("CleanShutdown"));
        }

        /// <summary>
        /// The user-side proxy as the monitor serves it (FSStore2ProxyRegistrar's IPC port), and the file-copy
        /// provider's call: pipe://EvriMex_FS2Proxy/EvriMex_FSFileStore2Factory through the pipe channel.
        /// </summary>
        [Fact]
        public void ProviderReachesTheUserProxyStoreFactoryOverThePipe()
        {
            string dest = Path.Combine(mRoot, "store");
            Directory.CreateDirectory(dest);
            FSFileStore2Factory factory = (FSFileStore2Factory)Activator.GetObject(typeof(FSFileStore2Factory), "pipe://EvriMex_FS2Proxy/EvriMex_FSFileStore2Factory");
            Assert.Throws<PipeIOException>(() => factory.GetFileStore(dest, "user.machine"));

            using (FSStore2ProxyRegistrar proxy = new FSStore2ProxyRegistrar())
            {
                FSFileStore2Factory served = new FSFileStore2Factory();
                RemotingServices.Marshal(served, "EvriMex_FSFileStore2Factory");
                FSFileStore2 store = factory.GetFileStore(dest, "user.machine");
                store.InitJob(string.Empty, null, BackupProviderBase.sDummyEncryptionPassword, false);
                Assert.True(store.Connect(string.Empty, null));
                RemotingServices.Disconnect(served);
            }
        }
    }
}
