/*
 * Central component for positions. It looks positions up by account and gateway symbol, or lists
 * all of them, and manages manual trades added with long and short quantities, a price and a
 * display price. Filtered, sorted active collections are built over a caller-supplied base
 * collection, and updateType chooses which kinds of change they react to. The internal extension
 * receives dispatched trades per account, follows gateway loading, saves and loads manual fills,
 * and revokes authorization for an account.
 */
using System;
using System.Collections.Generic;
using QUAREVIA.Trader.Domain.Instruments.Data;
using QUAREVIA.Trader.Domain.OrderRouting.Account;
using QUAREVIA.Trader.Domain.OrderRouting.BusinessObjects;
using QUAREVIA.Trader.Domain.OrderRouting.Currency;
using QUAREVIA.Trader.Domain.OrderRouting.TradeMatching;
using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.DataAccess.Gateway;

namespace QUAREVIA.Trader.Domain.OrderRouting.Position
{
    /// <summary>
    /// Any (3) is the bitwise union of NetPositionChange (1) and InstrumentChange (2), though the
    /// enum carries no Flags attribute.
    /// </summary>
    public enum PositionCollectionUpdateType : byte
    {
        None = 0,
        NetPositionChange = 1,
        InstrumentChange = 2,
        Any = 3
    }

    [ComponentName("PositionManager")]
    public interface IPositionManager
    {
        event Action<IRealtimeInstrumentPosition> PositionCreated;

        IInstrumentPosition GetInstrumentPosition(IAccount account,
            string gatewaySymbolName);
        ICollection<IInstrumentPosition> GetAllInstrumentPositions();

        /// <summary>
        /// Because TBaseCollection is generic and only constrained to IEnumerable, a struct source
        /// collection can be passed without boxing.
        /// </summary>
        IActiveCollection<IInstrumentPosition> GetInstrumentPositions<TBaseCollection>(
            IFilter<IInstrumentPosition> filters, ISort<IInstrumentPosition> sortCriterion,
            PositionCollectionUpdateType updateType, TBaseCollection baseCollection)
            where TBaseCollection : IEnumerable<IInstrumentPosition>;

        IRealtimeInstrumentPosition GetRealtimeInstrumentPosition(IAccount account,
            string gatewaySymbolName);
        ICollection<IRealtimeInstrumentPosition> GetAllRealtimeInstrumentPositions();

        IActiveCollection<IRealtimeInstrumentPosition> GetRealtimeInstrumentPositions<TBaseCollection>(
            IFilter<IRealtimeInstrumentPosition> filters, ISort<IRealtimeInstrumentPosition> sortCriterion,
            PositionCollectionUpdateType updateType, TBaseCollection baseCollection)
            where TBaseCollection : IEnumerable<IRealtimeInstrumentPosition>;

        /// <summary>
        /// Long and short quantities are separate Int32 arguments, and the decimal price travels
        /// with its own display string.
        /// </summary>
        void AddManualTrade(Int32 accountId, DateTime fillTime, String fullSymbol, Int32 longValue,
            Int32 shortValue, Decimal tradePrice, String currencySymbol, String displayPrice, SpeculationType? speculationType);
        void RemoveManualTrade(Int32 accountId, Int32 localTradeId);
        IEnumerable<ITrade> GetManualFillsForAccount(Int32 accountId);

        void Clear();
    }

    internal interface IPositionManagerInternal : IPositionManager
    {
        void DispatchTrades(IEnumerable<ITrade> trades, int accountId);
        void FilterManualFillsByInitialAccountList(HashSet<int> accounts);
        ICollection<IRealtimeInstrumentPosition> GetAllRealtimeInstrumentPositionsByAccountId(Int32 accountId);

        /// <summary>
        /// Loading is reported as starting for a whole account collection but as completing one
        /// account at a time.
        /// </summary>
        void ProcessLoadingFromGatewayStarted(ICollection<IAccountInternal> accounts);
        void ProcessLoadingFromGatewayCompleted(IAccountInternal account);

        void SaveManualFills();
        void LoadManualFillsForAccount(IAccount account);
        void RevokeAuthorization(IAccountInternal account);
    }
}
