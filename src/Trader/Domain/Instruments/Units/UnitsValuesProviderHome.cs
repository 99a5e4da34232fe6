namespace QUAREVIA.Trader.Domain.Instruments.Units
{
    /// <summary>
    /// <b>The singleton home of the domain value units provider.</b>
    /// </summary>
    public sealed class UnitsValuesProviderHome : Core.ComponentFramework.ComponentHome<IUnitsValuesProvider>
    {
        /// <summary>
        /// Private so the home is never instantiated; access goes through the generic base.
        /// </summary>
        private UnitsValuesProviderHome()
        {
        }
    }
}
