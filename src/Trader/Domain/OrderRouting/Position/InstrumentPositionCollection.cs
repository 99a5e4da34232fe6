/*
 * Wraps instrument positions in a filtered, sorted active collection whose DataComplete flag
 * follows its source. When the source is itself an active collection, the flag is copied from it
 * at construction, on each collection-level change event and on every RetrieveDataFromGateway
 * call. Otherwise the flag is fixed at construction by whether a source was given at all. Both
 * constructors add the instance to the weak event listener manager when one is supplied.
 */
using System.Collections.Generic;
using QUAREVIA.Trader.Core.Logger;
using QUAREVIA.Trader.Domain.OrderRouting.BusinessObjects;
using QUAREVIA.Trader.Domain.OrderRouting.Order;

namespace QUAREVIA.Trader.Domain.OrderRouting.Position
{
    /// <summary>
    /// Represents collection of InstrumentPosition.
    /// </summary>
    /// <typeparam name="TBaseCollection">The type of base collection.</typeparam>
    internal sealed class InstrumentPositionCollection<TBaseCollection> : ActiveCollectionBase<IInstrumentPosition, string>
        where TBaseCollection : IEnumerable<IInstrumentPosition>
    {
        private readonly IActiveCollection<IInstrumentPosition> _baseActiveCollection;
        /// <summary>
        /// Completion value used only when the source is not an active collection; it is true
        /// whenever a non-null source was passed.
        /// </summary>
        private readonly bool _isInitialCollectionCompleted;

        public InstrumentPositionCollection(IFilter<IInstrumentPosition> filters, ISort<IInstrumentPosition> sorts, TBaseCollection baseCollection, WeakEventListenerManager<IInstrumentPosition> eventListenerManager) :
            base(filters, sorts, baseCollection)
        {
            registerListener(eventListenerManager);
            // A null result means a plain enumerable or null source, whose completion can never
            // change afterwards.
            _baseActiveCollection = baseCollection as IActiveCollection<IInstrumentPosition>;
            if(_baseActiveCollection != null)
            {
                // The subscription lets later collection-level changes in the source refresh
                // DataComplete here.
                _baseActiveCollection.Changed += processBaseCollectionChanged;
                DataComplete = _baseActiveCollection.DataComplete;
            }
            else
            {
                _isInitialCollectionCompleted = (baseCollection != null);
                DataComplete = _isInitialCollectionCompleted;
            }
        }

        public InstrumentPositionCollection(ISort<IInstrumentPosition> sorts, IEnumerable<IInstrumentPosition> inputData, WeakEventListenerManager<IInstrumentPosition> eventListenerManager) :
            base(sorts, inputData)
        {
            // This constructor leaves _baseActiveCollection null and _isInitialCollectionCompleted
            // false, so a later RetrieveDataFromGateway call sets DataComplete to false.
            registerListener(eventListenerManager);
        }

        public override void RetrieveDataFromGateway()
        {
            // Requests nothing itself; it only re-reads the source's completion state, or the
            // fixed value when there is no active source.
            DataComplete = (_baseActiveCollection != null) ? _baseActiveCollection.DataComplete : _isInitialCollectionCompleted;
        }

        private void processBaseCollectionChanged(CollectionChangedEventArgs<IInstrumentPosition> eventArgs)
        {
            // Only collection-level changes refresh DataComplete; every other change type leaves
            // it unchanged.
            if(eventArgs.ChangeType == ChangeType.Collection)
            {
                DataComplete = _baseActiveCollection.DataComplete;
            }
        }

        private void registerListener(WeakEventListenerManager<IInstrumentPosition> eventListenerManager)
        {
            if(eventListenerManager != null)
            {
                eventListenerManager.AddListener(this);
            }
        }
    }
}
