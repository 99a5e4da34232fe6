using QUAREVIA.Trader.Domain.OrderRouting.Account;
using QUAREVIA.Trader.Domain.OrderRouting.BusinessObjects;

namespace QUAREVIA.Trader.Domain.OrderRouting.AccountSummary
{
    /// <summary>
    /// Interface of account summary class defines AccountSummaryData for using in the UI
    /// </summary>
    public interface IAccountSummary : INotificationProvider<IAccountSummary>, IIdentityProvider<string>
    {
        /// <summary>
        /// Gets account 
        /// </summary>
        IAccount Account { get; }
                
        /// <summary>
        /// Gets Currency symbol
        /// </summary>
        string CurrencySymbol { get; }

        /// <summary>
        /// Gets Account summary data
        /// </summary>
        AccountSummaryData Data { get; } 
    }
}
