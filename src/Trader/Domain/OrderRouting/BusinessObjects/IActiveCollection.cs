using System;
using System.Collections.Generic;

namespace QUAREVIA.Trader.Domain.OrderRouting.BusinessObjects
{
    /// <summary>
    /// Collection that informs clients about changes
    /// </summary>
    public interface IActiveCollection<T> : INotificationProvider<CollectionChangedEventArgs<T>>, IEnumerable<T>
    {
        /// <summary>
        /// Returns element by specified index, if index out of bounds than null is returned
        /// </summary>
        T this[int index] { get; }
        /// <summary>
        /// If statement request is complete, this flag will be set to true and no further requests will be done to Gateway
        /// </summary>
        bool DataComplete { get; }
        /// <summary>
        /// Raised with no payload, unlike Changed, which carries
        /// CollectionChangedEventArgs&lt;T&gt;.
        /// </summary>
        event Action DataRerequestNeeded;
        /// <summary>
        /// Collection size
        /// </summary>
        int Count { get; }
    }
}
