/*
 * Places, modifies, cancels, parks and activates one-lot orders of account 500101 through the
 * order manager after a logon in the constructor, then waits for the gateway's order book to move
 * them to the expected states. Each call of the order manager runs through onContext on the
 * library's synchronization context, and waitFor polls an order's State until it matches or
 * StandInLogon.Wait runs out. SetPrice on the gateway moves the market to trigger fills. place
 * builds a message with limitOrder, sends it and finds the order by the message's OrderGuid and
 * the account.
 */
using System;
using System.Threading;
using QUAREVIA.StandInServers;
using QUAREVIA.Trader.DataAccess.DataServer.Price;
using QUAREVIA.Trader.DataAccess.Gateway;
using QUAREVIA.Trader.DataAccess.Gateway.Protocol;
using QUAREVIA.Trader.DataAccess.Gateway.Protocol.OrderAction;
using AllOrdersFilter = QUAREVIA.Trader.DataAccess.Gateway.Protocol.OrderAction.AllOrdersFilter;
using QUAREVIA.Trader.Domain.OrderRouting.Order;
using QUAREVIA.Trader.Domain.OrderRouting.Transaction;
using Xunit;

namespace QUAREVIA.Trader.Api.Tests
{
    /// <summary>
    /// After a logon to the stand-in servers, orders placed, modified and cancelled through the order manager come back
    /// from the stand-in gateway's order book with their states and fills; orders the account may not trade are rejected.
    /// </summary>
    public sealed class OrdersTests : IDisposable
    {
        /// <summary>
        /// The account that every order, lookup and filter here uses.
        /// </summary>
        private const int ACCOUNT = 500101;
        /// <summary>Metrics of the orders: the order names (ue_name) are made from them, and the gateway needs one.</summary>
        private static readonly OrderMetrics _metrics = new OrderMetrics("test");

        private readonly StandInLogon _logon = new StandInLogon();
        private readonly IOrderManager _orders;

        public OrdersTests()
        {
            Assert.Null(_logon.Logon("trader1", "secret1").Exception);
            _orders = OrderManagerHome.GetComponent();
        }

        public void Dispose()
        {
            _logon.Dispose();
        }

        [Fact]
        public void ALimitOrderWorksIsModifiedAndCancelledAndAMarketOrderFills()
        {
            IOrder limit = place("F.US.EPZ26", OrderSide.Buy, 6000m);
            waitFor(limit, OrderState.InOrderBook);

            // The modify and the cancel address the order by the gateway's original id and its
            // client Guid.
            var modify = new ModifyOrderMessage(limit.OriginalIdFromGateway, limit.GuidFromClient, ACCOUNT, DateTime.UtcNow, _metrics);
            modify.ModifyLimitPrice(ScaledPrice.CreateScaledPriceSafe(5990.5m));
            onContext(() => _orders.SendOrderAction(modify));
            // The new limit price comes back from the gateway asynchronously, so it is polled on
            // the order instead of read at once.
            Assert.True(SpinWait.SpinUntil(() => limit.LimitPrice.DecimalPrice == 5990.5m, StandInLogon.Wait), "the modify did not come back");
            Assert.Equal(OrderState.InOrderBook, limit.State);

            onContext(() => _orders.SendOrderAction(new CancelOrderMessage(limit.OriginalIdFromGateway, limit.GuidFromClient, ACCOUNT, DateTime.UtcNow, _metrics)));
            waitFor(limit, OrderState.Cancelled);

            // A null price makes a market order; the one-lot sell fills whole at 6012.25, as the
            // fill size, count and average price show.
            IOrder market = place("F.US.EPZ26", OrderSide.Sell, null);
            waitFor(market, OrderState.Filled);
            Assert.Equal(1, market.CurrentFillSize);
            Assert.Equal(1, market.CurrentFillCount);
            Assert.Equal(6012.25m, market.AverageFillPrice.DecimalPrice);
        }

