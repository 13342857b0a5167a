// Stand-in for GartelixAppStopper.exe, the helper that CyviZo's RunProcess.StopProcessWithCtrlC starts
// with a process id to send that console process a CTRL+C. On Linux CTRL+C is the signal SIGINT.
using System;
using System.Runtime.InteropServices;

namespace GartelixAppStopper
{
    static class Program
    {
        const int SIGINT = 2;

        [DllImport("libc", SetLastError = true)]
        static extern int kill(int pid, int sig);

        static int Main(string[] args)
        {
            return kill(int.Parse(args[0]), SIGINT) == 0 ? 0 : Marshal.GetLastWin32Error();
        }
    }
}
