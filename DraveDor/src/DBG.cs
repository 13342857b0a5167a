using System;
using System.Diagnostics;
using System.IO;
using System.Text;

namespace DraveDor
{
    /// <summary>
    /// Provides trace functionality across Dalvetia AutoBackup
    /// </summary>
    public class DBG
    {
        // used for logging the initial application command line
        static bool isFirstCall = true;

        #region Public Methods
        /// <summary>
        /// This enable the global application debugging across all 
        /// Dalvetia AutoBackup components.
        /// </summary>
        public static void AddListener(string fileName)
        {
            try
            {
                // All logs share LocalApplicationData\temp\logs. The name passed in only sets the
                // file prefix.
                string logDir = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                logDir += @"\temp\logs";

                if (!Directory.Exists(logDir))
                {
                    Directory.CreateDirectory(logDir);
                }

                // Old logs are pruned before today's file is opened. Today's file was last written
                // within the week, so it is never removed.
                CleanUpLogs(logDir);

                string logName = CurrentLogFileName(fileName);
                string logPath = logDir + "\\" + logName;

                // Opened in append mode, so several runs on the same day add to one file.
                StreamWriter writer = new StreamWriter(logPath, true);

                TextWriterTraceListener listener = new TextWriterTraceListener(writer);

                Trace.Listeners.Add(listener);
            }
            catch
            {
                // Can't allow this to throw since it is called statically
                // to initialize debugging
            }
        }

        /// <summary>
        /// Emit an error trace message
        /// </summary>
        /// <param name="error"></param>
        public static void ERROR(string error)
        {
            Emit(TraceLevel.Error, error);
        }

        /// <summary>
        /// Emit a warning trace message
        /// </summary>
        /// <param name="warning"></param>
        public static void WARNING(string warning)
        {
            Emit(TraceLevel.Warning, warning);
        }

        /// <summary>
        /// Emit an informational trace message
        /// </summary>
        /// <param name="info"></param>
        public static void INFO(string info)
        {
            Emit(TraceLevel.Info, info);
        }

        /// <summary>
        /// Emit a detailed trace message that applies only during debugging
        /// </summary>
        /// <param name="cruft"></param>
        public static void VERBOSE(string cruft)
        {
            Emit(TraceLevel.Verbose, cruft);
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Writes a trace line to the listeners; the first call also logs the command line.
        /// </summary>
        /// <param name="level"></param>
        /// <param name="s"></param>
        private static void Emit(TraceLevel level, string s)
        {
            try
            {
                if (isFirstCall)
                {
                    isFirstCall = false;
                    Trace.WriteLine(String.Format("{0} - {1}", DateTime.Now, Environment.CommandLine));
                }

                Trace.WriteLine(String.Format("{0}: {1} - {2}", level.ToString().Substring(0, 1), DateTime.Now, s));
                Trace.Flush();
            }
            catch
            {
            }
        }

        /// <summary>
        /// This function will delete the files which are exceeding 7 days old.
        /// </summary>
        /// <param name="logDir">Which is the log directory.</param>
        private static void CleanUpLogs(string logDir)
        {
            try
            {
                string[] logs = Directory.GetFiles(logDir, "*.log");

                foreach (string log in logs)
                {
                    DateTime writeTime = File.GetLastWriteTime(log);
                    DateTime expTime = writeTime.Add(TimeSpan.FromDays(7));

                    // if the last write time exceeds 7 days old delete the file.
                    if (expTime.CompareTo(DateTime.Now) < 1)
                    {
                        File.Delete(log);
                    }
                }
            }
            catch
            {
            }

        }

        /// <summary>
        /// Provides the future name to use to log.
        /// e.g "name-2007-3-27.log"
        /// </summary>
        /// <returns>Log name</returns>
        private static string CurrentLogFileName(string fileName)
        {
            try
            {
                DateTime now = DateTime.Now;
                StringBuilder sb = new StringBuilder();
                // Month and day have no leading zero, so a single-digit month or day gives a
                // single digit. Every generated name ends in ".log" and so matches the cleanup
                // filter.
                sb.AppendFormat("{0}-{1}-{2}-{3}.log", fileName, now.Year, now.Month, now.Day);

                return sb.ToString();
            }
            catch
            {
                return fileName;
            }
        }
        #endregion
    }
}
