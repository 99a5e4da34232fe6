/*
 * Wraps an observer so that its changes are taken in batches. Events from the wrapped observer
 * only mark this one invalidated. Refresh later copies the wrapped data and state, and
 * NotifyListeners then raises StateChanged and LastChanged for what was copied. Instances come
 * only from Create, which builds through the private constructor and then runs initialize. They
 * sit in an IRefreshableItemsRepository that drives Refresh and NotifyListeners. One lock guards
 * the flags and the stored value, and events are raised outside it so handlers can call back in.
 */
using System;
using System.Diagnostics;
using QUAREVIA.Framework.Core.Utility;
using QUAREVIA.Framework.Domain.DataContract.Observers;

namespace QUAREVIA.Framework.Domain.Data.Observers
{
    using QUAREVIA.Framework.Domain.DataContract.Observers;

    public sealed partial class RefreshableObserver<TData> : IRefreshable, IObserver<TData>, IReleasable, IUnsubscribable
    {
        public event EventHandler Invalidated;

        /// <summary>
        /// True while the wrapped observer has changed since the last Refresh; both flags are
        /// volatile, so this can be read outside the lock.
        /// </summary>
        public bool IsInvalidated
        {
            [DebuggerStepThrough]
            get { return _isStateInvalidated || _isLastInvalidated; }
        }

        public void Refresh()
        {
            lock (_syncRoot)
            {
                if (_unsubscribed)
                {
                    return;
                }
                if (IsInvalidated)
                {
                    // The transformation receives the previously stored value and the wrapped
                    // observer's current one, and its result becomes the stored value.
                    _last = _lastTransformation.Transform(_last, _wrappedObserver.GetLast());
                    _lastState = _wrappedObserver.GetState();
                    // OR-ing keeps earlier refreshes pending if Refresh runs twice before
                    // NotifyListeners. For example, a state change refreshed first and a data
                    // change refreshed second still raise both events later.
                    _isLastRefreshed |= _isLastInvalidated;
                    _isStateRefreshed |= _isStateInvalidated;
                    _isLastInvalidated = false;
                    _isStateInvalidated = false;
                }
            }
        }
        
        /// <summary>
        /// Reads and clears the refreshed flags under the lock, then raises StateChanged before
        /// LastChanged with the values Refresh stored. An event raised here fires once, however
        /// many refreshes set its flag.
        /// </summary>
        public void NotifyListeners()
        {
            bool isStateRefreshed, isLastRefreshed;
            lock (_syncRoot)
            {
                if (_unsubscribed)
                {
                    return;
                }
                isStateRefreshed = _isStateRefreshed;
                isLastRefreshed = _isLastRefreshed;
                _isStateRefreshed = false;
                _isLastRefreshed = false;
            }

            if (isStateRefreshed)
            {
                invokeDataEventHandler(StateChanged, _lastState);
            }
            
            if (isLastRefreshed)
            {
                invokeDataEventHandler(LastChanged, _last);
            }
        }
        
        /// <summary>
        /// Read without the lock; _lastState is volatile, so the most recently stored state is
        /// seen.
        /// </summary>
        public ObserverState GetState()
        {
            return _lastState;
        }

        public TData GetLast()
        {
            lock (_syncRoot)
            {
	     		return _last;
            }
        }

        public event DataEventHandler<ObserverState> StateChanged;
        public event DataEventHandler<TData> LastChanged;

        private RefreshableObserver(IObserver<TData> observer,
                                    IRefreshableItemsRepository refreshableItemsRepository,
                                    IObserverLastTransformation<TData> lastTransformation,
                                    ReleaseDelegate<TData> releaseMethod)
        {
            QUAREVIAUtils.VerifyArgumentNotNull(observer, "observer");
            QUAREVIAUtils.VerifyArgumentNotNull(refreshableItemsRepository, "refreshableItemsRepository");
            QUAREVIAUtils.VerifyArgumentNotNull(lastTransformation, "lastTransformation");
            QUAREVIAUtils.VerifyArgumentNotNull(releaseMethod, "releaseMethod");

            _wrappedObserver = observer;
            _refreshableItemsRepository = refreshableItemsRepository;
            _lastTransformation = lastTransformation;
            _releaseMethod = releaseMethod;
        }