        [Fact]
        public void WhenThePriceReachesOneLegOfAnOcoPairItFillsAndTheOtherLegIsCancelled()
        {
            PlaceOrderMessage sell = limitOrder("F.US.EPZ26", OrderSide.Sell, 6050m);
            PlaceOrderMessage buy = limitOrder("F.US.EPZ26", OrderSide.Buy, 5950m);
            bool placed = false;
            // Guid.Empty makes a new pair from the two messages; the next test shows that a
            // non-empty Guid is taken as an existing order to build around.
            onContext(() => placed = _orders.PlaceCompoundOrder(CompoundOrderType.OrderCancelsOrder, Guid.Empty, new[] { sell, buy }));
            Assert.True(placed);
            IOrder sellOrder = _orders.GetOrderBiz(new OrderKey(sell.OrderGuid, ACCOUNT));
            IOrder buyOrder = _orders.GetOrderBiz(new OrderKey(buy.OrderGuid, ACCOUNT));
            waitFor(sellOrder, OrderState.InOrderBook);
            waitFor(buyOrder, OrderState.InOrderBook);
            // The chain is awaited apart from the states, since both legs can be in the book
            // before they are linked.
            Assert.True(SpinWait.SpinUntil(() => sellOrder.OrderChain != null && buyOrder.OrderChain != null, StandInLogon.Wait), "the pair is not chained");

            // SetPrice returns 0 at 6049.75, below the sell limit of 6050, and 1 at 6051, above
            // it; the buy at 5950 is not touched by either price.
            Assert.Equal(0, _logon.Servers.Gateway.SetPrice("F.US.EP", 6049.75m));
            Assert.Equal(1, _logon.Servers.Gateway.SetPrice("F.US.EP", 6051m));

            waitFor(sellOrder, OrderState.Filled);
            waitFor(buyOrder, OrderState.Cancelled);
            // The fill is at the limit of 6050, not at the 6051 the market moved to.
            Assert.Equal(6050m, sellOrder.AverageFillPrice.DecimalPrice);
        }

        [Fact]
        public void ACompoundOrderAroundAnOrderTheManagerDoesNotHoldIsRefused()
        {
            PlaceOrderMessage leg = limitOrder("F.US.EPZ26", OrderSide.Sell, 6050m);
            bool placed = true;
            // A fresh Guid names no order the manager holds, so the call returns false and the leg
            // is not placed either.
            onContext(() => placed = _orders.PlaceCompoundOrder(CompoundOrderType.OrderCancelsOrder, Guid.NewGuid(), new[] { leg }));
            Assert.False(placed);
            Assert.Null(_orders.GetOrderBiz(new OrderKey(leg.OrderGuid, ACCOUNT)));
        }

        [Fact]
        public void TheContingentOrderOfAnOpoOrderWorksOnceThePrimaryFillsAndIsCancelledWithIt()
        {
            PlaceOrderMessage primary = limitOrder("F.US.EPZ26", OrderSide.Buy, 5950m);
            PlaceOrderMessage contingent = limitOrder("F.US.EPZ26", OrderSide.Sell, 6050m);
            PlaceOrderMessage cancelledPrimary = limitOrder("F.US.EPZ26", OrderSide.Buy, 5900m);
            PlaceOrderMessage cancelledContingent = limitOrder("F.US.EPZ26", OrderSide.Sell, 6000m);
            // Two OPO pairs: in each, the first message goes to the book as the primary and the
            // second waits as Contingent.
            onContext(() => _orders.PlaceCompoundOrder(CompoundOrderType.OrderPlacesOrder, Guid.Empty, new[] { primary, contingent }));
            onContext(() => _orders.PlaceCompoundOrder(CompoundOrderType.OrderPlacesOrder, Guid.Empty, new[] { cancelledPrimary, cancelledContingent }));
            IOrder primaryOrder = _orders.GetOrderBiz(new OrderKey(primary.OrderGuid, ACCOUNT));
            IOrder contingentOrder = _orders.GetOrderBiz(new OrderKey(contingent.OrderGuid, ACCOUNT));
            IOrder cancelledOrder = _orders.GetOrderBiz(new OrderKey(cancelledPrimary.OrderGuid, ACCOUNT));
            IOrder waitingOrder = _orders.GetOrderBiz(new OrderKey(cancelledContingent.OrderGuid, ACCOUNT));
            waitFor(primaryOrder, OrderState.InOrderBook);
            waitFor(contingentOrder, OrderState.Contingent);
            waitFor(cancelledOrder, OrderState.InOrderBook);
            waitFor(waitingOrder, OrderState.Contingent);

            // 5949 is below the first primary's buy limit of 5950, so that one fills; the second
            // primary at 5900 does not fill and is cancelled instead.
            _logon.Servers.Gateway.SetPrice("F.US.EP", 5949m);
            onContext(() => _orders.SendOrderAction(new CancelOrderMessage(cancelledOrder.OriginalIdFromGateway, cancelledOrder.GuidFromClient, ACCOUNT, DateTime.UtcNow, _metrics)));

            // The filled primary releases its contingent into the book, and the cancelled primary
            // takes its contingent down with it.
            waitFor(primaryOrder, OrderState.Filled);
            waitFor(contingentOrder, OrderState.InOrderBook);
            waitFor(cancelledOrder, OrderState.Cancelled);
            waitFor(waitingOrder, OrderState.Cancelled);
        }

