using System;
using System.Runtime.Remoting.Channels;  
using System.Threading;
using System.ServiceProcess; 
using System.Configuration;
using Galvilix.Utility;
using Gartelix.Shared;
using System.Resources;

namespace Gartelix.Server
{
	/// <summary>
	/// The EvteVik class is responsible for main server-side activities related to
	/// file protection including backup, restore, and copy.
	/// </summary>
	public class EvteVik : ServiceBase
	{
		#region Data
		private bool IsDisposed;
		private Engine mEngine;
		private bool mCleanShutdown;
		private System.ComponentModel.Container components;
		#endregion

		#region Construction/Destruction
		public EvteVik()
		{
			InitializeComponent();
            InitGartelix();
		}
		#endregion

		#region Testing Utilities

		/// <summary>
		/// These public wrappers let a test drive the protected lifecycle handlers without the
		/// service manager.
		/// </summary>
		public void DoOnStart(string[] args)
		{
			OnStart(args);
		}
		
		public void DoOnStop()
		{
			this.OnStop();		
		}
		#endregion

		#region Overridden methods

		private void InitializeComponent()
		{
			CanShutdown = true;
            ServiceName = "EvteVik";		
		}

        /// <summary>
        /// When implemented in a derived class, executes when a Start command
        /// is sent to the service by the service manager.
        /// </summary>
        /// <param name="args">Data passed by the start command.</param>
        /// <remarks>
        /// We are only doing initialization during this phase.  
        /// </remarks>
        /// <example>
        /// Start service off of Computer Management Tool or DOS command prompt
        /// </example>
        protected override void OnStart(string[] args)
        {
			DBG.INFO("In EvteVik.OnStart: " + this.ServiceName);
			if (IsDisposed)
				throw new ObjectDisposedException("Object Disposed");

			// This must be read before Create, because once Create runs the marker always exists.
			// True means an earlier run never reached the Remove at the end of OnStop.
			mCleanShutdown = CleanShutdownMemento.Exists("CleanShutdown");

			// The marker is written before the channel opens and before the engine starts, so a
			// crash at any later point leaves it behind.
			CleanShutdownMemento.Create("CleanShutdown");
            
            // start up the pipe channel to listen for commands from the UI and RestoreManager
            PipeChannelRemotingRegistrar.Instance.RegisterChannel(ConfigurationManager.AppSettings["Gartelix.Server.RemotingChannel"]);

			// The blacklist and the processing rules are loaded before mEngine.Start, so they are
			// in place when the engine begins.
			string filteringFile = ConfigManager.Instance.PathToConfig("config\\blacklist.txt");
			DBG.INFO("Loading blacklist: " + filteringFile);
			string[] fileSkippy = Galvilix.EvriMex.Utility.Blacklist.LoadFromFile(filteringFile);
			Galvilix.EvriMex.Utility.Blacklist.Instance.Set(fileSkippy);

			Galvilix.EvriMex.ProcessingRulesManager.Instance.LoadRules();
            // This runs after LoadRules so it acts on the rules just loaded.
            Galvilix.EvriMex.ProcessingRulesManager.Instance.UpdateFilterToAllProviderRules();
            
			try
			{
				mEngine.Start(args);
			}
			catch (Exception e)
			{
				DBG.ERROR(e.ToString());
				// On failure the engine is disposed and dropped, and the exception is rethrown so
				// the service manager sees the start fail. The marker and the channel stay
				// registered.
				mEngine.Dispose();
				mEngine = null;
				throw;
			}

			DBG.INFO("Out EvteVik.OnStart: " + this.ServiceName);
		}

        /// <summary>
        /// When implemented in a derived class, executes when a Stop command
        /// is sent to the service by the service manager. Specifies actions
        /// to take when a service stops running.
        /// </summary>
        protected override void OnStop()
        {
		  DBG.INFO("In EvteVik.OnStop");
            
          if (IsDisposed)
              throw new ObjectDisposedException("Object Disposed");

          // Disposing the engine and unregistering the channel happen in finally even if Stop
          // throws. The rethrow then skips Remove, so the marker survives as a record of an
          // unclean shutdown.
          try
          {
            mEngine.Stop();
          }
          catch (Exception e)
          {
            DBG.ERROR(e.ToString());
            throw;
          }
          finally
          {
             mEngine.Dispose();
             mEngine = null;
             // unregister the remoting channel, which stops serializing incoming calls.
             PipeChannelRemotingRegistrar.Instance.UnregisterChannel();
          }

          // Only remove this - indicating no unclean shutdown - 
          // if everything else has been cleanly disposed off....
          CleanShutdownMemento.Remove("CleanShutdown");
          DBG.INFO("Out EvteVik.OnStop");
        }

		/// <summary>
		/// When implemented in a derived class, executes when the system is
		/// shutting down. Specifies what should occur immediately prior to the 
		/// system entering a shutdown state.
		/// </summary>
		protected override void OnShutdown()
		{
			DBG.INFO("In EvteVik.OnShutdown");
            
			if (IsDisposed) 
				throw new ObjectDisposedException("Object Disposed");
			// Shutdown goes through the full stop path, so the marker is removed only if stopping
			// succeeds.
			this.DoOnStop();

			DBG.INFO("Out EvteVik.OnShutdown");
		}

		protected override bool OnPowerEvent(PowerBroadcastStatus powerStatus)
		{
			return base.OnPowerEvent (powerStatus);
		}

		protected override void OnPause()
		{
			mEngine.Pause();
		}

		protected override void OnContinue()
		{
			mEngine.Continue();
		}

		protected override void OnCustomCommand(int command)
		{
			base.OnCustomCommand (command);
		}

		#endregion

		#region Implementation

		/// <summary>
        /// Factory method
		/// </summary>
		/// <returns></returns>
		private Engine CreateEngine()
		{
			return new Engine();
		}

        /// <summary>
        /// setup
        /// </summary>
		private void InitGartelix()
		{
            // throttled back to BelowNormal priority
            System.Threading.Thread.CurrentThread.Priority = ThreadPriority.BelowNormal;
			InitConfiguration();
			// This runs from the constructor, so the engine's config file is read before OnStart.
			// A failure there fails construction of the service.
			mEngine = CreateEngine();
		}

        /// <summary>
        /// Applies the service name override from the application settings, if any.
        /// </summary>
        private void InitConfiguration()
        {
            string serviceName = ConfigurationManager.AppSettings["Gartelix.Server.ServiceInternalName"];

            // A missing key keeps the name set in InitializeComponent.
            if( serviceName != null )
            {
                ServiceName = serviceName;
            }
        }
		#endregion

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (!IsDisposed)
			{
				try
				{
					if (disposing && components != null)
					{
						components.Dispose();
						mEngine.Dispose();
						PipeChannelRemotingRegistrar.Instance.Dispose();
					}
					IsDisposed = true;
				}
				finally 
				{
					base.Dispose( disposing );
				}
			}
		}
	}
}
