using System;
using QUAREVIA.Trader.DataAccess.DataServer.MasterTable.Data.Session;

namespace QUAREVIA.Trader.DataAccess.DataServer.Protocol.MasterTable
{
	/// <summary>
	/// The identity of a contract in the master table.
	/// </summary>
	public sealed class CommonContractInfo : ICommonContractInfo
	{
		public uint ContractNumber { get; set; }
		public int CommodityIndex { get; set; }
		public string SymbolSuffix { get; set; }
		public uint InvariantId { get; set; }
	}

	/// <summary>
	/// One trading session (day bar) of a contract in the master table, prices in the data server's encoding.
	/// </summary>
	public sealed class SessionData : ISessionData
	{
		/// <summary>
		/// Prices are ints in the data server's encoding; they become decimal prices through
		/// RawToDecimalPriceScaleConversion with a DisplayScale.
		/// </summary>
		public int Settlement { get; set; }
		public int SessionHiPrice { get; set; }
		public int SessionLowPrice { get; set; }
		public int SessionOpenPrice { get; set; }
		public int SessionClosePrice { get; set; }
		public uint Volume { get; set; }
		public DateTime TradeDateUtc { get; set; }
		/// <summary>
		/// Nullable, unlike TradeDateUtc: a session may have no settlement time.
		/// </summary>
		public DateTime? SettlementTime { get; set; }
		public bool IsValid { get; set; }
	}
}
