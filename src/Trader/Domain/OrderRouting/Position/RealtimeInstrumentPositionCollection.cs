/*
 * An active, delay-sorted collection of realtime positions that also tracks whether its data is
 * complete. When built on another collection of this kind, it copies that collection's
 * DataComplete flag and follows later changes through a weak event. It sends its own changes the
 * same way, so completion spreads down a chain of derived collections. Before each resort it
 * refreshes every position's sort snapshot.
 */
using System.Collections.Generic;
using QUAREVIA.Trader.Domain.OrderRouting.BusinessObjects;

namespace QUAREVIA.Trader.Domain.OrderRouting.Position
{
    internal sealed class RealtimeInstrumentPositionCollection<TBaseCollection> :
        DelayedSortActiveCollectionBase<IRealtimeInstrumentPosition, string>, 
        WeakEventListenerManager<bool>.IEventListener
        where TBaseCollection: IEnumerable<IRealtimeInstrumentPosition>
    {
        private readonly WeakEventListenerManager<bool> _dataCompleteWeakEvent;
        private readonly RealtimeInstrumentPositionCollection<IActiveCollection<IRealtimeInstrumentPosition>> _sourceActiveCollection;
        private readonly bool _isInitialCollectionCompleted;
        
        public RealtimeInstrumentPositionCollection(IFilter<IRealtimeInstrumentPosition> filters, 
                                                    ISort<IRealtimeInstrumentPosition> sorts, 
                                                    TBaseCollection sourceCollection,
                                                    WeakEventListenerManager<IRealtimeInstrumentPosition> eventListenerManager)
            : base(filters, sorts, sourceCollection)
        {
            registerListener(eventListenerManager);
            _dataCompleteWeakEvent = new WeakEventListenerManager<bool>();

            // Only a source of exactly this generic type is linked; any other source counts as
            // complete just by being non-null.
            _sourceActiveCollection =
                sourceCollection as RealtimeInstrumentPositionCollection<IActiveCollection<IRealtimeInstrumentPosition>>;

            if (_sourceActiveCollection != null)
            {
                _sourceActiveCollection._dataCompleteWeakEvent.AddListener(this);
                DataComplete = _sourceActiveCollection.DataComplete;
            }
            else
            {
                _isInitialCollectionCompleted = sourceCollection != null;
                DataComplete = _isInitialCollectionCompleted;
            }
        }

        /// <summary>
        /// Snapshots are refreshed before the base sort runs, so the sort compares current
        /// converted OTE, UPL and MVO values.
        /// </summary>
        public override void Resort()
        {
            foreach (IRealtimeInstrumentPosition instrumentPosition in GetData())
                instrumentPosition.RefreshFieldsForDelayedSorting();

            base.Resort();
        }

        /// <summary>
        /// Nothing is requested here: the flag is recomputed from the linked source or from the
        /// constructor's result.
        /// </summary>
        public override void RetrieveDataFromGateway()
        {
            DataComplete = _sourceActiveCollection != null ? _sourceActiveCollection.DataComplete : _isInitialCollectionCompleted;
        }

        public override bool DataComplete
        {
            get { return base.DataComplete;}
            set
            {
                // The event is sent only on a real change, and only after the new value is stored,
                // so listeners reading the flag see it.
                var fireEvent = base.DataComplete != value;
                base.DataComplete = value;

                if(fireEvent)
                    _dataCompleteWeakEvent.SendEvent(value);
            }
        }

        private void registerListener(WeakEventListenerManager<IRealtimeInstrumentPosition> eventListenerManager)
        {
            if (eventListenerManager != null)
                eventListenerManager.AddListener(this);
        }

        /// <summary>
        /// Setting the flag through the property passes the change on to this collection's own
        /// listeners.
        /// </summary>
        void WeakEventListenerManager<bool>.IEventListener.OnEvent(bool value)
        {
            DataComplete = value;
        }
    }
}
