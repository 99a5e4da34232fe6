using System;
using System.Linq;
using System.Threading;
using QUAREVIA.StandInServers;
using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.DataAccess.DataServer.Price;
using QUAREVIA.Trader.DataAccess.Gateway;
using Protocol = QUAREVIA.Trader.DataAccess.Gateway.Protocol;
using QUAREVIA.Trader.DataAccess.Gateway.Protocol.OrderAction;
using QUAREVIA.Trader.Domain.OrderRouting.BusinessObjects;
using QUAREVIA.Trader.Domain.OrderRouting.Order;
using QUAREVIA.Trader.Domain.OrderRouting.Queries;
using QUAREVIA.Trader.Domain.OrderRouting.Transaction;
using Xunit;

namespace QUAREVIA.Trader.Api.Tests
{
    /// <summary>
    /// The order manager's filtered and sorted order collections and its transaction collections follow the orders
    /// live, its cancel-orders report counts the working orders, and after a fresh logon the current-day order query brings
    /// back the orders placed before from the stand-in gateway's order book, as a historical order query does; a query the
    /// gateway fails is sent again when the orders are asked for again.
    /// </summary>
    public sealed class OrderCollectionsTests : IDisposable
    {
        /// <summary>
        /// All orders, filters, queries and reports in these tests use this one account.
        /// </summary>
        private const int ACCOUNT = 500101;
        /// <summary>
        /// Static, so one metrics object is shared by every order message these tests build.
        /// </summary>
        private static readonly OrderMetrics _metrics = new OrderMetrics("test");

        private readonly StandInLogon _logon = new StandInLogon();
        /// <summary>
        /// Reassigned by logon, so after a logoff and a new logon it is the new session's order
        /// manager.
        /// </summary>
        private IOrderManager _orders;

        public OrderCollectionsTests()
        {
            logon();
        }

        public void Dispose()
        {
            _logon.Dispose();
            GC.Collect(); // the collections of the test, which the order manager keeps weakly, no longer follow other tests' orders
            GC.WaitForPendingFinalizers();
        }

        [Fact]
        public void TheCollectionsAndTheCancelReportFollowTheOrdersLive()
        {
            // The account and in-order-book filters are joined with &; the expected order high,
            // low, bond further down shows that false puts higher prices first.
            IActiveCollection<IOrder> working = onContext(() => _orders.GetOrderBizCollection(
                new AccountIdOrderFilter(ACCOUNT) & new OrderStateFilter(OrderState.InOrderBook), new OrderSortByPrimaryPrice(false)));
            // Taken before any order is placed, so the acknowledgement of each placement lands in
            // it.
            ITransactionCollection transactions = onContext(() => _orders.GetTransactionBizCollection(new AccountIdTransactionFilter(ACCOUNT)));
            int reportChanges = 0;
            // The handler only counts events, and the end of the test checks a lower bound on that
            // count.
            _orders.CancelOrdersReportChanged += () => reportChanges++;

            // Two E-mini buys at different limits and one bond sell, so the E-mini report and the
            // all-instruments report give different counts.
            IOrder low = place("F.US.EPZ26", OrderSide.Buy, 5990m);
            IOrder high = place("F.US.EPZ26", OrderSide.Buy, 6000m);
            IOrder bond = place("F.US.ZNZ26", OrderSide.Sell, 115m);
            // Count is read directly on the test thread while the events fill the collection.
            waitFor(() => working.Count == 3, "the working orders are not in the collection");
            // 6000 comes before 5990 before 115, so the collection follows the price sort and not
            // the order of placement.
            Assert.Equal(new[] { high, low, bond }.Select(o => o.GuidFromClient), onContext(() => working.Select(o => o.GuidFromClient).ToArray()));
            // The E-mini report has 2 buys and 0 sells; the whole account has 2 buys and the 1
            // bond sell.
            assertReport(2, 0, 2, 1);

            cancel(high);
            // The cancelled order leaves the filtered collection once its state is no longer
            // InOrderBook.
            waitFor(() => working.Count == 2, "the cancelled order is still in the collection");
            Assert.Equal(new[] { low, bond }.Select(o => o.GuidFromClient), onContext(() => working.Select(o => o.GuidFromClient).ToArray()));
            // After the cancel, 1 E-mini buy is left, and the account has 1 buy and 1 sell.
            assertReport(1, 0, 1, 1);

            // A null price makes place build a market order; it fills and so never joins the
            // working collection, which stays at 2.
            IOrder market = place("F.US.EPZ26", OrderSide.Sell, null);
            waitFor(() => market.State == OrderState.Filled, "the market order did not fill");
            // The fill transaction is waited for apart from the order's Filled state, because the
            // two are checked independently.
            waitFor(() => onContext(() => transactions.Any(t => t.OrderGuid == market.GuidFromClient && t.Type == OrderTransactionType.Fill)), "the fill is not among the transactions");
            ITransaction[] all = onContext(() => transactions.ToArray());
            Assert.Equal(2, working.Count);
            Assert.Contains(all, t => t.OrderGuid == high.GuidFromClient && t.Type == OrderTransactionType.AckCancelled);
            // Four placements were acknowledged: low, high, bond and the market order.
            Assert.Equal(4, all.Count(t => t.Type == OrderTransactionType.AckPlaced));
            Assert.True(reportChanges >= 4, "the report changed " + reportChanges + " times");
        }

