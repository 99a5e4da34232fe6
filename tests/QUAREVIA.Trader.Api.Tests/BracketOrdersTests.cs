using System;
using System.Linq;
using System.Threading;
using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.DataAccess.DataServer.Price;
using QUAREVIA.Trader.DataAccess.Gateway;
using QUAREVIA.Trader.DataAccess.Gateway.Protocol;
using QUAREVIA.Trader.DataAccess.Gateway.Protocol.OrderAction;
using QUAREVIA.Trader.Domain.OrderRouting.Order;
using QUAREVIA.Trader.Domain.OrderRouting.Order.Bracket;
using Xunit;

namespace QUAREVIA.Trader.Api.Tests
{
    /// <summary>
    /// A bracket order made through the order manager's bracket controller: its first leg is placed, its stop and
    /// target legs wait parked on the client and are sent as an OCO pair when the first leg fills; cancelling the first
    /// leg cancels them. Account 500101 may not place stop orders (gateway.txt), so the stop leg is tried on trader2's CL.
    /// </summary>
    public sealed class BracketOrdersTests : IDisposable
    {
        /// <summary>
        /// One metrics object shared by every message, leg and cancel that the tests build.
        /// </summary>
        private static readonly OrderMetrics _metrics = new OrderMetrics("test");

        private readonly StandInLogon _logon = new StandInLogon();
        /// <summary>
        /// Set by logon; null until a test has logged on.
        /// </summary>
        private IOrderManager _orders;

        public void Dispose()
        {
            _logon.Dispose();
        }

        [Fact]
        public void WhenTheFirstLegFillsTheStopAndTargetLegsAreSent()
        {
            logon("trader2", "secret2");
            // At 71 the price is above the 70.5 buy limit, so the first leg rests in the book
            // instead of filling at once.
            _logon.Servers.Gateway.SetPrice("F.US.CL", 71m);
            IOrder first = placeBracket(500201, "F.US.CLZ26", 70.5m, 1m, 0.5m);

            // Dropping to 70.4 crosses the limit; the test expects SetPrice to return 1 here.
            Assert.Equal(1, _logon.Servers.Gateway.SetPrice("F.US.CL", 70.4m));

            waitFor(first, OrderState.Filled);
            // The two sent legs are told apart by type: the target is a limit order, the stop a
            // stop order.
            IOrder[] legs = placedLegs(first, 500201, 2);
            IOrder target = legs.Single(leg => leg.Type == OrderType.Limit);
            IOrder stop = legs.Single(leg => leg.Type == OrderType.Stop);
            waitFor(target, OrderState.InOrderBook);
            waitFor(stop, OrderState.InOrderBook);
            Assert.Equal(OrderSide.Sell, target.Side);
            // Both legs are worked from the 70.5 limit: target 70.5 + 1 = 71.5, stop 70.5 − 0.5 =
            // 70.
            Assert.Equal(71.5m, target.LimitPrice.DecimalPrice);
            Assert.Equal(70m, stop.StopPrice.DecimalPrice);
            // Once the legs are sent, the parked copies the controller kept end as Cancelled.
            Assert.All(_orders.IBrackets.GetSecondLegs(first.GuidFromClient), parked => Assert.Equal(OrderState.Cancelled, parked.State));

            // At 71.6 the target's 71.5 sell limit is crossed, so it fills and the stop sent as
            // its OCO partner is cancelled.
            Assert.Equal(1, _logon.Servers.Gateway.SetPrice("F.US.CL", 71.6m));
            waitFor(target, OrderState.Filled);
            waitFor(stop, OrderState.Cancelled);
        }

        [Fact]
        public void ABracketWithOnlyATargetSendsThatLegAloneAtTheFillPricePlusTheDistance()
        {
            logon("trader1", "secret1");
            // A null stop distance leaves out the stop leg, so only the target is sent.
            IOrder first = placeBracket(500101, "F.US.EPZ26", 6000m, 10m, null);

            Assert.Equal(1, _logon.Servers.Gateway.SetPrice("F.US.EP", 5999.75m));

            waitFor(first, OrderState.Filled);
            IOrder target = placedLegs(first, 500101, 1).Single();
            waitFor(target, OrderState.InOrderBook);
            Assert.Equal(OrderSide.Sell, target.Side);
            // The price was set to 5999.75, yet the target is 6000 + 10 = 6010: the distance is
            // added to the fill at the 6000 limit.
            Assert.Equal(6010m, target.LimitPrice.DecimalPrice);
        }

