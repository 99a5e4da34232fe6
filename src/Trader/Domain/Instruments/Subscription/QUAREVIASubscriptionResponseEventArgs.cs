using QUAREVIA.Trader.Domain.Instruments.Data.Communication;

namespace QUAREVIA.Trader.Domain.Instruments.Subscription
{
    /// <summary>
    /// Class that should be used as argument of <see cref="ITrader.SubscriptionResponseEvent"/>.
    /// </summary>
    public sealed class SubscriptionResponseEventArgs : Core.Events.QUAREVIAEventArgs
    {
        private readonly InstrumentSubscriptionLevel _subscriptionLevel;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="subscriptionLevel">instance of <see cref="InstrumentSubscriptionLevel"/>.</param>
        public SubscriptionResponseEventArgs(InstrumentSubscriptionLevel subscriptionLevel)
            : base(null)
        {
            // Built with a null exception, which is how the base class marks a successful
            // response.
            _subscriptionLevel = subscriptionLevel;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="exception"><see cref="System.Exception"/> instance.</param>
        public SubscriptionResponseEventArgs(System.Exception exception)
            : base(exception)
        {
        }

        /// <summary>
        /// <see cref="InstrumentSubscriptionLevel"/> instance.
        /// </summary>
        public InstrumentSubscriptionLevel SubscriptionLevel
        {
            get
            {
                // The base class check runs before the level is returned. An instance built from
                // an exception never sets the level, so it stays at its default.
                CheckValid();
                return _subscriptionLevel;
            }
        }
    }
}
