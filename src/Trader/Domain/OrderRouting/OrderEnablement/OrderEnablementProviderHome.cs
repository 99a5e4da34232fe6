namespace QUAREVIA.Trader.Domain.OrderRouting.OrderEnablement
{
    using QUAREVIA.Trader.Core.ComponentFramework;

    /// <summary>
    /// The home support extensions.
    /// </summary>
    public sealed class OrderEnablementProviderHome : ComponentHome<IOrderEnablementProvider>
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="OrderEnablementProviderHome"/> class.
        /// </summary>
        private OrderEnablementProviderHome()
        {
        }

        #endregion
    }
}
