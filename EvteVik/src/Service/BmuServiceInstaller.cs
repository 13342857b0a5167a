/*
 * Registers the Windows service named BMUService to start automatically under the LocalSystem
 * account, and starts it once installation is committed. The designer-built InitializeComponent
 * creates the service installer, process installer and controller, and the constructor then hooks
 * the install events, of which only Committed does any work.
 */
using System;
using System.ComponentModel;
using System.Configuration.Install;
using System.ServiceProcess;
using Microsoft.Win32;

using Galvilix.Utility;

namespace Service
{
	/// <summary>
	/// Installer for the service.
	/// </summary>
	[RunInstaller(true)]
	public class BMUServiceInstaller : System.Configuration.Install.Installer
	{
		private System.ServiceProcess.ServiceInstaller serviceInstaller1;
		private System.ServiceProcess.ServiceProcessInstaller serviceProcessInstaller1;
		/// <summary>
		/// Targets the same service name as serviceInstaller1, so if the two names diverge,
		/// Committed starts a different service or none.
		/// </summary>
		private System.ServiceProcess.ServiceController serviceController1;
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public BMUServiceInstaller()
		{
			// This call is required by the Designer.
			InitializeComponent();

			this.AfterInstall += new InstallEventHandler(BMUServiceInstaller_AfterInstall);
			this.AfterRollback += new InstallEventHandler(BMUServiceInstaller_AfterRollback);
			this.AfterUninstall += new InstallEventHandler(BMUServiceInstaller_AfterUninstall);
			this.Committed += new InstallEventHandler(BMUServiceInstaller_Committed);
		}

		private void BMUServiceInstaller_AfterInstall(object sender, InstallEventArgs e)
		{
		}

		private void BMUServiceInstaller_AfterRollback(object sender, InstallEventArgs e)
		{
		}

		private void BMUServiceInstaller_AfterUninstall(object sender, InstallEventArgs e)
		{
		}

		private void BMUServiceInstaller_Committed(object sender, InstallEventArgs e)
		{
			// Committed runs only after the whole install transaction succeeds, so the service is
			// already registered when Start is called.
			serviceController1.Start();
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
					components.Dispose();
			}
			// Errors from the base installer's disposal are logged through DBG instead of being
			// thrown to the caller.
			try
			{
				base.Dispose(disposing);
			}
			catch(Exception e)
			{
				DBG.ERROR(e.ToString());
			}
		}

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.serviceInstaller1 = new System.ServiceProcess.ServiceInstaller();
			this.serviceProcessInstaller1 = new System.ServiceProcess.ServiceProcessInstaller();
			this.serviceController1 = new System.ServiceProcess.ServiceController();
			// 
			// serviceInstaller1
			// 
			this.serviceInstaller1.DisplayName = "Gartelix";
			this.serviceInstaller1.ServiceName = "BMUService";
			this.serviceInstaller1.StartType = System.ServiceProcess.ServiceStartMode.Automatic;
			// 
			// serviceProcessInstaller1
			// 
			this.serviceProcessInstaller1.Account = System.ServiceProcess.ServiceAccount.LocalSystem;
			this.serviceProcessInstaller1.Password = null;
			this.serviceProcessInstaller1.Username = "HOST01\\svcaccount";
			// 
			// serviceController1
			// 
			this.serviceController1.ServiceName = "BMUService";
			// 
			// ProjectInstaller
			// 
			this.Installers.AddRange(new System.Configuration.Install.Installer[] {
																					  this.serviceInstaller1,
																					  this.serviceProcessInstaller1});
		}
		#endregion
	}
}
