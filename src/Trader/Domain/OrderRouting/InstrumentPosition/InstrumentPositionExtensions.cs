using QUAREVIA.Trader.Domain.OrderRouting.Position;

namespace QUAREVIA.Trader.Domain.OrderRouting.InstrumentPosition
{
  /// <summary>
  /// A tool kit.
  /// </summary>
  public static class InstrumentPositionExtensions
  {
    /// <summary>
    /// Determines whether the instrument position has been resolved.
    /// </summary>
    /// <param name="instrumentPosition">The instrument position.</param>
    /// <returns>
    ///   <c>true</c> if the instrument position has been resolved; otherwise, <c>false</c>.
    /// </returns>
    public static bool IsInstrumentResolved(this IInstrumentPosition instrumentPosition)
    {
      return instrumentPosition.Instrument != null;
    }

    /// <summary>
    /// OTE wins when a position can have both. The result is null when the position can have
    /// neither.
    /// </summary>
    public static decimal? GetOteOrUpl(this IRealtimeInstrumentPosition realtimeInstrumentPosition)
    {
      if (realtimeInstrumentPosition.CanHaveOte)
        return realtimeInstrumentPosition.LocalRealtimeInfo.OTE;

      if (realtimeInstrumentPosition.CanHaveUpl)
        return realtimeInstrumentPosition.LocalRealtimeInfo.UPL;

      return null;
    }
  }
}
