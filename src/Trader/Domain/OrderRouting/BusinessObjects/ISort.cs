/*
 * Comparers for business objects that also report their SortOrder and a sequence of sorts;
 * changeable sorts can return a variant for a chosen direction.
 */
using System.Collections.Generic;
using QUAREVIA.Trader.DataAccess.Gateway;

namespace QUAREVIA.Trader.Domain.OrderRouting.BusinessObjects
{
    public interface ISortChangeable<T> : ISort<T>, IComparer<T>
    {
        /// <summary>
        /// Passing true asks for the ascending variant and false for the descending one, and the
        /// result is itself changeable.
        /// </summary>
        ISortChangeable<T> GetBySortOrder(bool isAscending);
    }

    public interface ISort<T> : IComparer<T>
    {
        SortOrder SortOrder { get; }

        IEnumerable<ISort<T>> GetAllSorts();
    }
}
