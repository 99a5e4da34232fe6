/*
 * Component home type for the auth service wrapper; its private constructor blocks outside
 * creation.
 */
using QUAREVIA.Trader.Core.ComponentFramework;

namespace QUAREVIA.Trader.DataAccess.SessionManager.LoginServices.AuthService
{
    internal class AuthServiceWrapperHome : ComponentHome<IAuthServiceWrapper>
    {
        private AuthServiceWrapperHome()
        {
        }
    }
}
