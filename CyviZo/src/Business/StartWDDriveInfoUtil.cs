using System;
using System.Diagnostics;

namespace CyviZo.Business
{
    public class StartWDDriveInfoUtil
    {       
        public static void StartWDDriveInfo(int argsLen, string args, string wdDriveInfoPath)
        {
            //WDDriveInfo DLL entry point is main(int argc, wchar_t* argv[])
            //We need to pass the number of arguments as well as the args
            try
            {
                ProcessStartInfo startInfo = new ProcessStartInfo();
                startInfo.FileName = wdDriveInfoPath;
                argsLen++;
                startInfo.Arguments = argsLen + " " + args;
                startInfo.CreateNoWindow = false;
                startInfo.WindowStyle = ProcessWindowStyle.Hidden;

                Process proc = Process.Start(startInfo);
                proc.WaitForExit();
            }
            catch (Exception)
            {
            }
        }        
    }

}
