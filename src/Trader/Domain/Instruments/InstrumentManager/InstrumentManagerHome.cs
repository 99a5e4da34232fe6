namespace QUAREVIA.Trader.Domain.Instruments.InstrumentManager
{
  using QUAREVIA.Trader.Core.ComponentFramework;

  /// <summary>
  /// Determines home point for <see cref="IInstrumentManager"/>.
  /// </summary>
  public sealed class InstrumentManagerHome : ComponentHome<IInstrumentManager>
  {
    /// <summary>
    /// Private constructor, so this class cannot be instantiated from outside.
    /// </summary>
    private InstrumentManagerHome()
    {
    }
  }
}
