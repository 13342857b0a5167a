using System;
using Microsoft.Win32;
using System.Management;
using System.Security.Permissions;
using Microsoft.Samples.DPAPI;

namespace Galvilix.Utility
{
    /// <summary>
    /// Callers need full trust to link to this class, because it reads and writes registry values
    /// under HKEY_USERS.
    /// </summary>
    [PermissionSet(SecurityAction.LinkDemand, Name = "FullTrust")]
    public sealed class TimeBomb
    {
        /// <summary>
        /// The private constructor is the only one, so this class is used only through its static
        /// members.
        /// </summary>
        private TimeBomb()
        {   // this class cannot be instantiated
        }

        /// <summary>
        /// Days of the trial the monitor starts; 0 until it reads them from the branding.
        /// </summary>
        public static int ExpirePeriod = 0;

        // The product's own trial lives under its registry base.
        private static string ProductKeyName
        {
            get { return RegistryConfigInfo.Instance.RegistryBase; }
        }

        public static bool Expired()
        {
            return Expired(ProductKeyName);
        }

        /// <summary>
        /// Time left of the product's trial; negative once it is over or when there is none.
        /// </summary>
        public static TimeSpan RemainingTime()
        {
            return DecryptKey(ProductKeyName) - DateTime.Now;
        }

        public static bool TimeBombExists()
        {
            return IsTimeBombExist(ProductKeyName);
        }

        public static bool CreateRegistryTimeBomb(int daysBeforeExpiration)
        {
            return CreateRegistryTimeBomb(ProductKeyName, daysBeforeExpiration);
        }

        // decrypts the registry value
        // returns date time object representing the time when App expires
        public static DateTime DecryptKey(string regKeyName)
        {
            try
            {
                // encrypted registry value
                string encryptedDateString;
                // The key is always looked up under the .DEFAULT profile in HKEY_USERS, so all
                // callers share one value.
                string fullyQualifiedKeyName = @".DEFAULT\" + regKeyName;

                // If the key is absent, OpenSubKey gives null, and the next line throws into the
                // catch, which returns MinValue.
                using (RegistryKey softKey = Registry.Users.OpenSubKey(fullyQualifiedKeyName))
                {
                    encryptedDateString = (string)softKey.GetValue("Expiration");
                }

                if (encryptedDateString != null)
                {
                    // A value that does not decrypt or parse throws here and is also turned into
                    // MinValue by the catch.
                    DateTime encryptedDate = Decrypt(encryptedDateString);

                    return encryptedDate;
                }
                else
                {   // encryptedDateString is null most likely because
                    // someone deleted the Expiration value
                    return DateTime.MinValue;
                }
            }
            catch (Exception ex)
            {
                // MinValue is both the "missing" and the "unreadable" result, so callers cannot
                // tell the two apart.
                DBG.ERROR(ex.ToString());
                return DateTime.MinValue;
            }
        }

        // returns TRUE if this application has expired
        // returns FALSE if app has not expired yet
        public static bool Expired(string regKeyName)
        {
            // Every failure path counts as expired: a missing key, a missing value, a bad decrypt
            // or a bad date.
            try
            {
                // asume that the app has expired
                bool returnVal = true;

                string encryptedDateString;
                string fullyQualifiedKeyName = @".DEFAULT\" + regKeyName;
 
                using (RegistryKey softKey = Registry.Users.OpenSubKey(fullyQualifiedKeyName))
                {   
                    encryptedDateString = (string)softKey.GetValue("Expiration");
                }

                if (encryptedDateString != null)
                {
                    DateTime encryptedDate = Decrypt(encryptedDateString);

                    // The expiry is compared with local time. It is stored at day precision, so it
                    // counts as midnight at the start of that day.
                    returnVal = encryptedDate < DateTime.Now;
                }
               
                return returnVal;
            }
            catch (Exception ex)
            {
                DBG.ERROR(ex.ToString());
                return true;
            }
        }

        // encrypt the date time to a string
        // takes an expiration date and returns a string that contains the encrypted date
        public static string Encrypt(DateTime date)
        {
            // Only the date is kept. An expiry of 2020-03-05 14:30 is stored as "2020-03-05",
            // which brings it forward to midnight.
            string dateValue = date.ToString("yyyy-MM-dd");
            // The same "BMUTimeBomb" label and flag value 5 are passed on every write. Decrypt
            // passes only the data to UnprotectData.
            string encryptedDate = DataProtection.ProtectData(dateValue, "BMUTimeBomb", 5);
            // A null result is logged but still returned, so the caller writes or receives null.
            if (encryptedDate == null)
                DBG.ERROR("Failed to encrypt TimeBomb");
            return encryptedDate;
        }
        public static DateTime Decrypt(string val)
        {
            string dateValue = null;
            try
            {
                dateValue = DataProtection.UnprotectData(val);
            }
            catch (FormatException e)
            {
                DBG.ERROR(e.ToString());
                DBG.ERROR("TimeBomb::Decrypt - value passed = " + val);
                // The exception is rethrown after logging, so callers' own catch blocks decide the
                // fallback.
                throw;
            }
            // Convert.ToDateTime parses with the current culture. The yyyy-MM-dd form written by
            // Encrypt is what it expects to read back.
            return Convert.ToDateTime(dateValue);
        }

        // takes a registry key name and number of days from today
        // that should elapse before the app expires
        // returns true if the  reg key is created successfully
        public static bool CreateRegistryTimeBomb(string regKeyName, int daysBeforeExpiration)
        {
            try
            {
                string fullyQualifiedKeyName = @".DEFAULT\" + regKeyName;

                // create the Expiration registry key
                using (RegistryKey softKey = Registry.Users.CreateSubKey(fullyQualifiedKeyName))
                {
                    // The expiry counts from the current local time. For example, 30 days from
                    // 10:00 on the 1st gives the 31st, which Encrypt stores as that date alone.
                    DateTime expirationDate = DateTime.Now + TimeSpan.FromDays(daysBeforeExpiration);
                    string encryptedDateString = Encrypt(expirationDate);

                    // create the Expiration string value
                    softKey.SetValue("Expiration", encryptedDateString);
                }

                return true;
            }
            catch (Exception)
            {
                // Any registry or encryption failure comes back only as false, and nothing is
                // logged.
                return false;
            }
        }

        // takes a registry key name
        // returns true if the reg key exist
        public static bool IsTimeBombExist(string regKeyName)
        {
            try
            {
                // The check is only that the Expiration value is present. The value is not
                // decrypted, so an unreadable value still counts as existing.
                bool returnVal = false;

                string encryptedDateString;
                string fullyQualifiedKeyName = @".DEFAULT\" + regKeyName;

                // get the encrypted date
                using (RegistryKey softKey = Registry.Users.OpenSubKey(fullyQualifiedKeyName))
                {
                    encryptedDateString = (string)softKey.GetValue("Expiration");
                }

                if (encryptedDateString != null)
                {
                    returnVal = true;
                }

                return returnVal;
            }
            catch (Exception ex)
            {
                DBG.ERROR(ex.ToString());
                return false;
            }
        }
    }
}
