namespace QUAREVIA.Framework.Domain.Data.TimeSeries
{
	/// <summary>
	/// Method of continuation used when seeking back.
	/// </summary>
	public enum ContinuationMode : byte
	{
		/// <summary>
		/// No continuation. Post QUAREVIA 8.0 docs do not list this mode. 
		/// </summary>
		None = 0,
		/// <summary>
		/// Uses the normal method when seeking back: no price adjustment; separate back-month 
		/// contracts.
		/// </summary>
		Commodity = 1,
		/// <summary>
		/// Contracts are explicitly specified and the historical bars only draw from the 
		/// capture of the one contract. 
		/// </summary>
		Contract =  2,
	}
}
