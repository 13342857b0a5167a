/*
 * Lets worker code slow itself down while a back-off deadline stored in the current user's
 * registry lies in the future. During that window BackOffNeeded sleeps one second per call;
 * otherwise it only yields.
 */
using System;
using System.Threading;
using Microsoft.Win32;
using System.Configuration;


namespace Galvilix.Utility
{
	public class BackedOff
	{
        // Static instance
        public static readonly BackedOff Instance = new BackedOff();

		/// <summary>
		/// Constructor.
		/// </summary>
		public BackedOff()
		{
		}

        // mechanism to set the backoff
        public void BackOffNeeded()
        {
            if (Instance.IsBackedOff())
            {
                Thread.Sleep(1000);  // let go of the CPU.
            }
            else
            {
                Thread.Sleep(0);
            }
        }

        public bool IsBackedOff()
        {
            try
            {
                long backOffUntil = 0;
                using (RegistryKey cKey = Registry.CurrentUser.OpenSubKey(ConfigurationManager.AppSettings.Get("Gartelix.RegistryBase")))
                {
                    if (cKey != null)
                    {
                        // A missing BackOffUntil value defaults to 0, which is always in the past,
                        // so there is no back-off.
                        string backOffUntilString = Convert.ToString(cKey.GetValue("BackOffUntil", (long)0));

                        if (!String.IsNullOrEmpty(backOffUntilString))
                        {
                            backOffUntil = Convert.ToInt64(backOffUntilString);
                        }

                        cKey.Close();
                    }
                    else
                    {
                        return false;
                    }
                }

                // The stored value is compared as DateTime ticks against local time, so the
                // deadline must be written as a local-time tick count.
                return DateTime.Now.Ticks < backOffUntil;
            }
            catch (Exception e)
            {
                // Any failure, such as a non-numeric stored value, is passed to DBG.ERROR and
                // counts as not backed off.
                DBG.ERROR(e.ToString());
                return false;
            }
        }

	}
}
