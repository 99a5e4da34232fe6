/*
 * Full master-table contract record: it combines the last prices from IConcreteContractInfo with
 * bid, ask and trade volumes, three daily sessions from today back to the day before yesterday,
 * indicative-open price, volume and validity, and option timing. GetContractType returns the type
 * as an int code paired with a string.
 */
using System.Collections.Generic;
using QUAREVIA.Trader.DataAccess.DataServer.MasterTable.Data.Session;

namespace QUAREVIA.Trader.DataAccess.DataServer.Protocol.MasterTable
{
	public interface IContractData : IConcreteContractInfo, IMasterTableData
	{
		ICommonContractInfo CommonContractInfo { get; }

		int LastBidVolume { get; }

		int LastAskVolume { get; }

		int LastTradeOrSettlementVolume { get; }

		ISessionData TodaySession { get; }

		ISessionData YesterdaySession { get; }

		ISessionData DayBeforeYesterdaySession { get; }

		int IndicativeOpenPrice { get; }

		int IndicativeOpenVolume { get; }

		bool IndicativeOpenIsValid { get; }

		KeyValuePair<int, string> GetContractType();
		bool Is32BitPrices { get; }
		OptionBatTime OptionBatTime { get; }
	}
}
