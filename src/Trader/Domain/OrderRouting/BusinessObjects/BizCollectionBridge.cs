/*
 * Sends each business-object change of type T to every registered active collection that is still
 * alive. Each static entry point wraps one callback call and runs it over a fresh list of live
 * collections, taken from a weak-reference list. Each collection then applies its own filter and
 * sort.
 */
using System;

namespace QUAREVIA.Trader.Domain.OrderRouting.BusinessObjects
{
    /// <summary>
    /// Carries changes of business objects of one type to every live collection of that type.
    /// Collections register when they are created and are held by weak references.
    /// </summary>
    internal static class BizCollectionBridge<T>
    {
        /// <summary>
        /// Collections are held weakly, so a collection nobody else references can be collected;
        /// its dead reference is removed the next time the live ones are read.
        /// </summary>
        private static readonly WeakReferenceList<ICollectionBridgeCallback<T>> _collections = new WeakReferenceList<ICollectionBridgeCallback<T>>();

        internal static void Register(ICollectionBridgeCallback<T> collection)
        {
            _collections.Add(collection);
        }

        public static void ProcessAllBaseCollectionChanged(T item)
        {
            // Every collection receives the item: one whose filter rejects it removes it, and the
            // others add or update it.
            forEachCollection(collection => collection.ProcessChangedEvent(item));
        }

        public static void RemoveBizObjectFromAllCollections(T item)
        {
            forEachCollection(collection => collection.Remove(item));
        }

        public static void ClearAllBizBaseCollections()
        {
            // The parameterless form always asks the collections to request their data again after
            // clearing.
            ClearAllBizBaseCollections(true);
        }

        public static void ClearAllBizBaseCollections(bool rerequestData)
        {
            forEachCollection(collection => collection.ProcessClear(rerequestData));
        }

        public static void AuthorizedAccountAdded(int accountId)
        {
            forEachCollection(collection => collection.ProcessAuthorizedAccountAdded(accountId));
        }

        private static void forEachCollection(Action<ICollectionBridgeCallback<T>> action)
        {
            // GetAlive returns a new list, so the action runs over a snapshot: a collection that
            // registers during dispatch misses the event in progress.
            _collections.GetAlive().ForEach(action);
        }
    }
}
