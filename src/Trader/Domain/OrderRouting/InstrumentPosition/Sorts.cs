/*
 * Five sort orders for realtime instrument positions. Each Compare works out a raw comparison and
 * passes it through ApplyOrdering from SortBase, which applies the isAscending flag given to the
 * constructor. GetBySortOrder returns a new instance with the requested direction rather than
 * changing the current one. The value sorts compare nullable decimals with
 * Comparer<decimal?>.Default, so a missing value sorts below any number. The symbol sort compares
 * display names ordinally.
 */
using System;
using System.Collections.Generic;
using QUAREVIA.Trader.Core.Utility;
using QUAREVIA.Trader.Domain.OrderRouting.BusinessObjects;
using QUAREVIA.Trader.Domain.OrderRouting.Position;

namespace QUAREVIA.Trader.Domain.OrderRouting.InstrumentPosition
{
  /// <summary>
  /// Sorting by OTE/MVO is indefinite so we are using best shot instead.
  /// </summary>
  /// <seealso cref="QUAREVIA.Trader.Domain.OrderRouting.BusinessObjects.ISortChangeable{QUAREVIA.Trader.Domain.OrderRouting.Position.IRealtimeInstrumentPosition}" />
  [Serializable]
  [SupportsDelayedSorting]
  public sealed class InstrumentPositionByOteMvoSort : SortBase<IRealtimeInstrumentPosition>, ISortChangeable<IRealtimeInstrumentPosition>
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="InstrumentPositionByOteMvoSort"/> class.
    /// </summary>
    public InstrumentPositionByOteMvoSort()
      : this(true)
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="InstrumentPositionByOteMvoSort"/> class.
    /// </summary>
    /// <param name="isAscending">if set to <c>true</c> [is ascending].</param>
    public InstrumentPositionByOteMvoSort(bool isAscending)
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
      return 0;
    }

    /// <summary>
    /// Gets instrument position by sort order.
    /// </summary>
    /// <param name="isAscending">if set to <c>true</c> [is ascending].</param>
    /// <returns></returns>
    public ISortChangeable<IRealtimeInstrumentPosition> GetBySortOrder(bool isAscending)
    {
      return new InstrumentPositionByOteMvoSort(isAscending);
    }
  }

  /// <summary>
  /// Orders by OteOrUplForSort, a single nullable value per position, so OTE and UPL positions
  /// share one column ordering.
  /// </summary>
  [Serializable]
  [SupportsDelayedSorting]
  public sealed class InstrumentPositionByOteUplSort : SortBase<IRealtimeInstrumentPosition>, ISortChangeable<IRealtimeInstrumentPosition>
  {
    public InstrumentPositionByOteUplSort()
      : this(true)
    {
    }

    public InstrumentPositionByOteUplSort(bool isAscending)
      : base(isAscending)
    {
    }

    public override int Compare(IRealtimeInstrumentPosition lhs, IRealtimeInstrumentPosition rhs)
    {
      // Comparer<decimal?>.Default ranks null below any value: null vs -5 gives a negative raw
      // result, so in ascending order positions without a value come first.
      return ApplyOrdering(Comparer<decimal?>.Default.Compare(lhs.OteOrUplForSort, rhs.OteOrUplForSort));
    }

    /// <summary>
    /// A new instance is returned so any list already holding this sort keeps its direction.
    /// </summary>
    public ISortChangeable<IRealtimeInstrumentPosition> GetBySortOrder(bool isAscending)
    {
      return new InstrumentPositionByOteUplSort(isAscending);
    }
  }

  /// <summary>
  /// Despite its name, this sort compares only the symbol text returned by getSymbol; no date field
  /// is read.
  /// </summary>
  [Serializable]
  public sealed class InstrumentPositionBySymbolExpirationDateSort : SortBase<IRealtimeInstrumentPosition>, ISortChangeable<IRealtimeInstrumentPosition>
  {
    public InstrumentPositionBySymbolExpirationDateSort()
      : this(true)
    {
    }

    public InstrumentPositionBySymbolExpirationDateSort(bool isAscending)
      : base(isAscending)
    {
    }

    public override int Compare(IRealtimeInstrumentPosition lhs, IRealtimeInstrumentPosition rhs)
    {
      // Ordinal comparison goes by character codes and is case-sensitive: "ESZ" sorts before "esz"
      // because 'E' (69) is less than 'e' (101).
      return ApplyOrdering(string.CompareOrdinal(getSymbol(lhs), getSymbol(rhs)));
    }

    public ISortChangeable<IRealtimeInstrumentPosition> GetBySortOrder(bool isAscending)
    {
      return new InstrumentPositionBySymbolExpirationDateSort(isAscending);
    }

    private static string getSymbol(IRealtimeInstrumentPosition realtimeInstrumentPosition)
    {
      IInstrumentPosition position = realtimeInstrumentPosition.Position;

      // A resolved instrument's non-empty NameForSorting takes priority. Otherwise the position's
      // ShortSymbol is used, including while the instrument is still null.
      if (position.Instrument != null && !string.IsNullOrEmpty(position.Instrument.NameForSorting))
        return position.Instrument.NameForSorting;

      return position.ShortSymbol;
    }
  }

  [Serializable]
  [SupportsDelayedSorting]
  public sealed class InstrumentPositionByUplSort : SortBase<IRealtimeInstrumentPosition>, ISortChangeable<IRealtimeInstrumentPosition>
  {
    public InstrumentPositionByUplSort()
      : this(true)
    {
    }

    public InstrumentPositionByUplSort(bool isAscending)
      : base(isAscending)
    {
    }

    public override int Compare(IRealtimeInstrumentPosition lhs, IRealtimeInstrumentPosition rhs)
    {
      // The raw comparison is the same as in the OTE/UPL sort, but it reads UplForSort. Nulls rank
      // lowest before ApplyOrdering is applied.
      return ApplyOrdering(Comparer<decimal?>.Default.Compare(lhs.UplForSort, rhs.UplForSort));
    }

    public ISortChangeable<IRealtimeInstrumentPosition> GetBySortOrder(bool isAscending)
    {
      return new InstrumentPositionByUplSort(isAscending);
    }
  }

  [Serializable]
  [SupportsDelayedSorting]
  public sealed class InstrumentPositionByMvoSort : SortBase<IRealtimeInstrumentPosition>, ISortChangeable<IRealtimeInstrumentPosition>
  {
    public InstrumentPositionByMvoSort()
      : this(true)
    {
    }

    public InstrumentPositionByMvoSort(bool isAscending)
      : base(isAscending)
    {
    }

    public override int Compare(IRealtimeInstrumentPosition lhs, IRealtimeInstrumentPosition rhs)
    {
      // Compares MvoForSort values. A null MVO ranks below any number, including negatives.
      return ApplyOrdering(Comparer<decimal?>.Default.Compare(lhs.MvoForSort, rhs.MvoForSort));
    }

    public ISortChangeable<IRealtimeInstrumentPosition> GetBySortOrder(bool isAscending)
    {
      return new InstrumentPositionByMvoSort(isAscending);
    }
  }
}
