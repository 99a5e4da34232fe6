/*
 * Counts cancellable orders into six buy/sell tallies in a single pass inside the internal
 * constructor, and the values are read-only afterwards. Global tallies use IsWorkingOrder across
 * all accounts. Account tallies use InWorkingState for the given account only. Filter tallies
 * narrow the account tallies further by symbol.
 */
using System.Collections.Generic;
using QUAREVIA.Trader.DataAccess.Gateway;

namespace QUAREVIA.Trader.Domain.OrderRouting.Order
{
    public class CancelOrdersReport
    {
        public int BuyOrdersByFilterCount { get; private set; }

        public int SellOrdersByFilterCount { get; private set; }

        public int BuyOrdersOnAccountCount { get; private set; }

        public int SellOrdersOnAccountCount { get; private set; }

        public int BuyOrdersGlobalCount { get; private set; }

        public int SellOrdersGlobalCount { get; private set; }

        internal CancelOrdersReport(IEnumerable<IOrder> orders, int accountId, string fullSymbolName)
        {
            foreach (var each in orders)
            {
                // An order that cannot be cancelled is skipped for every tally, including the
                // global ones.
                if (!each.CanBeCancelled)
                    continue;
                if (each.IsWorkingOrder())
                {
                    // Any side other than Buy is counted as a sell.
                    if (each.Side == OrderSide.Buy)
                        BuyOrdersGlobalCount += 1;
                    else
                    {
                        SellOrdersGlobalCount += 1;
                    }
                }
                // Global counting happens before this check, so orders on other accounts still
                // reach the global tallies.
                if (each.AccountId != accountId || !each.InWorkingState())
                {
                    continue;
                }
                if (each.Side == OrderSide.Buy)
                {
                    // A null symbol means no filter: with two buy orders on the account and one
                    // matching symbol, ByFilter is 1 and OnAccount is 2.
                    if (fullSymbolName == null || fullSymbolName == each.Symbol)
                    {
                        BuyOrdersByFilterCount += 1;
                    }
                    BuyOrdersOnAccountCount += 1;
                }
                else
                {
                    if (fullSymbolName == null || fullSymbolName == each.Symbol)
                    {
                        SellOrdersByFilterCount += 1;
                    }
                    SellOrdersOnAccountCount += 1;
                }
            }
        }
    }
}
