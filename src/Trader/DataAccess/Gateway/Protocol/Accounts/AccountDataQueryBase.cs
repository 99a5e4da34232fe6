namespace QUAREVIA.Trader.DataAccess.Gateway.Protocol.Accounts
{
    /// <summary>
    /// Queries of one kind of account data (a data list with a gwacctid column) for all accounts, some accounts or one account.
    /// </summary>
    /// <typeparam name="TQuery">The query kind, which names the list and its columns.</typeparam>
    public abstract class AccountDataQueryBase<TQuery>
        where TQuery : AccountDataQueryBase<TQuery>, new()
    {
        protected abstract string RequestName { get; }

        protected abstract string[] Columns { get; }

        /// <summary>
        /// Passes null in place of an account list.
        /// </summary>
        public static C2SQueryMessage CreateQueryForAllAccounts()
        {
            return new DataListQueryMessage(createList(null));
        }

        public static C2SQueryMessage CreateQueryForAccounts(int[] accountIds)
        {
            return new DataListQueryMessage(createList(accountIds));
        }

        public static QLISTType CreateQueryList(int accountId)
        {
            return createList(new[] { accountId });
        }

        private static QLISTType createList(int[] accountIds)
        {
            // A throwaway TQuery is created only to read the abstract RequestName and Columns,
            // which a static method cannot reach otherwise. This is why TQuery has the new()
            // constraint.
            var query = new TQuery();
            var list = new QLISTType { qtype = query.RequestName, QCOLUMN = QCOLUMNType.Create(query.Columns) };
            list.AddAccountList(accountIds);
            return list;
        }
    }
}
