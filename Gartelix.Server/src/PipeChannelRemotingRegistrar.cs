using System;
using System.Collections;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Serialization.Formatters;
using Microsoft.Samples.Runtime.Remoting.Channels.Pipe;
using Galvilix.Utility;

namespace Gartelix.Shared
{
	/// <summary>
	/// Opens the service's pipe channel and publishes objects on it: an object registered under
	/// a name on the pipe "p" is reached at pipe://p/name (and, pipes being IPC ports here, at ipc://p/name).
	/// </summary>
	public class PipeChannelRemotingRegistrar : IDisposable
	{
		public static readonly PipeChannelRemotingRegistrar Instance = new PipeChannelRemotingRegistrar();

		private IChannel mChannel;

		private PipeChannelRemotingRegistrar()
		{
		}

		public void RegisterChannel(string pipeName)
		{
			// Clients hand in their event handlers, which a Low filter level refuses
			BinaryServerFormatterSinkProvider serverProvider = new BinaryServerFormatterSinkProvider();
			serverProvider.TypeFilterLevel = TypeFilterLevel.Full;
			IDictionary props = new Hashtable();
			props["name"] = "pipe";
			props["pipe"] = pipeName;
			mChannel = new PipeChannel(props, new BinaryClientFormatterSinkProvider(), serverProvider);
			ChannelServices.RegisterChannel(mChannel, false);
			DBG.INFO("PipeChannelRemotingRegistrar::RegisterChannel() - listening on pipe://" + pipeName);
		}

		public ObjRef RegisterObject(MarshalByRefObject obj, string objectUri)
		{
			return RemotingServices.Marshal(obj, objectUri);
		}

		public void UnregisterObject(ObjRef registered)
		{
			if (registered != null)
				RemotingServices.Disconnect((MarshalByRefObject)RemotingServices.Unmarshal(registered));
		}

		public void UnregisterChannel()
		{
			if (mChannel != null)
				ChannelServices.UnregisterChannel(mChannel);
			mChannel = null;
		}

		public void Dispose()
		{
			UnregisterChannel();
		}
	}
}
