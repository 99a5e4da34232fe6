using QUAREVIA.Framework.Domain.DataContract.Exceptions;

namespace QUAREVIA.Trader.DataAccess.Network.Unicaster
{
    /// <summary>
    /// A Unicaster channel or target is configured wrongly.
    /// </summary>
    public abstract class UnicasterInvalidConfigurationException : QUAREVIAException
    {
        /// <summary>
        /// Protected because the class is abstract; what gets thrown is one of its subclasses.
        /// </summary>
        protected UnicasterInvalidConfigurationException(string message)
            : base(message)
        {
        }
    }
}
