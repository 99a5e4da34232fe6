using System;
using QUAREVIA.Trader.Core.Utility;
using QUAREVIA.Trader.Domain.OrderRouting.BusinessObjects;
using QUAREVIA.Trader.Domain.OrderRouting.Position;

namespace QUAREVIA.Trader.Domain.OrderRouting.InstrumentPosition
{
  /// <summary>
  /// Compares account and symbol properties of instalment position.
  /// Realtime instalment position does not support any partial changes, so property change notification can be ignored.
  /// </summary>
  /// <seealso cref="QUAREVIA.Trader.Domain.OrderRouting.BusinessObjects.ISortChangeable{QUAREVIA.Trader.Domain.OrderRouting.Position.IRealtimeInstrumentPosition}" />
  [Serializable]
  public sealed class InstrumentPositionByAccountAndShortSymbolSort : SortBase<IRealtimeInstrumentPosition>, ISortChangeable<IRealtimeInstrumentPosition>
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="InstrumentPositionByAccountAndShortSymbolSort"/> class.
    /// </summary>
    public InstrumentPositionByAccountAndShortSymbolSort()
      : this(true)
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="InstrumentPositionByAccountAndShortSymbolSort"/> class.
    /// </summary>
    /// <param name="isAscending">if set to <c>true</c> [is ascending].</param>
    public InstrumentPositionByAccountAndShortSymbolSort(bool isAscending)
      : base(isAscending)
    {
    }

    /// <summary>
    /// Compares the first object to the second.
    /// </summary>
    /// <param name="lhs">The first object.</param>
    /// <param name="rhs">The second object.</param>
    /// <returns></returns>
    public override int Compare(IRealtimeInstrumentPosition lhs, IRealtimeInstrumentPosition rhs)
    {
      int result = lhs.Position.Account.CompareTo(rhs.Position.Account);
      // Account first, then the sorting name. The ordering is applied to the combined result, so
      // both keys follow the same direction.
      return ApplyOrdering(result == 0 ?
        string.CompareOrdinal(getSymbol(lhs), getSymbol(rhs)) : result);
    }

    /// <summary>
    /// Gets instrument position by sort order.
    /// </summary>
    /// <param name="isAscending">if set to <c>true</c> [is ascending].</param>
    /// <returns></returns>
    public ISortChangeable<IRealtimeInstrumentPosition> GetBySortOrder(bool isAscending)
    {
      // Returns a new instance rather than changing this one, so a list already holding this sort
      // keeps its direction.
      return new InstrumentPositionByAccountAndShortSymbolSort(isAscending);
    }

    private static string getSymbol(IRealtimeInstrumentPosition realtimeInstrumentPosition)
    {
      IInstrumentPosition position = realtimeInstrumentPosition.Position;

      // The instrument's sorting name is preferred. An unresolved instrument or an empty name
      // falls back to ShortSymbol, so resolved and unresolved positions are compared by different
      // strings in the same ordinal comparison.
      if (position.Instrument != null && !string.IsNullOrEmpty(position.Instrument.NameForSorting))
        return position.Instrument.NameForSorting;

      return position.ShortSymbol;
    }
  }
}
