namespace QUAREVIA.Framework.Domain.Data.TimeSeries
{
	/// <summary>
	/// QUAREVIA's tick lean session information
	/// </summary>
	public enum SessionGroupCode : byte
	{
		/// <summary>
		/// The first member is 0, so the default value is the standard group. Custom is 1.
		/// </summary>
		QuareviaStandard = 0,
		Custom = 1,
	}
}
