/*
 * Keeps subscribers grouped by an event key and by the ISynchronizeInvoke object they should be
 * called through. Invoke calls each group with the same arguments. Two Hashtables index the same
 * SynchronizedItem instances from opposite sides. One goes by key and then synchronizer, and
 * serves Invoke and Count. The other goes by subscriber and then key, and serves Remove. Add and
 * Remove lock both tables in the same order, _synchronizators first and then _delegates, and Add
 * runs Remove first, so a subscriber sits under at most one synchronizer per key.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Collections.Generic;

namespace QUAREVIA.Framework.Core.Utility
{    
    public class SynchronizedDelegates
    {
        /// <summary>
        /// Maps each key (NullKey for null) to a Hashtable from synchronizer (NullKey for null) to
        /// the SynchronizedItem that combines every subscriber sharing that key and synchronizer.
        /// </summary>
        private Hashtable _synchronizators = new Hashtable();
        /// <summary>
        /// Reverse index from each subscriber delegate to a Hashtable from key (NullKey for null)
        /// to the SynchronizedItem it was combined into; it must stay in step with
        /// _synchronizators, or _removeFromCrossList throws.
        /// </summary>
        private Hashtable _delegates = new Hashtable();

        /// <summary>
        /// A special object for containing null value inside the Hashtable for 
        /// further events sinking through the SynchronizationObjects class
        /// </summary>
        private object NullKey = new object();

        /// <summary>
        /// One entry per key and synchronizer pair; both tables reference the same instance, so a
        /// change to Delegate made through one table is seen through the other.
        /// </summary>
        protected class SynchronizedItem
        {
            public object Key;
            public ISynchronizeInvoke Synchronizer;
            public MulticastDelegate Delegate;
        }

        /// <summary>
        /// Adds a delegate to a SynchronizedDelegates instance.
        /// </summary>
        /// <param name="key">A key of multicast delegates that should be set</param>
        /// <param name="sync">A synchroniztion object</param>
        /// <param name="subscriber">A subscriber to events as a delegate</param>
        public void Add(object key, ISynchronizeInvoke sync, MulticastDelegate subscriber)
        {
            // Remove takes the same two locks in the same order, and Monitor locks are re-entrant,
            // so the nested Remove call does not block.
            lock (this._synchronizators.SyncRoot)
            {
                lock (this._delegates.SyncRoot)
                {
                    // Check for necessity to remove the subscriber
                    // without key identification
                    this.Remove(key, subscriber);

                    // Now add the subscriber
                    object synchronizationKey = key == null ? this.NullKey : key;
                    object syncronous = sync == null ? this.NullKey : sync;

                    Hashtable item;

                    if (this._synchronizators.ContainsKey(synchronizationKey))
                    {
                        item = this._synchronizators[synchronizationKey] as Hashtable;
                        if (item == null)
                            throw new NullReferenceException("Collection contains improper value.");
                    }
                    else
                    {
                        item = new Hashtable();
                        _synchronizators[synchronizationKey] = item;
                    }

                    SynchronizedItem syncItem = null;
                    // Example: adding h1 and then h2 with key "Changed" and synchronizer formA
                    // leaves one item whose Delegate is h1+h2; adding h3 with the same key and a
                    // null synchronizer creates a second item under NullKey, so Count("Changed")
                    // becomes 2.
                    if (item.ContainsKey(syncronous))
                    {
                        syncItem = item[syncronous] as SynchronizedItem;
                        if (syncItem == null)
                            throw new NullReferenceException("Collection contains improper value.");

                        syncItem.Delegate = (MulticastDelegate)Delegate.Combine(syncItem.Delegate, subscriber);
                    }
                    else
                    {
                        syncItem = new SynchronizedItem();
                        // Key and Synchronizer keep the caller's values, nulls included; Remove
                        // later passes Synchronizer back so _removeFromCrossList can find this
                        // entry.
                        syncItem.Key = key;
                        syncItem.Synchronizer = sync;
                        syncItem.Delegate = subscriber;
                        item[syncronous] = syncItem;
                    }

                    // Recording the item under the subscriber lets Remove find it from just the
                    // key and subscriber, without the synchronizer.
                    this._addToCrossList(key, subscriber, syncItem);
                }
            }
        }

        /// <summary>
        /// Adds to the cross references list a delegate with its  synchronization object
        /// </summary>
        private void _addToCrossList(object key, MulticastDelegate subscriber, SynchronizedItem item)
        {
            object synchronizationKey = key == null ? this.NullKey : key;
            Hashtable table;

            // Reuses the stored delegate instance when an equal one is already a key, so each
            // subscriber has a single entry.
            MulticastDelegate existSubscriber = _delegatesContainsSubscriber(subscriber);
            if (existSubscriber != null)
            {
                table = this._delegates[existSubscriber] as Hashtable;
            }
            else
            {
                table = new Hashtable();
                this._delegates[subscriber] = table;
            }

            // Replaces any earlier item for this key; the Remove at the start of Add has already
            // taken the subscriber out of that item.
            table[synchronizationKey] = item;
        }        

        /// <summary>
        /// Returns the delegate instance stored as a key in _delegates that equals subscriber, or
        /// null. Delegate equality compares target and method, so a new delegate built from the
        /// same method and target matches. When the hashed lookup misses, the loop tests Equals
        /// against every key.
        /// </summary>
        private MulticastDelegate _delegatesContainsSubscriber(MulticastDelegate subscriber)
        {
            if (this._delegates.ContainsKey(subscriber))
                return subscriber;

            foreach (MulticastDelegate existSubscriber in this._delegates.Keys)
            {
                if (existSubscriber.Equals(subscriber))
                    return existSubscriber;
            }

            return null;
        }

        /// <summary>
        /// Removes the specific delegates assigned with the key from the collection
        /// </summary>
        public void Remove(object key, MulticastDelegate subscriber)
        {
            lock (this._synchronizators.SyncRoot)
            {
                lock (this._delegates.SyncRoot)
                {
                    object synchronizationKey = key == null ? this.NullKey : key;
                    MulticastDelegate subscriberToRemove = _delegatesContainsSubscriber(subscriber);
                    // When the subscriber or the key was never added, nothing changes.
                    if (subscriberToRemove != null)
                    {
                        Hashtable items = this._delegates[subscriberToRemove] as Hashtable;

                        if (items.ContainsKey(synchronizationKey))
                        {
                            SynchronizedItem item = items[synchronizationKey] as SynchronizedItem;
                            // Delegate.Remove takes the last occurrence of subscriberToRemove out
                            // of the combined list; a null result means the item has no
                            // subscribers left.
                            item.Delegate = (MulticastDelegate)Delegate.Remove(item.Delegate, subscriberToRemove);

                            if (item.Delegate == null)
                            {
                                // The stored synchronizer is passed on, and _removeFromCrossList
                                // maps it back to NullKey when it is null.
                                this._removeFromCrossList(key, item.Synchronizer);
                            }
                            items.Remove(synchronizationKey);

                            // Dropping empty tables keeps the keys of _delegates limited to
                            // subscribers that are still added.
                            if (items.Count == 0)
                            {
                                this._delegates.Remove(subscriberToRemove);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Deletes the synchronizer entry under the key in _synchronizators, and deletes the key's
        /// table once it is empty. Throws ApplicationException when either lookup fails, because
        /// Remove only calls this for an item it reached through _delegates.
        /// </summary>
        private void _removeFromCrossList(object key, object synchronizationKey)
        {
            object itemsKey = key == null ? this.NullKey : key;
            object syncKey = synchronizationKey == null ? this.NullKey : synchronizationKey;
            Hashtable syncItems = null;

            if (this._synchronizators.ContainsKey(itemsKey))
            {
                syncItems = this._synchronizators[itemsKey] as Hashtable;

                if (syncItems.ContainsKey(syncKey))
                {
                    syncItems.Remove(syncKey);
                    if (syncItems.Count == 0)
                        this._synchronizators.Remove(itemsKey);
                }
                else
                    throw new ApplicationException("SynchronizedDelegates Cross references are inconsistent. " +
                        "While deleting an item from one of the internal collections, " +
                        "we failed to find the same item in the another one.");
            }
            else
                throw new ApplicationException("SynchronizedDelegates Cross references are inconsistent. " +
                    "While deleting an item from one of the internal collections, " +
                    "we failed to find the same item in the another one.");
        }

        /// <summary>
        /// Returns the number of delegates with specific key assigned to the SynchronizedDelegates instance
        /// </summary>
        public int Count(object key)
        {
            lock (this._synchronizators.SyncRoot)
            {
                var syncKey = key == null ? this.NullKey : key;
                // Counts synchronizer entries under the key, not single delegates: h1 and h2
                // sharing formA count as 1. The Hashtable indexer returns null for an absent key,
                // which gives 0.
                return this._synchronizators[syncKey] != null ? ((Hashtable)_synchronizators[syncKey]).Count : 0;
            }
        }

        /// <summary>
        /// Returns the number of delegates assigned to the SynchronizedDelegates instance (for all keys)
        /// </summary>
        public int Count()
        {
            // Number of distinct keys that have at least one item, read without taking the lock.
            return this._synchronizators.Count;
        }
        
        /// <summary>
        /// Invokes all delegates assigned to the given key
        /// </summary>
        public void Invoke(object key, params object[] args)
        {
            object syncKey = key == null ? this.NullKey : key;
            Hashtable clone = null;
            Hashtable original = null;

            lock (this._synchronizators.SyncRoot)
            {
                original = this._synchronizators[syncKey] as Hashtable;
                if (original != null)
                {
                    // The clone is shallow: it copies the synchronizer-to-item entries but shares
                    // the SynchronizedItem objects, so a Delegate changed by a later Add is seen
                    // during the loop.
                    clone = original.Clone() as Hashtable;
                }
            }
            
            // Delegates are called after the lock is released, so the lock is not held while they
            // run.
            if (clone != null)
            {
                foreach (DictionaryEntry entry in clone)
                {
                    // Skips synchronizer entries removed from the live table after the snapshot
                    // was taken.
                    if (original.ContainsKey(entry.Key))
                    {
                        SynchronizedItem item = entry.Value as SynchronizedItem;
                        if (item == null)
                            throw new NullReferenceException("Invalid type of collection value");

                        // item.Synchronizer is null here when the subscriber was added without
                        // one.
                        EventsHelper.MarshallToThread(item.Synchronizer, item.Delegate, args);
                    }
                }
            }
        }
    }
}
