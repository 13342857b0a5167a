/*
 * Runs eSellerateCmd.exe from the Win32 folder under ConfigManager's InstallDir, blocks until it
 * exits, and reads its exit code. Both public calls quote their arguments with QuoteArgument,
 * check that the executable exists, and go through LaunchApp. Purchase turns a positive exit code
 * into the product key stored in ConfigManager. ValidateSerialNumber returns the raw exit code. A
 * missing executable or a caught exception leaves the default empty string or 0.
 */
using System;
using System.IO;
using System.Text;
using System.Diagnostics;

namespace Galvilix.Utility
{
	/// <summary>
	/// Purchase or validate serial number calls
	/// </summary>
	public class eSellerateCmdHelper
	{
		#region Constructors

		/// <summary>
		/// The constructor is private because every member is static.
		/// </summary>
		private eSellerateCmdHelper()
		{
		}
		
		#endregion

		public static string Purchase(string publisherId, string eSellerId)
		{
			string strKey = string.Empty;
			int iPurchaseStatus = 0;

			try
			{
				// Each argument is quoted only when it needs it, so "P 1" becomes "\"P 1\"" and
				// "P1" passes through unchanged.
				string argCmd = string.Format("-b {0} {1}", QuoteArgument(publisherId), QuoteArgument(eSellerId));
				string appPath	= string.Format("{0}\\Win32\\eSellerateCmd.exe", ConfigManager.Instance.InstallDir);
				DBG.INFO(string.Format("eSellerateCmdHelper::Purchase() - BuyNow - argCmd: {0}", argCmd));

				if (File.Exists(appPath))
				{
					iPurchaseStatus = LaunchApp(appPath, argCmd);
					DBG.INFO("eSellerateCmdHelper::Purchase() - ExitCode = " + iPurchaseStatus);
				}
				else
				{
					DBG.ERROR("### eSellerateCmdHelper::Purchase() - File does not exist " + appPath);
				}

				// Only a positive exit code counts as a purchase; zero, a negative code, or a
				// missing executable leaves strKey empty. The key comes from configuration, not
				// from the process output.
				if(iPurchaseStatus > 0)
				{
					DBG.INFO("eSellerateCmdHelper::Purchase() - serialNumber = " + iPurchaseStatus);
					strKey = ConfigManager.Instance.ProductKey;
				
				}
			}
			catch {	strKey = string.Empty; }

			return strKey;
		}

		public static int ValidateSerialNumber(string serialNumber, string pubKey)
		{
			int isValid = 0;

			try
			{
				string argCmd = string.Format("-v {0} {1}", QuoteArgument(serialNumber), QuoteArgument(pubKey));
				DBG.INFO("eSellerateCmdHelper::ValidateSerialNumber() - Validate");

				string appPath	= string.Format("{0}\\Win32\\eSellerateCmd.exe", ConfigManager.Instance.InstallDir);
				if (File.Exists(appPath))
				{
					isValid = LaunchApp(appPath, argCmd);
					DBG.INFO("eSellerateCmdHelper::ValidateSerialNumber() - ExitCode = " + isValid);
				}
				else
				{
					DBG.ERROR("### eSellerateCmdHelper::ValidateSerialNumber() - File does not exist " + appPath);
				}
			}
			catch{}
			
			return isValid;
		}

		/// <summary>
		/// With UseShellExecute false, the path is started directly as an executable. WaitForExit
		/// blocks the calling thread for as long as the process runs. A missing file also returns
		/// 0, the same as a real exit code of 0.
		/// </summary>
		public static int LaunchApp(string appPath, string argCmd)
		{
			int exitCode = 0;

			ProcessStartInfo startInfo = new ProcessStartInfo(appPath);
			startInfo.Arguments = argCmd;
			startInfo.UseShellExecute = false;

			if (File.Exists(appPath))
			{
				Process proc = new Process();
				proc.StartInfo = startInfo;

				proc.Start();
				proc.WaitForExit();

				exitCode = proc.ExitCode;
				DBG.INFO("eSellerateCmdHelper::LaunchApp() - Exit code = " + exitCode);
			}
			else
			{
				DBG.ERROR("### eSellerateCmdHelper::LaunchApp() - File does not exist: " + appPath);
			}


			return exitCode;

		}

		/// <summary>
		/// The value is returned unchanged when it is null, empty, or has no space, tab or quote.
		/// Otherwise it is wrapped in quotes following the usual Windows argument rules.
		/// Backslashes before a quote are doubled, then one more escapes the quote, and trailing
		/// backslashes are doubled before the closing quote. For example, a"b\ becomes "a\"b\\".
		/// </summary>
		private static string QuoteArgument(string value)
		{
			if (string.IsNullOrEmpty(value) || value.IndexOfAny(new char[] { ' ', '\t', '"' }) < 0)
				return value;

			StringBuilder quoted = new StringBuilder("\"");
			int backslashes = 0;
			foreach (char ch in value)
			{
				if (ch == '\\') { backslashes++; continue; }
				quoted.Append('\\', ch == '"' ? backslashes * 2 + 1 : backslashes);
				quoted.Append(ch);
				backslashes = 0;
			}
			quoted.Append('\\', backslashes * 2);
			quoted.Append('"');
			return quoted.ToString();
		}

	}
}
