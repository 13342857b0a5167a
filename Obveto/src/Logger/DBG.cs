using System;
using System.Diagnostics;
using System.IO;
using System.Security.Permissions;
using System.Threading;

namespace Logger
	{
	
	
	/// <remarks>
	///	Shim class to facilitate the use of .NET library trace listeners and to debug 
	///	within the IDE (use any DebugWindow).
	/// </remarks>
	[PermissionSet(SecurityAction.LinkDemand, Name="FullTrust")]
	[PermissionSet(SecurityAction.InheritanceDemand, Name="FullTrust")]
	public class DBG
		{
		

		static private bool loggerIsInitialized = false;
		private static bool furtherSetup = true;
		public static bool FurtherSetup
			{
			get
				{
				return furtherSetup;
				}
			set
				{
				furtherSetup = value;
				}
			}
		public static bool LoggerIsInitialized
			{
			get
				{
				return loggerIsInitialized;
				}
			set
				{
				loggerIsInitialized = value;
				}
			}

		
		static public TraceSwitch  sDebugLevel = new TraceSwitch("DebugLevel", "Debug Level");
		static public BooleanSwitch sStackTrace = new BooleanSwitch("StackTrace","Stack Trace");
		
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
		/// Returns or sets whether stack traces are enabled.
		/// </summary>
		static public bool StackTrace
			{
			get
				{
				return sStackTrace.Enabled;
				}
			set
				{
				sStackTrace.Enabled = value;
				}
			}
		

		/// <summary>
		/// Creates the specified folder if needed and adds a listener that records 
		/// debug messages into a log file in it.
		/// </summary>
		static public void InitLogger(string userPath)
			{
			// Creating the folder first is required because the StreamWriter below throws if the
			// directory does not exist.
			if(! Directory.Exists(userPath))
				{Directory.CreateDirectory(userPath);}
			// The writer is not flushed on every write by itself; Emit calls Trace.Flush after
			// each line so entries reach the file.
			DBG.AddListener(new StreamWriter(Path.Combine(userPath, "LogObveto.txt")));
			// Verbose lets every message level through Emit until Level is changed.
			DBG.Level=TraceLevel.Verbose;
			loggerIsInitialized = true;

			} // function

		/// <summary>
		/// Can be used to create a file listener that records debug messages into the specified path.
		/// </summary>
		static public void AddListener(string path)
			{
			TextWriterTraceListener dbgFileListener  = new TextWriterTraceListener(path);
			Trace.Listeners.Add(dbgFileListener);
			}
		
		/// <summary>
		/// Add a debug listener to the specified Stream.
		/// </summary>
		static public void AddListener(Stream s)
			{
			TextWriterTraceListener dbgStreamListener  = new TextWriterTraceListener(s);
			Trace.Listeners.Add(dbgStreamListener);
			}
		
		/// <summary>
		/// Add a debug listener to the specified TextWriter
		/// </summary>
		static public void AddListener(TextWriter w)
			{
			TextWriterTraceListener dbgTextListener  = new TextWriterTraceListener(w);
			Trace.Listeners.Add(dbgTextListener);
			}

		/// <summary>
		/// Add a DebugListener to the System.Diagnostics.Trace
		/// </summary>
		static public void AddListener(TraceListener listener)
			{
			Trace.Listeners.Add(listener);
			}

		/// <summary>
		/// Internal function that supports all the other functions.  It writes one line
		/// per message, prefixed with the level, the time and the thread name.
		/// </summary>
		static void Emit(TraceLevel level, string s)
			{          

			try
				{
				// TraceLevel values rise from Off through Error to Verbose, so a message passes
				// when its level is at or below the switch level; Off never passes.
				if((int)level <= (int)sDebugLevel.Level) // lower or equal = stronger message
					{
					// The first letter of the level name is the prefix, for example "E" for Error.
					// Thread.CurrentThread.Name is null on unnamed threads and then prints as
					// empty.
					Trace.WriteLine(String.Format(@"{0}: {1} (tid {2}) - {3}", level.ToString().Substring(0,1), DateTime.Now, Thread.CurrentThread.Name, s));
					Trace.Flush();
					}
				} // the outer try
			catch (Exception excGDebugger)
				{
				// Logging failures are swallowed here so a broken listener never throws into the
				// caller.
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

		static public void ASSERT_FATAL(bool condition, string fatalError)
			{
			// Both assert helpers behave the same; the fatal and error names differ only in
			// intent.
			Trace.Assert(condition, fatalError);
			}
		
		static public void ASSERT_ERROR(bool condition, string error)
			{
			Trace.Assert(condition, error);
			}
		}
	
}
