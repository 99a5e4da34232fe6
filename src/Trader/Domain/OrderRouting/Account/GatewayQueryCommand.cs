using System;
using System.Globalization;
using QUAREVIA.Trader.DataAccess.Gateway;
using QUAREVIA.Trader.DataAccess.Gateway.Protocol;
using QUAREVIA.Trader.DataAccess.Gateway.Protocol.Enablements;

namespace QUAREVIA.Trader.Domain.OrderRouting.Account
{
    /// <summary>
    /// A gateway query about one account, executed as a gateway command: each chunk of the answer goes to the callback
    /// until the command is cancelled.
    /// </summary>
    internal sealed class GatewayQueryCommand : IGatewayCommand
    {
        private readonly GatewayQuery _request;
        private readonly Action<IAccount, S2CQueryResponse> _callback;
        /// <summary>
        /// Set by Cancel; chunks that arrive afterwards are still matched and consumed, but they no
        /// longer reach the callback.
        /// </summary>
        private bool _cancelled;

        private GatewayQueryCommand(IAccount account, Action<IAccount, S2CQueryResponse> callback, GatewayQuery request)
        {
            Account = account;
            _callback = callback;
            _request = request;
        }

        public IAccount Account { get; private set; }

        public static GatewayQueryCommand ForParticularQuery(IAccount account, Action<IAccount, S2CQueryResponse> callback, GatewayQuery query)
        {
            return new GatewayQueryCommand(account, callback, query);
        }

        /// <summary>
        /// The query of the order enablements of the account's FCM.
        /// </summary>
        public static GatewayQueryCommand ForOrderEnablements(IAccount account, Action<IAccount, S2CQueryResponse> callback)
        {
            // Order enablements are asked per FCM, so the account's FCM id goes in as an
            // invariant-culture string rather than the account id.
            var list = OrderEnablementsQuery.CreateList(new[] { account.FcmId.ToString(CultureInfo.InvariantCulture) });
            return new GatewayQueryCommand(account, callback, new GatewayQuery(list));
        }

        /// <summary>
        /// The query of the instruments allowed to the account.
        /// </summary>
        public static GatewayQueryCommand ForInstrumentEnablements(IAccount account, Action<IAccount, S2CQueryResponse> callback)
        {
            var list = AccountInstrumentsQuery.CreateList(new[] { account.AccountId });
            return new GatewayQueryCommand(account, callback, new GatewayQuery(list));
        }

        public void Cancel()
        {
            _cancelled = true;
        }

        public IGatewayRequest GetRequestMessage()
        {
            return _request;
        }

        public bool DispatchResponse(IGatewayResponse response)
        {
            // The result comes from Match against this command's own request, and cancellation
            // does not change it; processResponse runs for each matching chunk.
            return response.Match(_request, processResponse);
        }

        private void processResponse(GatewayQueryResponse response)
        {
            if (!_cancelled)
            {
                _callback(Account, new S2CQueryResponse(response));
            }
        }
    }
}
