using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.Core.Logger;
using QUAREVIA.Trader.Core.Utility;
using QUAREVIA.Trader.DataAccess.Gateway;
using QUAREVIA.Trader.DataAccess.Gateway.Protocol;
using QUAREVIA.Trader.DataAccess.Gateway.Protocol.OrderAction;
using QUAREVIA.Trader.Domain.OrderRouting.Account;
using QUAREVIA.Trader.Domain.OrderRouting.BusinessObjects;
using QUAREVIA.Trader.Domain.Instruments.Subscription;
using QUAREVIA.Trader.Domain.OrderRouting.InstrumentPosition;
using QUAREVIA.Trader.Domain.OrderRouting.Margins;
using QUAREVIA.Trader.Domain.OrderRouting.Order;
using QUAREVIA.Trader.Domain.OrderRouting.Position;
using QUAREVIA.Trader.Domain.OrderRouting.Position.Interfaces;
using QUAREVIA.Trader.Domain.OrderRouting.TradeMatching;
using QUAREVIA.Trader.Domain.OrderRouting.Utility;
using Xunit;

namespace QUAREVIA.Trader.Api.Tests
{
    /// <summary>
    /// After a logon to the stand-in servers, the fills of the orders placed, the previous-day positions and current-day
    /// fills of the stand-in gateway (gateway.txt: account 500102 holds 2 F.US.EPZ26 bought at 6000 yesterday, bought 1 at
    /// 6010 and sold 1 at 6015 today) and the trader's manual fills make the accounts' positions, their trades matched
    /// first in first out as the order-routing settings say, and the realized P/L (the E-mini moves 50 USD a point).
    /// </summary>
    public sealed class PositionsTests : IDisposable
    {
        /// <summary>
        /// The account used for order fills and for the hand-made trades.
        /// </summary>
        private const int ACCOUNT = 500101;
        /// <summary>
        /// The account that holds the gateway's previous-day position and current-day fills.
        /// </summary>
        private const int ACCOUNT_WITH_HISTORY = 500102;
        private const string SYMBOL = "F.US.EPZ26";
        /// <summary>
        /// Static, so one metrics object serves every order these tests place.
        /// </summary>
        private static readonly OrderMetrics _metrics = new OrderMetrics("test");

        /// <summary>
        /// Not readonly, because one test replaces the logon to open a second session.
        /// </summary>
        private StandInLogon _logon = new StandInLogon();
        /// <summary>
        /// Retaken after a new logon so that it belongs to the current session.
        /// </summary>
        private IAccountManager _accounts;

        public PositionsTests()
        {
            Assert.Null(_logon.Logon("trader1", "secret1").Exception);
            _accounts = AccountManagerHome.GetComponent();
        }

        public void Dispose()
        {
            _logon.Dispose();
        }

        [Fact]
        public void BuyingThenSellingPartShowsTheNetPositionTheMatchedTradesAndTheirProfitAndAManualFillChangesItAndBack()
        {
            // The position is taken before the fills, and it is the same object whose values
            // change as the fills arrive.
            IInstrumentPosition position = loadedPosition(ACCOUNT);
            fill(OrderSide.Buy, 2);
            _logon.Servers.Gateway.SetPrice("F.US.EP", 6020m);
            fill(OrderSide.Sell, 1);

            // The sell closes one of the two bought lots: 7.75 points times 50 USD gives 387.5.
            waitFor(() => position.NetPosition == 1 && position.ProfitLoss == (6020m - 6012.25m) * 50);
            // One long lot was closed by the sell, whose LongValue is 0.
            Assert.Equal(new[] { 1, 0 }, call(() => position.GetMatchedTrades().Select(t => t.LongValue).ToList()));
            // The second bought lot is still open at its fill price.
            Assert.Equal(new decimal?[] { 6012.25m }, call(() => position.GetUnmatchedTrades().Select(t => t.TradePrice).ToList()));
            List<ITrade> trades = null;
            call(() => _accounts.RequestForCurrentDayTrades(_accounts.GetAccount(ACCOUNT), list => trades = list));
            waitFor(() => trades != null && trades.Count == 2); // the session's fills are among the gateway's current-day fills
            // The collection of positions that have matched trades, for the account sorted by
            // symbol.
            IActiveCollection<IRealtimeInstrumentPosition> matched = call(() => _accounts.GetPositionsWithMatchedTrades(
                new InstrumentPositionByAccountIdFilter(ACCOUNT), InstrumentPositionByAccountAndFullSymbolSort.Instance, PositionCollectionUpdateType.Any));
            waitFor(() => matched.Count == 1 && matched[0].Position == position && _accounts.GetPositionsWithUnmatchedTrades().Any(p => p.Position == position));

            IPositionManager positions = PositionManagerHome.GetComponent();
            // A manual sell of 1 at 6030, with long 0 and short 1, closes the remaining lot: (6020
            // + 6030 - 2 × 6012.25) × 50 is 1275.
            call(() => positions.AddManualTrade(ACCOUNT, DateTime.Now, SYMBOL, 0, 1, 6030m, "USD", "6030.00", null));
            waitFor(() => position.NetPosition == 0 && position.HasManualFills && position.ProfitLoss == (6020m + 6030m - 2 * 6012.25m) * 50);

            // The manual fill is found by its local trade id, and removing it brings back the
            // state before it was added.
            call(() => positions.RemoveManualTrade(ACCOUNT, positions.GetManualFillsForAccount(ACCOUNT).Single().LocalTradeId));
            waitFor(() => position.NetPosition == 1 && !position.HasManualFills && position.ProfitLoss == (6020m - 6012.25m) * 50);
            Assert.Empty(call(() => positions.GetManualFillsForAccount(ACCOUNT).ToList()));
        }

