using System.Collections.Generic;
using QUAREVIA.Trader.DataAccess.Gateway.Protocol;
using QUAREVIA.Trader.Domain.OrderRouting.Account;
using QUAREVIA.Trader.Domain.OrderRouting.Currency;

namespace QUAREVIA.Trader.Domain.OrderRouting.Margins
{
    /// <summary>
    /// Internal side of the provider. It adds request and removal operations that public callers
    /// cannot reach.
    /// </summary>
    internal interface IMarginProviderInternal : IMarginProvider
    {
        /// <summary>
        /// Gathers margins for specified account and creates corresponding MarginInfo structure.
        /// </summary>
        void RequestMarginInfo(IEnumerable<IAccount> accountList, ICurrencyRates currencyRates);
        /// <summary>
        /// Removes margin info form internal structure.
        /// </summary>
        void RemoveMarginInfo(IAccount account);

        /// <summary>
        /// Single-account form of RequestMarginInfo, taking no currency rates.
        /// </summary>
        void RequestMarginInfoForAccount(IAccount account);
    }
}
