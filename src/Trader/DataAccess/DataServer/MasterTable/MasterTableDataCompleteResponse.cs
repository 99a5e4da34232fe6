using QUAREVIA.Trader.DataAccess.DataServer.Protocol;

namespace QUAREVIA.Trader.DataAccess.DataServer.MasterTable
{
	/// <summary>
	/// Ends the master table data the data server sent for one request.
	/// </summary>
	public sealed partial class MasterTableDataCompleteResponse : BaseDataServerData
	{
		/// <summary>
		/// Keeps the base IsFinalizingResponse of true, so this answer closes its request, unlike
		/// MasterTableDataResponse.
		/// </summary>
		public MasterTableDataCompleteResponse(uint token)
			: base(token)
		{
		}

		public override void AcceptDataServerDataVisitor(IDataServerDataVisitor visitor)
		{
			visitor.VisitMasterTableCompleteResponse(this);
		}
	}
}
