/*
 * Component home type for the auth service proxy; its private constructor blocks direct creation.
 */
using QUAREVIA.Trader.Core.ComponentFramework;

namespace QUAREVIA.Trader.DataAccess.SessionManager.LoginServices.AuthService
{
    public sealed class AuthServiceProxyHome : ComponentHome<IAuthServiceProxy>  
    {
        private AuthServiceProxyHome()
        {
        }
    }
}
