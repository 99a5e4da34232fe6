/*
 * Logs on, waits until the margin provider holds account 500101, and reads that account's margins
 * through OnContext on the components' synchronization context. MarginsTests checks the first
 * values and an update after the gateway changes the balance. MarginInquiryTimeoutTests shortens
 * the collateral inquiry timeout before its logon and puts the value back in Dispose, so the
 * shared Configuration does not carry over into other tests.
 */
using System;
using System.Threading;
using QUAREVIA.StandInServers;
using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.Core.Config;
using QUAREVIA.Trader.Domain.OrderRouting.EnvironmentChange;
using QUAREVIA.Trader.Domain.OrderRouting.Margins;
using Xunit;

namespace QUAREVIA.Trader.Api.Tests
{
    /// <summary>
    /// After a logon the margin provider reports an account's total margin, purchasing power, collateral, OTE and MVO
    /// from the stand-in gateway's collateral report, and updates them when the stand-in's balance changes.
    /// </summary>
    public sealed class MarginsTests : IDisposable
    {
        private readonly StandInLogon _logon = new StandInLogon();

        public void Dispose()
        {
            _logon.Dispose();
        }

        [Fact]
        public void TheProviderReportsTheMarginsAndUpdatesThemWhenTheBalanceChanges()
        {
            Assert.Null(_logon.Logon("trader1", "secret1").Exception);
            // Set on the mediator component before the margins start updating, so the value
            // applies to the balance change made below.
            ComponentHome<IEnvironmentChangeMediator>.GetComponent().AggregateTimeout = 50;
            IMarginProvider provider = ComponentHome<IMarginProvider>.GetComponent();
            IMarginInfo margin = null;
            // GetMarginInfoByAccountId returns null until the provider knows the account; the
            // assignment inside the lambda keeps the first non-null result for the test.
            Assert.True(SpinWait.SpinUntil(() => (margin = provider.GetMarginInfoByAccountId(500101)) != null, StandInLogon.Wait));
            int changes = 0;
            // Send blocks until the handler is attached and updates are started on the context, so
            // both are in place before the next wait begins.
            _logon.Context.Send(state =>
            {
                margin.Changed += () => changes++;
                margin.StartAutomaticDataUpdate();
            }, null);

            Assert.True(SpinWait.SpinUntil(() => onContext(() => margin.IsDataAvailable && margin.PurchasingPower.HasValue), StandInLogon.Wait));
            // The order is total margin, purchasing power, collateral balance, OTE and MVO: a
            // margin of 12000, and 68000 for both purchasing power and collateral.
            Assert.Equal(new decimal?[] { 12000m, 68000m, 68000m, 0m, 0m }, onContext(() => new[] { margin.TotalMarginValue, margin.PurchasingPower, margin.CollateralBalance, margin.Ote, margin.Mvo }));

            // Only purchasing power is changed to 60000 on the gateway, yet the collateral balance
            // is expected to show the same 60000.
            _logon.Servers.Gateway.ChangeBalance(500101, "USD", "purchasingpower", 60000m);

            Assert.True(SpinWait.SpinUntil(() => onContext(() => margin.PurchasingPower == 60000m), StandInLogon.Wait));
            Assert.Equal(60000m, onContext(() => margin.CollateralBalance));
            // At least two Changed events are expected, one for the first data and one for the
            // update; more may come.
            Assert.True(onContext(() => changes) >= 2);
        }

        /// <summary>A value read on the components' synchronization context, where they change it.</summary>
        internal static T OnContext<T>(StandInLogon logon, Func<T> read)
        {
            // Send runs read to the end before it returns, so value is set when it is returned.
            T value = default(T);
            logon.Context.Send(state => value = read(), null);
            return value;
        }

        private T onContext<T>(Func<T> read)
        {
            return OnContext(_logon, read);
        }
    }

    /// <summary>
    /// A collateral inquiry the gateway leaves unanswered ends after the configured timeout and is sent again; the margins
    /// stay unavailable until an inquiry is answered.
    /// </summary>
    public sealed class MarginInquiryTimeoutTests : IDisposable
    {
        private readonly StandInLogon _logon;

        public MarginInquiryTimeoutTests()
        {
            // 0.3, against the 10.0 put back in Dispose, lets an unanswered inquiry time out well
            // within StandInLogon.Wait.
            Configuration.CollateralInquiryRequestTimeout = 0.3; // read when the margin provider is made
            _logon = new StandInLogon();
        }

        public void Dispose()
        {
            _logon.Dispose();
            // Put back after the logon is disposed, so providers made later are built with it.
            Configuration.CollateralInquiryRequestTimeout = 10.0;
        }

        [Fact]
        public void AnUnansweredInquiryEndsAfterTheTimeoutAndIsSentAgain()
        {
            // Set before the logon, so even the first collateral inquiry goes unanswered.
            _logon.Servers.Gateway.LeaveUnanswered(GatewayStandIn.CollateralInquiry);
            Assert.Null(_logon.Logon("trader1", "secret1").Exception);
            IMarginProvider provider = ComponentHome<IMarginProvider>.GetComponent();
            IMarginInfo margin = null;
            Assert.True(SpinWait.SpinUntil(() => (margin = provider.GetMarginInfoByAccountId(500101)) != null, StandInLogon.Wait));
            _logon.Context.Send(state =>
            {
                margin.Changed += () => { };
                margin.StartAutomaticDataUpdate();
            }, null);

            // A positive UnansweredCount shows that an inquiry reached the gateway and was held;
            // with no answer the margins must still be unavailable.
            Assert.True(SpinWait.SpinUntil(() => _logon.Servers.Gateway.UnansweredCount > 0, StandInLogon.Wait));
            Assert.False(MarginsTests.OnContext(_logon, () => margin.IsDataAvailable));

            // false lets later inquiries be answered; data can then only come from the inquiry
            // that is sent again after the timeout.
            _logon.Servers.Gateway.LeaveUnanswered(GatewayStandIn.CollateralInquiry, false);

            Assert.True(SpinWait.SpinUntil(() => MarginsTests.OnContext(_logon, () => margin.IsDataAvailable && margin.PurchasingPower.HasValue), StandInLogon.Wait));
            Assert.Equal(12000m, MarginsTests.OnContext(_logon, () => margin.TotalMarginValue));
        }
    }
}
