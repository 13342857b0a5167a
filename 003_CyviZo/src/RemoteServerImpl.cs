using System;
using System.IO;
using System.Runtime.Remoting;
using CyviZo.Business;

namespace CyviZo
{        
    public class RemoteServerImpl:MarshalByRefObject,IRemoteServer
    {
        private object lockObject = new object();
        private VSSProcessor vssProcessor = null;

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
            vssProcessor.ReleaseShadow(filePath);
        }

        public void StartWDDriveInfo(int argsLen, string args, string wdDriveInfoPath)
        {
            StartWDDriveInfoUtil.StartWDDriveInfo(argsLen, args, wdDriveInfoPath);
        }
    }

}
