/*
 * Fetches previous balances under request name getpreviousbalances by plugging
 * HistoricalBalanceQuery builders into the base query flow. Each received slice is wrapped as a
 * balance response and applied to the account.
 */
using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.Core.Logger;
using QUAREVIA.Trader.DataAccess.Gateway;
using QUAREVIA.Trader.DataAccess.Gateway.Protocol;
using QUAREVIA.Trader.DataAccess.Gateway.Protocol.Accounts;

namespace QUAREVIA.Trader.Domain.OrderRouting.Account
{
    internal sealed class HistoricalBalanceAsynchronousQuery : GatewayAsynchronousQueryBase
    {
        public HistoricalBalanceAsynchronousQuery(IGatewaySession gatewaySession,
                                            IFrameworkLifecycle frameworkLifecycle, ILogger logger)
            : base(gatewaySession, "getpreviousbalances", frameworkLifecycle, logger)
        { }

        protected override C2SQueryMessage CreateQuery()
        {
            return HistoricalBalanceQuery.CreateQueryForAllAccounts();
        }

        protected override C2SQueryMessage CreateQuery(int[] accountIds)
        {
            return HistoricalBalanceQuery.CreateQueryForAccounts(accountIds);
        }

        /// <summary>
        /// Builds the query list used by single-account requests for the given account id.
        /// </summary>
        protected override QLISTType CreateQueryForOneAccount(int account)
        {
            return HistoricalBalanceQuery.CreateQueryList(account);
        }

        protected override void OnDataReceived(IAccountInternal account, ParsedGatewayDataList dListType, bool isComplete, bool isFirst)
        {
            // Unlike the fills and positions queries, this query forwards both isFirst and
            // isComplete to the account.
            account.UpdateHistoricalBalances(new HistoricalBalanceResponse(dListType), isFirst, isComplete);
        }
    }
}
