namespace QUAREVIA.Trader.Domain.OrderRouting.TradeMatching {
	/// <summary>
	/// Provides extension methods for <see cref = "ITrade"/> interface
	/// </summary>
	public static class TradeExtensions 
	{
		/// <summary>
		/// Check if <see cref = "ITrade"/> is a manual trade
		/// </summary>
		/// <param name = "trade"></param>
		/// <returns></returns>
		public static bool IsManualTrade( this ITrade trade ) {
			return trade is ManualTrade;
		}

		/// <summary>
		/// Returns signed quantity of contracts of given trade
		/// </summary>
		/// <param name = "trade"></param>
		/// <returns></returns>
		public static long SignedQuantity(this ITrade trade)
		{
			// A long trade gives a positive count and anything else a negative one: long 3 gives
			// 3, short 2 gives -2, and both zero gives 0.
			return trade.LongValue > 0 ? trade.LongValue : -trade.ShortValue;
		}
	}
}
