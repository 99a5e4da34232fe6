/*
 * Keeps the latest value an observer held while its status was DataAvailable, as a disposable
 * Component. The constructor subscribes to both observer events and reads once, and every event
 * reruns the same check. Under any other status, Value keeps what it last held, or default(T) if
 * data was never available. Disposing detaches both handlers only once, guarded by _disposed.
 */
using System.ComponentModel;
using QUAREVIA.Framework.Domain.DataContract.Observers;

namespace QUAREVIA.Framework.Domain.Data.Observers
{
    public class ObserverReader<T>: Component
    {
        public ObserverReader(IObserver<T> observer)
        {
            _observer = observer;
            _observer.StateChanged += onObserverStateChanged;
            _observer.LastChanged += onObserverLastChanged;
            updateValue();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && !_disposed)
            {
                _disposed = true;
                _observer.StateChanged -= onObserverStateChanged;
                _observer.LastChanged -= onObserverLastChanged;
            }
            base.Dispose(disposing);
        }

        public T Value { get; private set; }

        private void onObserverStateChanged(object sender, DataEventArgs<ObserverState> e)
        {
            updateValue();
        }

        private void onObserverLastChanged(object sender, DataEventArgs<T> e)
        {
            updateValue();
        }

        private void updateValue()
        {
            if (_observer.GetState().Status == ObserverStatus.DataAvailable)
            {
                Value = _observer.GetLast();
            }
        }
        
        private readonly IObserver<T> _observer;
        private bool _disposed;
    }
}
