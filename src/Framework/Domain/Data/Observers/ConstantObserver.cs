/*
 * An observer whose data and state are fixed when it is built, for places that need an IObserver
 * with a known value or status. GetState and GetLast return those values on every call, and
 * Release has nothing to free. Equality and hashing both use only the data and the state's status.
 * Two instances that differ only in the state message therefore compare equal and hash alike.
 */
using QUAREVIA.Framework.Core.Utility;
using QUAREVIA.Framework.Domain.DataContract.Observers;

namespace QUAREVIA.Framework.Domain.Data.Observers
{
    public class ConstantObserver<T> : IObserver<T>, IReleasable
    {
        protected readonly T Data;

        public ConstantObserver(T data): this(data, new ObserverState(ObserverStatus.DataAvailable, string.Empty))
        {
        }

        /// <summary>
        /// Reports a status without data; GetLast then returns default(T), for example null for
        /// reference types or 0 for int.
        /// </summary>
        public ConstantObserver(ObserverState state): this(default(T), state)
        {
        }
        
        public ConstantObserver(T data, ObserverState state)
        {
            Data = data;
            _state = state;
        }

        public ObserverState GetState()
        {
            return _state;
        }

        public T GetLast()
        {
            return Data;
        }

        public void Release()
        {
        }

        public bool Equals(ConstantObserver<T> other)
        {
            if (other == null)
            {
                return false;
            }
            // Data is compared with object.Equals, so two null values count as equal.
            return Equals(Data, other.Data) && _state.Status == other._state.Status;
        }
        
        public override bool Equals(object obj)
        {
            var observer = obj as ConstantObserver<T>;
            if (observer == null)
            {
                return false;
            }
            return Equals(observer);
        }
        
        public override int GetHashCode()
        {
            return unchecked(HashCodeUtility.hash(HashCodeUtility.hash(HashCodeUtility.SEED, Data), _state.Status));
        }
        
        private readonly ObserverState _state;
        public event DataEventHandler<ObserverState> StateChanged;
        public event DataEventHandler<T> LastChanged;
    }
}
