/*
 * Exercises the local configurator with the framework loaded in each test's constructor; Dispose
 * removes the test's PersonalLocal setting before stopping and shutting down. Every test uses a
 * setting name made unique by a GUID, so values left in the shared settings files by other runs
 * don't collide. restartFramework stops, shuts down and reloads the framework, so values read
 * afterwards have come through a full stop and reload.
 */
using System;
using System.IO;
using System.Threading;
using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.DataAccess.Configuration;
using QUAREVIA.Trader.DataAccess.Utility;
using Xunit;

namespace QUAREVIA.Trader.Api.Tests
{
    /// <summary>
    /// The "LocalConfigurator" component stores settings in the files of the settings folder and reads them back.
    /// </summary>
    public sealed class LocalConfiguratorTests : IDisposable
    {
        private readonly string _name = "setting " + Guid.NewGuid().ToString("N");

        public LocalConfiguratorTests()
        {
            Synchronizer.Context = new SynchronizationContext();
            ComponentManager.LoadDefault();
        }

        public void Dispose()
        {
            configurator.Remove(StorageType.PersonalLocal, _name);
            ComponentManager.Stop();
            ComponentManager.Shutdown();
        }

        private static ILocalConfigurator configurator
        {
            // Resolved on each access, so after restartFramework it returns the component of the
            // reloaded framework.
            get { return ComponentHome<ILocalConfigurator>.GetComponent(); }
        }

        private static void restartFramework()
        {
            ComponentManager.Stop();
            ComponentManager.Shutdown();
            ComponentManager.LoadDefault();
        }

        [Fact]
        public void ASavedSettingIsReadBackAfterTheFrameworkRestarts()
        {
            configurator.Save(StorageType.PersonalLocal, _name, 42);

            restartFramework();

            Assert.Equal(42, configurator.Load(StorageType.PersonalLocal, _name));
            // ConfigurationSettings reads the same PersonalLocal storage, typed, and gives the
            // passed default for a missing name.
            Assert.Equal(42, ConfigurationSettings.GetPersonalLocalValue<int>(_name));
            Assert.Equal(7, ConfigurationSettings.GetPersonalLocalValue(_name + " missing", 7));
        }

        [Fact]
        public void ARemovedSettingIsGoneFromTheFile()
        {
            configurator.Save(StorageType.PersonalLocal, _name, "value");

            configurator.Remove(StorageType.PersonalLocal, _name);
            // Load after Remove and Reset must give null instead of the saved value.
            configurator.Reset();

            Assert.Null(configurator.Load(StorageType.PersonalLocal, _name));
        }

        [Fact]
        public void AnObjectIsStoredOnlyOnceItsTypeIsSupported()
        {
            var setting = new WindowPlacement { Left = 10, Title = "Orders" };

            // WindowPlacement is not yet a supported type for PersonalLocal, so Save throws.
            Assert.Throws<LocalConfiguratorException>(() => configurator.Save(StorageType.PersonalLocal, _name, setting, false));

            configurator.SupportType(StorageType.PersonalLocal, typeof(WindowPlacement));
            configurator.Save(StorageType.PersonalLocal, _name, setting, false);
            // Clearing the cache makes Load rebuild the object from storage, showing both
            // properties were stored.
            configurator.ResetCache(StorageType.PersonalLocal);

            var read = Assert.IsType<WindowPlacement>(configurator.Load(StorageType.PersonalLocal, _name));
            Assert.Equal(10, read.Left);
            Assert.Equal("Orders", read.Title);
        }

        [Fact]
        public void AnUnreadableStorageFileIsClearedWhenTheConfiguratorStarts()
        {
            configurator.Save(StorageType.ManualFills, _name, "fill", false);
            string file = configurator.GetFullFileName(StorageType.ManualFills);
            // Overwrites the ManualFills storage file with text that is no settings file.
            File.WriteAllText(file, "not a settings file");

            restartFramework();

            // After the restart the setting is gone and the file no longer holds the unreadable
            // text.
            Assert.Null(configurator.Load(StorageType.ManualFills, _name, false));
            Assert.DoesNotContain("not a settings file", File.ReadAllText(file));
        }

        public sealed class WindowPlacement
        {
            public int Left { get; set; }
            public string Title { get; set; }
        }
    }
}
