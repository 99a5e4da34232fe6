using QUAREVIA.Trader.Core.ComponentFramework;

namespace QUAREVIA.Trader.DataAccess.SessionManager.LoginServices.SmartClientwebService
{
    /// <summary>
    /// Home for smart client web service invoker.
    /// </summary>
    /// <remarks>
    /// This is the home class for smart client web service invoker component.
    /// <para>
    /// Use this class to access the smart client web service invoker implementation
    /// through the ISCWebService interface.
    /// </para>
    /// </remarks>
    public sealed class SCWebServiceHome : ComponentHome<ISCWebService>
    {
        /// <summary>
        /// The private constructor prevents instances. The component is reached through the static
        /// members inherited from ComponentHome&lt;ISCWebService&gt;.
        /// </summary>
        private SCWebServiceHome() // static class
        {
        }
    }
}
