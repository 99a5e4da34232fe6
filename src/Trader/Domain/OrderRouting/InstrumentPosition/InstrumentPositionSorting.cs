/*
 * Sort and filter strategies for real-time instrument positions, built on SortBase and FilterBase.
 * Comparisons use ordinal string comparison of position fields, and the raw result goes through
 * ApplyOrdering with the direction given to the base constructor. The full-symbol sort and the
 * has-trades filter are single shared instances with private constructors. The short-symbol and
 * currency sorts are public and serializable, and GetBySortOrder creates a new instance for
 * another direction.
 */
using QUAREVIA.Trader.Domain.OrderRouting.BusinessObjects;
using QUAREVIA.Trader.Domain.OrderRouting.Position;
using System;
using System.Collections.Generic;

namespace QUAREVIA.Trader.Domain.OrderRouting.InstrumentPosition
{
  /// <summary>
  /// Always built with true passed to the base, and reached only through Instance.
  /// </summary>
  public sealed class InstrumentPositionByFullSymbolSort : SortBase<IRealtimeInstrumentPosition>
  {
    private InstrumentPositionByFullSymbolSort()
      : base(true)
    {
    }

    public static ISort<IRealtimeInstrumentPosition> Instance => InstrumentPositionByFullSymbolSort._instance;

    public override int Compare(IRealtimeInstrumentPosition lhs, IRealtimeInstrumentPosition rhs)
    {
      // Ordinal comparison uses character codes regardless of culture, so "B" sorts before "a".
      int num = string.CompareOrdinal(lhs.Position.FullSymbol, rhs.Position.FullSymbol);
      return this.ApplyOrdering(num);
    }

    private static readonly ISort<IRealtimeInstrumentPosition> _instance = (ISort<IRealtimeInstrumentPosition>) new InstrumentPositionByFullSymbolSort();
  }

  [Serializable]
  public sealed class InstrumentPositionByShortSymbolSort : 
    SortBase<IRealtimeInstrumentPosition>,
    ISortChangeable<IRealtimeInstrumentPosition>,
    ISort<IRealtimeInstrumentPosition>,
    IComparer<IRealtimeInstrumentPosition>
  {
    public InstrumentPositionByShortSymbolSort()
      : this(true)
    {
    }

    public InstrumentPositionByShortSymbolSort(bool isAscending)
      : base(isAscending)
    {
    }

    public override int Compare(IRealtimeInstrumentPosition lhs, IRealtimeInstrumentPosition rhs)
    {
      int num = string.CompareOrdinal(lhs.Position.ShortSymbol, rhs.Position.ShortSymbol);
      return this.ApplyOrdering(num);
    }

    /// <summary>
    /// Returns a new sorter instead of changing this one, so an existing instance keeps its
    /// direction.
    /// </summary>
    public ISortChangeable<IRealtimeInstrumentPosition> GetBySortOrder(bool isAscending) => (ISortChangeable<IRealtimeInstrumentPosition>) new InstrumentPositionByShortSymbolSort(isAscending);
  }

  public sealed class InstrumentPositionByHasAnyTradesFilter : FilterBase<IRealtimeInstrumentPosition>
  {
    private InstrumentPositionByHasAnyTradesFilter()
    {
    }

    public static FilterBase<IRealtimeInstrumentPosition> Instance => InstrumentPositionByHasAnyTradesFilter._instance;

    /// <summary>
    /// Keeps only positions whose HasTrades is true.
    /// </summary>
    public override bool Matches(IRealtimeInstrumentPosition realtimeInstrumentPosition) => realtimeInstrumentPosition.Position.HasTrades;

    private static readonly FilterBase<IRealtimeInstrumentPosition> _instance = (FilterBase<IRealtimeInstrumentPosition>) new InstrumentPositionByHasAnyTradesFilter();
  }

  [Serializable]
  public sealed class InstrumentPositionByCurrencyAndShortSymbolSort : 
    SortBase<IRealtimeInstrumentPosition>,
    ISortChangeable<IRealtimeInstrumentPosition>,
    ISort<IRealtimeInstrumentPosition>,
    IComparer<IRealtimeInstrumentPosition>
  {
    public InstrumentPositionByCurrencyAndShortSymbolSort()
      : this(true)
    {
    }

    public InstrumentPositionByCurrencyAndShortSymbolSort(
      bool isAscending)
      : base(isAscending)
    {
    }

    public override int Compare(
      IRealtimeInstrumentPosition lhs,
      IRealtimeInstrumentPosition rhs)
    {
      // Currency is the primary key and the symbol the tie-break. Direction is applied to the
      // combined result, so both keys flip together. Example: ("EUR","X") against ("USD","A") is
      // decided by currency alone, and EUR comes first.
      int num = string.CompareOrdinal(lhs.Position.Currency, rhs.Position.Currency);
      return this.ApplyOrdering(num == 0 ? string.CompareOrdinal(InstrumentPositionByCurrencyAndShortSymbolSort.getSymbol(lhs), InstrumentPositionByCurrencyAndShortSymbolSort.getSymbol(rhs)) : num);
    }

    private static string getSymbol(IRealtimeInstrumentPosition realtimeInstrumentPosition)
    {
      IInstrumentPosition position = realtimeInstrumentPosition.Position;
      // Uses the instrument's NameForSorting when an instrument exists and that name is non-empty;
      // otherwise it falls back to ShortSymbol.
      return position.Instrument != null && !string.IsNullOrEmpty(position.Instrument.NameForSorting) ? position.Instrument.NameForSorting : position.ShortSymbol;
    }

    public ISortChangeable<IRealtimeInstrumentPosition> GetBySortOrder(
      bool isAscending)
    {
      return (ISortChangeable<IRealtimeInstrumentPosition>) new InstrumentPositionByCurrencyAndShortSymbolSort(isAscending);
    }
  }
}
