namespace QUAREVIA.Trader.DataAccess.IMS
{
    using Core.ComponentFramework;

    /// <summary>
    /// A component home for IMS session manipulation.
    /// </summary>
    public sealed class ImsSessionHome : ComponentHome<IImsSession>
    {
        /// <summary>
        /// The private constructor prevents instances; use the inherited static members.
        /// </summary>
        private ImsSessionHome()
        {
        }
    }
}
