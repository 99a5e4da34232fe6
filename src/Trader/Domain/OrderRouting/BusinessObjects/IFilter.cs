/*
 * Predicate over business objects that also yields a sequence of filters through GetAllFilters.
 */
using System.Collections.Generic;

namespace QUAREVIA.Trader.Domain.OrderRouting.BusinessObjects
{
    public interface IFilter<T>
    {
        bool Matches(T bizObject);
        IEnumerable<IFilter<T>> GetAllFilters();
    }
}
