/*
 * Launches an external command-line tool with redirected output, polls it until it exits, and
 * turns its standard output into a 0 to 100 progress figure. DoWork drives each run: startCmd
 * creates the process, hooks the asynchronous stdout and stderr handlers and signals the supplied
 * event, then DoWork polls every 1.5 seconds, forwards a cancel request once, and finally calls
 * CompleteOperation to reset state. The process handle and the busy, cancelled and complete flags
 * are static, so every instance shares them, while other threads read Busy, Progress and
 * WaitForExit during the run.
 */
using System;
using System.Diagnostics;
using System.Text.RegularExpressions;
using System.Threading;
using System.IO;
using System.Reflection;
using CyviZo.Logging;

namespace CyviZo.Business
{
    /// <summary>
    /// Runs a command line process and collects and deals with the output.
    /// </summary>
    public class RunProcess
    {
        /// <summary>
        /// The one running tool process; startCmd sets it, CompleteOperation clears it, and
        /// WaitForExit reads it through a local copy.
        /// </summary>
        static private Process cmdProcess = null;
        static private int cmdBusy = 0;
        static private bool cmdCancelledFlag = false;
        static private bool completeFlag = true;

        public static bool Busy
        {
            get
            {
                // Exchanging 1 for 1 never alters the field but returns its value atomically, so
                // this is an atomic read that is true only when the field holds 1.
                return Interlocked.CompareExchange(ref cmdBusy, 1, 1) == 1;
            }
            protected set
            {
                // The exchange takes effect only if the field still equals the value just read, so
                // a change made between the read and the exchange is left in place.
                int previousValue = Busy ? 1 : 0;
                Interlocked.CompareExchange(ref cmdBusy, value ? 1 : 0, previousValue);
            }
        }

        public void Cancel()
        {
            lock (this)
            {
                // Only records the request; the DoWork loop notices it at its next poll and stops
                // the tool. startCmd resets the flag, so a request made before the tool starts is
                // discarded.
                if (!cmdCancelledFlag)
                {
                    Logger.LogVerbose("RunProcess:Setting cancelled flag to true");
                    cmdCancelledFlag = true;
                }
            }
        }

        protected bool CancelRequested
        {
            get
            {
                bool cancelRequested;
                lock (this)
                {
                    cancelRequested = cmdCancelledFlag;
                }
                return cancelRequested;
            }
        }

        protected bool HasCompleted
        {
            get
            {
                bool retval;
                lock (this)
                {
                    retval = completeFlag;
                }
                return retval;
            }
        }

        protected void CompleteOperation()
        {
            lock (this)
            {
                completeFlag = true;
            }
            // Busy is cleared before the handle is closed and nulled; once WaitForExit sees null
            // it answers from the complete flag.
            Busy = false;
            cmdProcess.Close();
            cmdProcess = null;
        }

        private const string lockSearch = "Locking.*completed";
        private const string savingSearch = "Saving partition";
        private const string percentSearch = @"(?<value>\d+)%";
        private String cmdName;
        private String cmdArgs;
        private ManualResetEvent cmdManualEvent;

        private int percentComplete;
        private int partitionCount;
        private int currentPartition;

        public int Progress
        {
            get
            {
                // Adding zero through Interlocked returns the current value as an atomic read.
                return ProgressAdd(0);
            }
            private set
            {
                Interlocked.Exchange(ref percentComplete, value);
            }
        }
        private int ProgressAdd(int percent)
        {
            return Interlocked.Add(ref percentComplete, percent);
        }

        /// <summary>
        /// Nothing starts here; DoWork must be run, and partitions must be nonzero because the
        /// output handler divides by it.
        /// </summary>
        public RunProcess(ManualResetEvent manualEvent, String name, String args, int partitions)
        {
            cmdManualEvent = manualEvent;
            cmdName = name;
            cmdArgs = args;
            partitionCount = partitions;
        }

