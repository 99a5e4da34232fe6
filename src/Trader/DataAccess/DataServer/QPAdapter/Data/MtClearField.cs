/*
 * Flags that name master-table fields to clear, one bit each from 0x1 to 0x4000. All is 0x7FFF,
 * the OR of those fifteen bits, so the flags combine freely.
 */
using System;

namespace QUAREVIA.Trader.DataAccess.DataServer.QPAdapter.Data
{
	[Flags]
	public enum MtClearField
	{
		None = 0x00,
		TotalVolume = 0x01,
		TotalOpenInterest = 0x02,
		Open = 0x04,
		High = 0x08,
		Low = 0x10,
		Settlement = 0x20,
		Close = 0x40,
		TimeOfSettlement = 0x80,
		LastDate = 0x100,
		IndicativeOpenPrice = 0x200,
		IndicativeOpenVolume = 0x400,
		IndicativeOpenStatus = 0x800,
		LastAsk                 = 0x1000,
		LastBid                 = 0x2000,
		LastTrade               = 0x4000,

		All                     = 0x7FFF
	}
}
