/*
 * Turns account authorization events into log entries prefixed "AccAuth:". On a forced logoff it
 * also asks the session manager to log off. It holds no state besides the injected logger.
 */
using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.Core.Logger;
using QUAREVIA.Trader.Core.Utility;
using QUAREVIA.Trader.DataAccess.SessionManager;
using Unity;

namespace QUAREVIA.Trader.Domain.OrderRouting.Account
{
    /// <summary>
    /// Tells about changes of the accounts' authorization: it logs them and, when no account may trade any more, logs off.
    /// </summary>
    internal sealed class AccountAuthorizationNotifierImpl : IAccountAuthorizationNotifier
    {
        private readonly ILogger _logger;

        [InjectionConstructor]
        public AccountAuthorizationNotifierImpl([Dependency("Logger")] ILogger logger)
        {
            QUAREVIAUtils.VerifyArgumentNotNull(logger, "logger");
            _logger = logger;
        }

        public void ProcessAccountAthorizationFinished(IAccount account)
        {
            _logger.Info("AccAuth: Account authorized: " + account.AccountDisplayName);
        }

        public void ProcessAccountRemovalFinished(IAccount account)
        {
            _logger.Info("AccAuth: Account authorization removed: " + account.AccountDisplayName);
        }

        public void ProcessNoEnablementsForOrderPlacementInterfaces(bool noDomTrader, bool noOrderTicket)
        {
            // Each true flag adds the name of its interface; with both flags false the message
            // ends right after "from".
            _logger.Warn(string.Format("AccAuth: No account may place orders from {0}{1}", noDomTrader ? "DOM trader " : string.Empty,
                noOrderTicket ? "order ticket" : string.Empty));
        }

        public void ProcessForcedLogoff()
        {
            _logger.Warn("AccAuth: No account may trade any more: logging off.");
            // The session manager is looked up at the moment of use and given an empty completion
            // callback, so nothing runs after the logoff completes.
            ComponentHome<ISessionManager>.GetComponent().Logoff(() => { });
        }

        public void ProcessActionCannotBePerformed(IAccount account)
        {
            _logger.Warn("AccAuth: Action cannot be performed for account " + account.AccountDisplayName);
        }
    }
}
