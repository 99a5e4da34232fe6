using System;
using QUAREVIA.Trader.DataAccess.Gateway.Protocol;
using QUAREVIA.Trader.Domain.OrderRouting.TradeMatching;

namespace QUAREVIA.Trader.Domain.OrderRouting.Utility
{
    /// <summary>
    /// The local order-routing settings: given as properties of the "OrderRoutingSettings" component in the configuration
    /// file, or changed by the caller while running; a change raises its event, so that the positions rematch their trades
    /// (trades matching type) or recompute their OTE and MVO (calculation types, yesterday's settlement price).
    /// </summary>
    internal sealed class OrderRoutingSettingsImpl : IOrderRoutingSettings
    {
        /// <summary>
        /// These defaults hold until the configuration or a caller sets the property: last trade,
        /// FIFO matching, USD, and yesterday's settlement price off.
        /// </summary>
        private CalculationType _oteCalculationType = CalculationType.LastTrade;
        private CalculationType _mvoCalculationType = CalculationType.LastTrade;
        private TradesMatchingType _tradesMatchingType = TradesMatchingType.FIFO;
        private string _baseCurrencySymbol = "USD";
        private bool _useYesterdaySettlementPrice;

        public event Action BaseCurrencySymbolChanged;
        public event Action OteCalculationTypeChanged;
        public event Action TradesMatchingTypeChanged;
        public event Action UseYesterdaySettlementPriceChanged;

        public CalculationType OteCalculationType { get { return _oteCalculationType; } set { change(ref _oteCalculationType, value, OteCalculationTypeChanged); } }

        /// <summary>
        /// Raises OteCalculationTypeChanged rather than an event of its own, so listeners to that
        /// event must also handle MVO changes.
        /// </summary>
        public CalculationType MvoCalculationType { get { return _mvoCalculationType; } set { change(ref _mvoCalculationType, value, OteCalculationTypeChanged); } }

        /// <summary>
        /// The setters of these four properties raise no event.
        /// </summary>
        public PurchasingPowerCalculationMode OteInPurchasingPower { get; set; }

        public PurchasingPowerCalculationMode MvoInPurchasingPower { get; set; }

        public bool MarginEnabled { get; set; }

        public TradesMatchingType TradesMatchingType { get { return _tradesMatchingType; } set { change(ref _tradesMatchingType, value, TradesMatchingTypeChanged); } }

        public string BaseCurrencySymbol { get { return _baseCurrencySymbol; } set { change(ref _baseCurrencySymbol, value, BaseCurrencySymbolChanged); } }

        public bool AllowRealtimeDataEventsForAccount { get; set; }

        public bool UseYesterdaySettlementPrice { get { return _useYesterdaySettlementPrice; } set { change(ref _useYesterdaySettlementPrice, value, UseYesterdaySettlementPriceChanged); } }

        private static void change<T>(ref T field, T value, Action changed)
        {
            // Setting the current value raises nothing. object.Equals compares strings, and boxed
            // enums and bools, by value, so setting "USD" again is not a change.
            if (Equals(field, value))
            {
                return;
            }
            // The field is set before the event is raised, so handlers that read the property see
            // the new value.
            field = value;
            if (changed != null)
            {
                changed();
            }
        }
    }
}
