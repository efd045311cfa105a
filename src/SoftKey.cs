/*
 * Builds a machine fingerprint from Windows and hardware identifiers read through WMI and the
 * network stack, hashes it with MD5 and encrypts the hex digest, for use with the native
 * SoftKeyDll calls that take a hardware signature. Each identifier getter queries one source and
 * returns its text, or an empty string or null when nothing is found. GetHardwareSignature joins
 * the Windows serial number and processor ID, skipping any source that throws. The day helpers
 * convert between DateTime and whole days counted from DateTime.MinValue.
 */
using System;
using System.Runtime.InteropServices;
using System.Drawing.Imaging;

using System.Management;
using System.Net.NetworkInformation;
using System.Windows.Forms;
using System.Security.Cryptography;
using System.Text;
using System.Security.Cryptography.X509Certificates;
using Microsoft.Win32.TaskScheduler;

namespace Libs
{
    public class SoftKey
    {
        public const Int64 ticksPerDay = 864000000000;    // ticks per day: 1 sec = 10.000.000 ticks; 24hours = 86400sec

        private const string SignatureEncryptionKey = "ENCRYPTION_KEY_PLACEHOLDER";

        /*** DLL FUNCTIONS ***/

        [DllImport("SoftKeyDll.dll", EntryPoint = "SOFTKEY_GetInstCode")]
        public static extern int GetInstCode(string _appName, string _hwSignature, out uint _instCode);
        /// <summary>
        /// No CharSet is given, so string arguments for these imports are marshalled to the native
        /// side as ANSI text.
        /// </summary>
        [DllImport("SoftKeyDll.dll", EntryPoint = "SOFTKEY_CheckLite")]
        public static extern int CheckLite(string _appName, string _hwSignature, uint _instKey);
        [DllImport("SoftKeyDll.dll", EntryPoint = "SOFTKEY_Read")]
        public static extern int Read(string _appName, string _hwSignature, out uint _mode, out uint _count, out uint _expireDate);
        [DllImport("SoftKeyDll.dll", EntryPoint = "SOFTKEY_Write")]
        public static extern int Write(string _appName, string _hwSignature, string _wrapped);
        [DllImport("SoftKeyDll.dll", EntryPoint = "SOFTKEY_WriteEx")]
        public static extern int WriteEx(string _appName, string _hwSignature, uint _mode, uint _count, uint _expireDate, uint _instKey);


        /// <summary>
        /// Uses only the Windows serial number, so for the same machine it gives a different
        /// signature than GetHardwareSignature, which also appends the processor ID.
        /// </summary>
        public static String OLDGetHardwareSignature()
        {
            String tmp = new string("".ToCharArray());
            int sourceCounter = 0;

            try
            {
                tmp += GetWinActivationCode();
                sourceCounter++;

            }
            catch { }

            string result = getMd5Hash(tmp);
            verifyMd5Hash(tmp, result);
            return StringCipher.Encrypt(result, SignatureEncryptionKey);
        }

        /// <summary>
        /// Computes a hardware signature unic for this pc.
        /// It is based on processor info and windows activation code
        /// </summary>
        /// <returns>An encrypted and coded hardware signature</returns>
        public static String GetHardwareSignature()
        {
            String tmp = new string("".ToCharArray());
            int sourceCounter = 0;

            try
            {
                tmp += GetWinActivationCode();
                sourceCounter++;
                
            }

            catch {}

            // Each source has its own try block, so a failing query drops only that part; if both
            // fail, the hash is of the empty string.
            try
            {
                tmp += GetProcessorID();
                sourceCounter++;
                
            }

            catch { }

            // The encrypted input is always the 32-character hex digest, whatever the lengths of
            // the identifiers.
            string result = getMd5Hash(tmp);
            verifyMd5Hash(tmp, result);
            return StringCipher.Encrypt(result, SignatureEncryptionKey);
        }

