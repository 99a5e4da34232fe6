using QUAREVIA.Trader.Core.ComponentFramework;

namespace QUAREVIA.Trader.DataAccess.SessionManager
{
    /// <summary>
    /// Home of the session manager: logs on to and off the platform.
    /// </summary>
    public sealed class SessionManagerHome : ComponentHome<ISessionManager>
    {
        /// <summary>
        /// Private so no instance is ever made; the home is used only through its inherited static
        /// members.
        /// </summary>
        private SessionManagerHome()
        {
        }
    }
}
