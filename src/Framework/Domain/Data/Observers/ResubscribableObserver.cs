/*
 * Presents one observer to its users and accepts a next observer through Resubscribe. GetState and
 * GetLast read from the current observer, and its events are re-raised with this object as sender.
 * Resubscribe stores a pending next observer, and Release frees both the pending and the current
 * one.
 */
using System;
using QUAREVIA.Framework.Core.Utility;
using QUAREVIA.Framework.Domain.DataContract.Observers;

namespace QUAREVIA.Framework.Domain.Data.Observers
{
    using QUAREVIA.Framework.Domain.DataContract.Observers;

    public sealed partial class ResubscribableObserver<T>: IObserver<T>, IReleasable
    {
        private ResubscribableObserver(IObserver<T> observer)
        {
            _observer = QUAREVIAUtils.EnsureArgumentNotNull(observer, "observer");
        }
    
        /// <summary>
        /// Any pending observer is released before the new one is stored, so at most one is
        /// pending; changeObserver then runs immediately.
        /// </summary>
        public void Resubscribe(IObserver<T> nextObserver)
        {
            QUAREVIAUtils.VerifyArgumentNotNull(nextObserver, "nextObserver");

            releaseNextObserver();
            _nextObserver = nextObserver;
            changeObserver();
        }

        public event EventHandler Resubscribed;

        public void Release()
        {
            releaseNextObserver();
            releaseObserver();
        }

        public ObserverState GetState()
        {
            return _observer.GetState();
        }

        public T GetLast()
        {
            return _observer.GetLast();
        }

        /// <summary>
        /// changeObserver runs only when the pending observer reports DataAvailable; other statuses
        /// are ignored.
        /// </summary>
        private void onNextObserverStateChanged(object sender, DataEventArgs<ObserverState> e)
        {
            if (e.Data.Status == ObserverStatus.DataAvailable)
            {
                changeObserver();
            }
        }
        
        private void onObserverStateChanged(object sender, DataEventArgs<ObserverState> e)
        {
            raiseStateChanged(e);
        }

        private void onObserverLastChanged(object sender, DataEventArgs<T> e)
        {
            raiseLastChanged(e);
        }

        /// <summary>
        /// SafeInvoke receives this object as sender and the original event arguments unchanged.
        /// </summary>
        private void raiseLastChanged(DataEventArgs<T> eventArgs)
        {
            EventsHelper.SafeInvoke(LastChanged, this, eventArgs);
        }

        private void raiseStateChanged(DataEventArgs<ObserverState> eventArgs)
        {
            EventsHelper.SafeInvoke(StateChanged, this, eventArgs);
        }

        public event DataEventHandler<ObserverState> StateChanged;
        public event DataEventHandler<T> LastChanged;

        private IObserver<T> _observer;
        private IObserver<T> _nextObserver;
    }
}
