namespace QUAREVIA.Framework.Domain.Data.TimeSeries
{
	/// <summary>
	/// Code used to indicate a method of continuation
	/// </summary>
	public enum ContinuationCode : byte
	{
		/// <summary>
		/// Byte-backed and explicitly numbered. NoContinuation is 0 and is the default.
		/// </summary>
		NoContinuation = 0,
		Standard = 1,	// no price adjustment, separate back-month contracts
		Active = 2,		// no price adjustment, only active contract accepted
		Adjusted = 3	// price adjustment, separate back-month contracts
	}
}
