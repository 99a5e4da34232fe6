using QUAREVIA.Trader.Core.ComponentFramework;

namespace QUAREVIA.Trader.Domain.OrderRouting.Margins
{
    /// <summary>
    /// Provides access to MarginProvier component.
    /// </summary>
    public sealed class MarginProviderHome: ComponentHome<IMarginProvider>
    {
        /// <summary>
        /// Private, so instances cannot be created from outside this class.
        /// </summary>
        private MarginProviderHome()
        {
        }
    }
}
