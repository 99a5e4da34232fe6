/*
 * Orders trades chronologically by WhenForSort through one shared comparer instance. The
 * constructor is private, so callers use Instance. Compare returns DateTime.Compare's negative,
 * zero or positive result.
 */
using System;
using QUAREVIA.Trader.Domain.OrderRouting.BusinessObjects;

namespace QUAREVIA.Trader.Domain.OrderRouting.TradeMatching
{
    internal sealed class TradeByWhenSort : SortBase<ITradeInternal>
    {
        private static readonly ISort<ITradeInternal> _instance = new TradeByWhenSort();

        private TradeByWhenSort()
            : base(true)
        {
        }

        public static ISort<ITradeInternal> Instance
        {
            get
            {
                return _instance;
            }
        }

        public override int Compare(ITradeInternal lhs, ITradeInternal rhs)
        {
            return DateTime.Compare(lhs.WhenForSort, rhs.WhenForSort);
        }
    }
}
