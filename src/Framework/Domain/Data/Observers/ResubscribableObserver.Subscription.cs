/*
 * Lets a ResubscribableObserver swap the observer it serves from. Create hooks the first observer;
 * changeObserver switches to _nextObserver only after the next observer reports DataAvailable.
 * Until then it waits on that observer's StateChanged. The swap releases the old observer, hooks
 * the new one, and raises Resubscribed, then StateChanged, then LastChanged with the new
 * observer's values. releaseNextObserver drops a pending observer that was never switched to.
 */
using QUAREVIA.Framework.Core.Utility;
using QUAREVIA.Framework.Domain.DataContract.Observers;

namespace QUAREVIA.Framework.Domain.Data.Observers
{
    public sealed partial class ResubscribableObserver<T>
    {
        public static ResubscribableObserver<T> Create(IObserver<T> observer)
        {
            ResubscribableObserver<T> resubscribableObserver = new ResubscribableObserver<T>(observer);
            resubscribableObserver.subscribeObserver();
            return resubscribableObserver;
        }

        /// <summary>
        /// Makes the next observer current as soon as it has data; until then the current one keeps serving.
        /// </summary>
        private void changeObserver()
        {
            if (_nextObserver == null)
            {
                return;
            }
            if (_nextObserver.GetState().Status != ObserverStatus.DataAvailable)
            {
                // Removing the handler before adding it keeps exactly one subscription, even when
                // changeObserver runs again from that handler before the next observer has data.
                _nextObserver.StateChanged -= onNextObserverStateChanged;
                _nextObserver.StateChanged += onNextObserverStateChanged;
                return;
            }

            _nextObserver.StateChanged -= onNextObserverStateChanged;
            // The old observer is unhooked and released before the switch, so its late events can
            // no longer reach this object.
            releaseObserver();
            _observer = _nextObserver;
            _nextObserver = null;
            subscribeObserver();

            // The events are raised after the switch, so listeners read the new observer's state
            // and last value.
            EventsHelper.SafeInvoke(Resubscribed, this, System.EventArgs.Empty);
            raiseStateChanged(new DataEventArgs<ObserverState>(_observer.GetState()));
            raiseLastChanged(new DataEventArgs<T>(_observer.GetLast()));
        }

        private void subscribeObserver()
        {
            _observer.StateChanged += onObserverStateChanged;
            _observer.LastChanged += onObserverLastChanged;
        }

        private void releaseObserver()
        {
            _observer.StateChanged -= onObserverStateChanged;
            _observer.LastChanged -= onObserverLastChanged;
            _observer.Release();
        }

        private void releaseNextObserver()
        {
            if (_nextObserver != null)
            {
                _nextObserver.StateChanged -= onNextObserverStateChanged;
                _nextObserver.Release();
                _nextObserver = null;
            }
        }
    }
}
