/*
 * Fetches previous close positions under request name getpreviousclosepositions by plugging
 * HistoricalPositionsQuery builders into the base query flow. Each received slice is wrapped as a
 * positions response and applied to the account.
 */
using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.Core.Logger;
using QUAREVIA.Trader.DataAccess.Gateway;
using QUAREVIA.Trader.DataAccess.Gateway.Protocol;
using QUAREVIA.Trader.DataAccess.Gateway.Protocol.Accounts;

namespace QUAREVIA.Trader.Domain.OrderRouting.Account
{
    internal sealed class HistoricalPositionsAsynchronousQuery : GatewayAsynchronousQueryBase
    {
        public HistoricalPositionsAsynchronousQuery(IGatewaySession gatewaySession,
                                            IFrameworkLifecycle frameworkLifecycle, ILogger logger)
            : base(gatewaySession, "getpreviousclosepositions", frameworkLifecycle, logger)
        { }

        protected override C2SQueryMessage CreateQuery()
        {
            return HistoricalPositionsQuery.CreateQueryForAllAccounts();
        }

        /// <summary>
        /// Used for a batch limited to the given account ids.
        /// </summary>
        protected override C2SQueryMessage CreateQuery(int[] accountIds)
        {
            return HistoricalPositionsQuery.CreateQueryForAccounts(accountIds);
        }

        protected override QLISTType CreateQueryForOneAccount(int account)
        {
            return HistoricalPositionsQuery.CreateQueryList(account);
        }

        protected override void OnDataReceived(IAccountInternal account, ParsedGatewayDataList dListType, bool isComplete, bool isFirst)
        {
            // Only isComplete is forwarded; the account receives no first-slice flag.
            account.UpdateHistoricalPosition(new HistoricalPositionsResponse(dListType), isComplete);
        }
    }
}