        [Fact]
        public void AManualFillIsKeptForTheNextRun()
        {
            // The position is loaded first so the instrument's position exists before the manual
            // fill is added.
            loadedPosition(ACCOUNT_WITH_HISTORY, "F.US.EPH27");
            // A manual buy of 2 lots at 6100, with long 2 and short 0.
            call(() => PositionManagerHome.GetComponent().AddManualTrade(ACCOUNT_WITH_HISTORY, DateTime.Now, "F.US.EPH27", 2, 0, 6100m, "USD", "6100.00", null));
            // The logon is disposed and a new one opened, so the second session has to load the
            // manual fill from wherever it was kept.
            _logon.Dispose();
            _logon = new StandInLogon();
            Assert.Null(_logon.Logon("trader1", "secret1").Exception);
            _accounts = AccountManagerHome.GetComponent();

            IPositionManager positions = PositionManagerHome.GetComponent();
            IInstrumentPosition position = loadedPosition(ACCOUNT_WITH_HISTORY, "F.US.EPH27");
            // The reloaded position is long 2 from the manual fill alone.
            waitFor(() => position.NetPosition == 2 && position.HasManualFills);
            Assert.Equal(new decimal?[] { 6100m }, call(() => positions.GetManualFillsForAccount(ACCOUNT_WITH_HISTORY).Select(t => t.TradePrice).ToList()));
            call(() => positions.RemoveManualTrade(ACCOUNT_WITH_HISTORY, positions.GetManualFillsForAccount(ACCOUNT_WITH_HISTORY).Single().LocalTradeId));
            // Removing the fill brings the net back to 0 at once, with no wait, so the account had
            // no other position in this contract.
            Assert.Equal(0, call(() => position.NetPosition));
        }

        [Fact]
        public void APositionManagerMadeAfterTheFillsCameTakesThem()
        {
            loadedPosition(ACCOUNT);
            fill(OrderSide.Buy, 2);

            // The manager is built straight from the registered components after the fill of 2 and
            // must pick up fills that are already there.
            IPositionManager positions = call(() => new PositionManagerImpl(ComponentHome<IOrderRoutingSettings>.GetComponent(),
                ComponentHome<IManualFillsAdapter>.GetComponent(), OrderManagerHome.GetComponent(), ComponentHome<ISubscriptionManager>.GetComponent(),
                ComponentHome<IMarginProvider>.GetComponent(), ComponentHome<IThrottleTimerFactory>.GetComponent(), ComponentHome<ILogger>.GetComponent()));

            Assert.Equal(2, call(() => positions.GetInstrumentPosition(_accounts.GetAccount(ACCOUNT), SYMBOL).NetPosition));
        }

