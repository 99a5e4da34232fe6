/*
 * Keeps the margin figures of one account: total margin, collateral balance and purchasing power,
 * all in the account's base currency. Gateway values arrive through ApplyCollateralResponse and
 * are converted and stored. Collateral balance and purchasing power are then rebuilt from those
 * values plus the account summary's profit/loss, OTE and MVO, following the routing settings.
 * StartAutomaticDataUpdate subscribes to order, position and summary changes, while
 * StartManuallyDataUpdate asks the shared queue for data once. Subscriptions are made only while a
 * Changed handler is attached, and Stop removes them only once no handler remains.
 */
using System;
using System.Linq;
using QUAREVIA.Trader.Core.Utility;
using QUAREVIA.Trader.DataAccess.Gateway;
using QUAREVIA.Trader.DataAccess.Gateway.Protocol;
using QUAREVIA.Trader.Domain.OrderRouting.Account;
using QUAREVIA.Trader.Domain.OrderRouting.AccountSummary;
using QUAREVIA.Trader.Domain.OrderRouting.BusinessObjects;
using QUAREVIA.Trader.Domain.OrderRouting.Currency;
using QUAREVIA.Trader.Domain.OrderRouting.Order;
using QUAREVIA.Trader.Domain.OrderRouting.Position;
using QUAREVIA.Trader.Domain.OrderRouting.Utility;

namespace QUAREVIA.Trader.Domain.OrderRouting.Margins
{
    internal sealed class MarginInfo
    {
        /// <summary>
        /// Bit flags combined in _state that record which subscriptions exist and whether gateway
        /// data is being kept.
        /// </summary>
        [Flags]
        private enum State : byte
        {
            GatewayDataAvailable = 1,
            DataEventsSubscribed = 2,
            BaseCurrencyChangeSubscribed = 4,
        }

        private readonly IActiveCollection<IRealtimeInstrumentPosition> _instrumentPositions;
        private readonly IOrderRoutingSettings _orderRoutingSettings;
        private readonly MarginInfoQueue _marginInfoQueue;
        private readonly IActiveCollection<IAccountSummary> _accountSummaryCollection;
        /// <summary>
        /// Totals read from the account summary collection; reread only when a gateway balance
        /// exists, so Ote and Mvo otherwise keep their last values.
        /// </summary>
        private AccountSummaryData _summaryTotalData;
        private readonly ICurrencyRates _currencyRates;
        private readonly IAccount _account;
        private readonly IActiveCollection<IOrder> _orderCollection;
        private State _state;
        private decimal? _gatewayBasedCollateralBalance { get; set; }
        /// <summary>
        /// Symbol last seen from the settings, compared on each settings change to spot a real
        /// switch; replaced by the settings' value when the base currency subscription is made.
        /// </summary>
        private string _baseCurrencySymbol = "USD";
        private Action _changed;
        /// <summary>
        /// Converted gateway profit/loss; backed out of the balance and replaced by the summary
        /// profit/loss when the settings allow.
        /// </summary>
        private decimal? _profitLossOffset;

        public MarginInfo(
            IAccount account,
            IOrderRoutingSettings orderRoutingSettings,
            IActiveCollection<IOrder> orderCollection,
            ICurrencyRates currencyRates,
            MarginInfoQueue marginInfoQueue)
        {
            QUAREVIAUtils.VerifyArgumentNotNull(account, "account");
            QUAREVIAUtils.VerifyArgumentNotNull(orderRoutingSettings, "orderRoutingSettings");
            QUAREVIAUtils.VerifyArgumentNotNull(currencyRates, "currencyRates");
            QUAREVIAUtils.VerifyArgumentNotNull(orderCollection, "orderCollection");
            _accountSummaryCollection = account.GetAccountSummaryBizCollection();
            _account = account;
            _orderRoutingSettings = orderRoutingSettings;
            _instrumentPositions  = account.GetAllPositions( PositionCollectionUpdateType.NetPositionChange );
            _currencyRates = currencyRates;
            _orderCollection = orderCollection;
            _marginInfoQueue = marginInfoQueue;
        }

        public event Action Changed
        {
            add { _changed += value; }
            remove { _changed -= value; }
        }

        public IOrderRoutingSettings OrderRoutingSettings
        {
            get { return _orderRoutingSettings; }
        }

        public decimal? CollateralBalance { get; private set; }
        public decimal? PurchasingPower { get; private set; }
        public decimal? TotalMarginValue { get; private set; }

        public decimal? Ote
        {
            get { return _summaryTotalData.GatewayBasedOTE; }
        }

        public decimal? Mvo
        {
            get { return _summaryTotalData.GatewayBasedMVO; }
        }

