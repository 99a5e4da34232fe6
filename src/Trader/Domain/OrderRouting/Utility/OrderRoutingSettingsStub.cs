/*
 * Supplies constant order routing settings: last-trade calculations, default purchasing power
 * modes, margin off, FIFO matching, a USD base currency, and neither realtime account events nor
 * yesterday's settlement price. Since no value can change, nothing in the class raises its change
 * events.
 */
using System;
using QUAREVIA.Trader.DataAccess.Gateway.Protocol;
using QUAREVIA.Trader.Domain.OrderRouting.TradeMatching;

namespace QUAREVIA.Trader.Domain.OrderRouting.Utility
{
    internal sealed class OrderRoutingSettingsStub : IOrderRoutingSettings
    {
        public event Action BaseCurrencySymbolChanged;
        public event Action OteCalculationTypeChanged;
        public event Action TradesMatchingTypeChanged;
        public event Action UseYesterdaySettlementPriceChanged;

        public CalculationType OteCalculationType
        {
            get { return CalculationType.LastTrade; }
        }

        public PurchasingPowerCalculationMode OteInPurchasingPower
        {
            // default gives the enum's zero value, whichever member that is.
            get { return default(PurchasingPowerCalculationMode); }
        }

        public PurchasingPowerCalculationMode MvoInPurchasingPower
        {
            get { return default(PurchasingPowerCalculationMode); }
        }

        public CalculationType MvoCalculationType
        {
            get { return CalculationType.LastTrade; }
        }

        public bool MarginEnabled
        {
            get { return false; }
        }

        public TradesMatchingType TradesMatchingType
        {
            get { return TradesMatchingType.FIFO; }
        }

        public string BaseCurrencySymbol
        {
            // Fixed currency code, the same string on every call.
            get { return "USD"; }
        }

        public bool AllowRealtimeDataEventsForAccount
        {
            get { return false; }
        }

        public bool UseYesterdaySettlementPrice
        {
            get { return false; }
        }
    }
}
