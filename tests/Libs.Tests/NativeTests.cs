/*
 * Exercises file and native-library wrappers against real files in a temporary folder. IniFile
 * reads and writes typed values and whole sections, LogModuleIntegrate loads the native log module
 * and filters lines by level, and NativeMethods wraps library loading and profile-string calls.
 * SoftKey is expected to return a failure code from each licence call it is given. xUnit creates a
 * new instance for each test, so the constructor makes a fresh folder and Dispose deletes it
 * recursively afterwards.
 */
using System;
using System.IO;
using System.Linq;
using Libs;
using Xunit;

namespace Libs.Tests
{
    public class NativeTests : IDisposable
    {
        /// <summary>
        /// The "N" format gives a GUID of 32 hex digits without hyphens, so each test instance gets
        /// its own folder name.
        /// </summary>
        private readonly string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));

        public NativeTests()
        {
            Directory.CreateDirectory(dir);
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        [Fact]
        public void IniFileWritesAndReadsTypedValues()
        {
            IniFile ini = new IniFile(Path.Combine(dir, "cfg.ini"));
            ini.WriteString("Database", "Server", "127.0.0.1,1433");
            ini.WriteInt("Database", "Port", 1433);
            ini.WriteDouble("Log", "Ratio", 2.5);
            ini.WriteBool("Log", "ByDay", true);
            // This write uses different casing for the section and key, yet it replaces the
            // earlier value. Lookups therefore ignore case, and the section list keeps the first
            // spelling.
            ini.WriteString("database", "SERVER", "local");

            Assert.Equal("local", ini.ReadString("Database", "Server"));
            Assert.Equal(1433, ini.ReadInt("DATABASE", "port"));
            Assert.Equal(2.5, ini.ReadDouble("Log", "Ratio"));
            Assert.True(ini.ReadBool("Log", "ByDay"));
            // Sections are listed in the order they were first written.
            Assert.Equal(new[] { "Database", "Log" }, ini.GetSectionNames());
        }

        [Fact]
        public void IniFileDefaultsForMissingOrBadValues()
        {
            IniFile ini = new IniFile(Path.Combine(dir, "none.ini"));
            Assert.Empty(ini.GetSectionNames());
            // Reading from a file that does not exist gives null rather than an exception.
            Assert.Null(ini.ReadString("A", "b"));
            ini.WriteString("A", "text", "abc");
            ini.WriteString("A", "empty", "");

            Assert.Equal("def", ini.ReadString("A", "missing", "def"));
            // A key stored with an empty value is treated like a missing key and yields the
            // default.
            Assert.Equal("def", ini.ReadString("A", "empty", "def"));
            // With no default given, unparsable text reads as int.MinValue and NaN. ReadBool
            // returns the default that was passed, here true.
            Assert.Equal(int.MinValue, ini.ReadInt("A", "text"));
            Assert.True(double.IsNaN(ini.ReadDouble("A", "text")));
            Assert.True(ini.ReadBool("A", "text", true));
            Assert.Equal(7, ini.ReadInt("B", "x", 7));
        }

        [Fact]
        public void IniFileSectionsLinesAndDeletes()
        {
            string path = Path.Combine(dir, "s.ini");
            // The raw file holds a comment, spaces around '=', a quoted value and a blank line, so
            // each section reader's handling of them can be told apart.
            File.WriteAllText(path, "[Main]\r\n; comment\r\nA = 1\r\nB=\"two\"\r\n\r\n[Other]\r\nC=3\r\n");
            IniFile ini = new IniFile(path);

            Assert.True(ini.CheckSection("Other"));
            Assert.False(ini.CheckSection("Missing"));
            Assert.Equal("two", ini.ReadString("Main", "B"));
            // ReadSectionLines drops the comment and blank lines, and ReadSection joins the same
            // lines with CRLF. ReadSectionAllLines keeps the comment and the trailing blank line.
            Assert.Equal(new[] { "A = 1", "B=\"two\"" }, ini.ReadSectionLines("Main"));
            Assert.Equal("A = 1\r\nB=\"two\"", ini.ReadSection("Main"));
            Assert.Equal(new[] { "; comment", "A = 1", "B=\"two\"", "" }, ini.ReadSectionAllLines("Main"));
            Assert.Empty(ini.ReadSectionLines("Missing"));

            // The lowercase key removes "A", matching the case-insensitive lookups.
            ini.DeleteKey("Main", "a");
            Assert.Null(ini.ReadString("Main", "A"));
            // WriteSection replaces the whole body of the section, not just one key.
            Assert.True(ini.WriteSection("Other", "X=1"));
            Assert.Equal(new[] { "X=1" }, ini.ReadSectionLines("Other"));
            Assert.True(ini.DeleteSection("Main"));
            Assert.Equal(new[] { "Other" }, ini.GetSectionNames());

            // A free name is 32 letters or digits and is not already a section.
            string free = ini.GetFreeSectionName();
            Assert.Matches("^[A-Za-z0-9]{32}$", free);
            Assert.False(ini.CheckSection(free));
        }

        [Fact]
        public void LogModuleWritesMessagesWithinItsLevel()
        {
            string file = Path.Combine(dir, "app.log");
            // The log file is read only after the using block has disposed the module.
            using (LogModuleIntegrate log = new LogModuleIntegrate(LogModuleIntegrate.LogModuleDllName))
            {
                // This line is logged before InitializeLog and must not appear. The file ends up
                // with exactly two lines.
                log.LogMessage("dropped before init", PLogFileLevel.PLogFileAll);
                // At Normal level the Release and Normal lines are written, while the Trace and
                // Test lines are filtered out, including one sent through the interface.
                Assert.True(log.InitializeLog(file, PLogFileLevel.PLogFileNormal, false));
                log.LogMessage("release line", PLogFileLevel.PLogFileRelease);
                log.LogMessage("trace line", PLogFileLevel.PLogFileTrace);
                ILogMethods asInterface = log;
                asInterface.LogContext("normal line", "POS 3", PLogFileLevel.PLogFileNormal);
                asInterface.LogMessage("test line", PLogFileLevel.PLogFileTest);
            }

            string[] lines = File.ReadAllLines(file);
            Assert.Equal(2, lines.Length);
            // Each line has a timestamp with milliseconds, then the level in brackets. LogContext
            // adds its context in brackets before the message.
            Assert.Matches(@"^\d{4}-\d\d-\d\d \d\d:\d\d:\d\d\.\d{3} \[RELEASE\] release line$", lines[0]);
            Assert.EndsWith("[NORMAL] [POS 3] normal line", lines[1]);
        }

        [Fact]
        public void LogModuleByDayNameAndFailures()
        {
            using (LogModuleIntegrate log = new LogModuleIntegrate(LogModuleIntegrate.LogModuleDllName))
            {
                // With the by-day flag set, the current date in yyyy-MM-dd form is inserted into
                // the file name, as the dayFile path checked below expects.
                Assert.True(log.InitializeLog(Path.Combine(dir, GlobalConst.CONFIG_LOGNAME_CONST), PLogFileLevel.PLogFileTrace, true));
                log.LogMessage("hello", PLogFileLevel.PLogFileAll);
                // Re-initializing into a folder that does not exist returns false. The earlier day
                // file still holds "hello".
                Assert.False(log.InitializeLog(Path.Combine(dir, "no/such/folder.log"), PLogFileLevel.PLogFileTrace, false));
            }

            string dayFile = Path.Combine(dir, "config-" + DateTime.Now.ToString("yyyy-MM-dd") + ".log");
            Assert.Contains("hello", File.ReadAllText(dayFile));
            // Loading a module that cannot be found throws a plain Exception.
            Assert.Throws<Exception>(() => new LogModuleIntegrate("NoSuchModule.dll"));
        }

        [Fact]
        public void NativeMethodsLoadAndFreeTheLogModule()
        {
            // The module handle comes back as a long, and 0 signals a failed load, as the last
            // assertion shows.
            long module = NativeMethods.LoadLibraryCS(LogModuleIntegrate.LogModuleDllName);

            Assert.True(module > 0);
            Assert.NotEqual(IntPtr.Zero, NativeMethods.GetProcAddressCS(module, "LogContext"));
            Assert.Equal(IntPtr.Zero, NativeMethods.GetProcAddressCS(module, "NoSuchExport"));
            // After the failed export lookup, the test expects the last error code, read through
            // IniFile.GetLastError, to be 127.
            Assert.Equal(127, IniFile.GetLastError());
            Assert.True(NativeMethods.FreeLibraryCS(module));
            // Freeing the same handle a second time fails.
            Assert.False(NativeMethods.FreeLibraryCS(module));
            Assert.Equal(0, NativeMethods.LoadLibraryCS("NoSuchModule.dll"));
        }

        [Fact]
        public void NativeMethodsProfileWrappers()
        {
            string path = Path.Combine(dir, "n.ini");
            NativeMethods.WritePrivateProfileStringCS("S", "K", "V", path);
            // A capacity of 2 holds the one-character value plus its terminator. The call returns
            // the number of characters copied, 1.
            var sb = new System.Text.StringBuilder(2);

            Assert.Equal(1, NativeMethods.GetPrivateProfileStringCS("S", "K", "", sb, sb.Capacity, path));
            Assert.Equal("V", sb.ToString());
        }

        [Fact]
        public void LicenceLibraryRefuses()
        {
            // Every licence call is expected to return nonzero for this machine's signature, and
            // the out values stay zero.
            uint instCode, mode, count, expire;
            string sig = SoftKey.GetHardwareSignature();

            Assert.NotEqual(0, SoftKey.GetInstCode("Rendanex", sig, out instCode));
            Assert.Equal(0u, instCode);
            Assert.NotEqual(0, SoftKey.CheckLite("Rendanex", sig, 12345));
            Assert.NotEqual(0, SoftKey.Read("Rendanex", sig, out mode, out count, out expire));
            Assert.Equal(0u, mode + count + expire);
            Assert.NotEqual(0, SoftKey.Write("Rendanex", sig, "key"));
            Assert.NotEqual(0, SoftKey.WriteEx("Rendanex", sig, 1, 1, 1, 1));
        }
    }
}
