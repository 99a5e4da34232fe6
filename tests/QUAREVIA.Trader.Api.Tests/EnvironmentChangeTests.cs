/*
 * Drives environment changes from the gateway in _logon.Servers through a logged-on trader session
 * and checks the result on the trading components. Each test logs on first, pushes a change
 * through _logon.Servers.Gateway, then polls with SpinWait.SpinUntil for up to StandInLogon.Wait
 * until component state shows the change. Reads of component state go through onContext, which
 * hands them to MarginsTests.OnContext with the logon. The aggregation test registers
 * RecordingProcessor in the Unity container and restarts the mediator before logon, to see exactly
 * what the mediator hands to its processors.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.DataAccess.DataServer.Price;
using QUAREVIA.Trader.DataAccess.Gateway;
using QUAREVIA.Trader.DataAccess.Gateway.Protocol.OrderAction;
using QUAREVIA.Trader.Domain.OrderRouting.Account;
using QUAREVIA.Trader.Domain.OrderRouting.EnvironmentChange;
using QUAREVIA.Trader.Domain.OrderRouting.Order;
using Unity;
using Xunit;

namespace QUAREVIA.Trader.Api.Tests
{
    /// <summary>
    /// An environment change the stand-in gateway sends reaches the registered environment change processors through
    /// the mediator: the account manager queries the balances again and the margin provider its collateral report; the order
    /// manager drops the orders a statement closes and those of an account whose authorization is taken away.
    /// </summary>
    public sealed class EnvironmentChangeTests : IDisposable
    {
        /// <summary>
        /// Each test gets its own logon, disposed in Dispose; xUnit builds a new instance of the
        /// class for every test, so no session carries over.
        /// </summary>
        private readonly StandInLogon _logon = new StandInLogon();

        public void Dispose()
        {
            _logon.Dispose();
        }

        [Fact]
        public void ABalanceChangeRefreshesTheAccountSummaries()
        {
            Assert.Null(_logon.Logon("trader1", "secret1").Exception);
            // A short AggregateTimeout keeps the wait for the aggregated balance change well
            // inside StandInLogon.Wait.
            ComponentHome<IEnvironmentChangeMediator>.GetComponent().AggregateTimeout = 50;
            IAccountManager manager = ComponentHome<IAccountManager>.GetComponent();
            // GetAccount and the balance reads below assume the account list is filled and every
            // account reports IsInitialized, so both are awaited together.
            Assert.True(SpinWait.SpinUntil(() => manager.GetAccountList().Any() && manager.GetAccountList().All(a => a.IsInitialized), StandInLogon.Wait));
            IAccount account = manager.GetAccount(500101);
            // Confirms the starting USD balance of 100000 first, so the later 90000 can only come
            // from the refresh the change triggers.
            Assert.True(SpinWait.SpinUntil(() => onContext(() => usdBalance(account) == 100000m), StandInLogon.Wait));

            // The balance changes on the gateway side only; the client shows 90000 once the
            // environment change makes the account manager query the balances again.
            _logon.Servers.Gateway.ChangeBalance(500101, "USD", "balance", 90000m);

            Assert.True(SpinWait.SpinUntil(() => onContext(() => usdBalance(account) == 90000m), StandInLogon.Wait));
        }

        [Fact]
        public void ChangesWithinTheAggregateTimeoutAreDispatchedOnceAndUnknownTypesAreIgnored()
        {
            var recorder = new RecordingProcessor();
            ComponentManager.Container.RegisterInstance<IEnvironmentChangeProcessor>("Recorder", recorder);
            var mediator = ComponentHome<IEnvironmentChangeMediator>.GetComponent();
            ((IRunnableComponent)mediator).Stop();
            ((IRunnableComponent)mediator).Start();
            // A 300 window is wide enough for the three changes sent below to fall into one
            // aggregated dispatch.
            mediator.AggregateTimeout = 300;
            Assert.Null(_logon.Logon("trader1", "secret1").Exception);

            // The unknown type "no_such_change" must add nothing to the mask, while
            // current_day_balance and current_day_position add Balance and Position.
            _logon.Servers.Gateway.SendEnvironmentChange("trader1", "no_such_change");
            _logon.Servers.Gateway.SendEnvironmentChange("trader1", "current_day_balance");
            _logon.Servers.Gateway.SendEnvironmentChange("trader1", "current_day_position");

            // Waits for the first dispatch; Single below then fails if the changes were split over
            // more than one call.
            Assert.True(SpinWait.SpinUntil(() => recorder.Calls.Count > 0, StandInLogon.Wait));
            var call = recorder.Calls.Single();
            Assert.Equal(EnvironmentChangeMask.Balance | EnvironmentChangeMask.Position, call.Key);
            // The ids are sorted before comparing, so the order the mediator builds the list in
            // does not matter; both accounts of trader1 are expected.
            Assert.Equal(new[] { 500101, 500102 }, call.Value.OrderBy(id => id));
        }

        [Fact]
        public void AStatementRemovesTheAccountsFinishedOrdersAndALostAuthorizationAllOfThem()
        {
            Assert.Null(_logon.Logon("trader1", "secret1").Exception);
            IOrderManager orders = OrderManagerHome.GetComponent();
            var metrics = new OrderMetrics("test");
            // The limit buy at 6000 is expected to rest in the book and the market sell to fill,
            // giving one working and one finished order for the statement.
            var limit = new PlaceOrderMessage(500101, "F.US.EPZ26", 1, OrderSide.Buy, false, false, metrics, DateTime.UtcNow);
            limit.NewLimitOrder(ScaledPrice.CreateScaledPriceSafe(6000m), OrderDuration.Day);
            var market = new PlaceOrderMessage(500101, "F.US.EPZ26", 1, OrderSide.Sell, false, false, metrics, DateTime.UtcNow);
            market.NewMarketOrder(OrderDuration.Day, default(DateTime));
            // SynchronizationContext.Send runs the delegate synchronously on the logon's context,
            // so both actions are sent there, limit first.
            _logon.Context.Send(state => { orders.SendOrderAction(limit); orders.SendOrderAction(market); }, null);
            // Finds an order by its OrderGuid and account on the logon's context; it returns null
            // once the order manager has dropped the order, which the waits below rely on.
            Func<PlaceOrderMessage, IOrder> order = placed => onContext(() => orders.GetOrderBiz(new OrderKey(placed.OrderGuid, 500101)));
            Assert.True(SpinWait.SpinUntil(() => order(limit).State == OrderState.InOrderBook && order(market).State == OrderState.Filled, StandInLogon.Wait));

            // The statement must remove only the filled market order; the limit order stays
            // because it is still working.
            _logon.Servers.Gateway.SendStatement(500101);
            Assert.True(SpinWait.SpinUntil(() => order(market) == null, StandInLogon.Wait), "the statement did not remove the filled order");
            Assert.NotNull(order(limit));

            // Taking the authorization away removes every remaining order of the account, the
            // working limit order included.
            _logon.Servers.Gateway.ChangeAuthorization(500101, false);
            Assert.True(SpinWait.SpinUntil(() => order(limit) == null, StandInLogon.Wait), "the lost authorization did not remove the working order");
        }

        /// <summary>
        /// Single throws unless the account has exactly one USD summary; Balance is nullable, so a
        /// comparison with 100000m or 90000m is false while it is unset.
        /// </summary>
        private static decimal? usdBalance(IAccount account)
        {
            return account.GetAccountSummaryBizCollection().Single(s => s.CurrencySymbol == "USD").Data.Balance;
        }

        /// <summary>
        /// Reads run through MarginsTests.OnContext with this test's logon, the same context the
        /// logon's components work on.
        /// </summary>
        private T onContext<T>(Func<T> read)
        {
            return MarginsTests.OnContext(_logon, read);
        }

        private sealed class RecordingProcessor : IEnvironmentChangeProcessor
        {
            /// <summary>
            /// Each entry is one aggregated dispatch with its mask and account ids; the mediator
            /// fills it while the test thread reads Count.
            /// </summary>
            public readonly List<KeyValuePair<EnvironmentChangeMask, List<int>>> Calls = new List<KeyValuePair<EnvironmentChangeMask, List<int>>>();

            public void ProcessAggregatedEnvironmentChangeEvent(EnvironmentChangeMask environmentChangeMask, List<int> accountIdentifiersList)
            {
                Calls.Add(new KeyValuePair<EnvironmentChangeMask, List<int>>(environmentChangeMask, accountIdentifiersList));
            }

            /// <summary>
            /// Only the aggregated callback is recorded; the other callbacks stay empty because the
            /// aggregation test checks nothing else.
            /// </summary>
            public void ProcessStatementEvent(StatementExData data, HashSet<string> orders)
            {
            }

            public void ProcessCurrentDayCurrencyEvent(int fcm)
            {
            }

            public void ProcessAccountAuthorization(AccountAuthorizationData accountAuthData)
            {
            }
        }
    }
}
