/*
 * Hosts a ChangeManager as a Windows service, turning the service control manager's start and stop
 * requests into calls to the manager's Start and Stop. The default constructor builds an
 * FSWatcherChangeManager; the other constructor takes whatever manager the caller passes.
 * DoOnStart and DoOnStop let code outside the service control manager drive the same start and
 * stop paths. Errors from creating, starting or stopping the manager are logged through DBG rather
 * than thrown. Once Dispose has run, every start or stop entry point throws
 * ObjectDisposedException.
 */
using System;
using System.ComponentModel;
using System.ServiceProcess;
using System.Timers;

using System.Management;
using System.Security.Permissions;

using Galvilix.Utility;

namespace Galvilix.EvriMex 
{
    #region ChangeManagerService

    /// <summary>
    /// Callers linking to this class and any subclass must hold FullTrust.
    /// </summary>
    [System.CLSCompliant(false)]
    [PermissionSet(SecurityAction.InheritanceDemand, Name="FullTrust")]
    [PermissionSet(SecurityAction.LinkDemand, Name="FullTrust")]
    public class ChangeManagerService : System.ServiceProcess.ServiceBase
    {
        #region fields

        /// <summary>
        /// Set by Dispose and never cleared; checked at the top of every start and stop entry
        /// point.
        /// </summary>
        bool IsDisposed = false;

        private ChangeManager	mChangeManager;
        private System.ComponentModel.Container components = null;

        #endregion

        #region properties

        public ChangeManager Manager
        {
            get
            {
                return mChangeManager;
            }
        }

        #endregion

        #region fields

        System.Timers.Timer mInitTimer = new System.Timers.Timer();

        #endregion

        #region ctors

        public ChangeManagerService()
        {
            InitializeComponent();

            try {
                // If this constructor throws, the error is only logged and mChangeManager stays
                // null, so a later OnStart raises a NullReferenceException that its own catch
                // logs.
                mChangeManager = new FSWatcherChangeManager();		
            }
            catch( Exception e ) {
                DBG.ERROR( "In ctor: " + e );
            }		
        }

        /// <summary>
        /// The supplied manager is stored as given; null is not rejected here.
        /// </summary>
        public ChangeManagerService( ChangeManager manager )
        {
            InitializeComponent();

            mChangeManager = manager;
        }

        #endregion

        #region command methods

        public void DoOnStart()
        {
            if( IsDisposed ) {
                throw new System.ObjectDisposedException( "Object Disposed" );
            }

            // Passes null arguments, which OnStart never reads.
            OnStart( null );
        }

        public void DoOnStop()
        {
            if( IsDisposed ) {
                throw new System.ObjectDisposedException( "Object Disposed" );
            }

            OnStop();
        }

        #endregion

        #region service implementation

        /// <summary>
        /// ServiceName is what the service control manager uses to identify this service.
        /// </summary>
        private void InitializeComponent()
        {
            this.CanShutdown = true;
            this.ServiceName = "GartelixChangeManagerService";
        }

        /// <summary>
        /// The finally block makes base.Dispose run even when components.Dispose throws, and its
        /// own exceptions are logged, not rethrown. IsDisposed is set only after components
        /// disposes without error.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if( !IsDisposed ) {			
                try {
                    if( disposing && components != null ) {
                        components.Dispose();
                    }

                    IsDisposed = true;
                }
                finally {
                    try {
                        base.Dispose( disposing );
                    }
                    catch( Exception e ) {
                        DBG.ERROR( e.ToString() );
                    }
                }
            }
        }

        protected override void OnStart( string[] args )
        {
            if( IsDisposed ) {
                throw new System.ObjectDisposedException( "Object Disposed" );
            }

            DBG.INFO( "Starting ChangeManagerService..." );

            try {
                // A failing Start is logged and swallowed, so OnStart still returns normally and
                // the service is reported as running.
                mChangeManager.Start(); 

                DBG.INFO( "ChangeManagerService Started" );
            }
            catch( Exception e ) {
                DBG.ERROR( "ChangeManagerService Failed to Startt: " + e.ToString() );
            }
        }
 
        protected override void OnStop()
        {
            if( IsDisposed ) {
                throw new System.ObjectDisposedException( "Object Disposed" );
            }

            DBG.INFO( "Stopping ChangeManagerService..." );

            try {
                // As with Start, a failing Stop is logged and the service still stops normally.
                mChangeManager.Stop();

                DBG.INFO( "ChangeManagerService Stopped" );
            }
            catch( Exception e ) {
                DBG.ERROR( "ChangeManagerService Failed to Stop: " + e.ToString() );
            }
        }
        #endregion
    }

    #endregion
}
