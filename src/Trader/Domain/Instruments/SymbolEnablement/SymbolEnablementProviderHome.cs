namespace QUAREVIA.Trader.Domain.Instruments.SymbolEnablement
{
    /// <summary>
    /// <b>The singleton home of the domain value symbol enablement provider.</b>
    /// </summary>
    public sealed class SymbolEnablementProviderHome : Core.ComponentFramework.ComponentHome<ISymbolEnablementProvider>
    {
        /// <summary>
        /// Private so the home is never instantiated; access goes through the generic base.
        /// </summary>
        private SymbolEnablementProviderHome()
        {
        }
    }
}
