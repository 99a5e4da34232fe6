// Stand-in for the trading platform's order book behind the gateway: keeps the orders the traders place, works limit and
// stop orders, fills market orders at the stand-in's price of the instrument (the price table of gateway.txt), parks orders
// placed parked until they are activated (one, or all that match activate-all filters), modifies and cancels working, parked
// and contingent orders (one, or the working and contingent ones that match cancel-all filters; cancelling an OPO primary cancels
// the orders that wait on it), fills working limit and stop orders the stand-in's price reaches
// (cancelling the other orders of an OCO pair, or sending the contingent orders of an OPO primary to work), and rejects orders for an
// instrument, order type or duration the account's enablements (allowedinstruments, orderenablements of gateway.txt) do not allow; a
// modify or cancel of a filled or cancelled order is refused with its modify or cancel rejected transaction; each change is answered with
// an order event (OS with its transactions and fills); its fills join the current-day fills (getcurrentdayfills) of its tables;
// current-day and historical order queries are answered with the orders of the book.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using QUAREVIA.Trader.DataAccess.Gateway.Protocol;
using QUAREVIA.Trader.DataAccess.Gateway.Protocol.Enums;

namespace QUAREVIA.StandInServers
{
    public sealed class GatewayOrderBook
    {
        /// <summary>Reject code of an order the account's enablements do not allow.</summary>
        public const string NotEnabledCode = "11";
        /// <summary>Reject code of a change of an order that is not working.</summary>
        public const string NotWorkingCode = "12";

        private sealed class Order
        {
            public GatewayTrader Trader;
            public GatewayOrderStatusMessage Status;
            /// <summary>The OCO or OPO compound order the order is a leg of, null for a single order.</summary>
            public GatewayPlaceCompoundOrder Compound;
            public readonly List<GatewayTransactionState> Transactions = new List<GatewayTransactionState>();
            /// <summary>How many of the transactions went out in order events.</summary>
            public int Reported;
        }

        private readonly GatewayTables _tables;
        private readonly List<Order> _orders = new List<Order>();
        private int _lastId;

        public GatewayOrderBook(GatewayTables tables)
        {
            _tables = tables;
        }

        /// <summary>The answer to an order action of the trader: an order event with the changed order, or with a reject.</summary>
        public GatewayOrderEvent Process(GatewayTrader trader, GatewayOrderAction action)
        {
            lock (_orders)
            {
                if (action.Item is GatewayPlaceOrder)
                {
                    return place(trader, (GatewayPlaceOrder)action.Item);
                }
                if (action.Item is GatewayPlaceCompoundOrder)
                {
                    return placeCompound(trader, (GatewayPlaceCompoundOrder)action.Item);
                }
                if (action.Item is GatewayCancelAllOrders || action.Item is GatewayActivateAllOrders)
                {
                    return group(action.Item);
                }
                var activate = action.Item as ACTIVATEORDERType;
                if (activate != null)
                {
                    Order parked = _orders.FirstOrDefault(o => o.Status.OrderId == activate.orderidText && o.Status.PlaceOrder.AccountId.Value == activate.ACCTID.Value);
                    return parked == null || parked.Status.OrderStatus != GatewayOrderState.ParkedByGateway
                        ? reject(activate.actguid, OATYPE.ACTIVATEORDER, NotWorkingCode, "Order " + activate.orderidText + " is not parked.")
                        : new GatewayOrderEvent { OS = new[] { status(activateOrder(parked)) } };
                }
                var change = action.Item as GatewayOrderChange;
                Order order = change == null ? null : _orders.FirstOrDefault(o => o.Status.OrderId == change.OrderIdText && o.Status.PlaceOrder.AccountId.Value == change.AccountId.Value);
                bool cancel = change is GatewayCancelOrder;
                string guid = cancel ? ((GatewayCancelOrder)change).CancelGuid : change is GatewayModifyOrder ? ((GatewayModifyOrder)change).ModificationGuid : null;
                if (guid == null)
                {
                    return null;
                }
                OATYPE type = cancel ? OATYPE.CANCELORDER : OATYPE.MODIFYORDER;
                if (order != null && (order.Status.OrderStatus == GatewayOrderState.Filled || order.Status.OrderStatus == GatewayOrderState.Cancelled))
                {
                    GatewayTransactionState refused = transaction(order, cancel ? TSTypeTstat.TSTAT_CANCEL_REJECTED : TSTypeTstat.TSTAT_MODIFY_REJECTED);
                    refused.RejectCode = NotWorkingCode;
                    refused.Message = "Order " + change.OrderIdText + " is not working.";
                    return new GatewayOrderEvent { OS = new[] { status(order) } };
                }
                if (order == null || !new[] { GatewayOrderState.InOrderBook, GatewayOrderState.ParkedByGateway, GatewayOrderState.Contingent }.Contains(order.Status.OrderStatus))
                {
                    return reject(guid, type, NotWorkingCode, "Order " + change.OrderIdText + " is not working.");
                }
                return cancel ? new GatewayOrderEvent { OS = cancelOrder(order).Select(status).ToArray() } : modify(order, (GatewayModifyOrder)change);
            }
        }

