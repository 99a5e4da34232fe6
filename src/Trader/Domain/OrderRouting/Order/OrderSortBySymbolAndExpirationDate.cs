/*
 * Sorts orders by a sortable instrument name. Each symbol is resolved through the instrument
 * manager; the instrument's NameForSorting is used when it is found, and the symbol's display name
 * otherwise. The two keys are compared ordinally, and the base class applies the direction.
 */
using System;
using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.DataAccess.Gateway;
using QUAREVIA.Trader.Domain.Instruments.Data;
using QUAREVIA.Trader.Domain.Instruments.InstrumentManager;
using QUAREVIA.Trader.Domain.OrderRouting.BusinessObjects;
using QUAREVIA.Trader.Domain.OrderRouting.Utility;

namespace QUAREVIA.Trader.Domain.OrderRouting.Order
{
	[Serializable]
	public sealed class OrderSortBySymbolAndExpirationDate : OrderSortBase, ISortChangeable<IOrder>
	{
		public OrderSortBySymbolAndExpirationDate()
			: this(true)
		{
		}

		public OrderSortBySymbolAndExpirationDate(bool isAscending)
			: base(isAscending)
		{
		}

		public override OrderSortCriterion SortCriterion
		{		
			get { return OrderSortCriterion.SymbolWithExpirationDate; }
		}

		protected override int CompareImpl(IOrder order1, IOrder order2)
		{
			string nameForSorting1 = getSymbol(order1);
			string nameForSorting2 = getSymbol(order2);
			
			return string.CompareOrdinal(nameForSorting1, nameForSorting2);
		}

		private static IInstrument getInstrument(IOrder @order)
		{
			// Resolution runs for both orders on every comparison.
			return ComponentHome<IInstrumentManager>.GetComponent().GetResolvedByFullNameInstrument(order.Symbol);
		}

		private static string getSymbol(IOrder @order)
		{
			IInstrument instrument = getInstrument(@order);
			// An unresolved symbol falls back to its display name, so resolved and unresolved
			// orders are ranked against each other by different kinds of key.
			if (instrument != null)
				return instrument.NameForSorting;
			return DisplayUtilities.GetDisplayName(@order.Symbol);
		}

		public ISortChangeable<IOrder> GetBySortOrder(bool isAscending)
		{
			return new OrderSortBySymbolAndExpirationDate(isAscending);
		}
	}
}