        [Fact]
        public void CancellingTheFirstLegCancelsTheParkedLegsAndNothingIsSent()
        {
            logon("trader1", "secret1");
            IOrder first = placeBracket(500101, "F.US.EPZ26", 6000m, 10m, null);

            // The cancel names the first leg by its gateway id and client guid and runs on the
            // context like any order action.
            onContext(() => _orders.SendOrderAction(new CancelOrderMessage(first.OriginalIdFromGateway, first.GuidFromClient, 500101, DateTime.UtcNow, _metrics)));

            waitFor(first, OrderState.Cancelled);
            IOrder parked = _orders.IBrackets.GetSecondLegs(first.GuidFromClient).Single();
            waitFor(parked, OrderState.Cancelled);
            // Where a fill gave 1, the test expects SetPrice to return 0 here, and no placed leg
            // ids below.
            Assert.Equal(0, _logon.Servers.Gateway.SetPrice("F.US.EP", 5999.75m));
            Assert.Empty(_orders.IBrackets.GetPlacedOrderId(first.GuidFromClient));
        }

        [Fact]
        public void AGoodTillCancelledBracketSendsItsTargetLegGoodTillCancelled()
        {
            logon("trader1", "secret1");
            IOrder first = placeBracket(500101, "F.US.EPZ26", 6000m, 10m, null, OrderDuration.GoodTillCancelled);

            Assert.Equal(1, _logon.Servers.Gateway.SetPrice("F.US.EP", 5999.75m));

            waitFor(first, OrderState.Filled);
            IOrder target = placedLegs(first, 500101, 1).Single();
            waitFor(target, OrderState.InOrderBook);
            // The target leg takes its duration from the first leg.
            Assert.Equal(OrderDuration.GoodTillCancelled, target.Duration);
        }

        private void logon(string user, string password)
        {
            Assert.Null(_logon.Logon(user, password).Exception);
            _orders = OrderManagerHome.GetComponent();
        }

        /// <summary>
        /// Makes the bracket chain of a one-lot buy limit order of the duration (a target leg the distance above, a stop leg the
        /// distance below if given) and places the order, as a caller does; returns it once working.
        /// </summary>
        private IOrder placeBracket(int account, string symbol, decimal limitPrice, decimal targetDistance, decimal? stopDistance,
            OrderDuration duration = OrderDuration.Day)
        {
            // The same scaled price serves the placed message and the FirstLeg, so both describe
            // one order.
            ScaledPrice price = ScaledPrice.CreateScaledPriceSafe(limitPrice);
            var message = new PlaceOrderMessage(account, symbol, 1, OrderSide.Buy, false, false, _metrics, DateTime.UtcNow);
            message.NewLimitOrder(price, duration);
            // The FirstLeg takes the message's guid, which ties the bracket chain to the order
            // that SendOrderAction places.
            var firstLeg = new FirstLeg(price, 1, OrderType.Limit, symbol, OrderSide.Buy, account, duration, default(DateTime), _metrics)
            {
                GuidFromClient = message.OrderGuid
            };
            // The stop distance and stopDistance.HasValue are passed together, so a bracket
            // without a stop is built with a null distance.
            onContext(() => _orders.IBrackets.CreateBracketOrderChain(firstLeg,
                stopDistance.HasValue ? ScaledPrice.CreateScaledPriceSafe(stopDistance.Value) : null,
                ScaledPrice.CreateScaledPriceSafe(targetDistance), 0, OrderType.Stop, OrderModifier.Empty, OrderModifier.Empty,
                stopDistance.HasValue, true, 0, 0, false));
            // The chain is built before the order is sent, and its second legs must already be
            // parked.
            Assert.All(_orders.IBrackets.GetSecondLegs(message.OrderGuid), parked => Assert.Equal(OrderState.ParkedBracketOrder, parked.State));

            onContext(() => _orders.SendOrderAction(message));
            // Looked up by guid and account; the order must be known as soon as SendOrderAction
            // returns on the context.
            IOrder order = _orders.GetOrderBiz(new OrderKey(message.OrderGuid, account));
            Assert.NotNull(order);
            waitFor(order, OrderState.InOrderBook);
            return order;
        }

        private IOrder[] placedLegs(IOrder first, int account, int count)
        {
            IOrder[] legs = null;
            Assert.True(SpinWait.SpinUntil(() =>
            {
                // Each poll reads the placed ids on the context and drops ids whose order the
                // manager does not know yet, so the count is reached only when every leg is
                // visible.
                onContext(() => legs = _orders.IBrackets.GetPlacedOrderId(first.GuidFromClient)
                    .Select(guid => _orders.GetOrderBiz(new OrderKey(guid, account))).Where(leg => leg != null).ToArray());
                return legs.Length == count;
            },
                StandInLogon.Wait), "the legs were not sent");
            return legs;
        }

        /// <summary>Runs order actions and reads of the controller on the context the gateway's events come on, as a UI does.</summary>
        private void onContext(Action action)
        {
            _logon.Context.Send(_ => action(), null);
        }

        private static void waitFor(IOrder order, OrderState state)
        {
            // The failure message names the state the order is in, which tells a wrong state from
            // a slow one.
            Assert.True(SpinWait.SpinUntil(() => order.State == state, StandInLogon.Wait), "the order is " + order.State + ", not " + state);
        }
    }
}
