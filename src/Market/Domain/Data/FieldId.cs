namespace QUAREVIA.Market.Domain.Data
{
	// Fields are now defined in the Market Object driver - for any duplicate fieldID s, they share common Fields namespace
	//of the MOD to determine their contained data type - notice duplicate fields are in the exchangeData, and marketdata 

	// For MarketObject Drivers
	// FieldType enums need to be added here and also in MarketLib.h
	public enum FieldId
	{
		/// <summary>
		/// Values are explicit and not in declaration order (Bid 17 comes after TradeId 23). A new
		/// field needs an explicit number that is not already used.
		/// </summary>
		Zero = 0,
		MarketCondition = 12,

		//ExchangeData MarketObject Driver
		Settlement = 2,
		OpenInterest = 3,
		DailyVolume = 4,
		Open = 5,
		High = 6,
		Low = 7,
		Close = 8,
		BullishConsensus = 9,
		StockEarning = 10,
		ContributorId = 11,

		//MarketData MarketObject driver
		CumulativeDailyVolume = 14,
		SalesSubProperty = 16,
		TradeId = 23,
		Bid = 17,
		Ask = 18,

		// Charting Specific Fields - (bumping off the top of the stack to fix the numbers conflict) 
		DayBarBullishConsensus = 9,
		DayBarClose = 25,

		// new bar fields, used for multi-field construction of time bars
		TimeBarHigh = 26,
		TimeBarOpen = 27,
		TimeBarLast = 28,

		// New bar fields for Open/Close Range Day Bars
		DayBarOpenRangeHigh = 29,
		DayBarOpenRangeLow = 30,
		DayBarCloseRangeHigh = 31,
		DayBarCloseRangeLow= 32
	}
}