        [Fact]
        public void AnOrderTheAccountMayNotPlaceIsRejectedWithTheGatewaysReason()
        {
            waitFor(place("F.US.ZNZ26", OrderSide.Buy, null), OrderState.RejectedByGateway); // a reject before does not hide the next one
            OrderRejectInfo rejected = null;
            // Attached only after the first reject, so the handler can only catch the reject of
            // the next order.
            _orders.OrderRejected += info => rejected = info;

            // A good-till-cancelled market order on EP is refused for its duration, as the
            // expected message below says.
            IOrder order = place("F.US.EPZ26", OrderSide.Buy, null, false, OrderDuration.GoodTillCancelled);

            waitFor(order, OrderState.RejectedByGateway);
            Assert.True(SpinWait.SpinUntil(() => rejected != null, StandInLogon.Wait), "no reject came");
            Assert.Same(order, rejected.Order);
            Assert.Equal("The order's duration is not enabled for MarketOrder on F.US.EP.", rejected.Message);
        }

        [Fact]
        public void AChangeOfAnOrderThatIsNoLongerWorkingIsRejected()
        {
            IOrder limit = place("F.US.EPZ26", OrderSide.Buy, 6000m);
            waitFor(limit, OrderState.InOrderBook);
            onContext(() => _orders.SendOrderAction(new CancelOrderMessage(limit.OriginalIdFromGateway, limit.GuidFromClient, ACCOUNT, DateTime.UtcNow, _metrics)));
            waitFor(limit, OrderState.Cancelled);
            OrderRejectInfo rejected = null;
            _orders.OrderRejected += info => rejected = info;
            ITransaction alert = null;
            _orders.OrderAlertReceived += transaction => alert = transaction;

            var modify = new ModifyOrderMessage(limit.OriginalIdFromGateway, limit.GuidFromClient, ACCOUNT, DateTime.UtcNow, _metrics);
            modify.ModifyLimitPrice(ScaledPrice.CreateScaledPriceSafe(5990.5m));
            onContext(() => _orders.SendOrderAction(modify));

            Assert.True(SpinWait.SpinUntil(() => rejected != null, StandInLogon.Wait), "no reject came");
            // A modify of a cancelled order is refused with the order book's NotWorkingCode, which
            // is converted for the comparison with the int RejectCode.
            Assert.Equal(Convert.ToInt32(GatewayOrderBook.NotWorkingCode), rejected.RejectCode);
            // The same refusal also comes as a ModifyRejected alert, and the order keeps its
            // Cancelled state and its 6000 limit.
            Assert.Equal(OrderTransactionType.ModifyRejected, alert.Type);
            Assert.Equal(OrderState.Cancelled, limit.State);
            Assert.Equal(6000m, limit.LimitPrice.DecimalPrice);
        }

