/*
 * Opens a named IPC remoting channel so other processes can call remoted objects in this process,
 * and removes it again on disposal. The constructor builds the channel with binary formatters,
 * registers it and keeps it in a field. Dispose unregisters that same instance once, and after
 * disposal the setup method throws instead of running.
 */
using System;
using System.Collections;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Runtime.Serialization.Formatters;
using System.Security.Principal;
using Galvilix.Utility;
using System.Security.Permissions;

namespace Galvilix.EvriMex
{
	[PermissionSet(SecurityAction.LinkDemand, Name="FullTrust")]
	[PermissionSet(SecurityAction.InheritanceDemand, Name="FullTrust")]
	public class FSStore2ProxyRegistrar : IDisposable
	{
		/// <summary>
		/// Set by the first Dispose call whether or not disposing is true; after that, setup throws
		/// and further Dispose calls do nothing.
		/// </summary>
		bool IsDisposed = false;
		IChannel mUserProxyChannel = null;

		public FSStore2ProxyRegistrar()
		{
			InitializeProxyFileCopier();
		}

		protected void InitializeProxyFileCopier()
		{
			if (IsDisposed)
			{
				throw new ObjectDisposedException("Object Disposed");
			}
			
			// Set up communication channel
			BinaryServerFormatterSinkProvider serverProvider =
				new BinaryServerFormatterSinkProvider();
			//Full client impersonation doesn't work if TypeFilterLevel = Low
			//http://support.microsoft.com/default.aspx?scid=kb;en-us;923693
			serverProvider.TypeFilterLevel = TypeFilterLevel.Full;
			BinaryClientFormatterSinkProvider clientProvider =
				new BinaryClientFormatterSinkProvider();
			IDictionary props = new Hashtable();
			props["name"] = "EvriMex_FS2Proxy";
			props["portName"] = "EvriMex_FS2Proxy";
            //security hardening
            SecurityIdentifier serviceIdentity = new SecurityIdentifier(WellKnownSidType.LocalSystemSid, null);
            // The LocalSystem SID is turned into its account name, and as authorizedGroup it
            // limits which callers may connect to the pipe to that account.
            string service = serviceIdentity.Translate(typeof(NTAccount)).ToString();
            props["authorizedGroup"] = service;
			props["exclusiveAddressUse"] = false;
			DBG.INFO("FSStore2ProxyRegistrar::InitializeProxyFileCopier() - Remoting channel/port name = " + props["name"] + ", Account name = " + service);
			mUserProxyChannel =
				new IpcChannel(props, clientProvider, serverProvider);
			// Channel names must be unique within the process, so creating a second registrar
			// while this one is still registered fails here.
			ChannelServices.RegisterChannel(mUserProxyChannel, false);
		}

		#region IDisposable Members

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
			if (!IsDisposed)
			{
				if (disposing)
				{
					if (mUserProxyChannel != null)
					{
						try
						{
							// Errors from unregistering, such as the channel already being gone,
							// are only logged, so Dispose does not pass them on.
							ChannelServices.UnregisterChannel(mUserProxyChannel);
						}
						catch (Exception e)
						{
							DBG.INFO(e.ToString());
						}
					}
				}
			}
			IsDisposed = true;
		}

		#endregion
	}
}