        /// <summary>
        /// Uses the common last-value transformation and releases by unsubscribing this observer.
        /// </summary>
        public static RefreshableObserver<TData> Create(IObserver<TData> observer, 
                                                        IRefreshableItemsRepository refreshableItemsRepository)
        {
            return Create(observer,
                          refreshableItemsRepository,
                          new CommonObserverLastTransformation<TData>(),
                          onObserverRelease);
        }

        public static RefreshableObserver<TData> Create(IObserver<TData> observer, 
                                                        IRefreshableItemsRepository refreshableItemsRepository, 
                                                        ReleaseDelegate<TData> releaseMethod)
        {
            return Create(observer, refreshableItemsRepository, new CommonObserverLastTransformation<TData>(), releaseMethod);
        }

        public static RefreshableObserver<TData> Create(IObserver<TData> observer,
                                                        IRefreshableItemsRepository refreshableItemsRepository,
                                                        IObserverLastTransformation<TData> lastTransformation,
                                                        ReleaseDelegate<TData> releaseMethod)
        {
            RefreshableObserver<TData> refreshableObserver = new RefreshableObserver<TData>(observer,
                                                                                            refreshableItemsRepository,
                                                                                            lastTransformation,
                                                                                            releaseMethod);
            refreshableObserver.initialize();

            return refreshableObserver;
        }

        private void onWrappedObserverStateChanged(object sender, DataEventArgs<ObserverState> e)
        {
            bool handle;
            lock(_syncRoot)
            {
                if (_unsubscribed)
                {
                    return;
                }
                // Example: with both flags false, a state change sets handle to true and raises
                // Invalidated. A data change arriving before the next Refresh finds IsInvalidated
                // already true and stays silent.
                handle = !IsInvalidated;
                _isStateInvalidated = true;
            }

            if (handle)
            {
                raiseInvalidated();
            }
        }

        private void onWrappedObserverLastChanged(object sender, DataEventArgs<TData> e)
        {
            bool handle;
            lock (_syncRoot)
            {
                if (_unsubscribed)
                {
                    return;
                }
                handle = !IsInvalidated;
                _isLastInvalidated = true;
            }

            if (handle)
            {
                raiseInvalidated();
            }
        }

        private void raiseInvalidated()
        {
            //event must be raised when _isStateInvalidated OR _isLastInvalidated switch from false to true, but not twice
            EventsHelper.InvokeEventHandler(Invalidated, this, EventArgs.Empty);
        }

        private void invokeDataEventHandler<T>(DataEventHandler<T> handler, T args)
        {
            if (handler != null)
            {
                handler(this, new DataEventArgs<T>(args));
            }
        }

        /// <summary>
        /// Register subscribes the repository to this instance's Invalidated event and queues it at
        /// once if it is already invalidated.
        /// </summary>
        private void registerObserver()
        {
            _refreshableItemsRepository.Register(this);
        }

        private void unregisterObserver()
        {
            _refreshableItemsRepository.Unregister(this);
        }

        /// <summary>
        /// The default release casts the observer to IUnsubscribable; RefreshableObserver
        /// implements that interface, so the cast holds for the instance Release passes in.
        /// </summary>
        private static void onObserverRelease<T>(IObserver<T> observer)
        {
            ((IUnsubscribable) observer).Unsubscribe();
        }

        /// <summary>
        /// Hands this instance to the release delegate chosen in Create.
        /// </summary>
        public void Release()
        {
            _releaseMethod(this);
        }

        private readonly IRefreshableItemsRepository _refreshableItemsRepository;
        private readonly IObserver<TData> _wrappedObserver;
        private readonly ReleaseDelegate<TData> _releaseMethod;
        private readonly object _syncRoot = new object();
        private TData _last;
        private volatile ObserverState _lastState;
        private volatile bool _isStateInvalidated;
        private volatile bool _isLastInvalidated;
        private readonly IObserverLastTransformation<TData> _lastTransformation;
        /// <summary>
        /// Record what Refresh copied that listeners have not yet been told about; they are cleared
        /// by NotifyListeners.
        /// </summary>
        private bool _isStateRefreshed, _isLastRefreshed;
        private bool _unsubscribed;
    }

}