        /// <summary>
        /// Sets the stand-in's price of the instrument and fills the working orders it reaches; returns the order events of
        /// the changed orders by the name of the trader whose orders they are.
        /// </summary>
        public Dictionary<string, GatewayOrderEvent> SetPrice(string instrument, decimal newPrice)
        {
            lock (_orders)
            {
                _tables.Set("price", "price", newPrice.ToString(CultureInfo.InvariantCulture), new KeyValuePair<string, string>("instrument", instrument));
                var changed = new List<Order>();
                foreach (Order order in _orders.Where(o => (o.Status.PlaceOrder.OrderItem is GatewayLimitOrder || o.Status.PlaceOrder.OrderItem is GatewayStopOrder)
                                                  && instrumentOf(o.Status.PlaceOrder) == instrument).ToArray())
                {
                    var item = (GatewayOrderItem)order.Status.PlaceOrder.OrderItem;
                    var limit = item as GatewayLimitOrder;
                    var stop = item as GatewayStopOrder;
                    decimal level = decimal.Parse(limit != null ? limit.LimitPrice : stop.StopPrice, CultureInfo.InvariantCulture);
                    bool below = item.Side == GatewayOrderSide.Buy ? limit != null : stop != null;
                    if (order.Status.OrderStatus == GatewayOrderState.InOrderBook && (below ? newPrice <= level : newPrice >= level))
                    {
                        fill(order, (limit != null ? level : newPrice).ToString(CultureInfo.InvariantCulture));
                        changed.Add(order);
                        changed.AddRange(cancelOthers(order));
                    }
                }
                return changed.Distinct().GroupBy(order => order.Trader.Listed.Name)
                    .ToDictionary(orders => orders.Key, orders => new GatewayOrderEvent { OS = orders.Select(status).ToArray() });
            }
        }

        /// <summary>
        /// Cancels the working and contingent orders, or activates the parked orders, that match one of the filters of a cancel-all or
        /// activate-all action: the account, parked or not, the side, the symbol (any when empty) and GTC only when asked.
        /// </summary>
        private GatewayOrderEvent group(object action)
        {
            var cancelAll = action as GatewayCancelAllOrders;
            GatewayOrdersFilter[] filters = cancelAll != null ? cancelAll.Filters : ((GatewayActivateAllOrders)action).Filters;
            Func<Order, GatewayOrdersFilter, bool> matches = (order, filter) =>
            {
                GatewayPlaceOrder place = order.Status.PlaceOrder;
                var item = (GatewayOrderItem)place.OrderItem;
                return place.AccountId.Value == filter.AccountId.Value
                       && (filter.Parked == GatewayBoolean.Item1 ? order.Status.OrderStatus == GatewayOrderState.ParkedByGateway
                           : order.Status.OrderStatus == GatewayOrderState.InOrderBook || cancelAll != null && order.Status.OrderStatus == GatewayOrderState.Contingent)
                       && (filter.Side != "Buy" && filter.Side != "Sell" || filter.Side == item.Side.ToString())
                       && (string.IsNullOrEmpty(filter.Symbol) || filter.Symbol == place.FullGatewayName)
                       && (filter.Which != "GoodTillCancelled" || (place.Duration != null && place.Duration.Type == GatewayDurationType.GTC));
            };
            Order[] orders = _orders.Where(order => (filters ?? new GatewayOrdersFilter[0]).Any(filter => matches(order, filter))).ToArray()
                .SelectMany(order => cancelAll == null ? new[] { activateOrder(order) }
                    : order.Status.OrderStatus == GatewayOrderState.Cancelled ? new Order[0] : cancelOrder(order)).ToArray();
            return new GatewayOrderEvent { OS = orders.Select(status).ToArray() };
        }

