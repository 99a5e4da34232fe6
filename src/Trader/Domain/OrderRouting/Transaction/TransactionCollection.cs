namespace QUAREVIA.Trader.Domain.OrderRouting.Transaction
{
    using System.Collections.Generic;
    using BusinessObjects;

    /// <summary>
    /// Filtered, sorted view built once from the given transactions; it never fetches from the
    /// gateway.
    /// </summary>
    internal sealed class TransactionCollection : ActiveCollectionBase<ITransaction, TransactionKey>, ITransactionCollection
    {
        internal TransactionCollection(IFilter<ITransaction> filter, ISort<ITransaction> sort, IEnumerable<ITransaction> inputData)
            : base(filter, sort, inputData)
        {
            // This will never change.
            DataComplete = true;

            // Since we don't need to dump anything from the GUI, we don't need to do bookkeeping
            SkipModificationEvents = true;
        }

        /// <summary>
        /// <see cref="IActiveCollection.RetrieveDataFromGateway"/>
        /// TransactionCollection does not support this method, but it's defined virtual and abstract in the base class
        /// so that it's implemented in OrderCollection and PositionsCollection so that they can send an asynchronous request to the gateway.
        /// </summary>
        /// <exception cref="System.NotSupportedException">Every call of this method results in same exception.</exception>
        public override void RetrieveDataFromGateway()
        {
            // Data is complete from construction, so there is nothing to request. Callers must not
            // invoke this on a transaction collection.
            throw new System.NotSupportedException("TransactionCollection always has DataComplete == true.");
        }
    }
}
