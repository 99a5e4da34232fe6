using QUAREVIA.Trader.Domain.OrderRouting.BusinessObjects;
using QUAREVIA.Trader.Domain.OrderRouting.Position;

namespace QUAREVIA.Trader.Domain.OrderRouting.InstrumentPosition
{
  /// <summary>
  /// Compares account and symbol properties of instalment position.
  /// Realtime instalment position does not support any partial changes, so property change notification can be ignored.
  /// </summary>
  public sealed class InstrumentPositionByAccountAndFullSymbolSort : SortBase<IRealtimeInstrumentPosition>
  {
    private static readonly ISort<IRealtimeInstrumentPosition> _instance = new InstrumentPositionByAccountAndFullSymbolSort();

    /// <summary>
    /// The direction is fixed to ascending. This class has no GetBySortOrder, so the shared
    /// instance never changes its order.
    /// </summary>
    private InstrumentPositionByAccountAndFullSymbolSort()
      : base(true)
    {
    }

    public static ISort<IRealtimeInstrumentPosition> Instance
    {
      [System.Diagnostics.DebuggerStepThrough]
      get { return _instance; }
    }

    public override int Compare(IRealtimeInstrumentPosition lhs, IRealtimeInstrumentPosition rhs)
    {
      // Account decides first. The full symbol, compared ordinally and case-sensitively ("B"
      // before "a"), only breaks ties within one account.
      int result = lhs.Position.Account.CompareTo(rhs.Position.Account);
      return ApplyOrdering(result == 0 ?
        string.CompareOrdinal(lhs.Position.FullSymbol, rhs.Position.FullSymbol) : result);
    }
  }
}
