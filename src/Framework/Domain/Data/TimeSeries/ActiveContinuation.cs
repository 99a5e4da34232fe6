namespace QUAREVIA.Framework.Domain.Data.TimeSeries
{
	/// <summary>
	/// The continuation that accepts only the active contract, without price adjustment: <see cref="ContinuationCode.Active"/>.
	/// </summary>
	public sealed class ActiveContinuation : Continuation
	{
		/// <summary>
		/// The constructor is internal, so code outside the assembly gets instances only through
		/// Continuation.Active, which rejects Mode None.
		/// </summary>
		internal ActiveContinuation(ContinuationMode continuationMode, bool equalizeCloses)
			: base(ContinuationCode.Active, continuationMode, equalizeCloses)
		{
		}
	}
}
