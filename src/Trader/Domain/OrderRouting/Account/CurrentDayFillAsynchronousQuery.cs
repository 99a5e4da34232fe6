/*
 * Fetches fills since the last statement under request name getcurrentdayfills through the shared
 * base query flow. The three CreateQuery overrides build the all-accounts, account-list and
 * single-account queries, and received data is wrapped as a fills response for the account.
 */
using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.Core.Logger;
using QUAREVIA.Trader.DataAccess.Gateway;
using QUAREVIA.Trader.DataAccess.Gateway.Protocol;
using QUAREVIA.Trader.DataAccess.Gateway.Protocol.Accounts;

namespace QUAREVIA.Trader.Domain.OrderRouting.Account
{
    internal sealed class CurrentDayFillAsynchronousQuery : GatewayAsynchronousQueryBase
    {
        public CurrentDayFillAsynchronousQuery(IGatewaySession gatewaySession,
                                               IFrameworkLifecycle frameworkLifecycle, ILogger logger)
            : base(gatewaySession, "getcurrentdayfills", frameworkLifecycle, logger)
        {
        }

        protected override C2SQueryMessage CreateQuery()
        {
            return FillsSinceLastStatementQuery.CreateQueryForAllAccounts();
        }

        /// <summary>
        /// Used for a batch limited to the given account ids.
        /// </summary>
        protected override C2SQueryMessage CreateQuery(int[] accountIdList)
        {
            return FillsSinceLastStatementQuery.CreateQueryForAccounts(accountIdList);
        }

        protected override QLISTType CreateQueryForOneAccount(int account)
        {
            return FillsSinceLastStatementQuery.CreateQueryList(account);
        }

        protected override void OnDataReceived(IAccountInternal account, ParsedGatewayDataList dListType,
                                               bool isComplete, bool isFirst)
        {
            // Only isComplete reaches the account; isFirst is not passed on, unlike the historical
            // balance query.
            account.UpdateFillsSinceLastStatement(new FillsSinceLastStatementResponse(dListType), isComplete);
        }
    }
}