        [Fact]
        public void AfterAFreshLogonTheCurrentDayOrderQueryBringsBackTheOrders()
        {
            IOrder limit = place("F.US.EPZ26", OrderSide.Buy, 6000m);
            IOrder market = place("F.US.EPZ26", OrderSide.Sell, null);
            waitFor(() => limit.State == OrderState.InOrderBook && market.State == OrderState.Filled, "the orders did not arrive");

            // The logoff and new logon give a new order manager that starts without the orders
            // placed above.
            _logon.Logoff();
            logon();
            // Called outside onContext; the new manager has no record of the limit order until a
            // query brings it back.
            Assert.Null(_orders.GetOrderBiz(new OrderKey(limit.GuidFromClient, ACCOUNT)));
            // retrieve sends the current-day order query for the account's collection.
            IActiveCollection<IOrder> all = onContext(() => retrieve(new AccountIdOrderFilter(ACCOUNT)));

            // DataComplete is awaited too, so both orders came from a finished query.
            waitFor(() => all.Count == 2 && all.DataComplete, "the orders did not come back");
            IOrder working = _orders.GetOrderBiz(new OrderKey(limit.GuidFromClient, ACCOUNT));
            IOrder filled = _orders.GetOrderBiz(new OrderKey(market.GuidFromClient, ACCOUNT));
            Assert.Equal(OrderState.InOrderBook, working.State);
            Assert.Equal(6000m, working.LimitPrice.DecimalPrice);
            Assert.Equal(OrderState.Filled, filled.State);
            Assert.Equal(6012.25m, filled.AverageFillPrice.DecimalPrice);
            // The single working buy returned by the query counts in the account's cancel report.
            Assert.Equal(1, onContext(() => _orders.GetCancelOrdersReport(ACCOUNT, null)).BuyOrdersOnAccountCount);
        }

        [Fact]
        public void AfterAFreshLogonAQueryForWorkingOrdersBringsBackOnlyThem()
        {
            IOrder limit = place("F.US.EPZ26", OrderSide.Buy, 6000m);
            IOrder market = place("F.US.EPZ26", OrderSide.Sell, null);
            waitFor(() => limit.State == OrderState.InOrderBook && market.State == OrderState.Filled, "the orders did not arrive");

            _logon.Logoff();
            logon();
            // The gateway-side NotFinal state filter lets the query return only the still-working
            // limit order.
            IActiveCollection<IOrder> working = onContext(() => retrieve(new AccountIdOrderFilter(ACCOUNT) & new GatewayCurrentDayOrderStateFilter(GatewayOrderState.NotFinal)));

            waitFor(() => working.DataComplete, "the query did not complete");
            Assert.Equal(limit.GuidFromClient, Assert.Single(onContext(() => working.ToArray())).GuidFromClient);
            // The filled order was never returned by the query, so the new manager does not know
            // it at all.
            Assert.Null(onContext(() => _orders.GetOrderBiz(new OrderKey(market.GuidFromClient, ACCOUNT))));
        }

