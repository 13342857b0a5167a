/*
 * Entry point: it logs to a file named after the executable, runs one update check synchronously,
 * and starts a formless message loop only if that check did not exit, keeping the process alive
 * for a pending reminder timer.
 */
using System;
using System.IO;
using System.Net.NetworkInformation;
using System.Windows.Forms;

using Microsoft.Win32;

using Galvilix.Utility;

namespace ElneRel
{
  public sealed class ElneRelApp
  {
		#region Class Members 
		private static ElneRel  mUpdater;
		#endregion

		#region Main method where the program starts

		[STAThread]
		static void Main()
		{
			try {
				string logFile = Path.GetFileName(Application.ExecutablePath) + ".log";
				DBG.AddListener (logFile);
				DBG.PrintHeader       = true;
				
				mUpdater = new ElneRel();								
				mUpdater.CheckForUpdates();
				
				if (mUpdater.DoExit == false)
				{
				    DBG.INFO("ElneRelApp::Main() - Starting application");
				    Application.Run();										
				}
			}
			catch (Exception e) {
				DBG.ERROR("### ElneRel::Main() - " + e.ToString());
			}
		}

		#endregion
	}

}
