/*
 * Collects refreshable items that report themselves invalidated and refreshes them in batches. The
 * first item added to an empty pending list makes this repository raise its own Invalidated; later
 * additions stay silent until Refresh empties the list. The cycle is Refresh, which swaps out the
 * pending list and refreshes each item, then NotifyListeners for that same batch.
 */
using System;
using System.Collections.Generic;
using QUAREVIA.Framework.Core.Utility;
using QUAREVIA.Framework.Domain.DataContract.Observers;

namespace QUAREVIA.Framework.Domain.Data.Observers
{
    public sealed class RefreshableItemsRepository: IRefreshableItemsRepository, IRefreshable
    {
        public event EventHandler Invalidated;

        public RefreshableItemsRepository()
        {
            _syncRoot = new object();
            _invalidatedList = new List<IRefreshable>();
            _refreshList = new List<IRefreshable>();
        }
        
        public bool IsInvalidated
        {
            get
            {
                lock(_syncRoot)
                {
                    return _invalidatedList.Count > 0;
                }
            }
        }

        public void Refresh()
        {
            lock (_syncRoot)
            {
                // Swapping in an empty list under the lock means items invalidated during the loop
                // below go into the next batch rather than into the list being walked.
                _refreshList = _invalidatedList;
                _invalidatedList = new List<IRefreshable>(_refreshList.Count);
            }

            foreach (var refreshable in _refreshList)
            {
                refreshable.Refresh();
            }
        }
        
        /// <summary>
        /// Walks the batch kept by the last Refresh. Before any Refresh it does nothing, and a
        /// second call notifies the same items again.
        /// </summary>
        public void NotifyListeners()
        {
            foreach (var refreshable in _refreshList)
            {
                refreshable.NotifyListeners();
            }
        }

        public void Register(IRefreshable refreshableObject)
        {
            refreshableObject.Invalidated += onInvalidated;
            if (refreshableObject.IsInvalidated)
            {
                addToInvalidatedCollection(refreshableObject); //first must added all observers only than notification must be raised
            }
        }

        public void Unregister(IRefreshable refreshableObject)
        {
            refreshableObject.Invalidated -= onInvalidated;
        }

        private void onInvalidated(object sender, EventArgs e)
        {
            var refreshableItem = sender as IRefreshable;
            if (refreshableItem != null)
            {
                addToInvalidatedCollection(refreshableItem);
            }
        }
        
        private void onInvalidated()
        {
            EventsHelper.InvokeEventHandler(Invalidated, this, null);
        }
        
        private void addToInvalidatedCollection(IRefreshable refreshable)
        {
            bool handle;
            lock (_syncRoot)
            {
                // handle is true only on the empty-to-nonempty change, so three invalidations in a
                // row raise Invalidated once. The event is raised after the lock is released.
                handle = !IsInvalidated;
                _invalidatedList.Add(refreshable);
            }

            if (handle)
            {
                onInvalidated();
            }
        }

        private readonly object _syncRoot;
        private IList<IRefreshable> _invalidatedList; 
        private IList<IRefreshable> _refreshList;
    }
}
