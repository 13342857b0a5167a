using System;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace Galvilix.Utility
{
	/// <summary>
	/// Provides trace functionality across the product: one log file a program, in the
	/// product's logs folder, a new file each day.
	/// </summary>
	public class DBG
	{
		static public TraceSwitch sDebugLevel = new TraceSwitch("DebugLevel", "Debug Level", "Info");

		static private bool sPrintHeader = false;

		/// <summary>
		/// Returns and sets the current Trace Level.
		/// Trace level can be : off, error, warning, info and verbose.
		/// </summary>
		static public TraceLevel Level
		{
			get
			{
				return sDebugLevel.Level;
			}
			set
			{
				sDebugLevel.Level = value;
			}
		}

		/// <summary>
		/// Setting it to true writes a header line with the build and the command line.
		/// </summary>
		static public bool PrintHeader
		{
			get
			{
				return sPrintHeader;
			}
			set
			{
				sPrintHeader = value;
				if (value)
				{
					Trace.WriteLine(String.Format("{0} - build {1} - {2}", DateTime.Now, VersionInfo.GetBuildVersion(), Environment.CommandLine));
					Trace.Flush();
				}
			}
		}

		/// <summary>
		/// Logs into &lt;AppData&gt;\logs\&lt;fileName&gt;-&lt;date&gt;.log.
		/// </summary>
		static public void AddListener(string fileName)
		{
			try
			{
				Trace.Listeners.Add(new RollingTextWriterTraceListener(Path.Combine(ConfigManager.Instance.LogDir, fileName)));
			}
			catch
			{
				// Can't allow this to throw since it is called statically
				// to initialize debugging
			}
		}

		/// <summary>
		/// Add a DebugListener to the System.Diagnostics.Trace
		/// </summary>
		static public void AddListener(TraceListener listener)
		{
			Trace.Listeners.Add(listener);
		}

		static void Emit(TraceLevel level, string s)
		{
			try
			{
				// lower or equal = stronger message
				if ((int)level <= (int)sDebugLevel.Level)
				{
					Trace.WriteLine(String.Format(@"{0}: {1} (tid {2}) - {3}", level.ToString().Substring(0, 1), DateTime.Now, Thread.CurrentThread.ManagedThreadId, s));
					Trace.Flush();
				}
			}
			catch (Exception excGDebugger)
			{
				Debugger.Log(1, "Debugger Error", excGDebugger.Message);
			}
		}

		static public void ERROR(string error)
		{
			Emit(TraceLevel.Error, error);
		}

		static public void WARNING(string warning)
		{
			Emit(TraceLevel.Warning, warning);
		}

		static public void INFO(string info)
		{
			Emit(TraceLevel.Info, info);
		}

		static public void VERBOSE(string cruft)
		{
			Emit(TraceLevel.Verbose, cruft);
		}
	}
}
