using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Runtime.Serialization.Formatters;
using System.Security.Principal;
using System.Threading;
using CyviZo;
using Xunit;

namespace Gartelix.Tests
{
    /// <summary>Starts CyviZo.exe under mono-service once for the CyviZo tests, and stops it after them.</summary>
    public class CyviZoHost : IDisposable
    {
        readonly Process service;
        readonly IpcChannel channel;
        public readonly IRemoteServer Remote;

        public CyviZoHost()
        {
            string dir = Tools.NewTempDir();
            ProcessStartInfo info = new ProcessStartInfo("mono-service", "--no-daemon -l:" + Path.Combine(dir, "lock") + " -d:" + Tools.BinDir + " CyviZo.exe");
            info.UseShellExecute = false;
            info.EnvironmentVariables["XDG_DATA_HOME"] = dir;
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            service = Process.Start(info);

            // Dialled as CyviZoManager.GetRemote does: an IPC channel of its own, then the service's address
            BinaryServerFormatterSinkProvider binaryProvider = new BinaryServerFormatterSinkProvider();
            binaryProvider.TypeFilterLevel = TypeFilterLevel.Low;
            IDictionary dict = new Hashtable();
            string portName = Guid.NewGuid().ToString();
            dict["name"] = portName;
            dict["portName"] = portName;
            dict["authorizedGroup"] = new SecurityIdentifier(WellKnownSidType.WorldSid, null).Translate(typeof(NTAccount)).ToString();
            dict["exclusiveAddressUse"] = false;
            channel = new IpcChannel(dict, null, binaryProvider);
            ChannelServices.RegisterChannel(channel, false);
            Remote = (IRemoteServer)Activator.GetObject(typeof(IRemoteServer), "ipc://GartelixRChannel/RemotableUri");
            for (int i = 0; ; i++)
            {
                try
                {
                    Remote.IsDiskImageBusy();
                    break;
                }
                catch (Exception)
                {
                    if (i == 100)
                        throw;
                    Thread.Sleep(200);
                }
            }
        }

        public void Dispose()
        {
            Process.Start("kill", service.Id.ToString()).WaitForExit();
            service.WaitForExit(10000);
            // Its channel goes too: the engine's events to later tests' monitors (plans as references)
            // would come through it, and its low type filter refuses them.
            ChannelServices.UnregisterChannel(channel);
        }
    }

    /// <summary>CyviZo's remote members, called through its own interface the way CyviZoManager calls them.</summary>
    public class CyviZoTests : IClassFixture<CyviZoHost>
    {
        readonly IRemoteServer remote;

        public CyviZoTests(CyviZoHost host)
        {
            remote = host.Remote;
        }

        bool Idle()
        {
            for (int i = 0; i < 50 && remote.IsDiskImageBusy(); i++)
                Thread.Sleep(100);
            return !remote.IsDiskImageBusy();
        }

        [Fact]
        public void ShadowFileHandleReadsTheFileAndIsReleased()
        {
            string file = Path.Combine(Tools.NewTempDir(), "mail.pst");
            File.WriteAllText(file, "mailbox data");
            using (FileStream shadow = remote.GetShadowFileHandle(file))
            {
                Assert.Equal(12, shadow.Length);
                Assert.Equal("mailbox data", new StreamReader(shadow).ReadToEnd());
            }
            remote.ReleaseShadowFileHandle(file);
        }

        [Fact]
        public void DiskImageRunsAndReportsItsProgress()
        {
            Assert.True(Idle());
            // One partition: 1 point for the lock line, then 98 points share the partition's percentages
            Assert.True(remote.StartDiskImage("/bin/sh", "-c \"echo Locking partition completed; echo 50%; sleep 2\"", 1));
            Assert.True(remote.IsDiskImageBusy());
            int seen = 0;
            while (!remote.WaitForExit(200))
                seen = Math.Max(seen, remote.GetDiskImageStatus());
            Assert.Equal(50, seen);
            Assert.True(Idle());
        }

        [Fact]
        public void OnlyOneDiskImageRunsAndCancelStopsIt()
        {
            Assert.True(Idle());
            Assert.True(remote.StartDiskImage("/bin/sh", "-c \"exec sleep 60\"", 1));
            Assert.False(remote.StartDiskImage("/bin/sh", "-c true", 1));
            remote.CancelDiskImage();
            Assert.True(remote.WaitForExit(15000));
        }
    }
}
