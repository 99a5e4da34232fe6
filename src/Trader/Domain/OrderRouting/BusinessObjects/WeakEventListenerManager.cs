using System;
using System.Collections.Generic;

namespace QUAREVIA.Trader.Domain.OrderRouting.BusinessObjects
{
    /// <summary>
    /// Sends events to listeners that it holds by weak references, so that a listener nobody else uses
    /// (an active collection the caller dropped) is collected and leaves the list.
    /// </summary>
    public sealed class WeakEventListenerManager<T>
    {
        public interface IEventListener
        {
            void OnEvent(T value);
        }

        private readonly WeakReferenceList<IEventListener> _listeners = new WeakReferenceList<IEventListener>();

        public void AddListener(IEventListener listener)
        {
            _listeners.Add(listener);
        }

        public void SendEvent(T value)
        {
            // Listeners are called outside the lock, on a snapshot, so a listener added while
            // sending is not called for this event.
            foreach (var listener in _listeners.GetAlive())
            {
                listener.OnEvent(value);
            }
        }
    }

    /// <summary>
    /// A list of weakly held items; the collected ones leave it when the alive ones are read.
    /// </summary>
    internal sealed class WeakReferenceList<TItem> where TItem : class
    {
        private readonly List<WeakReference> _references = new List<WeakReference>();

        public void Add(TItem item)
        {
            // Add and GetAlive may run on different threads; both lock the list.
            lock (_references)
            {
                _references.Add(new WeakReference(item));
            }
        }

        public List<TItem> GetAlive()
        {
            var alive = new List<TItem>();
            lock (_references)
            {
                // One pass both prunes the collected references and gathers strong references to
                // the rest; the returned list keeps those alive while the caller uses it.
                _references.RemoveAll(reference =>
                {
                    var item = reference.Target as TItem;
                    if (item != null)
                    {
                        alive.Add(item);
                    }
                    return item == null;
                });
            }
            return alive;
        }
    }
}
