/*
 * Each test instance builds its own StandInLogon, logs on as trader1 and takes the subscription
 * manager, then resolves symbols through it. The resolve helper wraps the callback API in a Waiter
 * that blocks until the callback or the timeout. The tests cover the metadata of a future and an
 * option, the error for an unknown symbol, lookup by a custom short name, and two pending requests
 * for one symbol ending with the same instrument object.
 */
using System;
using System.Threading;
using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.Domain.Instruments.Data;
using QUAREVIA.Trader.Domain.Instruments.Data.Metadata;
using QUAREVIA.Trader.Domain.Instruments.Subscription;
using Xunit;

namespace QUAREVIA.Trader.Api.Tests
{
    /// <summary>
    /// After a logon to the stand-in servers (in-process), the subscription manager resolves symbols through the
    /// IMS session: the instruments it calls back with carry the metadata of the stand-in's instruments.txt.
    /// </summary>
    public sealed class SymbolResolutionTests : IDisposable
    {
        /// <summary>
        /// Field initializers run before the constructor body, so the servers are up and the
        /// components loaded before Logon is called.
        /// </summary>
        private readonly StandInLogon _logon = new StandInLogon();
        private readonly ISubscriptionManager _subscriptionManager;

        public SymbolResolutionTests()
        {
            // A failed logon throws here and so fails every test, before any symbol is resolved.
            Assert.Null(_logon.Logon("trader1", "secret1").Exception);
            _subscriptionManager = ComponentHome<ISubscriptionManager>.GetComponent();
        }

        public void Dispose()
        {
            // xUnit creates and disposes one instance per test, so each test gets fresh servers
            // and components.
            _logon.Dispose();
        }

        [Fact]
        public void AFutureAndAnOptionResolveWithTheirMetadata()
        {
            InstrumentResolutionResponseEventArgs future = resolve("F.US.EPZ26", SymbolNameFormat.Gateway);
            InstrumentResolutionResponseEventArgs option = resolve("C.US.EPZ265000", SymbolNameFormat.Gateway);

            Assert.Null(future.Exception);
            var futureInstrument = Assert.IsAssignableFrom<IFutureInstrument>(future.Instrument);
            Assert.Equal("F.US.EPZ26", future.Instrument.FullNameInGatewayFormat);
            Assert.Equal(1001, future.InstrumentId);
            Assert.Equal(0.25m, future.Instrument.MinTickSize.DecimalPrice);
            Assert.Equal(12.5m, future.Instrument.TickValue.DecimalPrice);
            Assert.Equal("USD", future.Instrument.Currency);
            Assert.Equal(new DateTime(2026, 12, 18), futureInstrument.ExpirationDate);
            Assert.Equal(2026, futureInstrument.ContractYear);
            Assert.Equal(12, futureInstrument.ContractMonth);

            Assert.Null(option.Exception);
            var optionInstrument = Assert.IsAssignableFrom<IOptionInstrument>(option.Instrument);
            Assert.Equal(5000m, optionInstrument.StrikePrice.DecimalPrice);
            Assert.False(optionInstrument.IsPut);
            Assert.Equal(new DateTime(2026, 12, 18), optionInstrument.ExpirationDate);
            // The option's underlying id equals the future's id 1001, so the option is tied to
            // EPZ26.
            Assert.Equal(1001, optionInstrument.UnderlyingInstrumentId);
            Assert.Equal("USD", option.Instrument.Currency);
        }

        [Fact]
        public void AnUnknownSymbolCallsBackWithTheInvalidSymbolError()
        {
            InstrumentResolutionResponseEventArgs result = resolve("F.US.NOSUCH", SymbolNameFormat.Gateway);

            Assert.IsType<InvalidSymbolException>(result.Exception);
            // Even on failure the arguments echo the symbol that was asked for.
            Assert.Equal("F.US.NOSUCH", result.SafeProposedSymbol);
        }

        [Fact]
        public void ACustomNameResolvesByTheShortSymbol()
        {
            // In custom format the lower-case short name resolves to id 1001, the same instrument
            // as F.US.EPZ26.
            InstrumentResolutionResponseEventArgs shortName = resolve("epz26", SymbolNameFormat.Custom);

            Assert.Null(shortName.Exception);
            Assert.Equal(1001, shortName.InstrumentId);
        }

        [Fact]
        public void RequestsOfOneSymbolWaitingTogetherGetTheSameInstrument()
        {
            var first = new Waiter();
            var second = new Waiter();
            // Both requests are issued before either result is awaited, so both are pending at
            // once.
            _subscriptionManager.ProcessInstrumentResolutionRequest("F.US.CLF27", first.Callback, SymbolNameFormat.Gateway);
            _subscriptionManager.ProcessInstrumentResolutionRequest("F.US.CLF27", second.Callback, SymbolNameFormat.Gateway);

            IInstrument instrument = first.Result().Instrument;
            Assert.Same(instrument, second.Result().Instrument);
            // A third, later resolution returns the very same object, not an equal copy.
            Assert.Same(instrument, resolve("F.US.CLF27", SymbolNameFormat.Gateway).Instrument);
            Assert.Equal(0.01m, instrument.MinTickSize.DecimalPrice);
        }

        private InstrumentResolutionResponseEventArgs resolve(string symbol, SymbolNameFormat format)
        {
            var waiter = new Waiter();
            _subscriptionManager.ProcessInstrumentResolutionRequest(symbol, waiter.Callback, format);
            return waiter.Result();
        }

        /// <summary>
        /// Collects one callback: the result is stored before the event is set, so once Wait
        /// returns true, Result returns the stored value; a missed callback fails the test after
        /// StandInLogon.Wait.
        /// </summary>
        private sealed class Waiter
        {
            private readonly ManualResetEventSlim _done = new ManualResetEventSlim();
            private InstrumentResolutionResponseEventArgs _result;

            public void Callback(InstrumentResolutionResponseEventArgs result)
            {
                _result = result;
                _done.Set();
            }

            public InstrumentResolutionResponseEventArgs Result()
            {
                Assert.True(_done.Wait(StandInLogon.Wait), "the resolution did not call back");
                return _result;
            }
        }
    }
}
