/*
 * Handles gateway environment-change events: aggregated change masks with the affected account
 * identifiers, statement events carrying a set of order strings, current-day currency notices per
 * fcm value, and account authorization data.
 */
using System.Collections.Generic;

using QUAREVIA.Trader.DataAccess.Gateway;
using QUAREVIA.Trader.Domain.OrderRouting.Account;

namespace QUAREVIA.Trader.Domain.OrderRouting.EnvironmentChange
{
    /// <summary>
    /// Describes object in charge of processing GatewayMessage EnvironmentChangeEvent instances.
    /// </summary>
    public interface IEnvironmentChangeProcessor
    {
        /// <summary>
        /// Because the mask is a Flags value and Statement equals Position plus Balance, one mask
        /// can report several kinds of change at once.
        /// </summary>
        void ProcessAggregatedEnvironmentChangeEvent(EnvironmentChangeMask environmentChangeMask, List<int> accountIdentifiersList);

        void ProcessStatementEvent(StatementExData data, System.Collections.Generic.HashSet<string> orders);
        void ProcessCurrentDayCurrencyEvent(int fcm);
        void ProcessAccountAuthorization(AccountAuthorizationData accountAuthData);        
    }
}
