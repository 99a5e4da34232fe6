/*
 * Checks the component framework's lifecycle: LoadDefault builds and starts the configured
 * components, Stop and Shutdown end them, and a configuration without a unity section is refused.
 * The constructor sets Synchronizer.Context before each test. The assembly attribute turns off
 * parallel test runs, since ComponentManager is static state that every test in the assembly
 * shares.
 */
using System.Configuration;
using System.IO;
using System.Threading;
using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.Core.Logger;
using QUAREVIA.Trader.Core.Utility;
using Unity;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace QUAREVIA.Trader.Api.Tests
{
    public class FrameworkStartTests
    {
        public FrameworkStartTests()
        {
            // xUnit runs the constructor for each test, so every test starts with a fresh context
            // set before its LoadDefault.
            Synchronizer.Context = new SynchronizationContext();
        }

        [Fact]
        public void LoadDefaultBuildsTheConfiguredComponentsAndStopEndsThem()
        {
            ComponentManager.LoadDefault();
            try
            {
                Assert.True(ComponentManager.IsStarted);
                Assert.True(ComponentHome<IThrottleTimerFactory>.IsComponentConfigured());
                // Two calls giving the same instance show the logger is one shared component.
                Assert.Same(LoggerHome.GetComponent(), LoggerHome.GetComponent());
            }
            finally
            {
                // Stop then Shutdown run in finally, so a failed assertion doesn't leave the
                // framework started for the next test.
                ComponentManager.Stop();
                ComponentManager.Shutdown();
            }
            Assert.False(ComponentManager.IsStarted);
        }

        [Fact]
        public void LoggerWritesToTheFolderOfThePathProvider()
        {
            ComponentManager.LoadDefault();
            try
            {
                ILogger logger = LoggerHome.GetComponent();
                string line = "logger line " + System.Guid.NewGuid();
                logger.Info(line);

                string folder = ComponentManager.Container.Resolve<IPathProvider>("PathProvider").LogFilesFolder;
                // The log file name has a suffix, hence the wildcard; WaitForText is used because
                // the line can reach the file only after Info returns.
                Assert.True(LogFiles.WaitForText(folder, "QUAREVIA.Trader.Api.log.*", line), "the line did not reach " + folder);

                // a log older than the kept days is deleted when the Logger starts
                string oldLog = Path.Combine(folder, "QUAREVIA.Trader.Api.log.20000101");
                File.WriteAllText(oldLog, line);
                // Forty days back puts the file past the days the logger keeps, so the restart
                // below must delete it.
                File.SetLastWriteTime(oldLog, System.DateTime.Today.AddDays(-40));
                ComponentManager.Stop();
                ComponentManager.Shutdown();
                // Reloading starts the Logger again, which is when logs past the kept days are
                // removed.
                ComponentManager.LoadDefault();
                Assert.False(File.Exists(oldLog));
            }
            finally
            {
                ComponentManager.Stop();
                ComponentManager.Shutdown();
            }
        }

        [Fact]
        public void LoadConfigurationWithoutUnitySectionFails()
        {
            string file = Path.GetTempFileName();
            File.WriteAllText(file, "<?xml version=\"1.0\"?><configuration><appSettings /></configuration>");

            // The temp file has appSettings but no unity section, so LoadConfiguration must throw
            // and leave the framework not started.
            var error = Assert.Throws<ConfigurationErrorsException>(() => ComponentManager.LoadConfiguration(file));

            Assert.Contains("No 'unity' section found", error.Message);
            Assert.False(ComponentManager.IsStarted);
        }
    }
}
