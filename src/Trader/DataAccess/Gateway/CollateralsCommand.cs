/*
 * Sends a collateral inquiry for one account and hands the matching report to the callback.
 * GetRequestMessage supplies the inquiry to send, and DispatchResponse lets Match route a matching
 * reply to processCollateralCompleted. Cancel only sets a flag and does not withdraw the inquiry.
 */
using System;
using QUAREVIA.Trader.DataAccess.Gateway.Protocol;

namespace QUAREVIA.Trader.DataAccess.Gateway
{
    public sealed class CollateralsCommand : IGatewayCommand
    {
        private readonly Action<GatewayCollateralReport> _completed;
        private readonly GatewayCollateralInquiry _request;
        private bool _cancelled;

        public CollateralsCommand(int accountId, Action<GatewayCollateralReport> completed)
        {
            AccountId = accountId;
            _completed = completed;
            _request = new GatewayCollateralInquiry(accountId);
        }

        public IGatewayRequest GetRequestMessage()
        {
            return _request;
        }

        public bool DispatchResponse(IGatewayResponse response)
        {
            return response.Match(_request, processCollateralCompleted);
        }

        public int AccountId { get; private set; }

        public string InquiryId
        {
            get { return _request.InquiryId; }
        }

        public void Cancel()
        {
            _cancelled = true;
        }

        /// <summary>
        /// The callback is skipped after Cancel or when none was given, but DispatchResponse still
        /// returns Match's result either way, so a cancelled command is still treated as handled.
        /// </summary>
        private void processCollateralCompleted(GatewayCollateralReport gatewayCollateralReport)
        {
            if (!_cancelled && _completed != null)
            {
                _completed(gatewayCollateralReport);
            }
        }
    }
}
