/*
 * Publishes three factory objects over a local IPC remoting channel so that other processes can
 * obtain proxies from them. The constructor builds the channel with binary formatter sinks, allows
 * access only to the account resolved from the LocalSystem SID, and registers the channel. It then
 * marshals each factory under a fixed URI. Dispose unregisters that channel and marks the
 * registrar disposed.
 */
using System;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Runtime.Remoting.Lifetime;
using System.Runtime.Serialization.Formatters;
using System.Collections;
using System.Security.Principal;
using System.Security.Permissions;

using Galvilix.Utility;

namespace Galvilix.EvriMex
{
    /// <summary>
    /// IOProxyRegistrar
    /// Registers the IOFactories that will serve Proxy Objects to be 
    /// consumed by the ChangeManager.
    /// </summary>

    [PermissionSet(SecurityAction.LinkDemand, Name="FullTrust")]
    [PermissionSet(SecurityAction.InheritanceDemand, Name="FullTrust")]
    public class IOProxyRegistrar : IDisposable
    {
        /// <summary>
        /// Set by Dispose(bool); InitializeProxyFileCopier throws ObjectDisposedException once this
        /// is true.
        /// </summary>
        private bool IsDisposed = false;

        /// <summary>
        /// Created along with the registrar so each factory instance exists before
        /// InitializeProxyFileCopier marshals it.
        /// </summary>
        private IOPathFactory		mIOPathFactory = new IOPathFactory();
        private IOFileFactory		mIOFileFactory = new IOFileFactory();
        private IODirectoryFactory	mIODirectoryFactory = new IODirectoryFactory();
        /// <summary>
        /// Kept so that Dispose unregisters the same channel instance that was registered.
        /// </summary>
        private IChannel			mUserProxyChannel;

        public IOProxyRegistrar()
        {
            InitializeProxyFileCopier();
        }

        protected void InitializeProxyFileCopier()
        {
            if( IsDisposed ) {
                throw new System.ObjectDisposedException( "Object Disposed" );
            }

            // the server's provider
            BinaryServerFormatterSinkProvider serverSinkProvider = 
                new BinaryServerFormatterSinkProvider();
            // Low limits what the server side will deserialize in incoming calls to the basic
            // remoting types.
            serverSinkProvider.TypeFilterLevel = TypeFilterLevel.Low;

            // the client's provider
            BinaryClientFormatterSinkProvider clientSinkProvider = 
                new BinaryClientFormatterSinkProvider();

            IDictionary channelProperties = new Hashtable();
            // The same string names the channel and the IPC port that clients connect to.
            channelProperties["name"] = "Utilties_Proxy";
            channelProperties["portName"] = "Utilties_Proxy";

            // Translating the SID yields the local account name, which authorizedGroup takes as
            // the identity allowed to connect.
            SecurityIdentifier oSid = new SecurityIdentifier( WellKnownSidType.LocalSystemSid, null );
            string strAccountName = oSid.Translate( typeof( NTAccount ) ).ToString();
            channelProperties["authorizedGroup"] = strAccountName;
            channelProperties["exclusiveAddressUse"] = false;

            DBG.INFO( "IOProxyRegistrar::InitializeProxyFileCopier() - Remoting channel/port name = " + channelProperties["name"].ToString() +
                ", Account name = " + strAccountName );

            mUserProxyChannel = new IpcChannel(channelProperties, clientSinkProvider, serverSinkProvider);
            // Registration throws a RemotingException if a channel with the same name is already
            // registered in this application domain.
            ChannelServices.RegisterChannel( mUserProxyChannel, false );
			
            // Marshall the IOPathFactory object
            RemotingServices.Marshal(mIOPathFactory, "EvriMex_IOPathFactory");

            // Marshall the IOFileFactory object
            RemotingServices.Marshal(mIOFileFactory, "EvriMex_IOFileFactory");

            // Marshall the IODirectoryFactory object
            RemotingServices.Marshal(mIODirectoryFactory, "EvriMex_IODirectoryFactory");
        }

        public void Dispose()
        {
            Dispose( true );
            GC.SuppressFinalize( this );
        }

        protected virtual void Dispose( bool disposing )
        {
            // Repeated Dispose calls do nothing, and only the disposing path unregisters the
            // channel.
            if( !IsDisposed ) {
                if( disposing ) {
                    if( mUserProxyChannel != null ) {
                        try {
                            ChannelServices.UnregisterChannel( mUserProxyChannel );
                        }
                        catch( Exception e ) {
                            // An unregister failure is logged and swallowed, so the registrar is
                            // still marked disposed.
                            DBG.INFO( e.ToString() );
                        }
                    }
                }
            }
            IsDisposed = true;
        }
    }
}
