/*
 * Query for one account's historical orders, optionally narrowed by symbol mask, state, trading
 * day and side, and always sorted by exchange time with the newest first. The constructor only
 * stores its arguments. CreateDoc builds the filter through getQueryFilter and places it in the
 * query body before the base class wraps it.
 */
using System;
using QUAREVIA.Trader.DataAccess.Gateway;

namespace QUAREVIA.Trader.DataAccess.Gateway.Protocol
{
    public sealed class HistoricalOrderQueryMessage : C2SQueryMessage
    {
        private readonly int _accountId;
        /// <summary>
        /// The empty default is overwritten by the constructor, which may store null.
        /// </summary>
        private readonly string _symbol = string.Empty;
        private readonly QUAREVIA.Trader.DataAccess.Gateway.GatewayOrderState _state;
        private readonly bool _includeTransactions;

        /// <summary>
        /// Set only in the constructor; a null value means no day restriction or no side
        /// restriction.
        /// </summary>
        private DateTime? _tradingDate;
        private OrderSide? _orderSide;
        private readonly DateTime _lastStatementDate;

        protected override GatewayXmlRoot CreateDoc()
        {
            // A fresh body with a single sort rule replaces _rawMessage on every call.
            _rawMessage = new GatewayQueryHistoricalOrder
                {
                    Filter = getQueryFilter(),
                    SortOrder = new[]
                    {
                        new GatewayQuerySorting
                            {
                                Criteria = GatewayQuerySorting.SortCriteria.ExchangeTime,
                                SortOrder = GatewayQuerySortOrder.Descending
                            }
                    },
                };

            return base.CreateDoc();
        }

        ///<summary>
        /// Create history query
        ///</summary>
        ///<param name="accountId"></param>
        ///<param name="lastStatementDate">
        /// lastStatementDate - date for which there are statement by AccountId. 
        /// If not HistoricalQuery request from midnight of next date of lastStatementDate. 
        /// If no statement HistoricalQuery requests orders from buissnessDay start
        ///</param>
        ///<param name="tradingDate"></param>
        ///<param name="symbol"></param>
        ///<param name="state"></param>
        ///<param name="includeTransaction"></param>
        ///<param name="orderSide"></param>
        public HistoricalOrderQueryMessage(int accountId, DateTime lastStatementDate, DateTime? tradingDate, string symbol, QUAREVIA.Trader.DataAccess.Gateway.GatewayOrderState state, bool includeTransaction, OrderSide? orderSide)
        {
            _accountId = accountId;
            _tradingDate = tradingDate;
            _symbol = symbol;
            _state = state;
            _includeTransactions = includeTransaction;
            _orderSide = orderSide;
            _lastStatementDate = lastStatementDate;
        }

        /// <summary>
        /// Builds a filter for exactly one account and always sends the include-transactions flag.
        /// </summary>
        private GatewayQueryFilter getQueryFilter()
        {
            var gwFilter = new GatewayQueryFilter()
            {
                Accounts = new GatewayAccountId[1]
            };
            gwFilter.Accounts[0] = new GatewayAccountId { Value = _accountId.ToString() };
            gwFilter.IncludeTransactions = _includeTransactions.ToGatewayBoolean();
            // A null or empty symbol sends no symbol filter at all.
            if (!string.IsNullOrEmpty(_symbol))
            {
                gwFilter.Symbols = new[] { new GatewayQueryFilter.SymbolFilter { SymbolMask = _symbol } };
            }

            gwFilter.OrderStatus = GatewayUtilities.ConvertOrderFilterToGWFormat(_state);

            // NotFinal and Parked states get no date range; every other state is bounded by date.
            if (_state != QUAREVIA.Trader.DataAccess.Gateway.GatewayOrderState.NotFinal && _state != QUAREVIA.Trader.DataAccess.Gateway.GatewayOrderState.Parked)
            {
                // Without a trading day the range runs from the day after the last statement date
                // up to the current business day, so a statement date D starts the range at D plus
                // one day.
                if (!_tradingDate.HasValue)
                {
                    gwFilter.DateRange = new GatewayQueryFilter.BusinessDaysToCurrent
                    {
                        BusinessDayFrom = GatewayUtilities.ConvertDateTimeToGWFormat(_lastStatementDate.AddDays(1))
                    };
                }
                else
                {
                    // A given trading day is used as both ends, which selects that single business
                    // day.
                    string dtStr = GatewayUtilities.ConvertDateTimeToGWFormat(_tradingDate.Value);
                    gwFilter.DateRange = new GatewayBusinessDaysRange { From = dtStr, Till = dtStr };
                }
            }

            if (_orderSide.HasValue)
            {
                // Buy maps to Buy, and any other side maps to Sell.
                gwFilter.Side = _orderSide.Value == OrderSide.Buy ? GatewayOrderSideFilter.Buy : GatewayOrderSideFilter.Sell;
            }

            return gwFilter;
        }
    }
}
