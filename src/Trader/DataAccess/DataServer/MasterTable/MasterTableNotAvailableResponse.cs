using QUAREVIA.Trader.DataAccess.DataServer.Protocol;

namespace QUAREVIA.Trader.DataAccess.DataServer.MasterTable
{
	/// <summary>
	/// The data server has no master table entry for the requested contract.
	/// </summary>
	public sealed partial class MasterTableNotAvailableResponse : BaseDataServerData
	{
		/// <summary>
		/// Carries only the token. It keeps the base IsFinalizingResponse of true, so it ends its
		/// request with no data.
		/// </summary>
		public MasterTableNotAvailableResponse(uint token)
			: base(token)
		{
		}

		public override void AcceptDataServerDataVisitor(IDataServerDataVisitor visitor)
		{
			visitor.VisitMasterTableNotAvailableResponse(this);
		}
	}
}
