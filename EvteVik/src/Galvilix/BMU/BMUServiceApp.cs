using System;
using Galvilix.Utility;
using Galvilix.EvriMex;
using System.ServiceProcess;
using System.IO;
using System.Windows.Forms;
using Gartelix.Server;

namespace Galvilix.BMU
{
	/// <summary>
	/// Entry point of the service process; sets up logging, working directory and rules path before
	/// handing the service to the service control manager.
	/// </summary>
	public class BMUServiceApp
	{
		#region Private Member Variables
		private EvteVik mBMUService = null;
		#endregion

		/// <summary>
		/// The rules path is set before the service is created, so it is already in place when the
		/// service is built. EvteVik reads its name, Gartelix.Server.ServiceInternalName, itself.
		/// </summary>
		public BMUServiceApp()
		{
			//Log all debug messages to a file
			DBG.AddListener(@"EvteVik.exe.log");

			//add a handler for unhandled exceptions
			AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(this.CurrentDomain_UnhandledException);

			//Since this is the first method to get run in the Service, this is the best place
			//to initialize the filters.
			ProcessingRulesManager.PathToRules = ConfigManager.Instance.AppDataPath(@"BackupRules.xml");

			mBMUService = new EvteVik();
		}

		private void Run()
		{
			ServiceBase[] ServicesToRun;
			ServicesToRun = new ServiceBase[] { mBMUService };
			// Blocks until the service has stopped.
			ServiceBase.Run(ServicesToRun);
		}

		/// <summary>
		/// The main entry point for the process
		/// </summary>
		private static void Main()
		{
			//Configure our threads
			System.Threading.Thread.CurrentThread.Priority = System.Threading.ThreadPriority.Normal;

			//Make sure our current directory matches the location of the executable (for any relative paths)
			Directory.SetCurrentDirectory(Application.StartupPath);
			DBG.INFO("Current directory set to " + Directory.GetCurrentDirectory());
			
			//Catching the unhandled exceptions here and manually logging them seems
			//to be the only way to get reliable debug messages out.  Unfortunately,
			//this means I have to create the object in a try block also.
			BMUServiceApp app = null;
			// Kept apart from the Run block so a construction failure is logged under its own
			// message.
			try
			{
				app = new BMUServiceApp();
			}
			catch(Exception e)
			{
                DBG.ERROR("BMUServiceApp::Main - error creating service object: " + e.ToString());
			}

			try
			{
				app.Run();
			}
			catch(Exception e)
			{
				DBG.ERROR("BMUServiceApp::Run exited unexpectedly: " + e.ToString());
			}
		}

		/// <summary>
		/// Only logs; the runtime still ends the process after an unhandled exception.
		/// </summary>
		private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
		{
			DBG.ERROR("BMUServiceApp::CurrentDomain_UnhandledException:" + e.ExceptionObject.ToString());
		}

		private void Application_ThreadException(object sender, System.Threading.ThreadExceptionEventArgs e)
		{
			DBG.ERROR("BMUServiceApp::Application_ThreadException:" + e.Exception.ToString());
		}
	}
}
