using System.Collections.Generic;
using QUAREVIA.Trader.DataAccess.DataServer.Protocol;
using QUAREVIA.Trader.DataAccess.DataServer.Protocol.MasterTable;

namespace QUAREVIA.Trader.DataAccess.DataServer.MasterTable
{
	/// <summary>
	/// The master table entries (contracts and commodities) the data server sent for one request; more may
	/// follow until <see cref="MasterTableDataCompleteResponse"/>.
	/// </summary>
	public sealed partial class MasterTableDataResponse : BaseDataServerData
	{
		public MasterTableDataResponse(uint token, IList<IMasterTableData> masterTableData)
			: base(token)
		{
			MasterTableData = masterTableData;
		}

		/// <summary>
		/// One request may get several of these. False keeps the request open until
		/// MasterTableDataCompleteResponse arrives, which stays finalizing.
		/// </summary>
		public override bool IsFinalizingResponse
		{
			get { return false; }
		}

		public IList<IMasterTableData> MasterTableData { get; private set; }

		public override void AcceptDataServerDataVisitor(IDataServerDataVisitor visitor)
		{
			visitor.VisitMasterTableDataResponse(this);
		}
	}
}
