/*
 * Supplies an empty body for each Visit method of IDataServerDataVisitor, so a subclass overrides
 * only the messages it handles. A message's AcceptDataServerDataVisitor calls the matching method
 * here, and any kind not overridden falls through to a no-op.
 */
namespace QUAREVIA.Trader.DataAccess.DataServer.Protocol
{
	using DataServer.MasterTable;

	/// <summary>
	/// A visitor that ignores every message it does not override.
	/// </summary>
	public abstract class BaseDataServerDataVisitor : IDataServerDataVisitor
	{
		public virtual void VisitLineTimeUpdateResponse(LineTimeUpdateResponse response) { }
		public virtual void VisitMasterTableNotAvailableResponse(MasterTableNotAvailableResponse response) { }
		public virtual void VisitMasterTableDataResponse(MasterTableDataResponse response) { }
		public virtual void VisitMasterTableCompleteResponse(MasterTableDataCompleteResponse response) { }
		public virtual void VisitDoMBookInfoResponse(DoMBookInfoResponse response) { }
		public virtual void VisitRealTimeDataFilteringResponse(RealTimeDataFilteringResponse response) { }

		/// <summary>
		/// The server starts these messages itself. Neither is finalizing, and a ping always
		/// carries token 0.
		/// </summary>
		public virtual void VisitServerFilterListRequest(ServerFilterListRequest request) { }
		public virtual void VisitServerPingRequest(ServerPingRequest request) { }
	}
}
