/*
 * Component contract for instrument data: entries are added through AddInstrumentData and looked
 * up by contract number or invariant id. A second contract-number lookup variant covers quotes for
 * unexpected contracts. The two Process methods take invariant-id update data and contract-number
 * move data.
 */
namespace QUAREVIA.Trader.DataAccess.DataServer
{
	using Core.ComponentFramework;
	using QPAdapter.Data;

	///<summary>
	/// Provides a functionality to process instrument parse instrument data.
	///</summary>
	[ComponentName("InstrumentParser")]
	public interface IInstrumentParser
	{
		void AddInstrumentData(IInstrumentParseData instrumentData);

		IInstrumentParseData GetInstrumentByContractNumber(uint contractNumber);

		IInstrumentParseData GetInstrumentByContractNumberWithProcessingUnexpectedQuote(uint contractNumber);

		IInstrumentParseData GetInstrumentByInvariantId(int invariantId);

		void ProcessInvariantIdUpdate(InvariantIdUpdateData updateData);

		void ProcessContractNumberMove(NWayMoveData data);
	}
}
