using System;

using CyviZo.Logging;
using System.Threading;

namespace CyviZo.Utils
{
    /// <summary>
    /// BackedOff is a singleton to allow time delays in case of notable errors.
    /// </summary>

    public class BackedOff
    {
        public static readonly BackedOff Instance = new BackedOff();
        private long mBackOffTime = 0;

        public BackedOff()
        {
        }

        public void BackOffNeeded()
        {
            if (IsBackedOff())
            {
                Thread.Sleep(1000);
            }
            else{
                Thread.Sleep(0);
            }

        }

        public long BackOffTime
        {
            get { return mBackOffTime; }
            set { mBackOffTime = value; }
        }

        public bool IsBackedOff()
        {
            try
            {
                long curTime = DateTime.Now.Ticks;
                return (curTime < mBackOffTime);
            }
            catch (Exception e)
            {
                Logger.LogError("### BackedOff::IsBackedOff() - Error getting backoff time - " + e.ToString());
                return false;
            }
        }
    }

}
