/*
 * Connects the RefreshableObserver to its wrapped observer and disconnects it again. initialize
 * passes the wrapped observer's current value through _lastTransformation, copies its state, then
 * hooks its events and registers. Unsubscribe undoes all of this once and releases the wrapped
 * observer.
 */
using QUAREVIA.Framework.Domain.DataContract.Observers;

namespace QUAREVIA.Framework.Domain.Data.Observers
{
    public sealed partial class RefreshableObserver<TData>
    {
        public void Unsubscribe()
        {
            lock (_syncRoot)
            {
                // The flag is tested and set under _syncRoot, so only the first of several
                // concurrent calls goes on. The unhooking and Release run outside the lock.
                if (_unsubscribed)
                {
                    return;
                }
                _unsubscribed = true;
            }
            _wrappedObserver.StateChanged -= onWrappedObserverStateChanged;
            _wrappedObserver.LastChanged -= onWrappedObserverLastChanged;
            unregisterObserver();
            _wrappedObserver.Release();
        }

        private void initialize()
        {
            _last = _lastTransformation.Transform(_last, _wrappedObserver.GetLast());
            _lastState = _wrappedObserver.GetState();
            _wrappedObserver.StateChanged += onWrappedObserverStateChanged;
            _wrappedObserver.LastChanged += onWrappedObserverLastChanged;
            registerObserver();
        }
    }
}