        public bool IsDataAvailable
        {
            get { return isStateFlagSet(State.GatewayDataAvailable); }
        }

        /// <summary>
        /// Asks once for fresh data without watching collections, so figures change only when that
        /// response arrives.
        /// </summary>
        public void StartManuallyDataUpdate()
        {
            _marginInfoQueue.StartDataUpdate(_account.AccountId);
            subcribeToBaseCurrencyChangeIfNeeded();
        }

        public void StartAutomaticDataUpdate()
        {
            // With no Changed handler nothing is subscribed. Order and position changes trigger a
            // new gateway request, while summary changes are recomputed locally.
            if (_changed != null && !isStateFlagSet(State.DataEventsSubscribed))
            {
                _orderCollection.Changed += processNetValueAndOrderCollectionChanged;
                _instrumentPositions.Changed += processNetValueAndOrderCollectionChanged;
                _accountSummaryCollection.Changed += processAccountSummaryCollectionChanged;
                setStateFlag(State.DataEventsSubscribed);
                _marginInfoQueue.StartDataUpdate(_account.AccountId);
            }

            subcribeToBaseCurrencyChangeIfNeeded();
        }

        private void subcribeToBaseCurrencyChangeIfNeeded()
        {
            if (_changed != null && !isStateFlagSet(State.BaseCurrencyChangeSubscribed))
            {
                _orderRoutingSettings.BaseCurrencySymbolChanged += processBaseCurrencySymbolChanged;
                _baseCurrencySymbol = _orderRoutingSettings.BaseCurrencySymbol;
                setStateFlag(State.BaseCurrencyChangeSubscribed);
            }
        }

        /// <summary>
        /// Collection and base currency subscriptions are removed only when no handler remains. The
        /// queue is stopped and the data flag cleared whenever collection subscriptions are absent,
        /// including when they were never made.
        /// </summary>
        public void Stop()
        {
            if (_changed == null && isStateFlagSet(State.DataEventsSubscribed))
            {
                _orderCollection.Changed -= processNetValueAndOrderCollectionChanged;
                _instrumentPositions.Changed -= processNetValueAndOrderCollectionChanged;
                _accountSummaryCollection.Changed -= processAccountSummaryCollectionChanged;
                clearStateFlag(State.DataEventsSubscribed);
            }

            if (!isStateFlagSet(State.DataEventsSubscribed))
            {
                _marginInfoQueue.Stop(_account.AccountId);
                clearStateFlag(State.GatewayDataAvailable);
            }

            if (_changed == null && isStateFlagSet(State.BaseCurrencyChangeSubscribed))
            {
                _orderRoutingSettings.BaseCurrencySymbolChanged -= processBaseCurrencySymbolChanged;
                clearStateFlag(State.BaseCurrencyChangeSubscribed);
            }
        }

        public void ProcessEnvironmentChangeEvent()
        {
            // Only while automatic updates are subscribed does an environment change lead to a new
            // request.
            if (isStateFlagSet(State.DataEventsSubscribed))
            {
                _marginInfoQueue.StartDataUpdate(_account.AccountId);
            }
        }

        public void ApplyCollateralResponse(decimal? totalMargin, decimal? collateralBalance, decimal? profitLoss, string currencyOfValues)
        {
            // The flag is set first so handlers called during recalculation see IsDataAvailable as
            // true; it is then cleared unless automatic updates run, so a one-off response does
            // not leave the data marked as live.
            setStateFlag(State.GatewayDataAvailable);
            recalculateValues(totalMargin, collateralBalance, profitLoss, currencyOfValues);
            if (!isStateFlagSet(State.DataEventsSubscribed))
            {
                clearStateFlag(State.GatewayDataAvailable);
            }
        }

        public void Clean()
        {
            // Handlers are dropped first so that every step of Stop runs.
            _changed = null;
            Stop();
        }

        private void recalculateValues(decimal? totalMargin, decimal? collateralBalance, decimal? profitLoss, string currencyOfValues)
        {
            // All three values share one source currency; a null value or an empty currency gives
            // null.
            _gatewayBasedCollateralBalance = convertValueToSummaryCurrency(collateralBalance, currencyOfValues);
            _profitLossOffset = convertValueToSummaryCurrency(profitLoss, currencyOfValues);
            TotalMarginValue = convertValueToSummaryCurrency(totalMargin, currencyOfValues);
            recalculateCollateralBalanceAndPurchasingPower();
            Action changed = _changed;
            if (changed != null)
            {
                changed();
            }
        }

