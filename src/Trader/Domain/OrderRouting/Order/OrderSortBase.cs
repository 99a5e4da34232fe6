/*
 * Base for order sorts: subclasses supply a raw comparison in CompareImpl and report a
 * SortCriterion, and Compare passes the raw result through ApplyOrdering from SortBase. Equality
 * and hashing both use the criterion and the sort order together, so they stay consistent with
 * each other.
 */
using QUAREVIA.Trader.DataAccess.Gateway;
using QUAREVIA.Trader.Domain.OrderRouting.BusinessObjects;

namespace QUAREVIA.Trader.Domain.OrderRouting.Order
{
    public abstract class OrderSortBase : SortBase<IOrder>
    {
        protected OrderSortBase(bool isAscending)
            : base(isAscending)
        {
        }

        public override int Compare(IOrder biz1, IOrder biz2)
        {
            return ApplyOrdering(CompareImpl(biz1, biz2));
        }

        public abstract OrderSortCriterion SortCriterion { get; }

        protected virtual int CompareImpl(IOrder lhs, IOrder rhs)
        {
            // Returns 0, treating any pair of orders as equal unless a subclass overrides it.
            return 0;
        }

        public override bool Equals(object obj)
        {
            return this.Equals(obj as OrderSortBase);
        }

        public bool Equals(OrderSortBase sort)
        {
            if (sort == null)
            {
                return false;
            }

            // Sorts of different classes that report the same criterion and order compare equal.
            return this.SortCriterion == sort.SortCriterion && this.SortOrder == sort.SortOrder;
        }

        public override int GetHashCode()
        {
            return this.SortOrder.GetHashCode() ^ this.SortCriterion.GetHashCode();
        }               
    }
}