        public static bool verifyMd5Hash(string input, string hash)
        {
            // Hash the input.
            string hashOfInput = getMd5Hash(input);

            // Create a StringComparer an compare the hashes.
            StringComparer comparer = StringComparer.OrdinalIgnoreCase;

            // The comparison ignores case, so an upper-case hex digest matches the lower-case one
            // from getMd5Hash.
            if (0 == comparer.Compare(hashOfInput, hash))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public static string getMd5Hash(string input)
        {
            // The bytes come from Encoding.Default, so non-ASCII input can hash differently on
            // systems whose default encoding differs.
            byte[] data = MD5.Create().ComputeHash(System.Text.Encoding.Default.GetBytes(input));

            // Create a new Stringbuilder to collect the bytes
            // and create a string.
            StringBuilder sBuilder = new StringBuilder();

            // Loop through each byte of the hashed data 
            // and format each one as a hexadecimal string.
            for (int i = 0; i < data.Length; i++)
            {
                // "x2" gives two lower-case hex digits per byte, turning the 16-byte MD5 digest
                // into 32 characters.
                sBuilder.Append(data[i].ToString("x2"));
            }

            // Return the hexadecimal string.
            return sBuilder.ToString();
        }


        /// <returns>The microsoft windows 7 activation code</returns>
        public static String GetWinActivationCode()
        {
            String winProductCode = new string("".ToCharArray());
            ManagementObjectSearcher oquery = new ManagementObjectSearcher("SELECT * FROM Win32_OperatingSystem");

            foreach (ManagementObject mobject in oquery.Get())
            {
                // With several instances, the last one with a serial number wins; if none has one,
                // the result is an empty string.
                if (mobject["SerialNumber"] != null)
                    winProductCode = mobject["SerialNumber"].ToString().Trim();
            }

            return winProductCode;
        }

        /// <returns>The serial number of the first physical media that has one</returns>
        public static String GetSerialHd()
        {
            ManagementObjectSearcher oquery = new ManagementObjectSearcher("SELECT * FROM Win32_PhysicalMedia");

            foreach (ManagementObject mobject in oquery.Get())
            {
                // Returns at the first instance that has a serial number, so later drives are
                // ignored; null when no instance has one.
                if (mobject.Path != null)
                    if (mobject["SerialNumber"] != null)
                        return mobject["SerialNumber"].ToString().Trim();
            }

            return null;
        }

        public static String GetProcessorID()
        {
            string pr_id = "";
            ManagementObjectSearcher oquery = new ManagementObjectSearcher("Select * From Win32_processor");

            foreach (ManagementObject mobject in oquery.Get())
            {
                // Each processor instance overwrites pr_id, so the last one's ID is kept,
                // untrimmed; with no instances the result is "".
                pr_id = mobject["ProcessorID"].ToString();
            }

            return pr_id;
        }

        /// <returns>The mac address of the fastest network interface that has one</returns>
        public static String GetMacAddress()
        {
            string macAddress = string.Empty;

            long maxSpeed = -1;

            foreach (NetworkInterface nic in NetworkInterface.GetAllNetworkInterfaces())
            {
                string tempMac = nic.GetPhysicalAddress().ToString();

                // A strictly greater speed is needed, so on a tie the first interface found is
                // kept; a six-byte address is 12 hex characters, and shorter ones are skipped.
                if (nic.Speed > maxSpeed &&
                    !string.IsNullOrEmpty(tempMac) &&
                    tempMac.Length >= 12)
                {
                    maxSpeed = nic.Speed;
                    macAddress = tempMac;
                }
            }

            return macAddress;
        }

        public static String GetProcId()
        {
            string procID = string.Empty;

            ManagementClass processor_Class = new ManagementClass("win32_processor");
            ManagementObjectCollection processor_Collection = processor_Class.GetInstances();
            
            foreach (ManagementObject mobj in processor_Collection)
            {
                // Unlike GetProcessorID, this takes the first instance and trims the value.
                procID = mobj.Properties["processorID"].Value.ToString().Trim();
                break;
            }

            return procID;
        }

        public static long DateTimeToDays(DateTime dt)
        {
            // Integer division drops the time of day; for example 2.5 days' ticks,
            // 2,160,000,000,000, gives 2.
            return dt.Ticks / ticksPerDay;
        }

        public static DateTime DaysToDateTime(long days)
        {
            // Gives midnight of that day, so DaysToDateTime(DateTimeToDays(dt)) returns dt's date
            // with the time cut off.
            return new DateTime(days * ticksPerDay);
        }

    }
}
