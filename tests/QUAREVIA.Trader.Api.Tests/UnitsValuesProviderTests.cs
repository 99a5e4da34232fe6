/*
 * Each test writes a Units.xml into a fresh temporary folder, loads the component set and takes
 * the units provider from it. LoadUnitsXml fills only the tentative values, and GetLotsInUnit
 * answers from applied values only, which LoadUnitsXmlAndApply sets. After an apply, a rewrite of
 * the file raises FileChanged and the new value is applied without another call. A malformed file
 * or bad rows raise ErrorOccurred with readable messages and leave the applied values as they
 * were. Dispose resets the provider, stops the components and deletes the folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.Core.Utility;
using QUAREVIA.Trader.Domain.Instruments.Units;
using Xunit;

namespace QUAREVIA.Trader.Api.Tests
{
    public class UnitsValuesProviderTests : IDisposable
    {
        /// <summary>
        /// A unique folder per instance keeps tests from touching each other's files.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "units-" + Guid.NewGuid().ToString("N"));
        private readonly string _file;
        private readonly IUnitsValuesProvider _provider;

        public UnitsValuesProviderTests()
        {
            Synchronizer.Context = new SynchronizationContext();
            Directory.CreateDirectory(_folder);
            _file = Path.Combine(_folder, "Units.xml");
            ComponentManager.LoadDefault();
            _provider = ComponentHome<IUnitsValuesProvider>.GetComponent();
        }

        public void Dispose()
        {
            // Reset runs while the component is still live, before Stop and Shutdown.
            _provider.Reset();
            ComponentManager.Stop();
            ComponentManager.Shutdown();
            Directory.Delete(_folder, true);
        }

        private void write(string units)
        {
            // Wraps the given rows in the Units root element and overwrites the whole file each
            // time.
            File.WriteAllText(_file, "<?xml version=\"1.0\"?><Units>" + units + "</Units>");
        }

        [Fact]
        public void AppliedFileAnswersLotsInUnitByGatewaySymbolOrCommodity()
        {
            write("<Unit Commodity=\"F.US.EP\" LotsInUnit=\"5\" /><Unit Commodity=\"CUR:T-BOND\" LotsInUnit=\"10\" />");
            int applied = 0;
            // Counts UnitsApplied to show that one apply raises it exactly once.
            _provider.UnitsApplied += () => ++applied;

            _provider.LoadUnitsXmlAndApply(_file);

            Assert.Equal(1, applied);
            Assert.True(_provider.IsValid);
            Assert.True(_provider.IsFileAlreadyLoaded(_file));
            // Worked: F.US.EPZ26 finds the F.US.EP row and gives 5; T-BOND gives 10 with or
            // without the CUR: prefix; F.US.CLZ26 has no row and gives null.
            Assert.Equal(5, _provider.GetLotsInUnit("F.US.EPZ26"));
            Assert.Equal(10, _provider.GetLotsInUnit("T-BOND"));
            Assert.Equal(10, _provider.GetLotsInUnit("CUR:T-BOND"));
            Assert.Null(_provider.GetLotsInUnit("F.US.CLZ26"));
        }

        [Fact]
        public void LoadedValuesWaitToBeAppliedAndAChangedFileIsLoadedAgain()
        {
            write("<Unit Commodity=\"F.US.EP\" LotsInUnit=\"5\" />");
            _provider.LoadUnitsXml(_file);
            Assert.True(_provider.TentativeIsValid);
            Assert.Single(_provider.GetAllTentativeUnitsItems());
            // Loaded but not applied, so the lookup still finds nothing.
            Assert.Null(_provider.GetLotsInUnit("F.US.EP"));

            _provider.LoadUnitsXmlAndApply(_file);
            var changed = new ManualResetEventSlim();
            // The handler is attached after the apply and before the rewrite; the reload runs on
            // its own, so the loop below polls for up to five seconds until the value reads 20.
            _provider.FileChanged += changed.Set;
            write("<Unit Commodity=\"F.US.EP\" LotsInUnit=\"20\" />");

            Assert.True(changed.Wait(5000));
            var watch = Stopwatch.StartNew();
            while (_provider.GetLotsInUnit("F.US.EP") != 20 && watch.ElapsedMilliseconds < 5000)
            {
                Thread.Sleep(20);
            }
            Assert.Equal(20, _provider.GetLotsInUnit("F.US.EP"));
        }

        [Fact]
        public void MalformedFileRaisesErrorAndKeepsTheAppliedValues()
        {
            write("<Unit Commodity=\"F.US.EP\" LotsInUnit=\"5\" />");
            _provider.LoadUnitsXmlAndApply(_file);
            string errorFile = null, error = null;
            _provider.ErrorOccurred += (file, message) => { errorFile = file; error = message; };

            // Truncated XML: the error names the file and says "incorrect format", the tentative
            // values turn invalid, and the applied 5 stays.
            File.WriteAllText(_file, "<Units><Unit Commodity=");
            _provider.LoadUnitsXmlAndApply(_file);

            Assert.Equal(_file, errorFile);
            Assert.Contains("incorrect format", error);
            Assert.False(_provider.TentativeIsValid);
            Assert.Equal(5, _provider.GetLotsInUnit("F.US.EP"));
        }

        [Fact]
        public void InvalidRowsAreNamedInTheError()
        {
            // Rows with zero lots, a repeated commodity, an empty name and a name with two colons
            // are all reported in one message.
            write("<Unit Commodity=\"F.US.EP\" LotsInUnit=\"0\" /><Unit Commodity=\"F.US.CL\" LotsInUnit=\"2\" />" +
                  "<Unit Commodity=\"F.US.CL\" LotsInUnit=\"3\" /><Unit Commodity=\"\" LotsInUnit=\"3\" />" +
                  "<Unit Commodity=\"A:B:C\" LotsInUnit=\"3\" />");
            string error = null;
            _provider.ErrorOccurred += (file, message) => error = message;

            _provider.LoadUnitsXml(_file);

            Assert.False(_provider.TentativeIsValid);
            Assert.Contains("Invalid lots in unit for: F.US.EP", error);
            Assert.Contains("more than once: F.US.CL", error);
            Assert.Contains("A commodity name is empty", error);
            Assert.Contains("Invalid commodity names: A:B:C", error);
        }
    }
}
