namespace QUAREVIA.Trader.DataAccess.Gateway
{
	/// <summary>
	/// Request and column names for currency rates; each value is used verbatim.
	/// </summary>
	public static class CurrencyXMLColumns
	{
		public const string RequestName                    = "getcurrentcurrencyrates";
		public const string FCMID_columnName               = "fcmid";
		public const string Currency_columnName            = "currency";
		public const string MasterCurrency_columnName      = "mastercurrency";
		public const string Rate_columnName                = "rate";
	}


	public enum CompoundItemState : byte
	{
		InClient,
		Accepted,
	};

	public enum CompoundOrderType
	{
		NotCompoundOrder,
		OrderPlacesOrder,
		OrderCancelsOrder,
		Spread,
		Batch,
		BracketSingleLegOrder	// differs from NotCompoundOrder only on the output & view states - it's the way we mark the single leg of a two-leg bracket order (a bracket order actually consists of two single legs)
	};

	/// <summary>
	/// Byte-sized; WaitUntilFilledOnce has no CompoundOrderType counterpart in
	/// CompoundTypeConvertor.
	/// </summary>
	public enum CompoundItemType : byte
	{
		Order        ,
		OCOCompound  , 
		OPOCompound  ,
		SpreadCompound, 
		BatchCompound, 
		WaitUntilFilledOnce,
	}

	/// <summary>
	/// Values are explicit, so reordering members keeps their numbers.
	/// </summary>
	public enum GatewayOrderState
	{
		All = 0,
		NotFinal = 1,
		Final = 2,
		Filled = 3,
		Exception = 4,
		Parked = 5,
		Cancelled = 6
	}

	public enum FutureOrOption
	{
		Future,
		Option,
		FixedIncome,
		CashSpot,
		Unknown,
	}
}
