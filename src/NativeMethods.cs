/*
 * Wraps kernel32 functions for INI profile access and for loading a DLL at run time and looking up
 * its exports. Public static methods forward their arguments unchanged to private extern
 * declarations. Module handles travel as long: LoadLibraryCS produces one, and GetProcAddressCS
 * and FreeLibraryCS turn it back into an IntPtr, so the handle passed to them must come from
 * LoadLibraryCS. ForceExitApplication ends the process outright.
 */
using System;
using System.Security.Permissions;
using System.Runtime.InteropServices;
using System.Diagnostics.Contracts;
using System.Text;

namespace Libs
{
    public class NativeMethods
    {
        /// <summary>
        /// Ansi marshaling with best-fit mapping off and ThrowOnUnmappableChar on means that a
        /// string holding a character the ANSI code page cannot represent raises an exception
        /// instead of being silently replaced.
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Ansi, ThrowOnUnmappableChar = true, BestFitMapping = false)]
        static extern IntPtr LoadLibrary([MarshalAs(UnmanagedType.LPStr)]string lpLibFileName);
        [DllImport("kernel32.dll", CharSet = CharSet.Ansi, ThrowOnUnmappableChar = true, BestFitMapping = false)]
        static extern IntPtr GetProcAddress(IntPtr hModule, [MarshalAs(UnmanagedType.LPStr)]string lpProcName);
        [DllImport("kernel32.dll", CharSet = CharSet.Ansi, ThrowOnUnmappableChar = true, BestFitMapping = false)]
        static extern bool FreeLibrary(IntPtr hModule);
        [DllImport("kernel32.dll", CharSet = CharSet.Ansi, ThrowOnUnmappableChar = true, BestFitMapping = false)]
        static extern int WritePrivateProfileString([MarshalAs(UnmanagedType.LPStr)]string section, [MarshalAs(UnmanagedType.LPStr)]string key, [MarshalAs(UnmanagedType.LPStr)]string val, [MarshalAs(UnmanagedType.LPStr)]string iniPath);
        [DllImport("kernel32.dll", CharSet = CharSet.Ansi, ThrowOnUnmappableChar = true, BestFitMapping = false)]
        static extern int GetPrivateProfileString(string section, string key, string def, StringBuilder retVal, int size, string iniPath);
        [DllImport("kernel32.dll", CharSet = CharSet.Ansi, ThrowOnUnmappableChar = true, BestFitMapping = false)]
        static extern int GetPrivateProfileSectionNames(IntPtr buffer, uint len, string iniPath);

        /// <summary>
        /// Win32 fills the buffer with section names separated by null characters and ended by a
        /// second null, and returns the number of characters copied; the caller owns the unmanaged
        /// buffer and supplies its length.
        /// </summary>
        public static int GetPrivateProfileSectionNamesCS(IntPtr buffer, uint len, string iniPath)
        {
            return GetPrivateProfileSectionNames(buffer, len, iniPath);
        }

        /// <summary>
        /// Win32 copies the value, or def when the key is missing, into retVal, truncating to size
        /// minus one characters, and returns the length copied.
        /// </summary>
        public static int GetPrivateProfileStringCS(string section, string key, string def, StringBuilder retVal, int size, string iniPath)
        {
            return GetPrivateProfileString(section, key, def, retVal, size, iniPath);
        }
        public static int WritePrivateProfileStringCS(string section, string key, string val, string iniPath)
        {
            return WritePrivateProfileString(section, key, val, iniPath);
        }

        /// <summary>
        /// The handle is widened to long, so it fits in a 64-bit process too.
        /// </summary>
        public static long LoadLibraryCS(string fileName)
        {
            // A failed load yields a zero handle, so 0 here means the DLL was not loaded.
            return LoadLibrary(fileName).ToInt64();
        }

        /// <summary>
        /// Takes the long handle from LoadLibraryCS and turns it back into an IntPtr.
        /// </summary>
        public static System.IntPtr GetProcAddressCS(long hModule, string lpProcName)
        {
            // Returns IntPtr.Zero when the module has no export with that name.
            return GetProcAddress(new System.IntPtr(hModule), lpProcName);
        }

        public static Boolean FreeLibraryCS(long hModule)
        {
            return FreeLibrary(new System.IntPtr(hModule));
        }

        public static void ForceExitApplication()
        {
            // Exit code -1; the process ends from whichever thread calls this, and the call does
            // not return.
            System.Environment.Exit(-1);
        }
    }
}
