/*
 * Exception that carries a message, passed unchanged to the QUAREVIAException base;
 * NotModifiedOrderException derives from it.
 */
using QUAREVIA.Trader.Core.Exceptions;
using QUAREVIA.Framework.Domain.DataContract.Exceptions;

namespace QUAREVIA.Trader.Domain.OrderRouting.Order
{
    public class ChangeOrderException : QUAREVIAException
    {
        public ChangeOrderException(string message)
			: base(message)
        {
        }
    }
}
