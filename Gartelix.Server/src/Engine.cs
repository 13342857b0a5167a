using System;
using Galvilix.BMU;
using System.Configuration;
using Gartelix.Shared;
using Galvilix.Utility;

namespace Gartelix.Server
{
	/// <summary>
	/// The Engine is responsible for the processing of Backup and Restore
	/// operations and initiates the file monitoring process during start up.  
	/// This was abstracted out of the EvteVik to enable separate debugging of 
	/// time consuming operations.
	/// </summary>
	public class Engine : IDisposable
	{
		#region Data Members

		private Galvilix.BMU.BMUEngineController mBMUController;
		/// <summary>
		/// The file watcher whose changes the controller routes to the plans.
		/// </summary>
		private Galvilix.EvriMex.ChangeManager mChangeManager;
		/// <summary>
		/// The object that represents an "ObjRef" surrogate to the (pipe channel based) 
		/// remoting-registered BMUEngineController instance.
		/// </summary>
		private System.Runtime.Remoting.ObjRef mRegisteredControllerObject;
		private bool IsDisposed;	
		private EngineState mState = EngineState.Uninitialized;

		public enum EngineState
		{
			Uninitialized,
			Stopped,
			Running,
			Paused
		}

		public EngineState State
		{
			get
			{
				return mState;
			}
		}
		#endregion

		#region Construction/Destruction

		
		public Engine()
		{
			string filename = ConfigManager.Instance.PathToConfig("config\\BackMeUp.xml");
		    	mBMUController = new Galvilix.BMU.BMUEngineController(filename);
			mChangeManager = Galvilix.EvriMex.FSWatcherChangeManagerFactory.Instance.GetChangeManager();
			mBMUController.ChangeManager = mChangeManager;
		}

		#endregion

	    
		#region Methods....
		/// <summary>
		/// The controller is started before it is registered on the pipe channel, so a pipe client
		/// can only reach a controller that is already running.
		/// </summary>
		public void Start(string[] args)
		{
		    DBG.VERBOSE("Entering Engine.Start");
			// State is set before the controller call, so if mBMUController.Start throws, State
			// still reads Running.
			mState = EngineState.Running;
			mBMUController.Start();
			mChangeManager.Start();
			// The returned ObjRef is kept so that Stop unregisters the same published object.
			mRegisteredControllerObject = PipeChannelRemotingRegistrar.Instance.RegisterObject(mBMUController, ConfigurationManager.AppSettings["Gartelix.Client.GartelixEngineName"]);
			DBG.VERBOSE("Leaving Engine.Start");
		}

        /// <summary>
        /// Invoked to cause this engine instance to shut down in a graceful way
        /// </summary>
		public void Stop()
		{
            DBG.VERBOSE("Entering Engine.Stop");

			mState = EngineState.Stopped;
			mChangeManager.Stop();
			mBMUController.Stop();
			// This uses the ObjRef saved by Start.
			PipeChannelRemotingRegistrar.Instance.UnregisterObject(mRegisteredControllerObject);
			DBG.VERBOSE("Leaving Engine.Stop");
		}

		public void Pause()
		{
			DBG.VERBOSE("Entering Engine.Pause");
			mState = EngineState.Paused;
			mBMUController.Pause();			
			DBG.VERBOSE("Leaving Engine.Pause");
		}

		public void Continue()
		{
			DBG.VERBOSE("Entering Engine.Continue");
			mState = EngineState.Running;
			mBMUController.Resume();
			DBG.VERBOSE("Leaving Engine.Continue");
		}
		#endregion

		#region IDisposable Members

		~Engine()
		{
			Dispose(false);
		}

		public void Dispose()
		{
			Dispose(true);
			// After an explicit Dispose the finalizer no longer runs.
			GC.SuppressFinalize(this);		
		}
		protected virtual void Dispose(bool disposing)
		{
			if (!IsDisposed)
			{
				try
				{
				}
				finally
				{
					// This is set in finally, so a second Dispose call does nothing.
					IsDisposed = true;
				}
			}
		}
		#endregion
	}
}
