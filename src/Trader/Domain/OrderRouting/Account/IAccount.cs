using System;
using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.Domain.OrderRouting.AccountSummary;
using QUAREVIA.Trader.DataAccess.Gateway.Protocol;
using QUAREVIA.Trader.DataAccess.Gateway.Protocol.Accounts;
using QUAREVIA.Trader.DataAccess.Gateway.Protocol.Enablements;
using QUAREVIA.Trader.Domain.OrderRouting.BusinessObjects;
using QUAREVIA.Trader.Domain.OrderRouting.Position;

namespace QUAREVIA.Trader.Domain.OrderRouting.Account
{
    /// <summary>
    /// Defines signature and supported events for an account.
    /// <para/>
    /// An account represents an account into and object.
    /// <br/>The account has some properties of the account.
    /// </summary>
    public interface IAccount : INotificationProvider<IAccount>, IIdentityProvider<string>, IComparable<IAccount>
    {
        /// <summary>
        /// Gets the <see cref="IAccount"/>'s ID. An <see cref="IAccount"/>'s ID number.
        /// </summary>
        int AccountId { get; }

        /// <summary>
        /// Gets the <see cref="IAccount"/>'s Name. An <see cref="IAccount"/>'s name, usually a statement number of the date of the end of a statement period.
        /// </summary>
        string AccountName { get; }

        /// <summary>
        /// Gets the <see cref="IAccount"/>'s DisplayName.  An <see cref="IAccount"/>'s renamed name.
        /// </summary>
        string AccountDisplayName { get; }

        /// <summary>
        /// Gets FCM ID.  An account's FCM ID
        /// </summary>
        /// <remarks> This value can be shown in the trading documents and signed by an account holder.
        /// </remarks>
        string FcmAccountId { get; }

        /// <summary>
        /// Numeric FCM identifier, separate from the FcmAccountId string above.
        /// </summary>
        int FcmId { get; }

        /// <summary>
        /// Name of the FCM that goes with FcmId.
        /// </summary>
        string FcmName { get; }

        /// <summary>
        /// Gets FCM type.
        /// </summary>
        GatewayFcmType FcmType { get; }

        /// <summary>
        /// Gets home currency 
        /// </summary>
        string BaseCurrencySymbol { get; }

        /// <summary>
        /// Gets last statement date.
        /// </summary>
        DateTime LastStatementDate { get; }

        /// <summary>
        /// Gets collection of positions with the specified collection update type.  
        /// </summary>
        /// <param name="collectionUpdateType">Collection update type.</param>
        /// <returns>Collection of positions.</returns>
        IActiveCollection<IRealtimeInstrumentPosition> GetAllPositions(
            PositionCollectionUpdateType collectionUpdateType);

        /// <summary>
        /// Gets collection of positions with unmatched trades with the specified
        /// collection update type.  
        /// </summary>
        /// <param name="collectionUpdateType">Collection update type.</param>
        /// <returns>Collection of positions with unmatched trades.</returns>
        IActiveCollection<IRealtimeInstrumentPosition> GetPositionsWithUnmatchedTrades(
            PositionCollectionUpdateType collectionUpdateType);

        /// <summary>
        /// Gets collection of positions with matched trades with the specified
        /// collection update type.  
        /// </summary>
        /// <param name="collectionUpdateType">Collection update type.</param>
        /// <returns>Collection of positions with matched trades.</returns>
        IActiveCollection<IRealtimeInstrumentPosition> GetPositionsWithMatchedTrades(
            PositionCollectionUpdateType collectionUpdateType);

        /// <summary>
        /// Gets a value indicating whether Account Summary messages is received for subscribed account.
        /// </summary>
        bool IsAccountSummaryDataComplete { get; }

        /// <summary>
        /// FCM class, kept apart from FcmType.
        /// </summary>
        GatewayFcmClass FcmClass { get; }

        /// <summary>
        /// Gets a value indicating whether <see cref="IAccount"/> authorization procedure is finished 
        /// and the account can be used in business logic.
        /// </summary>
        bool IsAuthorized { get; }

        /// <summary>
        /// Gets a value indicating whether account is initialized or not.
        /// <para>Becomes <value>true</value> when authorization is usually fail or then all initial APIs finished to response</para>
        /// </summary>
        bool IsInitialized { get; }

        /// <summary>
        /// Gets account summary bizcollection
        /// </summary>
        IActiveCollection<IAccountSummary> GetAccountSummaryBizCollection();

        /// <summary>
        /// Checks the availability of <see cref="TradingInterfaceEnablements"/> for the current <see cref="IAccount"/>
        /// </summary>
        /// <param name="enablements"><see cref="TradingInterfaceEnablements"/> to check</param>
        /// <returns>true if <see cref="IAccount"/> has one of <paramref name="enablements"/> flags, otherwise false</returns>
        bool CheckEnabledForTradingInterface(TradingInterfaceEnablements enablements);

        /// <summary>
        /// Checks the availability of <see cref="TradingInterfaceEnablements"/> for the current <see cref="IAccount"/>
        /// </summary>
        /// <param name="enablements"><see cref="TradingInterfaceEnablements"/> to check</param>
        /// <param name="allInterfaces">indicates how to check enablements. If true, than need to match all or only one of inputting enablements.</param>
        /// <returns>true if condition matched, otherwise false</returns>
        bool CheckEnabledForTradingInterface(TradingInterfaceEnablements enablements, bool allInterfaces);

        /// <summary>
        /// Get real time instrument position by full name
        /// </summary>
        /// <param name="fullNameInGatewayFormat">Instrument full name in gateway format</param>
        IRealtimeInstrumentPosition GetRealtimeInstrumentPosition(string fullNameInGatewayFormat);
    }

    /// <summary>
    /// Defines methods processing auto-authorization notifications on OrderRouting level
    /// </summary>
    [ComponentName("AccountAuthorizationNotifier")]
    public interface IAccountAuthorizationNotifier
    {
        /// <summary>
        /// Order routing calls this when an account finishes authorization.
        /// </summary>
        void ProcessAccountAthorizationFinished(IAccount account);
        /// <summary>
        /// Called when an account removal finishes.
        /// </summary>
        void ProcessAccountRemovalFinished(IAccount account);
        /// <summary>
        /// Both flags come in one call, so one notice can cover a missing DOM trader enablement, a
        /// missing order ticket enablement, or both.
        /// </summary>
        void ProcessNoEnablementsForOrderPlacementInterfaces(bool noDomTrader, bool noOrderTicket);
        /// <summary>
        /// Called when a logoff is forced.
        /// </summary>
        void ProcessForcedLogoff();
        /// <summary>
        /// The account is passed so the notice can say which account could not perform the action.
        /// </summary>
        void ProcessActionCannotBePerformed(IAccount account);
    }
}
