/*
 * Checks IniFile against real files: written values read back, lookups ignore case, defaults come
 * back and can be stored, and a hand-written file parses as the Windows profile functions parse
 * it. Each test instance has its own temp path, deleted in Dispose.
 */
using System;
using System.IO;
using System.Linq;
using QUAREVIA.Framework.Core.Utility;
using Xunit;

namespace QUAREVIA.Trader.Api.Tests
{
    public class IniFileTests : IDisposable
    {
        private readonly string _path = Path.Combine(Path.GetTempPath(), "inifile-" + Guid.NewGuid().ToString("N") + ".ini");

        public void Dispose()
        {
            File.Delete(_path);
        }

        [Fact]
        public void WrittenValuesReadBackAndMissingOnesGiveTheDefault()
        {
            var ini = new IniFile(_path, true);

            ini.WriteValue("Server", "Address", "127.0.0.1");
            ini.WriteValue("Server", "Port", "4711");
            ini.WriteValue("Log", "Enabled", "yes");
            // Section and key differ from the earlier write only in case, so this overwrites Port
            // with 4712 instead of adding a key.
            ini.WriteValue("server", "PORT", "4712");

            // Lookups ignore the case of section and key.
            Assert.Equal("127.0.0.1", ini.ReadValue("SERVER", "address"));
            Assert.Equal(4712, ini.ReadIntValue("Server", "Port", 0));
            Assert.True(ini.ReadBoolValue("Log", "Enabled", false));
            Assert.Equal("none", ini.ReadValue("Server", "Proxy", "none"));
            Assert.Equal(7, ini.ReadIntValue("Missing", "Port", 7));
            // Sections come back in file order, spelled as first written.
            Assert.Equal(new[] { "Server", "Log" }, ini.GetSections());
            var server = ini.GetKeysAndValues("server");
            Assert.Equal(2, server.Count);
            Assert.Equal("4712", server["port"]);
            // The file keeps the first-written spelling, ends lines with \n and puts an empty line
            // between sections.
            Assert.Equal("[Server]\nAddress=127.0.0.1\nPort=4712\n\n[Log]\nEnabled=yes\n", File.ReadAllText(_path));
        }

        [Fact]
        public void DefaultsAreStoredWithTheMarkerAndFollowTheCodeUntilAValueIsSet()
        {
            var ini = new IniFile(_path, true);

            // With UpdateOrCreateDefaultsInFile the default is stored with a leading colon, ":30"
            // here, marking it as a default.
            Assert.Equal(30, ini.ReadIntValue("Timeouts", "Logon", 30, IniFileOptions.UpdateOrCreateDefaultsInFile));
            Assert.Equal(":30", ini.GetKeysAndValues("Timeouts")["Logon"]);
            // A later read with another default replaces a stored default, so the file follows the
            // default in the code.
            Assert.Equal(45, ini.ReadIntValue("Timeouts", "Logon", 45, IniFileOptions.UpdateOrCreateDefaultsInFile));
            Assert.Equal(":45", ini.GetKeysAndValues("Timeouts")["Logon"]);

            ini.WriteValue("Timeouts", "Logon", "60");
            // Once a plain value is written it wins over the default passed in, and the stored
            // value has no colon.
            Assert.Equal(60, ini.ReadIntValue("Timeouts", "Logon", 45, IniFileOptions.UpdateOrCreateDefaultsInFile));
            Assert.Equal("60", ini.GetKeysAndValues("Timeouts")["Logon"]);
        }

        [Fact]
        public void ReadsAHandWrittenFileAsWindowsDoes()
        {
            var keys = string.Concat(Enumerable.Range(0, 200).Select(i => "Key" + i + "=Value" + i + "\r\n"));
            // Builds a file with a key before any section, comments, a spaced section name, quoted
            // values, 200 keys and a repeated section.
            File.WriteAllText(_path, "Orphan=before any section\r\n; comment\r\n[ Quoted ]\r\n  Name = \"  spaced  \" \r\n" +
                                     "Single='x'\r\n;Hidden=1\r\n[Large]\r\n" + keys + "[Quoted]\r\nName=second section\r\n");
            var ini = new IniFile(_path);

            // Surrounding quotes are stripped and the spaces inside them kept while those outside
            // are trimmed; the Name of the second [Quoted] is not the one read.
            Assert.Equal("  spaced  ", ini.ReadValue("Quoted", "Name"));
            Assert.Equal("x", ini.ReadValue("Quoted", "Single"));
            // A line starting with ; is a comment, so Hidden is missing and the default comes
            // back.
            Assert.Equal("-", ini.ReadValue("Quoted", "Hidden", "-"));
            // The key before any section adds no section, "[ Quoted ]" is trimmed to Quoted and
            // the repeated section is listed twice.
            Assert.Equal(new[] { "Quoted", "Large", "Quoted" }, ini.GetSections());
            var large = ini.GetKeysAndValues("Large");
            Assert.Equal(200, large.Count);
            Assert.Equal("Value199", large["Key199"]);

            ini.WriteValue("Large", "Long", new string('v', 300));
            // A 300-character value reads back cut to 254 characters.
            Assert.Equal(new string('v', 254), ini.ReadValue("Large", "Long"));
        }
    }
}
