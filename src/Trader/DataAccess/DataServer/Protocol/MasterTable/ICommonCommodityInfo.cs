/*
 * Read-only view of a commodity's shared master-table fields: identity (number, type, exchange,
 * invariant id), tick and price rules, enablement flags, and current session times as ATime
 * values. CommodityNumber and ExchangeId use the wider 2013 header types, so 2005 ushort and short
 * values fit without loss.
 */
namespace QUAREVIA.Trader.DataAccess.DataServer.Protocol.MasterTable
{
	public interface ICommonCommodityInfo
	{
		uint CommodityNumber { get; }

		short CommodityType { get; }

		int ExchangeId { get; }

		ushort CentsPerPriceIncrement { get; }

		short MinPriceChangeInTicks { get; }

		byte Scale { get; }

		byte HighLowRule { get; }

		bool ExchangeIsEnabled { get; }

		bool UserWantsContracts { get; }

		bool ReEvaluateEnablements  { get; }

		uint ClientSideControlFlags  { get; }
		 
		short CurrentTimeSessionNumber { get; }
		 
		ATime CurrentSessionStartTime { get; }
		 
		ATime CurrentSessionEndTime { get; }
		 
		ATime CurrentTradingDate { get; }
		 
		ATime StartOfCurrentTradingDay { get; }

		uint InvariantId { get; }
	}
}
