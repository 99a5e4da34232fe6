/*
 * Callback receiving item changes, removals, clears that may re-request data, and newly authorized
 * account identifiers.
 */
using System;

namespace QUAREVIA.Trader.Domain.OrderRouting.BusinessObjects
{
    internal interface ICollectionBridgeCallback<TItem>
    {
        void ProcessChangedEvent(TItem item);
        void ProcessClear(Boolean rerequestData);
        void Remove(TItem item);
        void ProcessAuthorizedAccountAdded(int accountId);
    }
}
