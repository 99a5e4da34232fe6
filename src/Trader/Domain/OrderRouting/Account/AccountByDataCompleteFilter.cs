using QUAREVIA.Trader.Domain.OrderRouting.BusinessObjects;

namespace QUAREVIA.Trader.Domain.OrderRouting.Account
{
    /// <summary>
    /// Retains only those accounts that have <see cref="IAccount.IsAccountSummaryDataComplete"/> flag set to true.
    /// This is a singleton.
    /// </summary>
    public sealed class AccountByDataCompleteFilter : FilterBase<IAccount>
    {
        /// <summary>
        /// The singleton instance of this object that is eternally cached.
        /// </summary>
        public static IFilter<IAccount> Instance
        {
            [System.Diagnostics.DebuggerStepThrough]
            get
            {
                return _instance;
            }
        }

        /// <summary>
        /// A null account throws here rather than being filtered out.
        /// </summary>
        public override bool Matches(IAccount account)
        {
            return account.IsAccountSummaryDataComplete;
        }

        // The instance singleton of this object so that we don't have to construct it every single
        // time and also avoid using external 'singleton' creator such as 'Activator'
        private static readonly IFilter<IAccount> _instance = new AccountByDataCompleteFilter();

        /// <summary>
        /// Private so that Instance stays the only object of this type.
        /// </summary>
        private AccountByDataCompleteFilter()
        {
        }
    }
}
