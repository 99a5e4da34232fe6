/*
 * Exposes only the state side of an observer, paired with an identifier used when printing it.
 * GetState reads straight through. StateChanged adds and removes handlers on the wrapped observer
 * itself, so this object keeps no handler list or state of its own.
 */
using QUAREVIA.Framework.Domain.DataContract.Observers;

namespace QUAREVIA.Framework.Domain.Data.Observers
{
    public sealed class ObserverStateProvider<T>: IObserverStateProvider
    {
        private readonly string _observerId;
        private readonly IObserver<T> _observer;

        public ObserverStateProvider(IObserver<T> observer, string observerId)
        {
            _observer = observer;
            _observerId = observerId;
        }

        public ObserverState GetState()
        {
            return _observer.GetState();
        }

        public event DataEventHandler<ObserverState> StateChanged
        {
            add { _observer.StateChanged += value; }
            remove { _observer.StateChanged -= value; }
        }

        public override string ToString()
        {
            ToStringUtility toStringUtility = new ToStringUtility(GetType());
            toStringUtility.Append("_observerId", _observerId)
                           .Append("ObserverState", _observer.GetState());
            return toStringUtility.ToString();
        }
    }
}
