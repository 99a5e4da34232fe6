/*
 * Gives read access to the per-instrument values that parsing needs; only ContractNumber and
 * InvariantId have setters, so these two can be reassigned on an existing object.
 */
namespace QUAREVIA.Trader.DataAccess.DataServer
{
	using Market.Domain.Data;

	public interface IInstrumentParseData
	{
		int InstrumentId { get; }

		uint ContractNumber { get; set; }

		int InvariantId { get; set; }
	
		DisplayScale DisplayScale { get; }

		bool PriceCanBeNegative { get; }

		bool ContractVolumeForToday { get; }

		bool AreQuotesExpected { get; }

		string FullName { get; }
	}
}