        /// <summary>Sends a parked order to the market: it works, and a market order fills at once.</summary>
        private Order activateOrder(Order order)
        {
            order.Status.OrderStatus = GatewayOrderState.InOrderBook;
            transaction(order, TSTypeTstat.TSTAT_ACK_PLACED);
            if (orderType(order.Status.PlaceOrder) == "1")
            {
                fill(order, price(instrumentOf(order.Status.PlaceOrder)));
            }
            return order;
        }

        /// <summary>Cancels the working orders of the OCO pair of a filled order, or sends the contingent orders of a filled OPO primary to work; returns them.</summary>
        private IEnumerable<Order> cancelOthers(Order filled)
        {
            bool places = filled.Compound != null && filled.Compound.CompoundOrderType == GatewayCompoundOrderType.OrderPlacesOrder;
            Order[] others = _orders.Where(o => o != filled && o.Compound != null && o.Compound == filled.Compound
                                                && o.Status.OrderStatus == (places ? GatewayOrderState.Contingent : GatewayOrderState.InOrderBook)).ToArray();
            foreach (Order other in others)
            {
                if (places)
                {
                    activateOrder(other);
                }
                else
                {
                    cancelOrder(other);
                }
            }
            return others;
        }

        private static string instrumentOf(GatewayPlaceOrder place)
        {
            return place.FullGatewayName.Length > 3 ? place.FullGatewayName.Substring(0, place.FullGatewayName.Length - 3) : place.FullGatewayName;
        }

        /// <summary>
        /// Places the legs of an OCO order (each an order placed in it), or of an OPO order (the first works, the others wait contingent
        /// until it fills); rejects the whole order when one leg is not allowed.
        /// </summary>
        private GatewayOrderEvent placeCompound(GatewayTrader trader, GatewayPlaceCompoundOrder compound)
        {
            GatewayPlaceOrder[] legs = compound.CompoundOrders.Select(leg => leg.Item).OfType<GatewayPlaceOrder>().ToArray();
            if (compound.CompoundOrderType != GatewayCompoundOrderType.OrderCancelsOrder && compound.CompoundOrderType != GatewayCompoundOrderType.OrderPlacesOrder
                || legs.Length != compound.CompoundOrders.Length)
            {
                return reject(compound.PlaceCompoundOrderGuid, OATYPE.PLACEORDER, NotEnabledCode, "Only OCO and OPO orders of new orders are supported.");
            }
            string reason = legs.Select(leg => notAllowed(trader, leg)).FirstOrDefault(text => text != null);
            if (reason != null)
            {
                return reject(compound.PlaceCompoundOrderGuid, OATYPE.PLACEORDER, NotEnabledCode, reason);
            }
            compound.CompoundOrderIdText = (++_lastId).ToString(CultureInfo.InvariantCulture);
            Order[] orders = legs.Select(leg => add(trader, leg)).ToArray();
            foreach (Order order in orders)
            {
                order.Compound = compound;
                if (compound.CompoundOrderType == GatewayCompoundOrderType.OrderPlacesOrder && order != orders[0])
                {
                    order.Status.OrderStatus = GatewayOrderState.Contingent;
                }
            }
            foreach (CORDERType leg in compound.CompoundOrders)
            {
                leg.Item = new GatewayCompoundOrderGuid { PlaceOrderGuid = ((GatewayPlaceOrder)leg.Item).PlaceOrderGuid };
            }
            return new GatewayOrderEvent { OS = orders.Select(status).ToArray() };
        }

        /// <summary>Why the account's enablements do not allow the order, null when they do.</summary>
        private string notAllowed(GatewayTrader trader, GatewayPlaceOrder place)
        {
            string account = place.AccountId.Value;
            GatewayFCM fcm = trader.FCMs.FirstOrDefault(f => f.Accounts.Any(a => a.AccountId.Value == account));
            string instrument = instrumentOf(place);
            return fcm == null ? "Account " + account + " is not the trader's."
                : !_tables.Find("allowedinstruments", "acctid", account).Any(row => row[1] == instrument) ? "Instrument " + instrument + " is not enabled for account " + account + "."
                : !enabledTypes(fcm.FcmId, instrument).Contains(orderType(place)) ? "Order type " + place.OrderItem.GetType().Name.Replace("Gateway", string.Empty) + " is not enabled for " + instrument + "."
                : !durationEnabled(fcm.FcmId, instrument, place) ? "The order's duration is not enabled for " + place.OrderItem.GetType().Name.Replace("Gateway", string.Empty) + " on " + instrument + "."
                : null;
        }

