/*
 * Describes one account's position in one instrument, keyed by a string identity. Net, long and
 * short totals are 64-bit counts, while profit/loss and average price are nullable. Trades can be
 * read split into matched and unmatched sets. The internal extension adds the mutating side:
 * trades arrive one at a time or in batches, gateway trades are deleted by GatewayId and manual
 * fills by local id, and the trade matcher can be replaced.
 */
using System;
using System.Collections.Generic;
using QUAREVIA.Trader.DataAccess.Gateway;
using QUAREVIA.Trader.Domain.Instruments.Data;
using QUAREVIA.Trader.Domain.OrderRouting.Account;
using QUAREVIA.Trader.Domain.OrderRouting.BusinessObjects;
using QUAREVIA.Trader.Domain.OrderRouting.Currency;
using QUAREVIA.Trader.Domain.OrderRouting.TradeMatching;

namespace QUAREVIA.Trader.Domain.OrderRouting.Position
{
    public interface IInstrumentPosition : IIdentityProvider<string>
    {
        /// <summary>
        /// Raised with the position itself as the argument, so one handler can serve many
        /// positions.
        /// </summary>
        event Action<IInstrumentPosition> NetPositionChanged;
        IAccount Account { get; }
        IInstrument Instrument { get; }
        bool ResolutionComplete { get; }
        String FullSymbol { get; }
        String ShortSymbol { get; }
        String Currency { get; }
        Int64 NetPosition { get; }
        Int64 TotalLongValue { get; }
        Int64 TotalShortValue { get; }
        bool PositionOpen { get; }
        /// <summary>
        /// Profit, loss and average price are nullable, so consumers must handle missing values.
        /// </summary>
        Decimal? ProfitLoss { get; }
        Decimal? TrueProfitLoss { get; }
        Decimal? AveragePrice { get; }
        Boolean HasManualFills { get; }
        Boolean HasTrades { get; }
        IEnumerable<ITrade> GetMatchedTrades();
        IEnumerable<ITrade> GetUnmatchedTrades();
        /// <summary>
        /// Is used only for option contract  
        /// </summary>
        Boolean HasAveragePriceTrade {get;}
    }

    /// <summary>
    /// Internal extension that mutates a position's trades and exposes amounts on unmatched trades
    /// and the yesterday OTE value.
    /// </summary>
    internal interface IInstrumentPositionInternal : IInstrumentPosition
    {
        event Action<IInstrument> InstrumentMetadataChanged;

        void ClearOutdatedManualFills();
        void ProcessTrade(ITrade trade);
        void ProcessTrades(IEnumerable<ITrade> trades);
        void DeleteTrade(GatewayId gatewayId);
        void DeleteManualFill(int localTradeId);
        void ChangeTradeMatcher(TradeMatcherBase tradeMatcher);
        decimal? CalculateOptionPremiumMinusProfitLoss();

        decimal? AmountOfMoneyOnUnmatchedTrades { get; }
        decimal? TrueAmountOfMoneyOnUnmatchedTrades { get; }
        decimal? YesterdayOTE { get; }
    }
}
