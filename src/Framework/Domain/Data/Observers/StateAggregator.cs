/*
 * Combines the statuses of several state providers into one ObserverState, with the rule chosen by
 * factory method. The strong rule reports the worst status, so one unavailable provider makes the
 * whole unavailable. The weak rule reports the best status, so one available provider is enough.
 * Both rules scan the providers in up to two passes, calling GetState afresh in each pass. The
 * returned state carries one of three fixed messages, not a provider's own message.
 */
using System.Collections.Generic;
using QUAREVIA.Framework.Core.Utility;
using QUAREVIA.Framework.Domain.DataContract.Observers;

namespace QUAREVIA.Framework.Domain.Data.Observers
{
    public sealed class StateAggregator: IStateAggregator
    {
        private const string DATA_AVAILABLE = "Data is available.";
        private const string DATA_UNAVAILABLE = "Data is unavailable.";
        private const string DATA_REQUEST_IN_PROGRESS = "Data is being requested.";
        
        private readonly MethodUtil.Func<IEnumerable<IObserverStateProvider>, ObserverState> _findoutCompositeStateDelegate;

        private StateAggregator(MethodUtil.Func<IEnumerable<IObserverStateProvider>, ObserverState> findoutCompositeStateDelegate)
        {
            _findoutCompositeStateDelegate = QUAREVIAUtils.EnsureArgumentNotNull(findoutCompositeStateDelegate, "findoutCompositeStateDelegate");
        }

        public static StateAggregator CreateStrongAggregator()
        {
            return new StateAggregator(strongStateFinder);
        }
        
        public static StateAggregator CreateWeakAggregator()
        {
            return new StateAggregator(weakStateFinder);
        }

        public ObserverState GetCompositeState(IEnumerable<IObserverStateProvider> stateProviders)
        {
            return _findoutCompositeStateDelegate(stateProviders);
        }

        /// <summary>
        /// The order of checks sets priority: DataUnavailable over DataRequestInProgress over
        /// DataAvailable. Example: statuses Available and InProgress give DataRequestInProgress. An
        /// empty set, or statuses matching neither check, give DataAvailable.
        /// </summary>
        private static ObserverState strongStateFinder(IEnumerable<IObserverStateProvider> stateProviders)
        {
            if (isStateProvidersContainStatus(stateProviders, ObserverStatus.DataUnavailable))
            {
                return new ObserverState(ObserverStatus.DataUnavailable, DATA_UNAVAILABLE);
            }
            if (isStateProvidersContainStatus(stateProviders, ObserverStatus.DataRequestInProgress))
            {
                return new ObserverState(ObserverStatus.DataRequestInProgress, DATA_REQUEST_IN_PROGRESS);
            }
            return new ObserverState(ObserverStatus.DataAvailable, DATA_AVAILABLE);
        }

        /// <summary>
        /// Reverse priority: DataAvailable over DataRequestInProgress over DataUnavailable.
        /// Example: Available, InProgress and Unavailable give DataAvailable; InProgress and
        /// Unavailable give DataRequestInProgress. An empty set gives DataUnavailable.
        /// </summary>
        private static ObserverState weakStateFinder(IEnumerable<IObserverStateProvider> stateProviders)
        {
            if (isStateProvidersContainStatus(stateProviders, ObserverStatus.DataAvailable))
            {
                return new ObserverState(ObserverStatus.DataAvailable, DATA_AVAILABLE);
            }
            if (isStateProvidersContainStatus(stateProviders, ObserverStatus.DataRequestInProgress))
            {
                return new ObserverState(ObserverStatus.DataRequestInProgress, DATA_REQUEST_IN_PROGRESS);
            }
            return new ObserverState(ObserverStatus.DataUnavailable, DATA_UNAVAILABLE);
        }
        
        /// <summary>
        /// Calls GetState on each provider until the first match; an empty sequence returns false.
        /// </summary>
        private static bool isStateProvidersContainStatus(IEnumerable<IObserverStateProvider> stateProviders, ObserverStatus status)
        {
            foreach (var stateProvider in stateProviders)
            {
                if (stateProvider.GetState().Status == status)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
