/*
 * Active collection variant that exposes Resort so callers can re-order its elements on demand.
 */
namespace QUAREVIA.Trader.Domain.OrderRouting.BusinessObjects
{
    public interface IDelayedSortActiveCollection<T> : IActiveCollection<T>
    {
        /// <summary>
        /// Re-sorts elements.
        /// </summary>
        void Resort();
    }
}
