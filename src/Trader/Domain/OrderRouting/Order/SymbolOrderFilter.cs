/*
 * Filter that keeps orders whose symbol equals the given symbol exactly, using an ordinal,
 * case-sensitive comparison.
 */
using System;

namespace QUAREVIA.Trader.Domain.OrderRouting.Order
{
    public sealed class SymbolOrderFilter : OrderFilterBase<String>
    {
        public SymbolOrderFilter(String symbol)
            : base(symbol)
        {
            // An empty symbol is rejected as well as a null one, and both cases throw
            // ArgumentNullException.
            if (String.IsNullOrEmpty(symbol))
                throw new ArgumentNullException("symbol", "Cannot create a filter with a null symbol.");
        }

        public override bool Matches(IOrder orderBiz)
        {
            return String.Equals(orderBiz.Symbol, FilterValue, StringComparison.Ordinal);
        }
    }
}
