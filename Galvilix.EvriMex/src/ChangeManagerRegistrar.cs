/*
 * Publishes a ChangeManager instance for remoting over a local IPC channel under a given name. The
 * constructor opens and registers the channel, retrying while the port cannot be opened. After
 * that, Register marshals the object so clients can reach it at a URI ending in that name, and
 * Unregister disconnects it again.
 */
using System;
using System.Collections;
using System.Runtime.CompilerServices;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Runtime.Serialization.Formatters;
using System.Security.Permissions;
using System.Threading;

using Galvilix.Utility;

namespace Galvilix.EvriMex
{
	/// <summary>
	/// Summary description for ChangeManagerRegistrar.
	/// </summary>
	[PermissionSet(SecurityAction.LinkDemand, Name = "FullTrust"),
	PermissionSet(SecurityAction.InheritanceDemand, Name = "FullTrust")]
	public class ChangeManagerRegistrar
	{
		/// <summary>
		/// Reference to the ChangeManager object.
		/// </summary>
		private ChangeManager mChangeManager;

		/// <summary>
		/// My ObjRef.
		/// </summary>
		ObjRef mObjRef;

		/// <summary>
		/// The remoting channel.
		/// </summary>
		private IChannel mChannel;

		/// <summary>
		/// Name of registry.
		/// </summary>
		private string mName;

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="cm">ChangeManager that will be registered.</param>
		/// <param name="registryName">registry name.</param>
		public ChangeManagerRegistrar(ChangeManager cm, String registryName)
		{
			// save
			mChangeManager = cm;
			// Used as the object URI that Register passes to Marshal; the assert there checks that
			// the published URI ends with it.
			mName = registryName;

			// Use IPC on the local machine.
			BinaryServerFormatterSinkProvider server = new BinaryServerFormatterSinkProvider();
			// Full lets the server deserialize delegates and object references sent by clients,
			// which the default Low level rejects; callbacks passed over the channel need it.
			server.TypeFilterLevel = TypeFilterLevel.Full;
			BinaryClientFormatterSinkProvider client = new BinaryClientFormatterSinkProvider();
			IDictionary properties = new Hashtable();
			// Both the channel name and the IPC port name are EvteVik; clients address the
			// published object through this port name.
			properties["name"] = "EvteVik";
			properties["portName"] = "EvteVik";
			// Up to five attempts; each failure is logged and followed by a 2000 ms sleep, so if
			// every attempt fails the constructor has waited 5 × 2 s = 10 s before it gives up.
			for (int i=0; i<5; i++)
			{
				try
				{
					mChannel = new IpcChannel(properties, client, server);
				}
				catch(Exception ex)
				{
					DBG.ERROR(ex.ToString() );
					Thread.Sleep(2000);
					continue;
				}

				// break if no exception thrown.
				break;
			}

			// check...
			if (mChannel == null)
			{
				// mChannel is still null only when all five attempts threw; the constructor then
				// throws, and no channel is registered.
				DBG.ERROR("Failed to open channel.");
				throw new GalvilixException("Failed to open channel.");
			}

			// Register the channel
			ChannelServices.RegisterChannel(mChannel, false);
		}

		/// <summary>
		/// Register a ChangeManager object with a channel.
		/// </summary>
		/// <remarks>
		/// The currently loaded channels will offer the registered RemotObject functionality to remote objects.
		/// 
		/// If an already registered object is passed as mbrObject to marshal with type, 
		/// then the returned ObjRef is customized. That is, 
		/// it is not as derived from the specified type but from the actual Type specified as the mbrObject parameter.
		/// </remarks>
		public void Register()
		{
			// Register the object.
			mObjRef = RemotingServices.Marshal(mChangeManager, mName);

			// See what the URI was set to.
			DBG.VERBOSE("Marshalled object at: " + mObjRef.URI);
			// Just sanity check. This should always be true.
			System.Diagnostics.Trace.Assert(mObjRef.URI.EndsWith(mName) );
		}

		/// <summary>
		/// Unregister the ChangeManager object.
		/// </summary>
		/// <remarks>
		/// Revokes the registration of the specified URI on the current channel.
		/// </remarks>
		public void Unregister()
		{
			// Stops the ChangeManager from receiving remote calls; the channel registered by the
			// constructor stays registered.
			RemotingServices.Disconnect(mChangeManager);
		}
	}
}