        [Fact]
        public void ParkedOrdersWorkOnceActivatedAndCancelAllCancelsTheWorkingOnesItsFilterSelects()
        {
            // Parked, the market order stops as ParkedByGateway and fills only after
            // ActivateOrderMessage.
            IOrder market = place("F.US.EPZ26", OrderSide.Sell, null, true);
            waitFor(market, OrderState.ParkedByGateway);
            onContext(() => _orders.SendOrderAction(new ActivateOrderMessage(market.OriginalIdFromGateway, market.GuidFromClient, ACCOUNT, DateTime.UtcNow)));
            waitFor(market, OrderState.Filled);

            IOrder[] buys = { place("F.US.EPZ26", OrderSide.Buy, 6000m, true), place("F.US.EPZ26", OrderSide.Buy, 5990m, true) };
            IOrder sell = place("F.US.EPZ26", OrderSide.Sell, 6100m);
            waitFor(buys[1], OrderState.ParkedByGateway);
            // One ActivateAllMessage with a filter on the account activates both parked buys at
            // once.
            onContext(() => _orders.SendOrderAction(new ActivateAllMessage(new[] { new AllOrdersFilter(ACCOUNT, true) }, DateTime.UtcNow)));
            waitFor(buys[0], OrderState.InOrderBook);
            waitFor(buys[1], OrderState.InOrderBook);

            // The cancel-all filter selects the account's buys, so both buys are cancelled while
            // the sell at 6100 stays in the book.
            onContext(() => _orders.SendOrderAction(new CancelAllOrdersMessage(new[] { new AllOrdersFilter(ACCOUNT, false, AllOrderFilterSide.Buy, null) }, DateTime.UtcNow, _metrics)));
            waitFor(buys[0], OrderState.Cancelled);
            waitFor(buys[1], OrderState.Cancelled);
            Assert.Equal(OrderState.InOrderBook, sell.State);
        }

        /// <summary>Places a one-lot order (see <see cref="limitOrder"/>).</summary>
        private IOrder place(string symbol, OrderSide side, decimal? limitPrice, bool parked = false, OrderDuration duration = OrderDuration.Day)
        {
            PlaceOrderMessage message = limitOrder(symbol, side, limitPrice, parked, duration);
            onContext(() => _orders.SendOrderAction(message));
            // Send has already run the call on the context when onContext returns, so the order
            // can be looked up right away; NotNull makes a failed placement show here.
            IOrder order = _orders.GetOrderBiz(new OrderKey(message.OrderGuid, ACCOUNT));
            Assert.NotNull(order);
            return order;
        }

        /// <summary>A one-lot order (by default a day order): a limit order at the price, or a market order without one; parked when asked.</summary>
        private static PlaceOrderMessage limitOrder(string symbol, OrderSide side, decimal? limitPrice, bool parked = false, OrderDuration duration = OrderDuration.Day)
        {
            // One lot, with the shared metrics and the current UTC time; parked is passed through
            // as given.
            var message = new PlaceOrderMessage(ACCOUNT, symbol, 1, side, false, parked, _metrics, DateTime.UtcNow);
            // With a price this becomes a limit order of the given duration; without one, a market
            // order with default(DateTime) as its second argument.
            if (limitPrice.HasValue)
            {
                message.NewLimitOrder(ScaledPrice.CreateScaledPriceSafe(limitPrice.Value), duration);
            }
            else
            {
                message.NewMarketOrder(duration, default(DateTime));
            }
            return message;
        }

        /// <summary>Runs a call of the order manager on the library's synchronization context, where the order events change the orders.</summary>
        private void onContext(Action call)
        {
            // Send blocks until call has run on the context, so the caller sees its effects when
            // this returns.
            _logon.Context.Send(state => call(), null);
        }

        private static void waitFor(IOrder order, OrderState state)
        {
            // The failure message names the state reached and the state expected, which shows
            // where a flow stopped.
            Assert.True(SpinWait.SpinUntil(() => order.State == state, StandInLogon.Wait), "the order is " + order.State + ", not " + state);
        }
    }
}