        [Fact]
        public void AnOrderQueryTheGatewayFailsIsSentAgainWhenTheOrdersAreAskedForAgain()
        {
            var answered = new ManualResetEventSlim();
            // Set on any order-query response, including the failed one, so the test knows the
            // failure has come back.
            ComponentHome<IQueryManager>.GetComponent().OrderQueryResponseArrived += orders => answered.Set();
            _logon.Servers.Gateway.FailQueries(GatewayStandIn.CurrentDayOrderQuery);
            IActiveCollection<IOrder> failed = onContext(() => retrieve(new AccountIdOrderFilter(ACCOUNT)));
            Assert.True(answered.Wait(StandInLogon.Wait), "the query was not answered");
            // The failed answer leaves the collection incomplete.
            Assert.False(failed.DataComplete);

            // The second argument, false, stops the failing.
            _logon.Servers.Gateway.FailQueries(GatewayStandIn.CurrentDayOrderQuery, false);
            // Asking again with the same filter sends the query anew, which completes now that the
            // gateway answers.
            IActiveCollection<IOrder> again = onContext(() => retrieve(new AccountIdOrderFilter(ACCOUNT)));

            waitFor(() => again.DataComplete, "the query was not sent again");
        }

        [Fact]
        public void AHistoricalOrderQueryBringsBackTheOrdersItsFilterSelectsNewestFirst()
        {
            IOrder limit = place("F.US.EPZ26", OrderSide.Buy, 6000m);
            IOrder market = place("F.US.EPZ26", OrderSide.Sell, null);
            waitFor(() => limit.State == OrderState.InOrderBook && market.State == OrderState.Filled, "the orders did not arrive");
            // Yesterday's UTC date stands for the last statement, so today's orders are after it.
            DateTime lastStatement = DateTime.UtcNow.Date.AddDays(-1);

            // With no filter on state, both orders come back, the market order placed last first.
            Assert.Equal(new[] { market.GuidFromClient, limit.GuidFromClient }, historical(lastStatement, null, null, GatewayOrderState.All, null));
            Assert.Equal(new[] { market.GuidFromClient }, historical(lastStatement, null, null, GatewayOrderState.Filled, null));
            Assert.Equal(new[] { limit.GuidFromClient }, historical(lastStatement, null, null, GatewayOrderState.NotFinal, null));
            // The wildcard symbol together with the Buy side selects only the limit buy.
            Assert.Equal(new[] { limit.GuidFromClient }, historical(lastStatement, null, "F.US.EP*", GatewayOrderState.All, OrderSide.Buy));
            // A trading date of yesterday excludes both orders, which were placed today.
            Assert.Empty(historical(lastStatement, lastStatement, null, GatewayOrderState.All, null));
        }

        /// <summary>The client GUIDs of the orders a historical order query of the account brings back.</summary>
        private Guid[] historical(DateTime lastStatement, DateTime? tradingDate, string symbol, GatewayOrderState state, OrderSide? side)
        {
            var done = new ManualResetEventSlim();
            Protocol.S2CQueryResponse response = null;
            var query = new Protocol.HistoricalOrderQueryMessage(ACCOUNT, lastStatement, tradingDate, symbol, state, true, side);
            // Send blocks until Query has been called on the context; the answer arrives later
            // through the callback, which sets the event.
            _logon.Context.Send(_ => ComponentHome<IGatewaySession>.GetComponent().Query(query, r => { response = r; done.Set(); }), null);
            Assert.True(done.Wait(StandInLogon.Wait), "the query was not answered");
            // A response without an order list counts as no orders.
            return (response.OSList ?? new Protocol.GatewayOrderStatus[0]).Select(order => order.GuidFromClient).ToArray();
        }

