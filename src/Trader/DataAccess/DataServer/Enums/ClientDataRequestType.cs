namespace QUAREVIA.Trader.DataAccess.DataServer.Enums
{
	/// <summary>
	/// Backed by a byte because DataServerRequest writes the value as one byte and
	/// ClientResponseData holds SubType and the answer type as one byte each. Every value must stay
	/// below 0x100.
	/// </summary>
	public enum ClientDataRequestType : byte
	{
		unknown = 0x00,					//!< not defined packet
		Hello = 0x01,
		MasterTableData = 0x02,			//!< use only for handling outside Q&P server !!
		MasterTableDataComplete = 0x03,	//!< use only for handling outside Q&P server !!
		MasterTableNotAvailable = 0x04,
		TimeAndSalesData_NOT_USED = 0x05,
		TimeAndSalesNotAvailable = 0x06,
		TimeAndSalesDataComplete = 0x07,
		FixedServicesData = 0x08,
		OBSOLETE_ActiveListUpdate = 0x09,
		LineTimeUpdate = 0x0a,			//!< Always contains Timestamp
		PortfolioContractInformation = 0x0b,
										//!< PortfolioContractInformation, added December 31st, 2002
		SymbolListInfo = 0x0c,			//!< SymbolListInfo, added November 26th, 2003
		ContractListRequest = 0x0d,		//!< ContractListRequest, added November 26th, 2003
		TimeAndSalesData = 0x0e,
		CspecStockList = 0x0f,
		LongMasterTableData = 0x10,		//!< use only for handling outside Q&P server !!
		LoginServerMessage = 0x11,
		FilterListMismatch = 0x12,		//!< Sent back by the data-line as a response to the filter-list request if the requested filter-list (type and number) wasn't found
		ContractServerExtendedInfo = 0x13,
		TimeAndSalesData2 = 0x14,
		FilterListRequest = 0x15,		//!< client request for subscribing/unsubscribing depending on the FilterListRequestFlag flag
		ClientBarCacheValidationRequest_notSupported = 0x16,//!< client request for validation of bar cache contents - goes to the Q&P only, never reaches the Data-Lines
		ClientBarCacheValidationRequest_v1 = 0x17,			//!< client request for validation of bar cache contents - goes to the Q&P only, never reaches the Data-Lines
		ClientDiskCacheLogRecord = 0x18,		//!< client scheduling the record to be written into the ClientBarCache logfile
		ClientBarTransmissionLogRecord = 0x19,	//!< client scheduling the record to be written into the BarCache11 transmission logfile 
		CSpecStockList2 = 0x1a,
		SB_ContractInfoTimeInterval = 0x1b,
		DOMBookInfo = 0x1c,

		//!These are variants of corresponding requests with specifying a contract ID (MT and Filter List requests).
		//!Monitoring Client does not use corresponding requests because it uses QUAREVIA 2005 format to determine contract ID based on the name specified 
		MasterTableData2 = 0x1d,
		FilterListRequest2 = 0x1e,
		FixedServicesData2 = 0x1f,
		OrderQueueStateInfo = 0x20,//!< Used to send order queue load info, added Dec 12, 2006
		ImpliedDOMBookInfo = 0x21,//! Used to send implied book info, added May 18, 2007
		MasterTableData3 = 0x22,
		FilterListRequest3 = 0x23,
		FixedServicesData3 = 0x24,
		RealTimeDataFilteringRequest = 0x25,

		// the answers as the data server parser names them
		LineTimeUpdateResponse = LineTimeUpdate,
		MasterTableNotAvailableResponse = MasterTableNotAvailable,
		MasterTableComplete = MasterTableDataComplete,
		DoMAttributesResponse = DOMBookInfo,
		RealTimeFilteringResponse = RealTimeDataFilteringRequest,
		ServerFiltersListResponse = FilterListMismatch,
		/// <summary>
		/// 0x30 to 0x32 sit apart from the request codes, so a new request code must not take them.
		/// </summary>
		MasterTableUpdate = 0x30,		//!< a master table entry changed (sent for the contracts of the filter list)
		/// <summary>
		/// Expected in SubType of every answer head. The answer type itself follows the token.
		/// </summary>
		LineData = 0x31,				//!< sub type of the SecBuf messages that carry data server answers
		StatusDataRelay = 0x32,			//!< sub type of the SecBuf status messages: the data line sends no data
	}
}