        //Asynchronous event triggered 'main' operation of RunProcess
        public void DoWork()      // This method will be called when the thread is started.
        {
            // Progress starts at zero for each run and is zeroed again after exit, so readers see
            // 0 when idle.
            percentComplete = 0;
            currentPartition = 0;

            try
            {
                bool cancelled = false;

                //Start the process and wait for it to exit
                startCmd();
                // Polls rather than blocking so a cancel request can be noticed; the cancelled
                // local makes the stop helper launch only once per run.
                while (cmdProcess != null && !cmdProcess.HasExited)
                {
                    Thread.Sleep(1500);
                    Logger.LogVerbose(cmdName + ":DoWork - Loop complete=" + percentComplete);
                    if (CancelRequested && !cancelled)
                    {
                        Logger.LogInfo(cmdName + ":DoWork - CancelRequested, loop complete=" + percentComplete);
                        StopProcessWithCtrlC(cmdProcess.Id);
                        cancelled = true;
                    }
                    // Discards cached process information so the next HasExited check reflects the
                    // current state.
                    cmdProcess.Refresh();
                }
            }
            catch (Exception e)
            {
                Logger.LogError("### RunProcess:catch Exception" + e.Message);
            }
            Logger.LogInfo(cmdName + ":DoWork - Exited");
            percentComplete = 0;
            // Reached whether the loop ended normally or threw, so the busy and complete flags are
            // reset either way.
            CompleteOperation();
        }
        private void startCmd()
        {
            ProcessStartInfo sInfo = new ProcessStartInfo();
            sInfo.FileName = cmdName;
            sInfo.Arguments = cmdArgs;
            sInfo.UseShellExecute = false;
            sInfo.CreateNoWindow = true;

            // Both streams must be redirected for BeginOutputReadLine and BeginErrorReadLine to
            // deliver lines to the handlers.
            sInfo.RedirectStandardOutput = true;
            sInfo.RedirectStandardError = true;

            cmdProcess = new Process();
            cmdProcess.StartInfo = sInfo;
            cmdProcess.OutputDataReceived += new DataReceivedEventHandler(cmdOutputHandler);
            cmdProcess.ErrorDataReceived += new DataReceivedEventHandler(cmdErrorHandler);
            // Flags are reset before Start so the run is already marked busy and incomplete when
            // output begins to arrive.
            cmdCancelledFlag = false;
            completeFlag = false;
            Busy = true;
            if (cmdProcess.Start())
            {
                Logger.LogInfo(cmdName + " started with pid " + cmdProcess.Id);
                cmdProcess.BeginOutputReadLine();
                cmdProcess.BeginErrorReadLine();
            }
            else
            {
                Logger.LogError(cmdName + " failed to start");
                throw new ApplicationException("Failed to start disk image process");
            }
            // Only reached when Start succeeded, so a thread waiting on the event resumes knowing
            // the tool is running.
            cmdManualEvent.Set();
        }
        /// <summary>
        /// Stop an external CTRL+C process using another process
        /// </summary>
        /// <param name="id">PID of the process to send a CTRL+C</param>
        public static void StopProcessWithCtrlC(int id)
        {
            ProcessStartInfo sInfo = new ProcessStartInfo();
            // Runs a helper executable from this assembly's own directory with the target pid as
            // its only argument, without waiting for it to finish.
            sInfo.FileName = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location),"GartelixAppStopper.exe");
            sInfo.Arguments = id.ToString();
            sInfo.UseShellExecute = false;
            sInfo.CreateNoWindow = true;

            Process.Start(sInfo);
        }

        public bool WaitForExit(int milliseconds)
        {
            // CompleteOperation clears the shared process once the tool has exited
            Process process = cmdProcess;
            // A null handle means no run has started or CompleteOperation has already run, so the
            // complete flag gives the answer.
            if (process == null)
                return HasCompleted;
            try
            {
                return process.WaitForExit(milliseconds);
            }
            catch (InvalidOperationException)
            {
                //Process has already exited this is fine
                Thread.Sleep(milliseconds);
                // The full timeout is still waited out before reporting, matching the delay of a
                // real wait.
                return HasCompleted;
            }
        }
        private void cmdOutputHandler(object sendingProcess, DataReceivedEventArgs outLine)
        {
            // The handler runs on a background thread; naming it once makes that thread
            // recognisable.
            if (Thread.CurrentThread.Name == null)
            {
                Thread.CurrentThread.Name = "OuputHandler";
            }
            //Collect the output, check for errors etc.
            if (!String.IsNullOrEmpty(outLine.Data))
            {
                //Handle Progress
                if (Regex.IsMatch(outLine.Data, lockSearch))
                {
                    // Adds the one percent reserved per partition for locking and resets the
                    // running share so the next partition's percentages count from zero.
                    percentComplete += 1;
                    currentPartition = 0;
                }
                else if (Regex.IsMatch(outLine.Data, savingSearch))
                {
                    percentComplete += 1;
                }
                else //Attempt to retrieve a partition percentage
                {
                    Match m = Regex.Match(outLine.Data, percentSearch);
                    if (m.Success)
                    {
                        int partitionPercentage = Convert.ToInt32(m.Groups["value"].Value);

                        // Each partition gets an equal share of what remains after reserving
                        // partitionCount + 1 percent; with 3 partitions, gap = (100 - 4) / 3 = 32.
                        int gap = (100 - (partitionCount + 1)) / partitionCount;//Allow an extra % for file locking in each partition
                        // Only the increase since the last line is added: at 50% the share is 32 *
                        // 50 / 100 = 16, so 16 is added, and a later 100% line adds 32 - 16 = 16.
                        // A lower percentage gives a negative value, which moves currentPartition
                        // back but is not subtracted from the total.
                        int percentRequired = ((gap * partitionPercentage) / 100) - currentPartition;
                        currentPartition += percentRequired;
                        if (percentRequired > 0)
                        {
                            percentComplete += percentRequired;
                        }

                        // Caps the total at 100 after a percentage line.
                        if (percentComplete > 100)
                        {
                            percentComplete = 100;
                        }
                    }
                }

                // Every non-empty stdout line is logged at verbose level with an "so:" prefix,
                // whether or not it changed progress.
                Logger.LogVerbose("so:" + outLine.Data);
            }
        }
        private void cmdErrorHandler(object sendingProcess, DataReceivedEventArgs outLine)
        {
            if (Thread.CurrentThread.Name == null)
            {
                Thread.CurrentThread.Name = "ErrorHandler";
            }
            //Collect the error output 
            if (!String.IsNullOrEmpty(outLine.Data))
            {
                // Error lines are only logged with an "se:" prefix; they neither change progress
                // nor end the run.
                Logger.LogError("se:" + outLine.Data);
            }
        }
    }
}
