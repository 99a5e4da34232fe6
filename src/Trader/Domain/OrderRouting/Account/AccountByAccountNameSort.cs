using System;
using System.Collections.Generic;
using QUAREVIA.Trader.Domain.OrderRouting.BusinessObjects;

namespace QUAREVIA.Trader.Domain.OrderRouting.Account
{
    /// <summary>
    /// Sorts accounts by <see cref="IAccount.AccountDisplayName"/> field.
    /// </summary>
    [Serializable]
    public sealed class AccountByAccountDisplayNameSort : SortBase<IAccount>, ISortChangeable<IAccount>
    {
        /// <summary>
        /// Constructs sort by given field and ascending order.
        /// </summary>
        public AccountByAccountDisplayNameSort() : base(true)
        {
        }

        /// <summary>
        /// Private so that a descending instance can only be obtained through GetBySortOrder; the
        /// public constructor always yields ascending.
        /// </summary>
        private AccountByAccountDisplayNameSort(bool isAscending) : base(isAscending)
        {
        }

        #region IComparer<IAccount> Members

        /// <summary>
        /// Compares the <see cref="IAccount.AccountDisplayName"/> fields of left and right arguments and applies the sort order.
        /// As such the user of this routine should only be caring about the Positive, Zero or Negative semantics of the
        /// return value.
        /// </summary>
        /// <param name="lhs">The left object to be sorted.</param>
        /// <param name="rhs">The right object to be sorted.</param>
        /// <returns>
        /// If both left and right arguments are discovered to be equal then returns zero.
        ///
        /// If the the left argument is determined to be smaller than the right argument then
        /// it returns a negative value, if the sort order is ascending or else a positive value.
        ///
        /// If the right argument is determined to be smaller than the left argument then
        /// it returns a positive value, if the sort order is ascending or else a negative value.
        /// </returns>
        public override int Compare(IAccount lhs, IAccount rhs)
        {
            // Ordinal comparison is case-sensitive and culture-independent, comparing UTF-16 code
            // units: "Zeta" sorts before "alpha" because 'Z' (0x5A) is below 'a' (0x61). A null
            // name sorts before any non-null name, while a null account throws.
            return ApplyOrdering(string.CompareOrdinal(lhs.AccountDisplayName, rhs.AccountDisplayName));
        }

        #endregion

        /// <summary>
        /// Returns a sort object that has the same sort key as this one but with provided sorting order.
        /// </summary>
        /// <param name="isAscending">Denotes whether the sorting should be ascending or descending.</param>
        /// <returns>A new instance of sorting object for which <see cref="SortBase.IsAscending" /> is the same as passed in.</returns>
        public ISortChangeable<IAccount> GetBySortOrder(bool isAscending)
        {
            // Always a new instance, so this sort's order is never changed in place.
            return new AccountByAccountDisplayNameSort(isAscending);
        }
    }
}