        /// <summary>The order type as the enablements give it: "1" market, "2" limit, "3" stop, "4" stop limit.</summary>
        private static string orderType(GatewayPlaceOrder place)
        {
            return place.OrderItem is GatewayMarketOrder ? "1" : place.OrderItem is GatewayLimitOrder ? "2" : place.OrderItem is GatewayStopOrder ? "3" : "4";
        }

        private GatewayOrderEvent place(GatewayTrader trader, GatewayPlaceOrder place)
        {
            string reason = notAllowed(trader, place);
            if (reason != null)
            {
                return reject(place.PlaceOrderGuid, OATYPE.PLACEORDER, NotEnabledCode, reason);
            }
            Order order = add(trader, place);
            if (place.Parked == GatewayBoolean.Item1)
            {
                order.Status.OrderStatus = GatewayOrderState.ParkedByGateway;
                transaction(order, TSTypeTstat.TSTAT_PARKED_GW);
            }
            else if (orderType(place) == "1")
            {
                fill(order, price(instrumentOf(place)));
            }
            return new GatewayOrderEvent { OS = new[] { status(order) } };
        }

        /// <summary>A new working order in the book.</summary>
        private Order add(GatewayTrader trader, GatewayPlaceOrder place)
        {
            string now = DateTime.UtcNow.ToGatewayString();
            place.Source = new SRCType { UserName = trader.Listed.Name, QuareviaId = trader.Listed.Id.ToString(CultureInfo.InvariantCulture) };
            var order = new Order
            {
                Trader = trader,
                Status = new GatewayOrderStatusMessage
                {
                    PlaceOrder = place,
                    OrderId = (++_lastId).ToString(CultureInfo.InvariantCulture),
                    OrderStatus = GatewayOrderState.InOrderBook,
                    TimeFirst = now,
                    FillSize = "0",
                    FillsCount = "0",
                    AverageFillPrice = "0",
                    BusinessDayRange = new GatewayBusinessDaysRange { From = DateTime.UtcNow.Date.ToGatewayString() }
                }
            };
            _orders.Add(order);
            transaction(order, TSTypeTstat.TSTAT_ACK_PLACED);
            return order;
        }

        /// <summary>Order types ("1" market, "2" limit, "3" stop) the FCM enables for the instrument.</summary>
        private IEnumerable<string> enabledTypes(string fcmId, string instrument)
        {
            string[] row = _tables.Find("orderenablements", "fcmid", fcmId).FirstOrDefault(r => r[1] == instrument);
            return row == null ? new string[0] : row[2].Split(';').Skip(1).Select(block => block.Split(',')[0]);
        }

        /// <summary>
        /// Whether the FCM enables the order's duration (a day order without one) for its type on the instrument: the type's blocks give
        /// the durations as hex bitmaps (1 DAY, 2 GTC, 4 GTD, 8 MOO, 10 FAK, 20 FOK, 40 MOC, 80 GTT).
        /// </summary>
        private bool durationEnabled(string fcmId, string instrument, GatewayPlaceOrder place)
        {
            string[] row = _tables.Find("orderenablements", "fcmid", fcmId).First(r => r[1] == instrument);
            int bit = 1 << new[] { 0, 1, 2, 4, 5, 3, 6, 7 }[(int)(place.Duration == null ? GatewayDurationType.DAY : place.Duration.Type)];
            return row[2].Split(';').Skip(1).Select(block => block.Split(',')).Where(block => block[0] == orderType(place))
                .SelectMany(block => block.Skip(1)).Any(durations => (int.Parse(durations.Split('.')[0], NumberStyles.HexNumber) & bit) != 0);
        }

        private string price(string instrument)
        {
            string[] row = _tables.Find("price", "instrument", instrument).FirstOrDefault();
            return row == null ? "0" : row[1];
        }

        private GatewayOrderEvent modify(Order order, GatewayModifyOrder modify)
        {
            object item = order.Status.PlaceOrder.OrderItem;
            GatewayTransactionState state = transaction(order, TSTypeTstat.TSTAT_ACK_MODIFIED);
            var limit = item as GatewayLimitOrder;
            var stop = item as GatewayStopOrder;
            if (modify.LimitPrice != null && limit != null)
            {
                state.OldLimitPrice = limit.LimitPrice;
                state.NewLimitPrice = limit.LimitPrice = modify.LimitPrice;
            }
            if (modify.StopPrice != null && stop != null)
            {
                state.OldStopPrice = stop.StopPrice;
                state.NewStopPrice = stop.StopPrice = modify.StopPrice;
            }
            if (modify.ModifiedSize != null)
            {
                state.OldOrderSize = ((GatewayOrderItem)item).Size;
                state.NewOrderSize = ((GatewayOrderItem)item).Size = modify.ModifiedSize;
            }
            return new GatewayOrderEvent { OS = new[] { status(order) } };
        }

