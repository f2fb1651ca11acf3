using System;
using System.Security.Cryptography;
using System.Text;

namespace QuaneVel.Security
{
    /// <summary>
    /// A stable id of this machine (the broker's header.serial and the login's hid), hashed once
    /// from what the environment tells of it.
    /// </summary>
    public class FingerPrint
    {
        private static string fingerPrint = string.Empty;

        public static string Value()
        {
            if (string.IsNullOrEmpty(fingerPrint))
            {
                string machine = Environment.MachineName + Environment.ProcessorCount + Environment.OSVersion + Environment.Is64BitOperatingSystem + Environment.SystemDirectory;
                using (SHA256 sha = SHA256.Create())
                {
                    fingerPrint = BitConverter.ToString(sha.ComputeHash(Encoding.UTF8.GetBytes(machine)));
                }
            }
            return fingerPrint;
        }
    }
}
