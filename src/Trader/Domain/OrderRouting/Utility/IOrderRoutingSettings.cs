using System;
using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.DataAccess.Gateway.Protocol;
using QUAREVIA.Trader.Domain.OrderRouting.TradeMatching;

namespace QUAREVIA.Trader.Domain.OrderRouting.Utility
{
    /// <summary>
    /// Settings of the order-routing calculations: how OTE, MVO and purchasing power are computed,
    /// how trades are matched and the base currency.
    /// </summary>
    [ComponentName("OrderRoutingSettings")]
    public interface IOrderRoutingSettings
    {
        event Action BaseCurrencySymbolChanged;
        event Action OteCalculationTypeChanged;
        event Action TradesMatchingTypeChanged;
        event Action UseYesterdaySettlementPriceChanged;

        CalculationType OteCalculationType { get; }
        PurchasingPowerCalculationMode OteInPurchasingPower { get; }
        PurchasingPowerCalculationMode MvoInPurchasingPower { get; }
        /// <summary>
        /// Has no change event of its own: the implementation raises OteCalculationTypeChanged when
        /// it changes.
        /// </summary>
        CalculationType MvoCalculationType { get; }
        /// <summary>
        /// MarginEnabled, the purchasing-power modes and AllowRealtimeDataEventsForAccount have no
        /// change event, so a change is only seen when they are next read.
        /// </summary>
        bool MarginEnabled { get; }
        TradesMatchingType TradesMatchingType { get; }
        string BaseCurrencySymbol { get; }
        bool AllowRealtimeDataEventsForAccount { get; }
        bool UseYesterdaySettlementPrice { get; }
    }
}
