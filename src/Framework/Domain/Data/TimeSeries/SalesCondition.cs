namespace QUAREVIA.Framework.Domain.Data.TimeSeries
{
	/// <summary>
	/// Trade-Sales condition codes that QUAREVIA has assigned.
	/// </summary>
	public enum SalesCondition : byte
	{
		/// <summary>
		/// Default is 0xFF (255), not 0. Zero is Trade, so an unset field reads as Trade rather
		/// than Default.
		/// </summary>
		Default = 0xff, // Default
		Trade = 0, // trade
		Bid = 1, // bid
		Ask = 2, // ask
		Settle = 3, // settle
		Hit = 16, // hit
		Take = 17, // take
		WorkupEnd = 18, // workup end
		SpreadLeg = 19, // spread leg (deprecated)
		BuySideAggressor = 21, // buy-side aggressor, costs more
		SellSideAggressor = 22, // sell-side aggressor, costs less
	}
}
