/*
 * Tests that the order enablement provider, once its data is complete after a logon as trader1,
 * answers per account which instruments may be traded and which order type, duration and modifier
 * combinations are supported. Through its ISymbolEnablementProvider side it also answers which
 * instruments get quotes and DOM. Each expected answer is one fixed case for accounts 500101 and
 * 500102.
 */
using System;
using System.Threading;
using QUAREVIA.Market.Domain.Data;
using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.DataAccess.Gateway.Protocol.Enablements;
using QUAREVIA.Trader.Domain.Instruments.Data.Metadata;
using QUAREVIA.Trader.Domain.Instruments.SymbolEnablement;
using QUAREVIA.Trader.Domain.OrderRouting.OrderEnablement;
using Xunit;

namespace QUAREVIA.Trader.Api.Tests
{
    /// <summary>
    /// After a logon the enablement provider answers, as the stand-in gateway's gateway.txt says, which instruments and
    /// order types an account may trade and whether a symbol is enabled for quotes, DOM and trading.
    /// </summary>
    public sealed class EnablementsTests : IDisposable
    {
        private readonly StandInLogon _logon = new StandInLogon();

        public void Dispose()
        {
            _logon.Dispose();
        }

        [Fact]
        public void TheProviderEnablesTheInstrumentsAndOrdersOfTheDataFileAndRefusesOthers()
        {
            Assert.Null(_logon.Logon("trader1", "secret1").Exception);
            IOrderEnablementProvider provider = ComponentHome<IOrderEnablementProvider>.GetComponent();
            // The provider fills in after the logon, so its answers are read only once
            // DataComplete is set, or the test fails after StandInLogon.Wait.
            Assert.True(SpinWait.SpinUntil(() => provider.DataComplete, StandInLogon.Wait));
            // The same provider object answers the symbol checks, so this cast must hold.
            var symbols = (ISymbolEnablementProvider)provider;

            Assert.Equal(new[] { "F.US.EP", "F.US.ZN" }, provider.GetTradableInstruments(new[] { 500101 }));
            Assert.True(symbols.IsSymbolEnabledForTrading(500101, "F.US.EP"));
            // F.US.ZN is tradable for 500101 but not for 500102, so enablement is per account.
            Assert.False(symbols.IsSymbolEnabledForTrading(500101, "F.US.CL"));
            Assert.False(symbols.IsSymbolEnabledForTrading(500102, "F.US.ZN"));

            ContractEnablement ep = provider.GetContractEnablement(500101, "F.US.EP");
            // For this account and instrument, limit orders take GTC, market orders only DAY, and
            // stop orders are not supported at all.
            Assert.True(ep.GetOrderTypeEnablements(EnablementsOrderType.Limit).IsSupported(EnablementsOrderDuration.GTC, EnablementsOrderModifier.WITHOUTINSTRUCTIONS));
            Assert.True(ep.GetOrderTypeEnablements(EnablementsOrderType.Market).IsSupported(EnablementsOrderDuration.DAY, EnablementsOrderModifier.WITHOUTINSTRUCTIONS));
            Assert.False(ep.GetOrderTypeEnablements(EnablementsOrderType.Market).IsSupported(EnablementsOrderDuration.GTC, EnablementsOrderModifier.WITHOUTINSTRUCTIONS));
            Assert.False(ep.GetOrderTypeEnablements(EnablementsOrderType.Stop).TradingSupported);

            // Asked with the contract symbol F.US.EPZ26, the checks are expected to pass for the
            // enabled instrument F.US.EP.
            Assert.True(symbols.IsInstrumentEnabledForRealtimeQuotes(metadata("F.US.EPZ26")));
            Assert.True(symbols.IsInstrumentEnabledForDom(metadata("F.US.EPZ26")));
            Assert.False(symbols.IsInstrumentEnabledForDom(metadata("F.US.ZN")));
            Assert.False(symbols.IsInstrumentEnabledForRealtimeQuotes(metadata("F.US.NQ")));
        }

        private static InstrumentMetadata metadata(string symbol)
        {
            // Only the symbol varies, repeated in three name fields; every other argument is fixed
            // or default.
            return new InstrumentMetadata(1, 1, 1u, symbol, symbol, symbol, null, null, "USD", default(HighLowRule), default(InstrumentType), false, false, 2, default(DisplayScale), true, 0, 0);
        }
    }
}
