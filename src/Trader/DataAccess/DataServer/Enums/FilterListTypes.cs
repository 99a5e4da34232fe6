/*
 * Bit flags stored in a uint: the low bits 0x1–0x100 name list kinds, and the high bits from
 * 0x08000000 upward mark cleanup, add, delete and reference state, so values combine with OR.
 */
using System;

namespace QUAREVIA.Trader.DataAccess.DataServer.Enums
{
	[Flags]
	public enum FilterListTypes : uint
	{
		Contracts				= 0x00000001,
		Equities				= 0x00000002,
		Commodities				= 0x00000004,
		LeadOptions				= 0x00000008,
		ContractsInv			= 0x00000010,
		ContractsInvImpliedDOM	= 0x00000020,
		ContractsFullDOM		= 0x00000040,
		ContractsWithBBAVolume	= 0x00000080,
		ContractsImpliedDOM		= 0x00000100,
		CleanupList				= 0x08000000,
		AddList					= 0x10000000,
		DeleteList				= 0x20000000,
		Referenced				= 0x40000000,
		/// <summary>
		/// 0x80000000 is the top bit, which does not fit a signed int, so the enum needs the uint
		/// base.
		/// </summary>
		NotReferenced			= 0x80000000
	}
}
