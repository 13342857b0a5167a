/*
 * Creates and registers a named IPC remoting channel with binary formatters when constructed, so
 * remoted objects in this process can be called from other processes, and unregisters it on
 * disposal. The channel instance lives in a field shared by setup and Dispose. Once the object is
 * disposed, setup throws instead of registering again.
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
	public class FSStoreSyncProxyRegistrar : IDisposable
	{
		/// <summary>
		/// Becomes true on the first Dispose call, including Dispose(false); Dispose then does
		/// nothing and setup throws ObjectDisposedException.
		/// </summary>
		bool IsDisposed = false;
		IChannel mUserProxyChannel = null;

		public FSStoreSyncProxyRegistrar()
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
			serverProvider.TypeFilterLevel = TypeFilterLevel.Low;
			BinaryClientFormatterSinkProvider clientProvider =
				new BinaryClientFormatterSinkProvider();
			IDictionary props = new Hashtable();
			props["name"] = "EvriMex_FSSyncProxy";
			props["portName"] = "EvriMex_FSSyncProxy";
            //security hardening
            SecurityIdentifier serviceIdentity = new SecurityIdentifier(WellKnownSidType.LocalSystemSid, null);
            // Resolving the LocalSystem SID to an account name and passing it as authorizedGroup
            // restricts pipe connections to that account.
            string service = serviceIdentity.Translate(typeof(NTAccount)).ToString();
            props["authorizedGroup"] = service;
			props["exclusiveAddressUse"] = false;
			DBG.INFO("FSStoreSyncProxyRegistrar::InitializeProxyFileCopier() - Remoting channel/port name = " + props["name"] + ", Account name = " + service);
			mUserProxyChannel =
				new IpcChannel(props, clientProvider, serverProvider);
			// Registering a second channel with the same name in one process throws, so a second
			// registrar created before this one is disposed fails here.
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
							ChannelServices.UnregisterChannel(mUserProxyChannel);
						}
						catch (Exception e)
						{
							// Exceptions from unregistering are logged and dropped, so disposal
							// still goes on to set the flag.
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
