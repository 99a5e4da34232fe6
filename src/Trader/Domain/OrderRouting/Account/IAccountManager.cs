using System;
using System.Collections.Generic;
using QUAREVIA.Trader.DataAccess.Gateway.Protocol.Enablements;
using QUAREVIA.Trader.DataAccess.SessionManager.Session;
using QUAREVIA.Trader.Domain.OrderRouting.BusinessObjects;
using QUAREVIA.Trader.Domain.OrderRouting.Currency;
using QUAREVIA.Trader.Domain.OrderRouting.Position;
using QUAREVIA.Trader.Domain.OrderRouting.TradeMatching;
using QUAREVIA.Trader.Core.ComponentFramework;

namespace QUAREVIA.Trader.Domain.OrderRouting.Account
{
    /// <summary>
    /// Defines an account manager interface
    /// </summary>
    [ComponentName("AccountManager")]
    public interface IAccountManager
    {
        /// <summary>
        /// Gets a single account defined by the specified account ID.
        /// </summary>
        /// <param name="accountId">Account ID to get the account for.</param>
        /// <returns>The <see cref="IAccount"/> object defined by the specified account ID.
        /// <code>Null</code> is returned if the account defined by the account ID is not found.
        /// </returns>
        IAccount GetAccount(int accountId);

        /// <summary>
        /// Gets the complete list of accounts.
        /// </summary>
        /// <returns>Accounts collection.</returns>
        IEnumerable<IAccount> GetAccountList();

        /// <summary>
        /// Gets a <see cref="ICurrencyRates"/> object defined by the current logged in user.
        /// </summary>
        ICurrencyRates CurrencyRates { get; }

        /// <summary>
        /// Gets a collection of authorized <see cref="IAccount"/> objects.
        /// </summary>
        /// <returns>The <see cref="IAccount"/> collection.</returns>
        IActiveCollection<IAccount> GetAccounts();

        /// <summary>
        /// Gets a collection of authorized <see cref="IAccount"/> objects sorted with the specified sort definition.
        /// </summary>
        /// <param name="sorts">Sort definition.</param>
        /// <returns>The <see cref="IAccount"/> collection.</returns>
        IActiveCollection<IAccount> GetSortedAccounts(ISort<IAccount> sorts);

        /// <summary>
        /// Gets account with enabled specific <see cref="TradingInterfaceEnablements"/>
        /// </summary>
        /// <param name="interfaceFlag">Specific trading interface</param>
        /// <returns> <see cref="IAccount"/> or null</returns>
        IAccount GetAccountForTradingInterface(TradingInterfaceEnablements interfaceFlag);

        /// <summary>
        /// Gets account with specific <see cref="TradingInterfaceEnablements"/>
        /// </summary>
        /// <param name="interfaceFlag">Specific trading interface</param>
        /// <param name="allInterfaces">indicates how to check enablements. If true, than need to match all or only one of inputting enablements.</param>
        /// <returns> <see cref="IAccount"/> or null</returns>
        IAccount GetAccountForTradingInterface(TradingInterfaceEnablements interfaceFlag, bool allInterfaces);

        /// <summary>
        /// Gets all account IDs currently authorized for trading
        /// </summary>
        /// <returns>Enumerable collection of account IDs</returns>
        IEnumerable<int> GetAuthorizedAccounts();

        /// <summary>
        /// Broadcasts Account Authorization Changed event when an account is authorized or authorization
        /// is cancelled.
        /// </summary>
        event Action<IAccount> AccountAuthorizationChanged;

        /// <summary>
        /// Request for all current day trades for specific account. 
        /// </summary>
        /// <param name="account">Specific account.</param>
        /// <param name="callback">Callback called when response processed.</param>
        void RequestForCurrentDayTrades(IAccount account, Action<List<ITrade>> callback);

        /// <summary>
        /// Gets for all autorized accounts trading interface enablements
        /// </summary>
        /// <returns>collection of account id and correspond for them <see cref="TradingInterfaceEnablements"/>/></returns>
        IEnumerable<KeyValuePair<int, TradingInterfaceEnablements>> GetTradingInterfaceEnablements();

        /// <summary>
        /// Gets all positions with unmatched trades.
        /// </summary>
        /// <returns>All positions with unmatched trades.</returns>
        IActiveCollection<IRealtimeInstrumentPosition> GetPositionsWithUnmatchedTrades();

        /// <summary>
        /// Gets all positions with unmatched trades with the specified filters and sorts.
        /// </summary>
        /// <param name="filters">filters.</param>
        /// <param name="sorts">sorts.</param>
        /// <returns>All positions with unmatched trades with the specified filters and sorts.</returns>
        IActiveCollection<IRealtimeInstrumentPosition> GetPositionsWithUnmatchedTrades(
            IFilter<IRealtimeInstrumentPosition> filters,
            ISort<IRealtimeInstrumentPosition> sorts);
        
        /// <summary>
        /// Gets all positions with matched trades with the specified filters and sorts.
        /// </summary>
        /// <param name="filters">filters.</param>
        /// <param name="sorts">sorts.</param>
        /// <param name="collectionUpdateType">Collection update type.</param>
        /// <returns>All positions with matched trades with the specified filters and sorts.</returns>
        IActiveCollection<IRealtimeInstrumentPosition> GetPositionsWithMatchedTrades(
            IFilter<IRealtimeInstrumentPosition> filters,
            ISort<IRealtimeInstrumentPosition> sorts,
            PositionCollectionUpdateType collectionUpdateType);

        /// <summary>
        /// Gets a value indicating whether too much order routing accounts are suscribed.
        /// </summary>
        bool QuantityOfAccountsIsOverLimit { get; }
    }
}
