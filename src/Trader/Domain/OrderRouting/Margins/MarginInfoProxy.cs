/*
 * Stands in for an account's MarginInfo until the gateway's risk parameters produce one, so
 * callers can hold it and subscribe early. Until Apply, figures read as null, Changed handlers are
 * held locally, and start, stop and environment calls are recorded as pending flags. Apply moves
 * the handlers over, raises Changed if the visible totals moved, and replays one pending request;
 * after that every call is forwarded.
 */
using System;
using QUAREVIA.Trader.Core.Utility;
using QUAREVIA.Trader.Domain.OrderRouting.Utility;

namespace QUAREVIA.Trader.Domain.OrderRouting.Margins
{
    internal sealed class MarginInfoProxy : IMarginInfo
    {
        /// <summary>
        /// When replayed, an automatic request wins over a manual one.
        /// </summary>
        [Flags]
        private enum RequestsState : byte
        {
            NoPendingUpdates = 0,
            ManualUpdatePending = 1,
            AutomaticUpdatePending = 2,
        }

        /// <summary>
        /// The same settings object is returned before and after Apply; Apply passes it the real
        /// instance's settings.
        /// </summary>
        private readonly OrderRoutingSettingsProxy _orderRoutingSettings;
        private MarginInfo _marginInfo;
        private Action _changed;
        private RequestsState _requestsState;

        public MarginInfoProxy()
        {
            _orderRoutingSettings = new OrderRoutingSettingsProxy();
        }

        public event Action Changed
        {
            add
            {
                // After Apply, handlers go straight to the real instance; before it they wait
                // here.
                if (_marginInfo != null)
                {
                    _marginInfo.Changed += value;
                }
                else
                {
                    _changed += value;
                }
            }

            remove
            {
                if (_marginInfo != null)
                {
                    _marginInfo.Changed -= value;
                }
                else
                {
                    _changed -= value;
                }
            }
        }

        public IOrderRoutingSettings OrderRoutingSettings
        {
            get { return _orderRoutingSettings; }
        }

        public decimal? TotalMarginValue
        {
            get { return _marginInfo != null ? _marginInfo.TotalMarginValue : null; }
        }

        public decimal? PurchasingPower
        {
            get { return _marginInfo != null ? _marginInfo.PurchasingPower : null; }
        }

        public decimal? CollateralBalance
        {
            get { return _marginInfo != null ? _marginInfo.CollateralBalance : null; }
        }

        public decimal? Ote
        {
            get { return _marginInfo != null ? _marginInfo.Ote : null; }
        }

        public decimal? Mvo
        {
            get { return _marginInfo != null ? _marginInfo.Mvo : null; }
        }

        public bool IsDataAvailable
        {
            get { return _marginInfo != null && _marginInfo.IsDataAvailable; }
        }

        public void StartManuallyDataUpdate()
        {
            if (_marginInfo != null)
            {
                _marginInfo.StartManuallyDataUpdate();
            }
            else
            {
                _requestsState |= RequestsState.ManualUpdatePending;
            }
        }

        public void StartAutomaticDataUpdate()
        {
            if (_marginInfo != null)
            {
                _marginInfo.StartAutomaticDataUpdate();
            }
            else
            {
                _requestsState |= RequestsState.AutomaticUpdatePending;
            }
        }

        public void Stop()
        {
            if (_marginInfo != null)
            {
                _marginInfo.Stop();
            }
            else
            {
                // Stopping before Apply only drops pending requests.
                _requestsState = RequestsState.NoPendingUpdates;
            }
        }

        public void ProcessEnvironmentChangeEvent()
        {
            if (_marginInfo != null)
            {
                _marginInfo.ProcessEnvironmentChangeEvent();
            }
            else
            {
                // Recorded as a manual request, so one gateway request follows Apply.
                _requestsState |= RequestsState.ManualUpdatePending;
            }
        }

        public void ApplyCollateralResponse(decimal? totalMargin, decimal? collateralBalance, decimal? profitLoss, string currency)
        {
            if (_marginInfo != null)
            {
                // Responses arriving before Apply are dropped.
                _marginInfo.ApplyCollateralResponse(totalMargin, collateralBalance, profitLoss, currency);
            }
        }

        public void Apply(MarginInfo marginInfo)
        {
            QUAREVIAUtils.VerifyArgumentNotNull(marginInfo, "marginInfo");
            // Held handlers are attached before the swap so they are registered when results of
            // the replayed request arrive.
            marginInfo.Changed += _changed;

            _orderRoutingSettings.Apply(marginInfo.OrderRoutingSettings);
            // Totals are read before the swap (null on a first Apply) and again after it; an
            // instance without data yet gives null against null and raises nothing.
            decimal? totalMargin = TotalMarginValue;
            decimal? purchasingPower = PurchasingPower;
            _marginInfo = marginInfo;
            if (totalMargin != TotalMarginValue || purchasingPower != PurchasingPower)
            {
                if (_changed != null)
                {
                    _changed();
                }
            }

            if ((_requestsState & RequestsState.AutomaticUpdatePending) == RequestsState.AutomaticUpdatePending)
            {
                _marginInfo.StartAutomaticDataUpdate();
            }
            else if ((_requestsState & RequestsState.ManualUpdatePending) == RequestsState.ManualUpdatePending)
            {
                _marginInfo.StartManuallyDataUpdate();
            }

            // Later handlers go to the real instance, so the held list and pending flags are
            // reset.
            _changed = null;
            _requestsState = RequestsState.NoPendingUpdates;
        }

        public void Clean()
        {
            if (_marginInfo != null)
            {
                // The instance drops its handlers and stops its subscriptions; the proxy returns
                // to its empty state.
                _marginInfo.Clean();
                _marginInfo = null;
            }

            _changed = null;
            _requestsState = RequestsState.NoPendingUpdates;
        }
    }
}
