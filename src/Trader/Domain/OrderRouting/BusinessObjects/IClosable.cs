/*
 * Contract for internal objects that can be told to detach their event subscriptions.
 */
namespace QUAREVIA.Trader.Domain.OrderRouting.BusinessObjects
{
    internal interface IClosable
    {
        void DetachFromEvents();
    }
}
