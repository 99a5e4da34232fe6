/*
 * Collects current-day fills from one gateway query into a single trade list and hands it to a
 * callback. Each static Request method builds the query message and constructs an instance, whose
 * constructor creates an AsyncDataListParser and sends the query at once. Every per-account slice
 * is converted to TradeImpl objects and appended, and on completion the whole list goes to the
 * callback.
 */
using System.Collections.Generic;
using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.Core.Logger;
using QUAREVIA.Trader.DataAccess.Gateway;
using QUAREVIA.Trader.DataAccess.Gateway.Protocol;
using QUAREVIA.Trader.DataAccess.Gateway.Protocol.Accounts;
using QUAREVIA.Trader.Domain.OrderRouting.TradeMatching;
using QUAREVIA.Trader.Domain.OrderRouting.Utility;

namespace QUAREVIA.Trader.Domain.OrderRouting.Account
{
    internal sealed class TradeCollection
    {
        private readonly AsyncDataListParser _queryHelper;
        private readonly IOrderRoutingSettings _orderRoutingSettings;
        /// <summary>
        /// Shared by the slices of all accounts; this same list instance is handed to the callback.
        /// </summary>
        private readonly List<ITrade> _data;
        private readonly System.Action<List<ITrade>> _callback;

        private TradeCollection(IEnumerable<int> accounts, C2SQueryMessage queryMessage, IOrderRoutingSettings orderRoutingSettings,
                                IFrameworkLifecycle frameworkLifecycle, ILogger logger, System.Action<List<ITrade>> callback)
        {
            _orderRoutingSettings = orderRoutingSettings;
            _callback = callback;
            _data = new List<ITrade>();
            _queryHelper =
                new AsyncDataListParser("getcurrentdayfills", accounts,
                                                       processGatewayResponse, processQueryComplete,
                                                       frameworkLifecycle, logger);
            // Sent only after the parser exists, so its OnServerResponse is ready for the first
            // response.
            ComponentHome<IGatewaySession>.GetComponent().Query(queryMessage, _queryHelper.OnServerResponse);
        }

        /// <summary>
        /// accountId and both flags are ignored; every slice, complete or not, is appended.
        /// </summary>
        private void processGatewayResponse(int accountId, ParsedGatewayDataList dList, bool isComplete, bool isFirst)
        {
            foreach (var tradeData in new FillsSinceLastStatementResponse(dList).GetData())
                _data.Add(new TradeImpl(tradeData, _orderRoutingSettings));
        }

        private void processQueryComplete()
        {
            // Not called if the parser was closed first, for example after a broken query manager.
            _callback(_data);
        }

        internal static void RequestForAccount(int accountId, IOrderRoutingSettings settings, IFrameworkLifecycle lifecycle, ILogger logger, System.Action<List<ITrade>> callback)
        {
            var accounts = new[] { accountId };
            var queryMessage = FillsSinceLastStatementQuery.CreateQueryForAccounts(accounts);
            new TradeCollection(accounts, queryMessage, settings, lifecycle, logger, callback);
        }

        internal static void RequestForAllAccounts(int[] accounts, IOrderRoutingSettings settings, IFrameworkLifecycle lifecycle, ILogger logger, System.Action<List<ITrade>> callback)
        {
            // The query covers all accounts, but only slices for ids in accounts are delivered.
            var queryMessage = FillsSinceLastStatementQuery.CreateQueryForAllAccounts();
            new TradeCollection(accounts, queryMessage, settings, lifecycle, logger, callback);
        }
    }
}
