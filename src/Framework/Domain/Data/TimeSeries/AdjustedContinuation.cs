namespace QUAREVIA.Framework.Domain.Data.TimeSeries
{
	using QUAREVIA.Framework.Core.Utility;

	/// <summary>
	/// The continuation with prices adjusted at the rollover of exhausted contracts: <see cref="ContinuationCode.Adjusted"/>.
	/// </summary>
	public sealed class AdjustedContinuation : Continuation
	{
		private readonly uint _rollOverDays;

		internal AdjustedContinuation(ContinuationMode continuationMode, bool equalizeCloses, uint rollOverDays)
			: base(ContinuationCode.Adjusted, continuationMode, equalizeCloses)
		{
			// Any uint is accepted, including zero.
			_rollOverDays = rollOverDays;
		}

		/// <summary>
		/// Gets the number of calendar days before its last trade date when an exhausted contract rolls over to the next one.
		/// </summary>
		public uint RollOverDays
		{
			[System.Diagnostics.DebuggerStepThrough]
			get { return _rollOverDays; }
		}

		public override bool Equals(object obj)
		{
			// The base comparison already covers mode, code and equalizeCloses. The cast below
			// limits equality to AdjustedContinuation.
			if (!base.Equals(obj))
			{
				return false;
			}

			AdjustedContinuation continuation = obj as AdjustedContinuation;
			if (continuation == null)
			{
				return false;
			}

			return _rollOverDays == continuation._rollOverDays;
		}

		public override int GetHashCode()
		{
			// RollOverDays is included in the hash so that objects which compare equal also hash
			// alike.
			return HashCodeUtility.hash(
				base.GetHashCode(),
				_rollOverDays);
		}
	}
}