        /// <summary>The order manager's collection of the orders the filter selects, with its current-day order query sent.</summary>
        private IActiveCollection<IOrder> retrieve(IFilter<IOrder> filter)
        {
            IActiveCollection<IOrder> orders = _orders.GetOrderBizCollection(filter);
            // Without this call the collection only shows orders the manager already holds and
            // sends no query.
            orders.RetrieveDataFromGateway();
            return orders;
        }

        private void logon()
        {
            Assert.Null(_logon.Logon("trader1", "secret1").Exception);
            // Taken after the logon so that it is the component of the session just opened.
            _orders = OrderManagerHome.GetComponent();
        }

        /// <summary>The working buy and sell orders of the account in the report for EP and for all its instruments.</summary>
        private void assertReport(int buyEp, int sellEp, int buyAll, int sellAll)
        {
            // For the E-mini report the ByFilter counts cover that instrument only, while the
            // OnAccount counts cover the whole account.
            CancelOrdersReport ep = onContext(() => _orders.GetCancelOrdersReport(ACCOUNT, "F.US.EPZ26"));
            CancelOrdersReport all = onContext(() => _orders.GetCancelOrdersReport(ACCOUNT, null));
            Assert.Equal(new[] { buyEp, sellEp, buyAll, sellAll }, new[] { ep.BuyOrdersByFilterCount, ep.SellOrdersByFilterCount, all.BuyOrdersByFilterCount, all.SellOrdersByFilterCount });
            // So the E-mini report's account-wide counts must equal the all-instruments report's
            // filter counts.
            Assert.Equal(new[] { buyAll, sellAll }, new[] { ep.BuyOrdersOnAccountCount, ep.SellOrdersOnAccountCount });
        }

        /// <summary>Places a one-lot day order: a limit order at the price, or a market order without one.</summary>
        private IOrder place(string symbol, OrderSide side, decimal? limitPrice)
        {
            // The order is one lot; the two false flags are passed as they stand.
            var message = new PlaceOrderMessage(ACCOUNT, symbol, 1, side, false, false, _metrics, DateTime.UtcNow);
            if (limitPrice.HasValue)
            {
                message.NewLimitOrder(ScaledPrice.CreateScaledPriceSafe(limitPrice.Value), OrderDuration.Day);
            }
            else
            {
                // A market order is given a default DateTime.
                message.NewMarketOrder(OrderDuration.Day, default(DateTime));
            }
            // Sending and looking up happen in one context call, and the IOrder returned is live,
            // so later checks of its State see the updates.
            return onContext(() =>
            {
                _orders.SendOrderAction(message);
                return _orders.GetOrderBiz(new OrderKey(message.OrderGuid, ACCOUNT));
            });
        }

        private void cancel(IOrder order)
        {
            onContext(() =>
            {
                // The cancel names the order by both its gateway id and its client GUID.
                _orders.SendOrderAction(new CancelOrderMessage(order.OriginalIdFromGateway, order.GuidFromClient, ACCOUNT, DateTime.UtcNow, _metrics));
                // onContext needs a value, so a dummy true is returned.
                return true;
            });
        }

        /// <summary>
        /// Runs a call of the order manager or a look at its collections on the library's synchronization context, where
        /// the order events change them.
        /// </summary>
        private T onContext<T>(Func<T> call)
        {
            T result = default(T);
            // Send waits until call has run on the context, so result is set when it returns, and
            // an exception there surfaces here.
            _logon.Context.Send(state => result = call(), null);
            return result;
        }

        private static void waitFor(Func<bool> condition, string failure)
        {
            // SpinUntil polls the condition on the test thread until it is true or
            // StandInLogon.Wait runs out.
            Assert.True(SpinWait.SpinUntil(condition, StandInLogon.Wait), failure);
        }
    }
}
