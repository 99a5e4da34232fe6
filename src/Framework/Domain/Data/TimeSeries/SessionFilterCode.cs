namespace QUAREVIA.Framework.Domain.Data.TimeSeries
{
	/// <summary>
	/// Session Filter codes that QUAREVIA has assigned. 
	/// </summary>
	public enum SessionFilterCode : byte
	{
		/// <summary>
		/// All is 0, so an unset value selects All.
		/// </summary>
		All = 0,
		PrimaryOnly = 1,
		Custom = 2,  // Use the SessionLabels property to define a custom session
	}
}
