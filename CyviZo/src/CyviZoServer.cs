using System;
using System.Collections;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Runtime.Serialization.Formatters;
using System.Security.Principal;
using System.ServiceProcess;
using CyviZo.Logging;

namespace CyviZo
{
    /// <summary>
    /// The background service: serves RemoteServerImpl at ipc://GartelixRChannel/RemotableUri,
    /// the address Galvilix.EvriMex.CyviZo.CyviZoManager dials.
    /// </summary>
    public class CyviZoServer : ServiceBase
    {
        private IpcChannel channel;
        private RemoteServerImpl remoteServer;

        public CyviZoServer()
        {
            ServiceName = "GartelixBackgroundService";
        }

        static void Main()
        {
            ServiceBase.Run(new CyviZoServer());
        }

        protected override void OnStart(string[] args)
        {
            Logger.InitializeLogger();

            // Clients pass only strings and numbers, so the low filter level is enough
            BinaryServerFormatterSinkProvider binaryProvider = new BinaryServerFormatterSinkProvider();
            binaryProvider.TypeFilterLevel = TypeFilterLevel.Low;

            IDictionary dict = new Hashtable();
            dict["name"] = "GartelixRChannel";
            dict["portName"] = "GartelixRChannel";
            // Every user's client may open shadow copies through the service
            dict["authorizedGroup"] = new SecurityIdentifier(WellKnownSidType.WorldSid, null).Translate(typeof(NTAccount)).ToString();
            dict["exclusiveAddressUse"] = false;

            channel = new IpcChannel(dict, null, binaryProvider);
            ChannelServices.RegisterChannel(channel, false);

            remoteServer = new RemoteServerImpl();
            RemotingServices.Marshal(remoteServer, "RemotableUri", typeof(IRemoteServer));
            Logger.LogInfo("CyviZoServer started at ipc://GartelixRChannel/RemotableUri");
        }

        protected override void OnStop()
        {
            // The remote object's lease never expires: it is disconnected here
            RemotingServices.Disconnect(remoteServer);
            ChannelServices.UnregisterChannel(channel);
            Logger.LogInfo("CyviZoServer stopped");
        }
    }
}
