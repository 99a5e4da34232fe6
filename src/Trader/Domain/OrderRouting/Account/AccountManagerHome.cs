using QUAREVIA.Trader.Core.ComponentFramework;

namespace QUAREVIA.Trader.Domain.OrderRouting.Account
{
    /// <summary>
    /// Component Home for <see cref="IAccountManager"/>
    /// </summary>
    /// <remarks>
    /// For internal use only.
    /// </remarks>
    public sealed class AccountManagerHome : ComponentHome<IAccountManager>
    {
        /// <summary>
        /// Private, so no instance can be created outside this class.
        /// </summary>
        private AccountManagerHome()
        {
        }
    }
}
