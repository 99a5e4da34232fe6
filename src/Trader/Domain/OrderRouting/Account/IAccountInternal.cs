using System;
using QUAREVIA.Trader.DataAccess.Gateway.Protocol.Accounts;
using QUAREVIA.Trader.DataAccess.Gateway.Protocol.Enablements;
using QUAREVIA.Trader.Domain.OrderRouting.BusinessObjects;

namespace QUAREVIA.Trader.Domain.OrderRouting.Account
{
    /// <summary>
    /// Internal account surface. It adds update hooks and closing to IAccount. The chunked Update
    /// methods take isLastChunk, and isFirstChunk for balances, so the account can tell when a
    /// response made of several parts is complete.
    /// </summary>
    internal interface IAccountInternal : IAccount, IClosable
    {
        /// <summary>
        /// Initializes account
        /// </summary>
        void Initialize();

        /// <summary>
        /// Revokes Account's authorization procedure.
        /// </summary>
        void RevokeAuthorization();

        /// <summary>
        /// Says account to update "LastStatementDate" property with processing subscribe/resubscribe requests
        /// </summary>
        void UpdateLastStatementDateAndNotify(DateTime lastStatementDate);

        /// <summary>
        /// Says account to update "LastStatementDate" property
        /// </summary>
        void UpdateLastStatementDate(DateTime lastStatementDate);

        /// <summary>
        /// Updates historical balances
        /// </summary>
        void UpdateHistoricalBalances(HistoricalBalanceResponse response, bool isFirstChunk, bool isLastChunk);

        /// <summary>
        /// Updates fillsSinceLastStatement 
        /// </summary>
        /// <param name="isLastChunk">gets a value indicating whether the returned response is last chunk or not.</param>
        void UpdateFillsSinceLastStatement(FillsSinceLastStatementResponse response, bool isLastChunk);
        
        /// <summary>
        /// Updates historical position
        /// </summary>
        void UpdateHistoricalPosition(HistoricalPositionsResponse response, bool isLastChunk);

        /// <summary>
        /// Synchronises currency filters for account balance collection and account summary bizcollection
        /// </summary>
        void ProcessCurrencyChanges();

        /// <summary>
        /// Update interface enablements for account
        /// </summary>
        void SetTradingInterfaceEnablements(TradingInterfaceEnablements value);

        /// <summary>
        /// If all instrument positions for the acccount are processed instrument position changed event.
        /// </summary>
        bool IsInstrumentPositionChangedEventProcessed { get; }
        
        /// <summary>
        /// Get oteUpl value for acc. 
        /// </summary>
        decimal? OteUplForSort { get; }

        /// <summary>
        /// Get upl value for acc.
        /// </summary>
        decimal? UplForSort { get; }

        /// <summary>
        /// Get mvo value for acc.
        /// </summary>
        decimal? MvoForSort { get; }

        /// <summary>
        /// Get balance summary value for acc. 
        /// </summary>
        decimal? BalanceForSort { get; }

        /// <summary>
        /// Get purchasing power value for acc.
        /// </summary>
        decimal? PurchasingPowerForSort { get; }

        /// <summary>
        /// Get margin excess value for acc.
        /// </summary>
        decimal? MarginExcessForSort { get; }

        /// <summary>
        /// Refresh all fields that needed for sorting account summary grid.
        /// </summary>
        void RefreshFieldsForDelayedSorting();

        /// <summary>
        /// Reset IsAccountPositionProcessed value.
        /// It is useful in cases when the account is being resubscribed and we are waiting for all the returned positions.
        /// </summary>
        void ResetPositionUpdateCompleteness();
    }
}
