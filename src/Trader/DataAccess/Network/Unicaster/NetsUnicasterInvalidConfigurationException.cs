/*
 * Configuration-error exception that passes its message unchanged to
 * UnicasterInvalidConfigurationException, so handlers for that base type also catch it.
 */
namespace QUAREVIA.Trader.DataAccess.Network.Unicaster
{
    public sealed class NetsUnicasterInvalidConfigurationException : UnicasterInvalidConfigurationException
    {
        private const string EXCEPTION_PREFIX = "Unicaster (NETS) invalid configuration - ";

        public NetsUnicasterInvalidConfigurationException(string message)
            : base(message)
        {
        }
    }
}