        [Fact]
        public void TheGatewaysPreviousDayPositionAndCurrentDayFillsMatchFifo()
        {
            IInstrumentPosition position = loadedPosition(ACCOUNT_WITH_HISTORY);

            // A non-null profit/loss shows the gateway's history has been matched.
            waitFor(() => position.ProfitLoss != null);
            Assert.Equal(2, call(() => position.NetPosition));
            // The sell at 6015 closes one of yesterday's lots bought at 6000: 15 points times 50
            // gives 750.
            Assert.Equal((6015m - 6000m) * 50, call(() => position.ProfitLoss));
            // Left open are yesterday's second lot at 6000 and today's buy at 6010, so the net is
            // 2 + 1 - 1 = 2.
            Assert.Equal(new decimal?[] { 6000m, 6010m }, call(() => position.GetUnmatchedTrades().Select(t => t.TradePrice).ToList()));
            // the open trade equity follows the last trade of the stand-in data server's ticks (ticks.txt: 6011.75)
            IActiveCollection<IRealtimeInstrumentPosition> realtime = call(() => _accounts.GetPositionsWithMatchedTrades(
                new InstrumentPositionByAccountIdFilter(ACCOUNT_WITH_HISTORY), InstrumentPositionByAccountAndFullSymbolSort.Instance, PositionCollectionUpdateType.Any));
            // At 6011.75 the open trade equity is (2 × 6011.75 - 6000 - 6010) × 50, which is 675.
            waitFor(() => realtime.Count == 1 && realtime[0].LocalRealtimeInfo.OTE == (2 * 6011.75m - 6000m - 6010m) * 50);
        }

        [Fact]
        public void WhenTheSettingsSayFifoIntradayFirstTodaysTradesMatchEachOtherBeforeThePreviousDayPosition()
        {
            IInstrumentPosition position = loadedPosition(ACCOUNT_WITH_HISTORY);
            waitFor(() => position.ProfitLoss != null);

            var settings = (OrderRoutingSettingsImpl)ComponentHome<IOrderRoutingSettings>.GetComponent();
            // The setting is changed on the context, and the position is matched again with no
            // further trades sent.
            call(() => settings.TradesMatchingType = TradesMatchingType.FIFOIntradayFirst);

            Assert.Equal(2, call(() => position.NetPosition));
            // Today's sell at 6015 now closes today's buy at 6010: 5 points times 50 gives 250.
            Assert.Equal((6015m - 6010m) * 50, call(() => position.ProfitLoss));
            // The two previous-day lots at 6000 stay open as one historical trade.
            Assert.Equal(new[] { "Historical 2 at 6000" }, call(() => position.GetUnmatchedTrades().Select(t => t.TradeType + " " + t.Quantity + " at " + t.TradePrice).ToList()));
            call(() => settings.TradesMatchingType = TradesMatchingType.FIFO);
            // Switching back to FIFO gives 750 again straight away, with no wait.
            Assert.Equal((6015m - 6000m) * 50, call(() => position.ProfitLoss));
        }

        [Fact]
        public void FifoMatchesByTradeTimeNotArrivalAndSplitsATradeOverTheTradesThatCloseIt()
        {
            // The trades are given out of time order; by their hours FIFO opens B2 at 9 and then
            // B1 at 10, and closes with S1 at 11 and then S2 at 12.
            IInstrumentPosition position = dispatch(
                trade("B1", 1, 6100m, 10),
                trade("B2", 2, 6090m, 9),
                trade("S1", -1, 6110m, 11),
                trade("S2", -2, 6120m, 12));

            waitFor(() => position.ProfitLoss != null);
            Assert.Equal(0, call(() => position.NetPosition));
            // S1 closes one B2 lot for +20, and S2 closes the other B2 lot for +30 and B1 for +20:
            // 70 points times 50 gives 3500.
            Assert.Equal(((6110m - 6090m) + (6120m - 6090m) + (6120m - 6100m)) * 50, call(() => position.ProfitLoss));
            // S2 is split into two matches of one lot each, one against B2 and one against B1.
            Assert.Equal(new[] { "B2 +1", "S1 -1", "B2 +1", "S2 -1", "B1 +1", "S2 -1" }, call(() => position.GetMatchedTrades().Select(describe).ToList()));
        }

        [Fact]
        public void AShortPositionEarnsWhatTheBuyBackIsBelowTheSaleAndABustedFillIsTakenOut()
        {
            // The sale of 2 at 6100 is opened first, and the buy of 1 at 6080 closes one lot of
            // it.
            IInstrumentPosition position = dispatch(trade("S1", -2, 6100m, 9), trade("B1", 1, 6080m, 10));

            waitFor(() => position.ProfitLoss != null);
            Assert.Equal(-1, call(() => position.NetPosition));
            // For the short, profit is the sale price minus the buy-back price: 20 points times 50
            // gives 1000.
            Assert.Equal((6100m - 6080m) * 50, call(() => position.ProfitLoss));
            Assert.Equal(new[] { "S1 -1" }, call(() => position.GetUnmatchedTrades().Select(describe).ToList()));

            // The trade is deleted by its gateway id, which trade sets from the name "B1".
            call(() => ((IInstrumentPositionInternal)position).DeleteTrade((GatewayId)"B1"));
            Assert.Equal(-2, call(() => position.NetPosition));
            // With the buy gone nothing is matched, so the profit is 0 and the whole sale of 2 is
            // open.
            Assert.Equal(0m, call(() => position.ProfitLoss));
        }

