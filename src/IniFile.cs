/*
 * Wraps the Win32 private-profile functions so one INI file, fixed by the path given at
 * construction, can be read and written as strings, ints, doubles and bools, and listed or edited
 * by section. Typed writers turn values into text with ToString and pass them to WriteString.
 * Typed readers go through ReadString and parse the text back, returning a default when parsing
 * fails. Section listing and reading fill a 32767-character native buffer of null-separated
 * entries and split it into an array. ReadSectionAllLines reads the file's bytes itself instead of
 * going through the API.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using System.IO;
using System.Collections.Generic;

namespace Libs
{
    public class IniFile
    {
        /// <summary>
        /// Set only by the constructor; members pass it unchanged to the profile API or, in
        /// ReadSectionAllLines, to File.ReadAllBytes.
        /// </summary>
        public string Path { get; protected set; }

        // ini file read/write methods
        [DllImport("kernel32", EntryPoint = "WritePrivateProfileString")]
        private static extern long WritePrivateProfileString(string section, string key, string val, string iniPath);

        /// <summary>
        /// Like WritePrivateProfileString above, this import has no CharSet, so it uses ANSI
        /// marshalling, while the imports below use Auto and take the Unicode entry points on
        /// Windows NT systems.
        /// </summary>
        [DllImport("kernel32", EntryPoint = "GetPrivateProfileString")]
        private static extern int GetPrivateProfileString(string section, string key, string def, StringBuilder retVal, int size, string iniPath);

        /// <summary>
        /// CharSet.Auto here must agree with Marshal.SystemDefaultCharSize and PtrToStringAuto in
        /// the callers, which size and decode the buffer in the same character width.
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Auto)]
        public static extern int GetPrivateProfileSectionNames(IntPtr buffer, uint len, string iniPath);

        [DllImport("kernel32.dll", CharSet = CharSet.Auto)]
        public static extern int WritePrivateProfileSection(string section, string newKey, string iniPath);

        [DllImport("kernel32.dll", CharSet = CharSet.Auto)]
        public static extern int GetPrivateProfileSection(string section, IntPtr buffer, uint len, string iniPath);

        [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = false)]
        public static extern int GetLastError();



        /// <summary>
        /// A path with no directory part makes the profile API look in the Windows directory,
        /// whereas File.ReadAllBytes in ReadSectionAllLines resolves it against the current
        /// directory.
        /// </summary>
        public IniFile(string IniPath)
        {

            Path = IniPath;
        }

        public string[] GetSectionNames()
        {
            string[] strArrReturn = null;

            int nCount = -1;
            // The API counts the buffer length in characters, so the allocation holds 32767 of
            // them; the allocation and that argument must be changed together.
            IntPtr buffer = Marshal.AllocCoTaskMem(32767 * Marshal.SystemDefaultCharSize);

            try
            {
                // The API writes each name followed by a null and adds one more null at the end;
                // the count it returns leaves out that final null.
                nCount = GetPrivateProfileSectionNames(buffer, 32767, this.Path);

                if (nCount <= 0)
                    return new string[] { };


                // Taking one character fewer than the count removes the null after the last name,
                // so Split yields no trailing empty entry; for sections a and b the buffer holds
                // "a\0b\0\0", the count is 4, the kept text is "a\0b" and the result is {"a","b"}.
                strArrReturn = Marshal.PtrToStringAuto(buffer, nCount - 1).Split(new char[] { '\0' });
            }
            finally
            {
                // Runs on the early return too, so the buffer is freed on every path.
                Marshal.FreeCoTaskMem(buffer);
            }
            return strArrReturn;
        }

        /// <summary>
        /// Gets a free section name
        /// </summary>
        /// <returns>
        /// A new random section name that is not yet in the file.
        /// Or null, if a section with that name already exists
        /// </returns>
        public string GetFreeSectionName()
        {
            string s = Utils.GetRandomName(32);
            // Only one candidate is tried; a collision is reported by returning null rather than
            // by trying again, so callers must check for null.
            if (CheckSection(s))
              return null;

            return s;
        }
        public void WriteString(string Section, string Key, string Value)
        {
            // The API's return value is dropped, so the caller gets no report of whether the write
            // succeeded.
            WritePrivateProfileString(Section, Key, Value, this.Path);
        }
        public void WriteInt(string Section, string Key, int Value)
        {
            string StrVal = Value.ToString();
            WriteString(Section, Key, StrVal);
        }
        public void WriteDouble(string Section, string Key, double Value)
        {
            // ToString uses the current culture's decimal separator, and ReadDouble parses with
            // the current culture too, so text written under one culture may not parse under
            // another.
            string StrVal = Value.ToString();
            WriteString(Section, Key, StrVal);
        }
        public void WriteBool(string Section, string Key, bool Value)
        {
            // Boolean.ToString writes "True" or "False", which Boolean.TryParse in ReadBool
            // accepts in any letter case.
            string StrVal = Value.ToString();
            WriteString(Section, Key, StrVal);
        }
        public string ReadString(string Section, string Key)
        {
            // A null default lets the typed readers detect a missing or empty value, since
            // TryParse fails on null and they then return their own default.
            return ReadString(Section, Key, null);
        }
        public string ReadString(string Section, string Key, string DefaultValue)
        {
            // The API copies at most Capacity-1 characters plus a terminating null, so a longer
            // value comes back cut to 254 characters.
            StringBuilder retVal = new StringBuilder(255);
            // The API's own default is null, so a missing key copies nothing and returns 0; an
            // empty value also returns 0, and both give DefaultValue.
            if (GetPrivateProfileString(Section, Key, null, retVal, retVal.Capacity, this.Path) > 0)
                return retVal.ToString();
            else
                return DefaultValue;
        }

        public int ReadInt(string Section, string Key)
        {
            // Int32.MinValue means "missing or not a number", so a stored value equal to it reads
            // the same as an absent key.
            return ReadInt(Section, Key, Int32.MinValue);
        }

        public int ReadInt(string Section, string Key, int DefaultValue)
        {
            string StrVal = ReadString(Section, Key);
            int val = 0;
            // For example "42" gives 42, while "4.2", "abc" or a missing key give DefaultValue.
            if (Int32.TryParse(StrVal, out val))
                return val;
            else
                return DefaultValue;                
        }

        public double ReadDouble(string Section, string Key)
        {
            // NaN marks a missing or unparsable value; test for it with double.IsNaN, because NaN
            // never compares equal to itself.
            return ReadDouble(Section, Key, double.NaN);
        }

        public double ReadDouble(string Section, string Key, double DefaultValue)
        {
            string StrVal = ReadString(Section, Key);
            double val = 0;
            if (double.TryParse(StrVal, out val))
                return val;
            else
                return DefaultValue;

        }
        public bool ReadBool(string Section, string Key)
        {
            // With false as the default, a missing key and a stored False read the same.
            return ReadBool(Section, Key, false);
        }
        public bool ReadBool(string Section, string Key, bool DefaultValue)
        {
            string StrVal = ReadString(Section, Key);
            bool val = false;
            if (Boolean.TryParse(StrVal, out val))
                return val;
            else
                return DefaultValue;
        }
        
        public bool DeleteSection(string Section)
        {
            // True when the API returns a non-zero result.
            return (WritePrivateProfileSection(Section, null, this.Path) != 0);
        }
        public bool CheckSection(string Section)
        {
            // Re-queries every section name on each call; the == comparison is ordinal and
            // case-sensitive, unlike the profile API's own section lookup, which ignores case.
            string[] strArrReturn = GetSectionNames();
            foreach (string sec in strArrReturn)
                if (sec == Section)
                    return true;
            return false;
        }

        public string ReadSection(string Section)
        {
            string s = "";
            foreach (string ln in ReadSectionLines(Section))
            {
                // A separator goes only between lines, never after the last; an empty or missing
                // section gives "".
                if (s.Length > 0)
                    s += "\r\n";
                s += ln;
            }
            return s;

        }
        /// <summary>
        /// Retrieves all the keys and values for the specified section.
        /// </summary>
        /// <remarks>
        /// Ref. http://msdn.microsoft.com/en-us/library/ms724348%28VS.85%29.aspx <br/>
        /// <br/>
        /// <code>
        /// DWORD WINAPI GetPrivateProfileSection( 
        ///     __in   LPCTSTR lpAppName, 
        ///     __out  LPTSTR lpReturnedString, 
        ///     __in   DWORD nSize, 
        ///     __in   LPCTSTR lpFileName);
        /// </code>
        /// </remarks>
        public string[] ReadSectionLines(string Section)
        {

            string[] strArrReturn = null;

            int nCount = -1;
            IntPtr buffer = Marshal.AllocCoTaskMem(32767 * Marshal.SystemDefaultCharSize);
            try
            {
                nCount = GetPrivateProfileSection(Section, buffer, 32767, this.Path);

                if (nCount <= 0)
                    return new string[] { };


                // As in GetSectionNames, one character fewer than the count drops the null after
                // the last entry before splitting.
                strArrReturn = Marshal.PtrToStringAuto(buffer, nCount - 1).Split(new char[] { '\0' });

            }
            finally
            {
                Marshal.FreeCoTaskMem(buffer);
            }

            return strArrReturn;

        }
        public string[] ReadSectionAllLines(string Section)
        {
            // Reads the whole file on each call, and File.ReadAllBytes throws if the file is
            // missing, whereas the API-based readers return empty results.
            var fileData = File.ReadAllBytes(Path);
            
            // strip UTF8 BOM
            if (fileData != null && fileData.Length >= 3 && fileData[0] == 0xEF && fileData[1] == 0xBB && fileData[2] == 0xBF)
            {
                // Without this copy the decoded text would start with U+FEFF, and a header on the
                // first line would fail the StartsWith check.
                var fileData2 = new byte[fileData.Length - 3];
                Array.Copy(fileData, 3, fileData2, 0, fileData2.Length);
                fileData = fileData2;
            }

           // At each position Split tries "\n" before "\r\n", but at a "\r" only "\r\n" matches,
           // so CRLF pairs are removed whole; a lone "\r" stays inside its line.
           string[] Lines = System.Text.Encoding.UTF8.GetString(fileData).Split(new string[] { "\n", "\r\n" }, StringSplitOptions.None);

            bool bCanRead = false;
            List<string> RetVal = new List<string>();
                foreach (string l in Lines)
                {
                    // Any line that starts with "[" and ends with "]" is a header; lines are not
                    // trimmed, so an indented header or one with trailing spaces is taken as a
                    // data line.
                    if (l.StartsWith("[") && l.EndsWith("]"))
                    {
                        // The first header after the wanted one ends the scan, so only the first
                        // section with a matching name is returned; the match is exact and
                        // case-sensitive.
                        if (bCanRead)
                            break;
                        if (l == "[" + Section + "]")
                            bCanRead = true;
                    }
                    else
                        if (bCanRead)
                        {
                                // Every non-header line is kept as it appears, including blank
                                // lines and comment lines.
                                RetVal.Add(l );
                        }
                }
            return RetVal.ToArray();
        }
        public bool WriteSection(string Section, string content)
        {
            // The content string goes to the API as given; the result is true when the API returns
            // non-zero.
            return (WritePrivateProfileSection(Section, content, this.Path) != 0);
        }
        public void DeleteKey(string Section, string Key)
        {
            // A null value makes the API remove the key instead of writing one.
            WritePrivateProfileString(Section, Key, null, this.Path);
        }
    }
}
