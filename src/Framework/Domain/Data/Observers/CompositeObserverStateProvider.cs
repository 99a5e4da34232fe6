/*
 * Merges the states of several observer state providers into one composite state and republishes
 * its changes. Create builds the instance, subscribes to each child's StateChanged event and
 * computes the initial state through the aggregator. Each child event then recomputes the
 * composite over all providers. The cached state and the released flag share one lock, and
 * StateChanged fires only when the composite Status changes. After Release, GetState throws.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using QUAREVIA.Framework.Core.Utility;
using QUAREVIA.Framework.Domain.DataContract.Observers;

namespace QUAREVIA.Framework.Domain.Data.Observers
{
    public sealed class CompositeObserverStateProvider: IObserverStateProvider, IReleasable
    {
        public event DataEventHandler<ObserverState> StateChanged;

        private CompositeObserverStateProvider(IEnumerable<IObserverStateProvider> stateProviders,
                                               IStateAggregator stateAggregator)
        {
            _stateProviders = QUAREVIAUtils.EnsureArgumentNotNull(stateProviders, "stateProviders");
            _stateAggregator = QUAREVIAUtils.EnsureArgumentNotNull(stateAggregator, "stateAggregator");
        }

        /// <summary>
        /// Subscription runs here, after the constructor, so child events reach an instance whose
        /// fields are already set.
        /// </summary>
        public static CompositeObserverStateProvider Create(IEnumerable<IObserverStateProvider> stateProviders,
                                                            IStateAggregator stateAggregator)
        {
            var instance = new CompositeObserverStateProvider(stateProviders, stateAggregator);
            instance.subscribeForStateProviders();
            return instance;
        }

        /// <summary>
        /// Returns the cached composite rather than aggregating again, and throws
        /// InvalidOperationException once the provider is released.
        /// </summary>
        public ObserverState GetState()
        {
            lock(_syncRoot)
            {
                throwIfReleased();
                return _state;
            }
        }

        /// <summary>
        /// A repeated call returns without effect. The flag is set under the lock that the event
        /// handler also checks, so later child events are ignored.
        /// </summary>
        public void Release()
        {
            lock (_syncRoot)
            {
                if (_released)
                    return;

                unsubscribeFromStateProviders();
                _released = true;
            }
        }

        public override string ToString()
        {
            ToStringUtility toStringUtility = new ToStringUtility(GetType());
            lock (_syncRoot)
            {
                toStringUtility.Append("_released", _released)
                               .Append("_state", _state)
                               .Append("_stateProviders", _stateProviders);
            }

            return toStringUtility.ToString();
        }

        private void subscribeForStateProviders()
        {
            lock (_syncRoot)
            {
                foreach (var stateProvider in _stateProviders)
                {
                    stateProvider.StateChanged += onObserverStateChanged;
                }

                // This is computed under the lock after subscribing, so a child event raised on
                // another thread waits and then compares against this initial state.
                _state = _stateAggregator.GetCompositeState(_stateProviders);
            }
        }

        private void unsubscribeFromStateProviders()
        {
            foreach (var stateProvider in _stateProviders)
            {
                stateProvider.StateChanged -= onObserverStateChanged;
            }
        }

        private void onObserverStateChanged(object sender, DataEventArgs<ObserverState> e)
        {
            ObserverState compositeState;
            bool stateChanged;
            lock (_syncRoot)
            {
                if (_released)
                   return;

                Log.Debug("[CompositeObserverStateProvider.onObserverStateChanged] A some Observer changed its state. Corresponded state provider '{0}'", sender);

                // The composite is recomputed from all providers rather than taken from e, so the
                // sender's state counts only through the aggregator.
                compositeState = _stateAggregator.GetCompositeState(_stateProviders);
                // Only Status is compared. For example, with cached Status X and a new composite
                // of Status X, _state keeps the older object and no event fires; a new Status Y
                // replaces _state and raises the event.
                stateChanged = compositeState.Status != _state.Status;
                if (stateChanged)
                    _state = compositeState;
            }

            // The event is raised after leaving the lock, so subscribers run without holding
            // _syncRoot.
            if (stateChanged)
            {
                onStateChanged(compositeState);
                Log.Debug("[CompositeObserverStateProvider.onObserverStateChanged] The composite state changed. New state is '{0}'", compositeState);
            }
        }

        private void onStateChanged(ObserverState state)
        {
            // Copying the handler to a local keeps a concurrent unsubscribe from turning the
            // checked value into null before the call.
            var handler = StateChanged;
            if (handler != null)
            {
                handler(this, new DataEventArgs<ObserverState>(state));
            }
        }

        private void throwIfReleased()
        {
            if (_released)
            {
                throw new InvalidOperationException("CompositeObserverStateProvider is released.");
            }
        }
        
        /// <summary>
        /// This sequence is enumerated on subscribe, on unsubscribe and on every aggregation.
        /// </summary>
        private readonly IEnumerable<IObserverStateProvider> _stateProviders;
        private readonly IStateAggregator _stateAggregator;
        private readonly object _syncRoot = new object();
        private bool _released;
        private ObserverState _state;
    }
}
