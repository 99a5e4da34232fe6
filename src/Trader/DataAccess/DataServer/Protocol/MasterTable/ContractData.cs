using System.Collections.Generic;
using QUAREVIA.Trader.DataAccess.DataServer.MasterTable.Data.Session;

namespace QUAREVIA.Trader.DataAccess.DataServer.Protocol.MasterTable
{
	/// <summary>
	/// A contract entry of the master table: the contract's identity, its last bid/ask/trade (prices in the data
	/// server's integer encoding), its sessions and its indicative open.
	/// </summary>
	public sealed class ContractData : IContractData
	{
		public ICommonContractInfo CommonContractInfo { get; set; }
		internal ContractType ContractType { get; set; }
		public int LastBid { get; set; }
		public int LastAsk { get; set; }
		public int LastTrade { get; set; }
		/// <summary>
		/// BATE is a struct: the getter returns a copy, so SetLast or a tick setter called on Bate
		/// changes only that copy. Read it, change it, assign it back.
		/// </summary>
		public BATE Bate { get; set; }
		public int MaxSessions { get; set; }
		public int LastBidVolume { get; set; }
		public int LastAskVolume { get; set; }
		public int LastTradeOrSettlementVolume { get; set; }
		public ISessionData TodaySession { get; set; }
		public ISessionData YesterdaySession { get; set; }
		public ISessionData DayBeforeYesterdaySession { get; set; }
		public int IndicativeOpenPrice { get; set; }
		public int IndicativeOpenVolume { get; set; }
		public bool IndicativeOpenIsValid { get; set; }
		public bool Is32BitPrices { get; set; }
		public OptionBatTime OptionBatTime { get; set; }

		/// <summary>
		/// Gives the internal contract type as its number and its enum name, so callers without
		/// access to ContractType can use it.
		/// </summary>
		public KeyValuePair<int, string> GetContractType()
		{
			return new KeyValuePair<int, string>((int)ContractType, ContractType.ToString());
		}

		public void AcceptMasterTableDataVisitor(IMasterTableDataVisitor visitor)
		{
			visitor.VisitContractData(this);
		}
	}
}
