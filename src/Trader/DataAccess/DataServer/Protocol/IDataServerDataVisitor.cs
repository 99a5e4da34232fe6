/*
 * Visitor side of IDataServerData.AcceptDataServerDataVisitor: it declares one Visit method per
 * concrete unit type, six for responses and two for server requests. A new unit type therefore
 * needs a new method here and in every implementer, or it cannot be dispatched.
 */
namespace QUAREVIA.Trader.DataAccess.DataServer.Protocol
{
	using DataServer.MasterTable;

	/// <summary>
	/// Allows to retrieve protocol data objects and to process them.
	/// </summary>
	public interface IDataServerDataVisitor
	{
		void VisitLineTimeUpdateResponse(LineTimeUpdateResponse response);
		void VisitMasterTableNotAvailableResponse(MasterTableNotAvailableResponse response);
		void VisitMasterTableDataResponse(MasterTableDataResponse response);
		void VisitMasterTableCompleteResponse(MasterTableDataCompleteResponse response);
		void VisitDoMBookInfoResponse(DoMBookInfoResponse response);
		void VisitRealTimeDataFilteringResponse(RealTimeDataFilteringResponse response);

		void VisitServerFilterListRequest(ServerFilterListRequest request);
		void VisitServerPingRequest(ServerPingRequest request);
	}
}
