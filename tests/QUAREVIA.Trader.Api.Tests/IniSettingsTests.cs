/*
 * Checks the settings classes that keep ini files in the folder an IPathProvider gives.
 * TempSettingsFolder gives each test a new temp folder; the constructor loads the framework for
 * the logger, and Dispose stops and shuts it down, then deletes the folder with its contents.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.Core.Logger;
using QUAREVIA.Trader.DataAccess.Utility;
using Xunit;

namespace QUAREVIA.Trader.Api.Tests
{
    public sealed class IniSettingsTests : IDisposable
    {
        private readonly TempSettingsFolder _settings = new TempSettingsFolder();

        public IniSettingsTests()
        {
            Synchronizer.Context = new SynchronizationContext();
            ComponentManager.LoadDefault();
        }

        public void Dispose()
        {
            ComponentManager.Stop();
            ComponentManager.Shutdown();
            Directory.Delete(_settings.SettingsFolder, true);
        }

        [Fact]
        public void ApplicationIdIsKeptInTheApplicationSettingsFile()
        {
            ILogger logger = LoggerHome.GetComponent();
            // With the folder gone, ApplicationId reads as empty, and setting it must create the
            // folder again.
            Directory.Delete(_settings.SettingsFolder);
            Assert.Equal(string.Empty, new ApplicationSettings(_settings, logger).ApplicationId);

            // Each ApplicationSettings is a new object, so the value read back must come from
            // ApplicationSettings.ini.
            new ApplicationSettings(_settings, logger).ApplicationId = "trader-42";

            Assert.Equal("trader-42", new ApplicationSettings(_settings, logger).ApplicationId);
            // The file holds just the one key=value line, with no section header.
            Assert.Equal(new[] { "ApplicationId=trader-42" }, File.ReadAllLines(Path.Combine(_settings.SettingsFolder, "ApplicationSettings.ini")));
        }

        [Fact]
        public void ReaderPassesOnlyWellFormedEnabledLines()
        {
            string file = Path.Combine(_settings.SettingsFolder, "servers.ini");
            // Keys and values are trimmed; blank lines, lines without "=", an empty key, an empty
            // value and a value starting with ":" are skipped.
            File.WriteAllLines(file, new[] { " Gateway = 127.0.0.1 ", "", "no delimiter", "=orphan value", "Empty=", "Ims=:127.0.0.2", "Port=2823" });
            var pairs = new List<string>();

            new IniFileReader(file, LoggerHome.GetComponent()).Read((key, value) =>
            {
                pairs.Add(key + "|" + value);
                return true;
            });

            Assert.Equal(new[] { "Gateway|127.0.0.1", "Port|2823" }, pairs);
        }

        private sealed class TempSettingsFolder : IPathProvider
        {
            /// <summary>
            /// Created at construction, so the folder exists before the framework or a test uses
            /// it.
            /// </summary>
            private readonly string _folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "ini-" + Guid.NewGuid())).FullName;

            public string LogFilesFolder
            {
                // A subfolder that this class doesn't create.
                get { return Path.Combine(_folder, "log"); }
            }

            public string SettingsFolder
            {
                get { return _folder; }
            }
        }
    }
}
