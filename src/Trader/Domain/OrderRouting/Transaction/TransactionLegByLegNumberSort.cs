using System.Diagnostics;
using QUAREVIA.Trader.Domain.OrderRouting.BusinessObjects;

namespace QUAREVIA.Trader.Domain.OrderRouting.Transaction {
	/// <summary>
	/// Sorter for <see cref = "ITransactionLeg"/> instances
	/// </summary>
	public sealed class TransactionLegByLegNumberSort : SortBase<ITransactionLeg>
	{
		private static readonly ISort<ITransactionLeg> _instance = new TransactionLegByLegNumberSort();

		private TransactionLegByLegNumberSort() : base(true) {}

		/// <summary>
		/// Instance of the <see cref = "ITransactionLeg"/> sorter
		/// </summary>
		public static ISort<ITransactionLeg> Instance {
			[DebuggerStepThrough]
			get { return _instance; }
		}

		/// <summary>
		/// Compares two legs by their LegNumber
		/// </summary>
		public override int Compare(ITransactionLeg lhs, ITransactionLeg rhs)
		{
			// Always ascending. Legs with equal numbers compare as equal, so their relative order
			// depends on the sorting algorithm used.
			return lhs.LegNumber.CompareTo(rhs.LegNumber);
		}
	}
}