        /// <summary>Cancels the order, and the orders of its OPO order that wait on it; returns them.</summary>
        private IEnumerable<Order> cancelOrder(Order order)
        {
            Order[] cancelled = new[] { order }.Concat(order.Status.OrderStatus == GatewayOrderState.Contingent || order.Compound == null
                                                           || order.Compound.CompoundOrderType != GatewayCompoundOrderType.OrderPlacesOrder ? new Order[0]
                : _orders.Where(o => o.Compound == order.Compound && o.Status.OrderStatus == GatewayOrderState.Contingent)).ToArray();
            foreach (Order one in cancelled)
            {
                one.Status.OrderStatus = GatewayOrderState.Cancelled;
                transaction(one, TSTypeTstat.TSTAT_ACK_CANCELLED);
            }
            return cancelled;
        }

        /// <summary>Fills the whole order at the price.</summary>
        private void fill(Order order, string fillPrice)
        {
            GatewayPlaceOrder place = order.Status.PlaceOrder;
            var item = (GatewayOrderItem)place.OrderItem;
            GatewayTransactionState state = transaction(order, TSTypeTstat.TSTAT_FILL);
            state.FillSize = item.Size;
            state.FillPrice = fillPrice;
            state.Trades = new[]
            {
                new GatewayTransactionTrade
                {
                    StatementDate = DateTime.UtcNow.ToString("yyyyMMdd", CultureInfo.InvariantCulture),
                    ContractType = "F",
                    Currency = "USD",
                    TradeId = state.TransactionId,
                    TradeDate = DateTime.UtcNow.ToGatewayString(),
                    DisplayPrice = fillPrice,
                    DoublePrice = fillPrice,
                    Side = item.Side,
                    Size = item.Size,
                    FullSymbol = place.FullGatewayName,
                    TimeStamp = state.TimeStamp
                }
            };
            GatewayTransactionTrade trade = state.Trades[0];
            _tables.Add("getcurrentdayfills", new Dictionary<string, string>
            {
                { "gwacctid", place.AccountId.Value }, { "contract", trade.FullSymbol }, { "ctype", trade.ContractType }, { "currency", trade.Currency },
                { "qty", trade.Size }, { "side", item.Side == GatewayOrderSide.Buy ? "B" : "S" }, { "gmttime", trade.TradeDate }, { "price", trade.DoublePrice },
                { "gwtradeid", trade.TradeId }, { "gworderid", order.Status.OrderId }, { "gwtransid", state.TransactionId },
                { "stmtdate", trade.StatementDate }, { "dprice", trade.DisplayPrice }, { "trader_name", order.Trader.Listed.Name }
            });
            order.Status.OrderStatus = GatewayOrderState.Filled;
            order.Status.FillSize = item.Size;
            order.Status.FillsCount = "1";
            order.Status.AverageFillPrice = fillPrice;
        }

        private GatewayTransactionState transaction(Order order, TSTypeTstat type)
        {
            var state = new GatewayTransactionState
            {
                TimeStamp = DateTime.UtcNow.ToGatewayString(),
                TransactionId = (++_lastId).ToString(CultureInfo.InvariantCulture),
                TransactionState = type
            };
            order.Transactions.Add(state);
            order.Status.TimeLast = state.TimeStamp;
            return state;
        }

        /// <summary>
        /// The answer to a current-day order query: the statuses of the orders of the accounts, all of them, the working (not
        /// final) or the final ones as the filter asks, each with all its transactions.
        /// </summary>
        public object[] CurrentDay(string[] accounts, GatewayOrderStatusSimpleFilter filter)
        {
            lock (_orders)
            {
                return _orders.Where(o => accounts.Contains(o.Status.PlaceOrder.AccountId.Value) && (filter == GatewayOrderStatusSimpleFilter.All
                                          || (o.Status.OrderStatus == GatewayOrderState.InOrderBook) == (filter == GatewayOrderStatusSimpleFilter.NotFinal)))
                    .Select(o =>
                    {
                        o.Status.Transactions = o.Transactions.ToArray();
                        o.Status.PlaceCompoundOrder = o.Compound;
                        return (object)o.Status;
                    }).ToArray();
            }
        }

