// Stand-in for the Microsoft.Samples.DPAPI helper library (served by no registry), written from the callers'
// use in 013, 014, 020, 021, 022, 028 and 030: protect a string into a Base64 text and back. The work is
// handed on to System.Security.Cryptography.ProtectedData (Mono has it).
using System;
using System.Security.Cryptography;
using System.Text;

namespace Microsoft.Samples.DPAPI
{
    public static class NativeMethods
    {
        /// <summary>The CryptProtectData flags the callers pass (their value 5 is both together).</summary>
        [Flags]
        public enum CryptProtectFlags
        {
            CRYPTPROTECT_UI_FORBIDDEN = 0x1,
            CRYPTPROTECT_LOCAL_MACHINE = 0x4
        }
    }

    public static class DataProtection
    {
        /// <summary>
        /// Protects data for this machine (CRYPTPROTECT_LOCAL_MACHINE) or for the current user and returns the
        /// protected bytes in Base64. The name only describes the data: UnprotectData does not need it.
        /// </summary>
        public static string ProtectData(string data, string name, NativeMethods.CryptProtectFlags flags)
        {
            DataProtectionScope scope = (flags & NativeMethods.CryptProtectFlags.CRYPTPROTECT_LOCAL_MACHINE) != 0
                ? DataProtectionScope.LocalMachine : DataProtectionScope.CurrentUser;
            byte[] plain = Encoding.Unicode.GetBytes(data);
            return Convert.ToBase64String(ProtectedData.Protect(plain, null, scope));
        }

        public static string ProtectData(string data, string name, int flags)
        {
            return ProtectData(data, name, (NativeMethods.CryptProtectFlags)flags);
        }

        /// <summary>
        /// Returns the text that ProtectData protected, or null when the value is Base64 but not protected data
        /// of this machine or user. A value that is not Base64 throws FormatException.
        /// </summary>
        public static string UnprotectData(string data)
        {
            byte[] blob = Convert.FromBase64String(data);
            foreach (DataProtectionScope scope in new[] { DataProtectionScope.LocalMachine, DataProtectionScope.CurrentUser })
            {
                try
                {
                    return Encoding.Unicode.GetString(ProtectedData.Unprotect(blob, null, scope));
                }
                catch (CryptographicException)
                {
                }
            }
            return null;
        }
    }
}
