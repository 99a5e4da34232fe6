/*
 * Exception derived from ChangeOrderException whose message is always an empty string.
 */
namespace QUAREVIA.Trader.Domain.OrderRouting.Order
{
    public sealed class NotModifiedOrderException : ChangeOrderException
    {
        public NotModifiedOrderException()
            : base(string.Empty)
        {
        }
    }
}