        /// <summary>
        /// The answer to a historical order query: the statuses of the orders of the accounts whose business day is in the
        /// filter's range and that match its order status, symbol mask ("*" for any characters) and side, each with its
        /// transactions when the filter asks for them, newest first as the query sorts them by exchange time.
        /// </summary>
        public object[] Historical(string[] accounts, GatewayQueryFilter filter)
        {
            var toCurrent = filter.DateRange as GatewayQueryFilter.BusinessDaysToCurrent;
            var range = filter.DateRange as GatewayBusinessDaysRange;
            DateTime from = (toCurrent != null ? toCurrent.BusinessDayFrom : range != null ? range.From : null).ToGatewayDateTime().Date;
            DateTime till = range != null ? range.Till.ToGatewayDateTime().Date : DateTime.MaxValue;
            Regex[] masks = (filter.Symbols ?? new GatewayQueryFilter.SymbolFilter[0])
                .Select(symbol => new Regex("^" + Regex.Escape(symbol.SymbolMask).Replace("\\*", ".*") + "$")).ToArray();
            lock (_orders)
            {
                return _orders.Where(o => accounts.Contains(o.Status.PlaceOrder.AccountId.Value) && inStatus(o.Status.OrderStatus, filter.OrderStatus)
                                          && (masks.Length == 0 || masks.Any(mask => mask.IsMatch(o.Status.PlaceOrder.FullGatewayName)))
                                          && (!filter.SideSpecified || ((GatewayOrderItem)o.Status.PlaceOrder.OrderItem).Side.ToString() == filter.Side.ToString()))
                    .Where(o =>
                    {
                        DateTime day = o.Status.BusinessDayRange.From.ToGatewayDateTime().Date;
                        return from <= day && day <= till;
                    })
                    .Reverse()
                    .Select(o =>
                    {
                        o.Status.Transactions = filter.IncludeTransactions == GatewayBoolean.Item1 ? o.Transactions.ToArray() : null;
                        o.Status.PlaceCompoundOrder = o.Compound;
                        return (object)o.Status;
                    }).ToArray();
            }
        }

        /// <summary>The gateway ids of the account's orders working in the book.</summary>
        public string[] Working(string account)
        {
            lock (_orders)
            {
                return _orders.Where(o => o.Status.PlaceOrder.AccountId.Value == account && o.Status.OrderStatus == GatewayOrderState.InOrderBook)
                    .Select(o => o.Status.OrderId).ToArray();
            }
        }

        private static bool inStatus(GatewayOrderState state, GatewayQueryFilter.OrderStatusFilter filter)
        {
            switch (filter)
            {
                case GatewayQueryFilter.OrderStatusFilter.NONFINAL: return state == GatewayOrderState.InOrderBook;
                case GatewayQueryFilter.OrderStatusFilter.FINAL: return state != GatewayOrderState.InOrderBook;
                case GatewayQueryFilter.OrderStatusFilter.FILLED: return state == GatewayOrderState.Filled;
                case GatewayQueryFilter.OrderStatusFilter.EXCEPTION: return state == GatewayOrderState.RejectedByGateway || state == GatewayOrderState.RejectedByFcm;
                case GatewayQueryFilter.OrderStatusFilter.PARKED: return state == GatewayOrderState.ParkedByGateway;
                case GatewayQueryFilter.OrderStatusFilter.CANCELLED: return state == GatewayOrderState.Cancelled;
                default: return true;
            }
        }

        /// <summary>The order's status for an order event: with its OCO order and the transactions not yet reported.</summary>
        private static GatewayOrderStatusMessage status(Order order)
        {
            order.Status.Transactions = order.Transactions.Skip(order.Reported).ToArray();
            order.Reported = order.Transactions.Count;
            order.Status.PlaceCompoundOrder = order.Compound;
            return order.Status;
        }

        private static GatewayOrderEvent reject(string actionGuid, OATYPE type, string code, string reason)
        {
            return new GatewayOrderEvent
            {
                REJECT = new GatewayReject
                {
                    Message = new GatewayMessageText { Text = reason },
                    RejectCode = code,
                    When = DateTime.UtcNow.ToGatewayString(),
                    OrderActionGuid = actionGuid,
                    OrderActionType = type
                }
            };
        }
    }
}
