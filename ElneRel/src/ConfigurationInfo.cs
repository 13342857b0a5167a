/*
 * Builds paths under the user's application-data folder by appending an appSettings value; any
 * exception is swallowed, leaving the path built so far.
 */
using System;
using System.Configuration;
using System.Windows.Forms;

using Galvilix.Utility;

namespace ElneRel
{
public class ConfigurationInfo
{
	public static string GetLogDir ()
	{
		string logDir = string.Empty;
		try {
			logDir = Environment.GetFolderPath (Environment.SpecialFolder.ApplicationData);
			string logSubDir = ConfigurationManager.AppSettings["LogDir"];
			// This is plain concatenation, so the setting needs its own leading separator; a
			// missing key appends nothing.
			logDir += logSubDir;					
		}
		catch {}
		
		return logDir;
	}	
	
	public static string GetAppDataSubDir ()
	{
		string dir = string.Empty;
		try {
			dir = Environment.GetFolderPath (Environment.SpecialFolder.ApplicationData);
			string logSubDir = ConfigurationManager.AppSettings["SubDir"];
			dir += logSubDir;					
		}
		catch {}
		return dir;
	}
}

}
