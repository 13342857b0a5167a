using System;
using System.IO;
using System.Runtime.Remoting;
using System.Threading;
using CyviZo.Business;

namespace CyviZo
{        
    public class RemoteServerImpl:MarshalByRefObject,IRemoteServer
    {
        private object lockObject = new object();
        private VSSProcessor vssProcessor = null;
        private RunProcess diskImageProcess = null;

        public override object InitializeLifetimeService()
        {
            // returning null designates an infinite non-expiring lease.
            // We must therefore ensure that RemotingServices.Disconnect() is called when
            // it's no longer needed otherwise there will be a memory leak.
            return null;
        }

        public FileStream GetShadowFileHandle(string filePath)
        {
            FileStream fileHandle = null;

            lock (lockObject)
            {
                //Initialize the VSSProcessor
                vssProcessor = new VSSProcessor(filePath);

                //Get shadow                
                fileHandle = vssProcessor.GetShadow();
            }

            return fileHandle;
        }

        public void ReleaseShadowFileHandle(string filePath)
        {
            lock (lockObject)
            {
                vssProcessor.ReleaseShadow(filePath);
            }
        }

        public void StartWDDriveInfo(int argsLen, string args, string wdDriveInfoPath)
        {
            StartWDDriveInfoUtil.StartWDDriveInfo(argsLen, args, wdDriveInfoPath);
        }

        public bool StartDiskImage(string command, string args, int partitions)
        {
            lock (lockObject)
            {
                // Only one disk image runs at a time
                if (RunProcess.Busy)
                    return false;

                ManualResetEvent started = new ManualResetEvent(false);
                diskImageProcess = new RunProcess(started, command, args, partitions);
                Thread worker = new Thread(new ThreadStart(diskImageProcess.DoWork));
                worker.Name = "DiskImage";
                worker.IsBackground = true;
                worker.Start();

                // The worker signals once the tool runs; a tool that fails to start ends it unsignalled
                while (!started.WaitOne(100))
                {
                    if (!worker.IsAlive)
                        return started.WaitOne(0);
                }
                return true;
            }
        }

        public bool WaitForExit(int milliseconds)
        {
            if (diskImageProcess == null)
                return true;

            return diskImageProcess.WaitForExit(milliseconds);
        }

        public int GetDiskImageStatus()
        {
            if (diskImageProcess == null)
                return 0;

            return diskImageProcess.Progress;
        }

        public bool IsDiskImageBusy()
        {
            return RunProcess.Busy;
        }

        public void CancelDiskImage()
        {
            if (diskImageProcess != null)
                diskImageProcess.Cancel();
        }
    }

}
