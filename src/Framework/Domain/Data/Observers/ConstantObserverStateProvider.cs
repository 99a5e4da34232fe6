using QUAREVIA.Framework.Core.Utility;
using QUAREVIA.Framework.Domain.DataContract.Observers;

namespace QUAREVIA.Framework.Domain.Data.Observers
{
    /// <summary>
    /// Provides constant state for observers.
    /// </summary>
    public sealed class ConstantObserverStateProvider : IObserverStateProvider
    {
        /// <summary>
        /// Fixed at construction and never replaced, so every GetState call returns this same
        /// instance.
        /// </summary>
        private readonly ObserverState _state;
        
        /// <summary>
        /// The constructor.
        /// </summary>
        /// <param name="state">
        /// The object observer state.
        /// </param>
        public ConstantObserverStateProvider(ObserverState state)
        {
            // A null state is rejected here, so GetState never returns null.
            _state = state.EnsureArgumentNotNull("state");
        }

        /// <summary>
        /// Gets current state of observer.
        /// </summary>
        /// <returns>
        /// Current observer state.
        /// </returns>
        public ObserverState GetState()
        {
            return _state;
        }

        /// <summary>
        /// Gets or sets the method that will handle <see cref="IObserverStateProvider" />.StateChanged event.
        /// </summary>
        public event DataEventHandler<ObserverState> StateChanged;
    }
}
