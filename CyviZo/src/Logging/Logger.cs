using System;
using System.Diagnostics;
using System.IO;
using System.Security;
using CyviZo.Properties;

namespace CyviZo.Logging
{
    public class Logger
    {
        private static bool loggerInitialized = false;
        private static Object locker = new Object();
        private static FileStream fileStream = null;
        private static TextWriterTraceListener listener = null;
        private static TraceSwitch switch1 = new TraceSwitch("ServiceTestTraceSwitch", "Controls ServiceTest tracing levels.");
                
        public static bool LoggerInitialized
        {
            get { return loggerInitialized; }
            set { loggerInitialized = value; }
        }

        public Logger()
        {

        }

        ~Logger()
        {
            fileStream.Close();
            fileStream.Dispose();
        }

        public static void InitializeLogger()
        {
            try
            {
                //Create a Directory to hold the Logs Info
                Boolean isDirectoryExists = Directory.Exists(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\ServiceTest");
                if (!isDirectoryExists)
                    Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\ServiceTest");

                fileStream = new FileStream(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\ServiceTest\" + Resources.LogFileNameService, FileMode.Append);

                //Log file size should never exceed 1MB else truncate the file
                isDirectoryExists = fileStream.Length <= (1 * (1024 * 1024));
                if (!isDirectoryExists)
                {
                    fileStream.Close();
                    File.Delete(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\ServiceTest\" + Resources.LogFileNameService);
                    fileStream = new FileStream(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\ServiceTest\" + Resources.LogFileNameService, FileMode.OpenOrCreate);
                }

                listener = new TextWriterTraceListener(fileStream);
                Trace.Listeners.Add(listener);
                Trace.AutoFlush = true;

                //Set Trace levels - Informational, Warning & Error
                isDirectoryExists = switch1.Level != TraceLevel.Off;
                if (!isDirectoryExists)
                    switch1.Level = TraceLevel.Info;

                loggerInitialized = true;
            }
            catch (UnauthorizedAccessException)
            {
            }
            catch (Exception)
            {             
            }
        }

        public static void LogError(string message)
        {
            lock (locker)
            {
                if (!loggerInitialized)
                    return;

                try
                {
                    Trace.WriteLineIf(switch1.TraceError, DateTime.Now.ToString() + " : " + message);
                }
                catch (UnauthorizedAccessException)
                {
                }
            }
        }

        public static void LogWarning(string message)
        {
            lock (locker)
            {
                if (!loggerInitialized)
                    return;

                try
                {
                    Trace.WriteLineIf(switch1.TraceWarning, DateTime.Now.ToString() + " : " + message);
                }
                catch (UnauthorizedAccessException)
                {
                }
            }
        }

        public static void LogVerbose(string message)
        {
            lock (locker)
            {
                if (!loggerInitialized)
                    return;

                try
                {
                    Trace.WriteLineIf(switch1.TraceVerbose, DateTime.Now.ToString() + " : " + message);
                }
                catch (UnauthorizedAccessException)
                {
                }
            }
        }

        public static void LogInfo(string message)
        {
            lock (locker)
            {
                if (!loggerInitialized)
                    return;

                try
                {
                    Trace.WriteLineIf(switch1.TraceInfo, DateTime.Now.ToString() + " : " + message);
                }
                catch (UnauthorizedAccessException)
                {
                }
            }
        }
    }
}
