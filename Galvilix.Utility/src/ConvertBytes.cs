using System;

namespace Galvilix.Utility
{
    /// <summary>
    /// Converts byte counts into larger units.
    /// </summary>
    internal class ConvertBytes
    {
        /// <summary>
        /// Converts a byte count to the unit given by type ("BY", "KB", "MB", "GB" or "TB").
        /// An unknown type returns the byte count unchanged.
        /// </summary>
        public static double ConvertSize(double bytes, string type)
        {
            try
            {
                // A null type falls to the default branch, so the byte count is returned
                // unchanged.
                switch (type)
                {
                    case "BY":
                        return bytes;
                    case "KB":
                        return bytes / 1024d;
                    case "MB":
                        // The units are binary: 1 MB is 1024² = 1,048,576 bytes, so 3,145,728
                        // bytes gives 3.0.
                        return bytes / CalculateSquare(1024);
                    case "GB":
                        return bytes / CalculateCube(1024);
                    case "TB":
                        return bytes / Math.Pow(1024d, 4d);
                    default:
                        return bytes;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                // The catch returns 0; double division does not throw, even for a zero divisor.
                return 0d;
            }
        }

        public static double CalculateSquare(int number)
        {
            return Math.Pow(number, 2d);
        }

        public static double CalculateCube(int number)
        {
            return Math.Pow(number, 3d);
        }
    }
}
