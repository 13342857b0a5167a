using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.ServiceProcess;
using Microsoft.Win32.SafeHandles;

namespace CyviZo.Business
{
    class VSSProcessor
    {
        static List<string> shadowVolumes = new List<string>();
        
        string sourceFilePath = null;

        public VSSProcessor(string filePath)
        {
            sourceFilePath = filePath;
        }

        public FileStream GetShadow()
        {
            // by default, we start the service to use the VSS feature
            ServiceControllerStatus status = ShadowCopyUtil.QueryVssStatus();
            if (status != ServiceControllerStatus.Running)
                ShadowCopyUtil.StartService();

            //Shadow Copy Begin
            FileStream fileHandle = InitShadowCopy();

            return fileHandle;
        }

        public void ReleaseShadow(string filePath)
        {
            shadowVolumes.Remove(Path.GetPathRoot(filePath).ToLower());

            if (shadowVolumes.Count == 0)
               ShadowCopyUtil.ReleaseShadow();
        }

        private FileStream InitShadowCopy()
        {
            IntPtr shadowHandle;

            if (shadowVolumes.Count == 0)
            {
                Logging.Logger.LogInfo("Init Shadow Copy: Prepare Shadow...");
                ShadowCopyUtil.InitShadow();
                Logging.Logger.LogInfo("Done.");
            }
            
            if (!shadowVolumes.Contains(Path.GetPathRoot(sourceFilePath).ToLower()))
            {
                Logging.Logger.LogInfo("Init Shadow Copy: Add volume to shadow...");
                ShadowCopyUtil.AddVolumeToShadow(Path.GetPathRoot(sourceFilePath));
                Logging.Logger.LogInfo("Done.");
            }

            if (shadowVolumes.Count == 0)
            {
                Logging.Logger.LogInfo("Init Shadow Copy: Prepare for file ops...");
                ShadowCopyUtil.PrepareForFileOps();
                Logging.Logger.LogInfo("Done.");
            }

            shadowVolumes.Add(Path.GetPathRoot(sourceFilePath).ToLower());

            shadowHandle = ShadowCopyUtil.FileOpenForShadowRead(sourceFilePath);
            if (!ShadowCopyUtil.IsValidHandle(shadowHandle))
            {
                ShadowCopyUtil.ReleaseShadow();
                Logging.Logger.LogInfo("Shadow released: Not valid handle. Error.");
                return null;
            }
            SafeFileHandle safeFileHandle = new SafeFileHandle(shadowHandle, true);

            return new FileStream(safeFileHandle, FileAccess.Read);
            //Shadow Copy End  
        }
    }
}
