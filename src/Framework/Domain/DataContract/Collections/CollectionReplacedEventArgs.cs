/*
 * Event data holding one public, writable count of items, supplied when the event is raised.
 */
using System;

namespace QUAREVIA.Framework.Domain.DataContract.Collections
{
    public sealed class CollectionReplacedEventArgs : EventArgs
    {
        public int OldItemsCount;

        public CollectionReplacedEventArgs(int oldItemsCount)
        {
            OldItemsCount = oldItemsCount;
        } // CollectionReplacedEventArgs()
    } // class CollectionReplacedEventArgs    
} // namespace QUAREVIA.Framework.Domain.DataContract.Collections
