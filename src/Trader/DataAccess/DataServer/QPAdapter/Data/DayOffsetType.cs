namespace QUAREVIA.Trader.DataAccess.DataServer.QPAdapter.Data
{
	public enum DayOffsetType
	{
		Today       = 0,
		Yesterday   = 1,
		TwoDaysAgo	= 2,
		/// <summary>
		/// 255 sits well apart from 0 to 2 and still fits in one byte.
		/// </summary>
		Unknown     = 0xFF, //!< don't know, or more than 2 days
	}

}
