/*
 * Presents order routing settings whose margin values are fixed at construction, taking only the
 * base currency from another settings object. The margin flag and calculation modes are stored
 * once and never change, yesterday's settlement price is off and trade matching is FIFO, while
 * BaseCurrencySymbol reads through to the wrapped settings on each call. When margin is enabled,
 * the wrapped object's BaseCurrencySymbolChanged is forwarded as this object's own event.
 */
using System;
using QUAREVIA.Trader.DataAccess.Gateway.Protocol;
using QUAREVIA.Trader.Domain.OrderRouting.TradeMatching;

namespace QUAREVIA.Trader.Domain.OrderRouting.Utility
{
    #region Order Routing Settings with Margin Extensions
    internal class OrderRoutingSettingsMarginImpl : IOrderRoutingSettings
    {
        /// <summary>
        /// Used only for BaseCurrencySymbol and its change event.
        /// </summary>
        private readonly IOrderRoutingSettings _orderRoutingSettings;

        public OrderRoutingSettingsMarginImpl( bool marginEnabled,
                                               CalculationType mvoCalculationType,
                                               PurchasingPowerCalculationMode mvoInPurchasingPower,
                                               CalculationType oteCalculationType,
                                               PurchasingPowerCalculationMode oteInPurchasingPower,
                                               IOrderRoutingSettings orderRoutingSettings )
        {
            MarginEnabled = marginEnabled;
            OteCalculationType = oteCalculationType;
            OteInPurchasingPower = oteInPurchasingPower;
            MvoCalculationType = mvoCalculationType;
            MvoInPurchasingPower = mvoInPurchasingPower;
            _orderRoutingSettings = orderRoutingSettings;

            // The subscription happens only with margin enabled; with margin off, a change in the
            // wrapped base currency raises no event here even though BaseCurrencySymbol still
            // returns the new value. With margin enabled a null wrapped object throws here,
            // otherwise it only fails when BaseCurrencySymbol is read.
            if( marginEnabled )
                _orderRoutingSettings.BaseCurrencySymbolChanged += invokeBaseCurrencySymbolChanged;
        }

        public event Action OteCalculationTypeChanged;
        public event Action UseYesterdaySettlementPriceChanged;
        public event Action TradesMatchingTypeChanged;
        public event Action BaseCurrencySymbolChanged;

        private void invokeBaseCurrencySymbolChanged()
        {
            // Copying the delegate to a local first means a handler removed on another thread
            // between the null check and the call cannot lead to invoking null.
            var evt = BaseCurrencySymbolChanged;
            if( evt != null )
                evt();
        }

        public CalculationType OteCalculationType { get; private set; }

        public bool UseYesterdaySettlementPrice { get { return false; } }
        public PurchasingPowerCalculationMode OteInPurchasingPower { get; private set; }

        public PurchasingPowerCalculationMode MvoInPurchasingPower { get; private set; }

        public CalculationType MvoCalculationType { get; private set; }

        public bool MarginEnabled { get; private set; }

        /// <summary>
        /// Fixed to FIFO, independent of the wrapped settings.
        /// </summary>
        public TradesMatchingType TradesMatchingType { get { return TradesMatchingType.FIFO; } }


        public string BaseCurrencySymbol { get { return _orderRoutingSettings.BaseCurrencySymbol; } }

        public bool AllowRealtimeDataEventsForAccount { get; private set; }

    }
    #endregion
}
