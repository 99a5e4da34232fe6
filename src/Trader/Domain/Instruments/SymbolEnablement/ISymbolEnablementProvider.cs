/*
 * Declares a component that answers per-instrument and per-symbol enablement questions, with a
 * data-complete flag and a change event that signal when answers are available.
 */
using System;
using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.Domain.Instruments.Data.Metadata;

namespace QUAREVIA.Trader.Domain.Instruments.SymbolEnablement
{
    /// <summary>
    /// Provides symbol enablements for quotes, DoM, delayed data and trading
    /// </summary>
    [ComponentName("EnablementProvider")]
    public interface ISymbolEnablementProvider
    {
        event Action DataCompleteChanged;

        bool DataComplete { get; }

        int? GetPriceScaleFromEnablements(string symbol);

        bool IsInstrumentEnabledForRealtimeQuotes(InstrumentMetadata metadata);

        bool IsInstrumentEnabledForDom(InstrumentMetadata metadata);

        bool IsInstrumentEnabledForDelayedData(InstrumentMetadata metadata);

        bool IsSymbolEnabledForTrading(string symbol);

        /// <summary>
        /// This overload adds an account id, so trading enablement can be checked per account as
        /// well as for the symbol alone.
        /// </summary>
        bool IsSymbolEnabledForTrading(int accountId, string symbol);
    }
}