        private void processNetValueAndOrderCollectionChanged(Object args)
        {
            // The figures are not changed here; fresh gateway data is requested and comes back
            // through ApplyCollateralResponse.
            _marginInfoQueue.StartDataUpdate(_account.AccountId);
        }

        private void processAccountSummaryCollectionChanged(CollectionChangedEventArgs<IAccountSummary> collectionChangedEventArgs)
        {
            // Changed is raised only if purchasing power moved; a change in collateral balance
            // alone is not reported.
            decimal? purchasingPower = PurchasingPower;
            recalculateCollateralBalanceAndPurchasingPower();
            if (purchasingPower != PurchasingPower && _changed != null)
            {
                _changed();
            }
        }

        private void processBaseCurrencySymbolChanged()
        {
            if (!String.Equals(_orderRoutingSettings.BaseCurrencySymbol, _baseCurrencySymbol, StringComparison.Ordinal))
            {
                // The stored converted values are fed back with the previously seen symbol as
                // their currency, and only then is the new symbol recorded.
                recalculateValues(TotalMarginValue, _gatewayBasedCollateralBalance, _profitLossOffset, _baseCurrencySymbol);
                _baseCurrencySymbol = _orderRoutingSettings.BaseCurrencySymbol;
            }
        }

        private void recalculateCollateralBalanceAndPurchasingPower()
        {
            // Without a gateway balance, both figures are null and the summary totals are not
            // reread.
            CollateralBalance = _gatewayBasedCollateralBalance;
            PurchasingPower = null;
            if (!_gatewayBasedCollateralBalance.HasValue)
            {
                return;
            }

            _summaryTotalData = _accountSummaryCollection.GetTotals();
            // Example: balance 1000, gateway P/L 100, summary P/L 150, OTE in full: balance 1000 -
            // 100 + 150 = 1050; OTE 200 makes purchasing power 1250, and MVO -30 under OnlyLoss
            // makes it 1220. A null summary P/L counts as 0.
            if (_profitLossOffset.HasValue && canWeUndoOffsetPL(_orderRoutingSettings))
            {
                CollateralBalance -= _profitLossOffset.Value;
                CollateralBalance += _summaryTotalData.GatewayBasedProfitLoss ?? 0;
            }
            PurchasingPower = CollateralBalance;
            if (_summaryTotalData.GatewayBasedOTE.HasValue)
            {
                PurchasingPower += getValueFromOteMvo(_orderRoutingSettings.OteInPurchasingPower, _summaryTotalData.GatewayBasedOTE.Value);
            }
            if (_summaryTotalData.GatewayBasedMVO.HasValue)
            {
                PurchasingPower += getValueFromOteMvo(_orderRoutingSettings.MvoInPurchasingPower, _summaryTotalData.GatewayBasedMVO.Value);
            }
        }

        private bool canWeUndoOffsetPL(IOrderRoutingSettings setings)
        {
            // we must not undo PL offset if the purchase price based OTE is used because:
            // (x - o) + (sp - pp) == x + sp*q - pp*q - o
            // (x - o) + (sp*q - pp*q) == x + sp*q - pp*q - o
            return setings.OteInPurchasingPower == PurchasingPowerCalculationMode.Full;
        }

        private decimal? convertValueToSummaryCurrency(decimal? value, string currency)
        {
            if (!value.HasValue || string.IsNullOrEmpty(currency))
            {
                return null;
            }

            // Rate from the given currency to the account's base currency, looked up by the
            // account's FCM id.
            var rate = _currencyRates.GetCurrencyRate(_account.FcmId, currency, _account.BaseCurrencySymbol);
            return value * rate;
        }

        private static decimal getValueFromOteMvo(PurchasingPowerCalculationMode includingType, decimal value)
        {
            // OnlyLoss keeps losses only (250 adds 0, -40 adds -40), Disabled adds 0, Full adds
            // the whole value; any other mode is reported through Verify and adds 0.
            switch (includingType)
            {
                case PurchasingPowerCalculationMode.OnlyLoss:
                    return Math.Min(0, value);
                case PurchasingPowerCalculationMode.Disabled:
                    return 0;
                case PurchasingPowerCalculationMode.Full:
                    return value;
                default:
                    QUAREVIAUtils.Verify(false, "Unexpected PurchasingPowerCalculationMode:" + includingType);
                    return 0;
            }
        }

        private bool isStateFlagSet(State flag)
        {
            return (_state & flag) == flag;
        }

        private void setStateFlag(State flag)
        {
            _state |= flag;
        }

        private void clearStateFlag(State flag)
        {
            // Clears only the given bits: state 3 with flag 2 becomes 1.
            _state = (State)((byte)_state & ~(byte)flag);
        }
    }
}
