using QUAREVIA.Trader.Domain.OrderRouting.BusinessObjects;

namespace QUAREVIA.Trader.Domain.OrderRouting.Transaction
{
    /// <summary>
    /// A live collection of transactions.
    /// </summary>
    public interface ITransactionCollection : IActiveCollection<ITransaction>
    {
    }
}
