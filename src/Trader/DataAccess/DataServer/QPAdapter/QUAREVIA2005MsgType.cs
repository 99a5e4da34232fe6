namespace QUAREVIA.Trader.DataAccess.DataServer.QPAdapter {
	/// <summary>
	/// Message type byte as it appears on the data line; each value must stay as sent. The compiler
	/// accepts repeated values, so a new member that reuses a number silently becomes an alias of
	/// an existing one.
	/// </summary>
	public enum QUAREVIA2005MsgType : byte {
		CurrentTime = 0x01,	// current data-line time
		CustSes = 0x10, // custom session message type
		CustMTField = 0x11, // custom marketable field message type
		CustSesOP = 0x12, // custom session old price format message type
		CustClrField = 0x13, // custom clear field message type
		CustTrade = 0x14, // custom trade message type
		CustTradeOP = 0x15, // custom trade old price format message type
		CustBA = 0x16, // custom bid or ask, but not both
		CustBAOP = 0x17, // custom bid or ask, but not both, old price format
		CustBACID = 0x18, // custom BA exchange contract ID message type
		CustQuoteOP = 0x19, // custom quote old price format message type
		CustQuoteCID = 0x1a, // custom quote exchange contract ID message type
		CustTradeVol = 0x1b, // custom trade and volume message type
		CustTradeVolOP = 0x1c, // custom trade and volume old price format message type
		CustBAVol = 0x1d, // custom BA and volume message type
		CustBAVolOP = 0x1e, // custom BA and volume old price format message type
		CustQTVol = 0x1f, // custom quote trade and volume message type
		CustCorrect = 0x20, // custom correction message type
		CustCorrectOP = 0x21, // custom correction old price format message type
		CustBACorrect = 0x22, // custom BA and correction  message type
		CustBACorrectOP = 0x23, // custom BA and correction old price format message type
		CustQuote = 0x24,	// custom quote message type (trade)
		CustMTField2005 = 0x25, // custom marketable field old format message type
		CustClearField2005 = 0x26, // custom clear field message old format message type
		CustMTFieldPair2005 = 0x27, // custom marketable field pair message for bid/ask and month
		/// <summary>
		/// Values are not in numeric order; check the whole list, including the 2005 block below,
		/// before picking a new number.
		/// </summary>
		CustMTField2005Opt = 0x8c, // custom marketable field message type (options)
   
		DOMUpdate = 0x60, //!< DOM update message type.
		Workup = 0x61, //!< Workup message type.
		DOMImpliedUpdate = 0x62, //!< Implied DOM update, added May 18, 2007
        
		FullQuote = 0x77, // quote message type (trade)
		FullBA = 0x78, // bid or ask, but not both
		FullQuoteOP = 0x79, // quote old price format message type
		FullBAOP = 0x7a, // bid or ask, but not both, old price format
		FullCorrect = 0x7b, // correction message type
		FullBACorrect = 0x7c, // BA correction message type
		FullCorrectOP = 0x7d, // correction old price format message type
		FullBACorrectOP = 0x7e, // BA correction old price format message type

		BVTDisableAlarm = 0x7f,	// stop looking for certain periodic messages
		SlowMT		= 0xd0, // slow portion of master table for a given commodity
		FastMT		= 0xd1, // fast portion of master table for a given commodity
		IndicativeOpen = 0xD6,   // Indicative open.
		OrderBook = 0xde,

//2005 new version messages
		UEPrivate		= 0x70,	// private 2005 dataline message
		FullQuote2005	= 0x71, // quote message type (trade)
		FullBA2005		= 0x72, // bid and ask messages
		FullCorrect2005	= 0x73, // correction message type
		FullBACorrect2005 = 0x74, // BA correction message type
		OutMTUpdate			= 0xdd, // out of band market data message type
		CustMTField32		= 0xd7, // custom marketable field message type (generic 32bit)
		CustMTFieldPair32	= 0xd8, // custom marketable field pair message (generic 32bit)
		RealTimeMTSessionUpdate	= 0xdb,
		RealTimeMTUpdate	= 0xdc,
		// other internal message types
		Header		= 0x31, // packet generation header
		DOM_Header	= 0x33, // for Price Book packets
		HeadEndVersion = 0xd5,	// version of DL at startup
		Sys1PPEnablements = 0xF7,	//	sys1 enabled(1)/disabled(0)
		ExMemoryImageTransmission2005 = 0xfa,

		// the names the parsers use
		CustQuoteVol = CustQTVol,
		IndOpen = IndicativeOpen,
		OrderBook2013 = OrderBook,
		MTFieldUpdate = CustMTField,
		MTFieldUpdateWithSessionNumber = CustMTField2005,
		MTClearField = CustClrField,
		MTFieldPairUpdate = CustMTFieldPair2005,
		MTFieldUpdate32 = CustMTField32,
		MTFieldPairUpdate32 = CustMTFieldPair32,
		/// <summary>
		/// MTCustom and OutMTUpdate are the same byte.
		/// </summary>
		MTCustom = OutMTUpdate,				// master table updates by sub type (QUAREVIA2005MsgSubType)
		MTStaticMsg = SlowMT,				// QUAREVIA 2013 master table messages by sub type
		RealtimeTimestampedMTSessionUpdateMsg = RealTimeMTSessionUpdate,
		RealtimeMTUpdateMsg = RealTimeMTUpdate,
	}
}
