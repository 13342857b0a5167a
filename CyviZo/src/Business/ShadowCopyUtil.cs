using System;
using System.IO;
using System.ServiceProcess;
using System.Runtime.InteropServices;
using System.Threading;

namespace CyviZo.Business
{
    public class ShadowCopyUtil
    {
        static OperatingSystem ost;
        const int INVALID_HANDLE_VALUE = -1;

        #region XPSupport - VSS
        [DllImport("Gartelix.Shadow.XP.dll", CharSet = CharSet.Auto, PreserveSig = false)]
        static extern void VSSPrepareShadow();

        [DllImport("Gartelix.Shadow.XP.dll", CharSet = CharSet.Auto, PreserveSig = false)]
        static extern void VSSReleaseShadow();

        [DllImport("Gartelix.Shadow.XP.dll", CharSet = CharSet.Unicode, PreserveSig = false)]
        static extern void VSSAddVolumeToShadow([MarshalAs(UnmanagedType.LPWStr)] string volume);
        
        [DllImport("Gartelix.Shadow.XP.dll", CharSet = CharSet.Auto, PreserveSig = false)]
        static extern void VSSPrepareForBackup();
               
        [DllImport("Gartelix.Shadow.XP.dll", CharSet = CharSet.Auto)]
        static extern IntPtr VSSFileOpenForShadowRead([MarshalAs(UnmanagedType.LPWStr)] string fullyQualifiedFilePath);
        #endregion

        #region VistaSupport - VSS
        [DllImport("Gartelix.Shadow.Vista.dll", CharSet = CharSet.Auto, PreserveSig = false)]
        static extern void VSSPrepareShadowPlus();

        [DllImport("Gartelix.Shadow.Vista.dll", CharSet = CharSet.Auto, PreserveSig = false)]
        static extern void VSSReleaseShadowPlus();

        [DllImport("Gartelix.Shadow.Vista.dll", CharSet = CharSet.Unicode, PreserveSig = false)]
        static extern void VSSAddVolumeToShadowPlus([MarshalAs(UnmanagedType.LPWStr)] string volume);

        [DllImport("Gartelix.Shadow.Vista.dll", CharSet = CharSet.Auto, PreserveSig = false)]
        static extern void VSSPrepareForBackupPlus();

        [DllImport("Gartelix.Shadow.Vista.dll", CharSet = CharSet.Auto)]
        static extern IntPtr VSSFileOpenForShadowReadPlus([MarshalAs(UnmanagedType.LPWStr)] string fullyQualifiedFilePath);

        #endregion

        [DllImport("Kernel32.dll", EntryPoint = "GetFileSizeEx", SetLastError = true)]
        static extern bool VSSFileGetShadowSizeInBytes(IntPtr hFile, out long lpFileSize);

        static bool IsAboveXP
        {
            get
            {
                if (ost == null)
                    ost = Environment.OSVersion;

                //6.0.X is Vista and 5.2.3XXX is Server 2003
                return (ost.Version.Major >= 6) || ((ost.Version.Major == 5) && (ost.Version.Minor == 2));
            }
        }

        enum Win32Errs
        {
            ERROR_ACCESS_DENIED = 5,
            ERROR_INVALID_NAME = 123
        };

        private ShadowCopyUtil()
        {
        }

        /// <summary>
        /// Queries the VSS service state.
        /// </summary>
        public static ServiceControllerStatus QueryVssStatus()
        {
            // Linux has no VSS service to start (and Mono no service control): the shadow needs none
            if (Environment.OSVersion.Platform == PlatformID.Unix)
                return ServiceControllerStatus.Running;

            ServiceController vss = new ServiceController("VSS");
            vss.Refresh();
            return vss.Status;
        }

        public static void StopService()
        {
            ServiceController vss = new ServiceController("VSS");
            vss.Refresh();

            if (vss.Status != ServiceControllerStatus.Stopped)
            {
                vss.Stop();
                vss.Refresh();
                vss.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromSeconds(30.0));
            }

            if (vss.Status != ServiceControllerStatus.Stopped)
            {
                throw new System.ApplicationException("fail stop");
            }
        }

        public static void StartService()
        {
            ServiceController vss = new ServiceController("VSS");
            vss.Refresh();

            if (vss.Status != ServiceControllerStatus.Running)
            {
                vss.Start();
                vss.Refresh();
                vss.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromSeconds(30.0));
            }

            if (vss.Status != ServiceControllerStatus.Running)
            {
                throw new System.ApplicationException("fail start");
            }

        }

        public static void RestartServices()
        {
            ServiceController vss = new ServiceController("VSS");
            if (vss.Status == ServiceControllerStatus.Running)
            {
                vss.Stop();
                vss.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromSeconds(30.0));
            }

            Thread.Sleep(TimeSpan.FromMilliseconds(500));
            vss.Start();

        }

        /// <summary>
        /// Gets the given VSS handle validity.
        /// </summary>
        public static bool IsValidHandle(IntPtr handle)
        {
            return handle != IntPtr.Zero && handle.ToInt32() != INVALID_HANDLE_VALUE;
        }
        
        public static void InitShadow()
        {
            if (IsAboveXP)
                VSSPrepareShadowPlus();
            else
                VSSPrepareShadow();
        }

        public static void PrepareForFileOps()
        {
            if (IsAboveXP)
                VSSPrepareForBackupPlus();
            else
                VSSPrepareForBackup();
        }

        public static void ReleaseShadow()
        {
            if (IsAboveXP)
                VSSReleaseShadowPlus();
            else
                VSSReleaseShadow();
        }

        public static void AddVolumeToShadow(string volumeRoot)
        {
            if (IsAboveXP)
                VSSAddVolumeToShadowPlus(volumeRoot);
            else
                VSSAddVolumeToShadow(volumeRoot);
        }

        public static bool FileGetShadowSizeInBytes(IntPtr hFile, out long size)
        {
            return VSSFileGetShadowSizeInBytes(hFile, out size);
        }

        public static IntPtr FileOpenForShadowRead(string fullyQualifiedFilePath)
        {
            // Linux has no shadow volumes: the shadow of a file is the file itself. Mono's FileStream
            // takes only handles Mono opened, so Mono opens it and hands its handle on.
            if (Environment.OSVersion.Platform == PlatformID.Unix)
            {
                FileStream file = new FileStream(fullyQualifiedFilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                IntPtr handle = file.SafeFileHandle.DangerousGetHandle();
                file.SafeFileHandle.SetHandleAsInvalid();
                GC.SuppressFinalize(file);
                return handle;
            }

            if (IsAboveXP)
                return VSSFileOpenForShadowReadPlus(fullyQualifiedFilePath);
            else
                return VSSFileOpenForShadowRead(fullyQualifiedFilePath);
        }
    }
}
