/*
 * Holds one read-only filter value for an order filter and defines filter equality on that value.
 */
using System.Collections.Generic;
using QUAREVIA.Trader.Domain.OrderRouting.BusinessObjects;

namespace QUAREVIA.Trader.Domain.OrderRouting.Order
{    
    public abstract class OrderFilterBase<TFilter> : FilterBase<IOrder>
    {
        private readonly TFilter _filterValue;

        protected TFilter FilterValue
        {
            get { return _filterValue; }
        }

        protected OrderFilterBase(TFilter filterValue)
        {
            _filterValue = filterValue;
        }

        public override bool Equals(object obj)
        {
            // Both filters must have the same runtime type, so filters of different subclasses
            // never compare equal even when their values are equal. Values are compared with the
            // default equality comparer, so two AccountIdOrderFilter(5) instances are equal.
            if (obj == null || GetType() != obj.GetType())
                return false;

            OrderFilterBase<TFilter> filterObj = obj as OrderFilterBase<TFilter>;

			return filterObj != null && EqualityComparer<TFilter>.Default.Equals(filterObj.FilterValue, FilterValue);
        }
    }
}