        /// <summary>Gives the trades of account 500101 in F.US.EPH27 to the position manager, as the gateway's fills are; returns the position.</summary>
        private IInstrumentPosition dispatch(params ITrade[] trades)
        {
            IAccount account = _accounts.GetAccount(ACCOUNT);
            // As in loadedPosition, the account's positions must be loaded before trades are added
            // to them.
            waitFor(() => account.GetAllPositions(PositionCollectionUpdateType.Any).DataComplete);
            var positions = (IPositionManagerInternal)PositionManagerHome.GetComponent();
            // The trades go straight to the position manager's internal dispatch, without any
            // orders.
            call(() => positions.DispatchTrades(trades, ACCOUNT));
            return call(() => account.GetRealtimeInstrumentPosition("F.US.EPH27").Position);
        }

        /// <summary>A current-day trade of account 500101 in F.US.EPH27 at the hour, bought (positive quantity) or sold; its ids are the name.</summary>
        private static ITrade trade(string name, int quantity, decimal price, int hour)
        {
            // The signed quantity is split into long and short: -2 gives long 0 and short 2, and 1
            // gives long 1 and short 0. The name is used as all three gateway ids.
            return new TradeImpl(DateTime.Today.AddHours(hour), "F.US.EPH27", Math.Max(quantity, 0), Math.Max(-quantity, 0), price, ACCOUNT, (GatewayId)name,
                (GatewayId)name, (GatewayId)name, TradeType.Today, "USD", price.ToString(), DateTime.Today, false, null, ComponentHome<IOrderRoutingSettings>.GetComponent());
        }

        /// <summary>The trade's name and signed quantity (of a match, the part of the trade it closes).</summary>
        private static string describe(ITrade trade)
        {
            // A closing part of S2 shows as "S2 -1", since a trade carries either a long or a
            // short value.
            return trade.TransactionId + " " + (trade.LongValue > 0 ? "+" + trade.LongValue : "-" + trade.ShortValue);
        }

        /// <summary>The account's position in the instrument (by default F.US.EPZ26) once the account's positions are loaded.</summary>
        private IInstrumentPosition loadedPosition(int accountId, string symbol = SYMBOL)
        {
            IAccount account = _accounts.GetAccount(accountId);
            waitFor(() => account.GetAllPositions(PositionCollectionUpdateType.Any).DataComplete);
            // Fetched on the context after the load, so the position object is the live one later
            // assertions watch.
            return call(() => account.GetRealtimeInstrumentPosition(symbol).Position);
        }

        /// <summary>Places a market order on F.US.EPZ26 for the account and waits for its fill.</summary>
        private void fill(OrderSide side, int quantity)
        {
            IOrderManager orders = OrderManagerHome.GetComponent();
            var message = new PlaceOrderMessage(ACCOUNT, SYMBOL, quantity, side, false, false, _metrics, DateTime.UtcNow);
            message.NewMarketOrder(OrderDuration.Day, default(DateTime));
            // The order is taken from the manager in the same context call that sends it, so its
            // State follows the fill.
            IOrder order = call(() => { orders.SendOrderAction(message); return orders.GetOrderBiz(new OrderKey(message.OrderGuid, ACCOUNT)); });
            waitFor(() => order.State == OrderState.Filled);
        }

        private void waitFor(Func<bool> condition)
        {
            // Unlike a plain spin, each poll runs the condition on the components' context.
            Assert.True(SpinWait.SpinUntil(() => call(condition), StandInLogon.Wait), "the positions did not come to the state awaited");
        }

        /// <summary>Runs on the components' thread (they assume one); what fails there is thrown here.</summary>
        private T call<T>(Func<T> function)
        {
            T result = default(T);
            _logon.Context.Send(state => result = function(), null);
            // Send blocks until the function has run, so result is set on return.
            return result;
        }

        private void call(Action action)
        {
            // The action is wrapped as a function returning 0 so the generic overload can run it.
            call(() => { action(); return 0; });
        }
    }
}
