// Stand-in for the Microsoft.Samples named-pipe remoting channel library (served by no registry), written from
// its callers: Gartelix.Shared.PipeChannelRemotingRegistrar (010) opens the service's pipe, 021
// FileCopyBackupProvider2 dials pipe://EvriMex_FS2Proxy/EvriMex_FSFileStore2Factory. A pipe here is Mono's IPC
// port of the same name, so pipe://name/uri reaches what ipc://name/uri reaches and the other way round.
using System;
using System.Collections;
using System.IO;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Runtime.Remoting.Messaging;

namespace Microsoft.Samples.Runtime.Remoting.Channels.Pipe
{
	/// <summary>
	/// Client and server channel for pipe:// addresses. Properties: "name" (the channel's name, default "pipe")
	/// and "pipe" (the pipe it listens on; none makes a client-only channel); the rest go to the IPC channel.
	/// </summary>
	public class PipeChannel : IChannelSender, IChannelReceiver
	{
		const string Scheme = "pipe://";
		string mName;
		IpcChannel mIpc;

		public PipeChannel(IDictionary properties, IClientChannelSinkProvider clientSinkProvider, IServerChannelSinkProvider serverSinkProvider)
		{
			mName = properties["name"] == null ? "pipe" : (string)properties["name"];
			IDictionary ipc = new Hashtable(properties);
			ipc.Remove("pipe");
			// The inner channel is never registered itself, so its name only has to differ from this one's
			ipc["name"] = "ipc " + mName;
			if (properties["pipe"] != null)
				ipc["portName"] = properties["pipe"];
			// The pipe's own sink goes last, just before the transport, so a pipe that is not there is a PipeIOException
			if (clientSinkProvider == null)
				clientSinkProvider = new BinaryClientFormatterSinkProvider();
			IClientChannelSinkProvider last = clientSinkProvider;
			while (last.Next != null)
				last = last.Next;
			last.Next = new PipeClientSinkProvider();
			mIpc = new IpcChannel(ipc, clientSinkProvider, serverSinkProvider);
		}

		public string ChannelName { get { return mName; } }

		public int ChannelPriority { get { return mIpc.ChannelPriority; } }

		public object ChannelData { get { return mIpc.ChannelData; } }

		public string Parse(string url, out string objectURI)
		{
			return mIpc.Parse(ToIpc(url), out objectURI);
		}

		/// <summary>Takes pipe:// addresses and the IPC channel data of published objects; leaves other schemes to their channels.</summary>
		public IMessageSink CreateMessageSink(string url, object remoteChannelData, out string objectURI)
		{
			objectURI = null;
			if (url != null && !url.StartsWith(Scheme, StringComparison.OrdinalIgnoreCase))
				return null;
			IMessageSink sink = mIpc.CreateMessageSink(ToIpc(url), remoteChannelData, out objectURI);
			return sink == null || url == null ? sink : new PipeMessageSink(sink);
		}

		public string[] GetUrlsForUri(string objectURI)
		{
			return mIpc.GetUrlsForUri(objectURI);
		}

		public void StartListening(object data)
		{
			mIpc.StartListening(data);
		}

		public void StopListening(object data)
		{
			mIpc.StopListening(data);
		}

		internal static string ToIpc(string url)
		{
			return url != null && url.StartsWith(Scheme, StringComparison.OrdinalIgnoreCase) ? "ipc://" + url.Substring(Scheme.Length) : url;
		}
	}

	/// <summary>Calls made through a pipe:// address name their object by the IPC address, the one the server knows.</summary>
	class PipeMessageSink : IMessageSink
	{
		IMessageSink mNext;

		public PipeMessageSink(IMessageSink next)
		{
			mNext = next;
		}

		public IMessageSink NextSink { get { return mNext; } }

		public IMessage SyncProcessMessage(IMessage msg)
		{
			msg.Properties["__Uri"] = PipeChannel.ToIpc((string)msg.Properties["__Uri"]);
			return mNext.SyncProcessMessage(msg);
		}

		public IMessageCtrl AsyncProcessMessage(IMessage msg, IMessageSink replySink)
		{
			msg.Properties["__Uri"] = PipeChannel.ToIpc((string)msg.Properties["__Uri"]);
			return mNext.AsyncProcessMessage(msg, replySink);
		}
	}

	/// <summary>Puts PipeClientSink in front of the transport.</summary>
	class PipeClientSinkProvider : IClientChannelSinkProvider
	{
		IClientChannelSinkProvider mNext;

		public IClientChannelSinkProvider Next { get { return mNext; } set { mNext = value; } }

		public IClientChannelSink CreateSink(IChannelSender channel, string url, object remoteChannelData)
		{
			IClientChannelSink next = mNext.CreateSink(channel, url, remoteChannelData);
			return next == null ? null : new PipeClientSink(next);
		}
	}

	/// <summary>
	/// Stands between the formatter and the transport, which the IPC channel puts after it: a failure to reach or
	/// talk to the other end becomes a PipeIOException. Replies, the server's exceptions included, pass unchanged.
	/// </summary>
	class PipeClientSink : IClientChannelSink
	{
		IClientChannelSink mNext;

		public PipeClientSink(IClientChannelSink next)
		{
			mNext = next;
		}

		public IClientChannelSink NextChannelSink { get { return mNext; } }

		public IDictionary Properties { get { return mNext.Properties; } }

		public void ProcessMessage(IMessage msg, ITransportHeaders requestHeaders, Stream requestStream, out ITransportHeaders responseHeaders, out Stream responseStream)
		{
			try
			{
				mNext.ProcessMessage(msg, requestHeaders, requestStream, out responseHeaders, out responseStream);
			}
			catch (Exception e)
			{
				throw new PipeIOException(e.Message, e);
			}
		}

		public void AsyncProcessRequest(IClientChannelSinkStack sinkStack, IMessage msg, ITransportHeaders headers, Stream stream)
		{
			mNext.AsyncProcessRequest(sinkStack, msg, headers, stream);
		}

		public void AsyncProcessResponse(IClientResponseChannelSinkStack sinkStack, object state, ITransportHeaders headers, Stream stream)
		{
			sinkStack.AsyncProcessResponse(headers, stream);
		}

		public Stream GetRequestStream(IMessage msg, ITransportHeaders headers)
		{
			return mNext.GetRequestStream(msg, headers);
		}
	}
}
