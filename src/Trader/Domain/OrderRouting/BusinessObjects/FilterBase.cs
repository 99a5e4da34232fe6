/*
 * Provides the base class for collection filters and the & operator that combines them. Combining
 * two filters builds a FilterAnd node, so chained & calls form a binary tree. GetAllFilters
 * flattens that tree left to right, and FilterAnd uses the flat list for its equality and hashing.
 */
using System.Collections.Generic;
using System.Linq;

namespace QUAREVIA.Trader.Domain.OrderRouting.BusinessObjects
{
    /// <summary>
    /// Base of the filters of active collections; filters combine with &amp; into a filter that all of them must match.
    /// </summary>
    public abstract class FilterBase<T> : IFilter<T>
    {
        public abstract bool Matches(T bizObject);

        public virtual IEnumerable<IFilter<T>> GetAllFilters()
        {
            // A single filter reports only itself; FilterAnd overrides this to flatten both of its
            // sides.
            yield return this;
        }

        public static FilterBase<T> operator &(FilterBase<T> lhs, FilterBase<T> rhs)
        {
            // a & b & c nests as FilterAnd(FilterAnd(a, b), c); GetAllFilters on it yields a, b, c
            // in that order.
            return new FilterAnd(lhs, rhs);
        }

        public override int GetHashCode()
        {
            // The hash depends only on the concrete type, so every instance of one filter class
            // has the same hash code, whatever its parameters.
            return GetType().GetHashCode();
        }

        private sealed class FilterAnd : FilterBase<T>
        {
            private readonly FilterBase<T> _lhs;
            private readonly FilterBase<T> _rhs;

            public FilterAnd(FilterBase<T> lhs, FilterBase<T> rhs)
            {
                _lhs = lhs;
                _rhs = rhs;
            }

            public override bool Matches(T bizObject)
            {
                // && short-circuits, so the right filter is not evaluated once the left one
                // rejects the object.
                return _lhs.Matches(bizObject) && _rhs.Matches(bizObject);
            }

            public override IEnumerable<IFilter<T>> GetAllFilters()
            {
                return _lhs.GetAllFilters().Concat(_rhs.GetAllFilters());
            }

            public override bool Equals(object obj)
            {
                var other = obj as FilterAnd;
                // Equality compares the flattened lists in order, so (a & b) & c equals a & (b &
                // c), but a & b does not equal b & a.
                return other != null && GetAllFilters().SequenceEqual(other.GetAllFilters());
            }

            public override int GetHashCode()
            {
                // XOR ignores order and nesting, so flattened lists that are equal also give equal
                // hashes.
                return GetAllFilters().Aggregate(0, (hash, filter) => hash ^ filter.GetHashCode());
            }
        }
    }
}
