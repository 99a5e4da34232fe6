using System;
using System.Collections.Generic;
using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.DataAccess.Gateway.Protocol.Enablements;
using QUAREVIA.Trader.Domain.OrderRouting.Account;

namespace QUAREVIA.Trader.Domain.OrderRouting.OrderEnablement
{
    /// <summary>
    /// Enablement queries depend on loaded data. Wait for DataComplete, or for the callback passed
    /// to RequestInitialEnablements, before relying on the answers.
    /// </summary>
    [ComponentName("EnablementProvider")]
	public interface IOrderEnablementProvider
    {
        /// <summary>
        /// Occurs when DataComplete changed
        /// </summary>
        event Action DataCompleteChanged;
        /// <summary>
        /// Occurs when Enablements changed
        /// </summary>
        event Action EnablementsChanged;

        /// <summary>
        /// Gets a value indicating whether data is received and complete to the level when all enablements are in place.
        /// </summary>
        /// <value><c>true</c> if Enablements contain complete data on supported instruments; otherwise, <c>false</c>.</value>
        bool DataComplete { get; }
        /// <summary>
        /// Starts the process of requesting initial portion of enablements
        /// data. Set the flag of updates to false.
        /// </summary>
        /// <param name="enablementsReadyCallback">The callback to send request enablements ready status to. Should be called when the loading procedure is complete and enablement are in consistent state.</param>
        void RequestInitialEnablements(Action enablementsReadyCallback);
        /// <summary>
        /// Requests additional enablements for account.
        /// </summary>
        /// <param name="account">The account.</param>
        /// <param name="callback">Is called when request completed</param>
        void RequestAdditionalEnablements(IAccount account, Action<Int32> callback);
        /// <summary>
        /// Revokes the authorization for specified account.
        /// </summary>
        /// <param name="account">The account.</param>
        void RevokeAuthorization(IAccount account);

        /// <summary>
        /// Stops the requests and clear data indicators.
        /// </summary>
        void StopRequestsAndClearData();

        /// <summary>
        /// Gets the base symbol.
        /// </summary>
        /// <param name="symbol">The symbol.</param>
        /// <returns>Base symbol.</returns>
        string GetBaseSymbol(String symbol);
        /// <summary>
        /// Gets the base symbol for getting the preferences from enablements. 
        /// For most instruments this is same as the base symbol, but for the ones
        /// designated as the tick limitations the base symbol is the other subject 
        /// aka CME.NK.F.H11
        /// </summary>
        /// <param name="symbol">The symbol.</param>
        /// <returns>Returns the symbol used for getting the preferences from enablements.</returns>
        string GetBaseSymbolForPreferences(string symbol);

        /// <summary>
        /// Gets the contract enablement.
        /// </summary>
        /// <param name="accountId">The account id.</param>
        /// <param name="symbol">The symbol.</param>
        /// <returns>The contract enablement for the given symbol and account id.</returns>
        ContractEnablement GetContractEnablement(int accountId, string symbol);
        /// <summary>
        /// Determines whether everything is allowed for trading for specified account.
        /// </summary>
        /// <param name="accountId">The account id.</param>
        /// <returns><c>true</c> if everything is allowed; otherwise, <c>false</c>.</returns>
        bool IsEverythingAllowedForTrading(Int32 accountId);
        /// <summary>
        /// Gets the tradable instruments for specified account list.
        /// </summary>
        /// <param name="accountIdList">The account id list.</param>
        /// <returns>Collection of tradable instruments</returns>
        IList<String> GetTradableInstruments(Int32[] accountIdList);

        /// <summary>
        /// Takes only a symbol, unlike GetContractEnablement, so the answer does not depend on any
        /// account.
        /// </summary>
        bool IsSpeculationTypeAllowed(string symbol);
    }
}
