using System;
using System.Collections.Generic;
using QUAREVIA.Trader.Core.Utility;
using QUAREVIA.Trader.DataAccess.Gateway.Protocol;

namespace QUAREVIA.Trader.DataAccess.Gateway
{
    /// <summary>
    /// Wraps one gateway query and routes its reply to either the data callback or the error
    /// callback, never both.
    /// </summary>
    public sealed class AccountRiskParametersQuery : IGatewayCommand
    {
        private readonly Action<IEnumerable<GatewayAccountRiskParameters.ResponseRow>> _completed;
        private readonly Action<string> _errorOccurred;
        private readonly GatewayQuery _request;

        /// <summary>
        /// Private, so instances come only from the static factory methods below; all three
        /// arguments must be non-null.
        /// </summary>
        AccountRiskParametersQuery(GatewayQuery request,
                                   Action<IEnumerable<GatewayAccountRiskParameters.ResponseRow>>
                                       completed, Action<string> errorOccurred)
        {
            QUAREVIAUtils.VerifyArgumentNotNull(request, "request");
            QUAREVIAUtils.VerifyArgumentNotNull(completed, "completed");
            QUAREVIAUtils.VerifyArgumentNotNull(errorOccurred, "errorOccurred");
            _completed = completed;
            _errorOccurred = errorOccurred;
            _request = request;
        }

        public IGatewayRequest GetRequestMessage()
        {
            return _request;
        }

        public bool DispatchResponse(IGatewayResponse response)
        {
            // Hands only a reply that Match pairs with this request to processResponse, and
            // returns Match's result to the caller.
            return response.Match(_request, processResponse);
        }

        private void processResponse(GatewayQueryResponse response)
        {
            QUAREVIAUtils.VerifyArgumentNotNull(response, "response");

            // A reply with no items, or a null first item, counts as a failure, and the reply's
            // message text goes to the error callback instead.
            if (response.Items.IsEmpty() || response.Items[0] == null)
            {
                _errorOccurred.Invoke(response.Message.Text);
                return;
            }

            // Only the first item is read, and it must be a GatewayDataList or the cast throws
            // InvalidCastException.
            var responseItem = ((GatewayDataList)response.Items[0]);
            _completed(GatewayAccountRiskParameters.GetData(responseItem));
        }

        /// <summary>
        ///     Creates a query for account risk parameters information
        /// </summary>
        /// <param name="completed">Callback will be called after some data recieved</param>
        /// <param name="errorOccurred">Callback will be called in case of an error</param>
        /// <returns>A query for account risk parameters information</returns>
        public static AccountRiskParametersQuery CreateQueryForAllAccounts(
            Action<IEnumerable<GatewayAccountRiskParameters.ResponseRow>> completed,
            Action<string> errorOccurred)
        {
            return new AccountRiskParametersQuery(
                new GatewayQuery(GatewayAccountRiskParameters.GetQueryForAllAccounts()),
                completed, errorOccurred);
        }

        /// <summary>
        /// Creates a query for account risk parameters for one account
        /// </summary>
        /// <param name="accountId">A specific account id for which parameters should be returned</param>
        /// <param name="completed">Callback will be called after some data recieved</param>
        /// <param name="errorOccurred">Callback will be called in case of an error</param>
        /// <returns>A query for account risk parameters information</returns>
        public static AccountRiskParametersQuery CreateQueryForOneAccount(int accountId,
             Action<IEnumerable<GatewayAccountRiskParameters.ResponseRow>> completed,
            Action<string> errorOccurred)
        {
            return new AccountRiskParametersQuery(
                new GatewayQuery(GatewayAccountRiskParameters.GetQuery(accountId)),
                completed, errorOccurred);
        }
    }
}
