/*
 * A single Changed event through which an object publishes values of type T.
 */
using System;


namespace QUAREVIA.Trader.Domain.OrderRouting.BusinessObjects
{
    public interface INotificationProvider<T>
    {
        event Action<T> Changed;
    }
}
