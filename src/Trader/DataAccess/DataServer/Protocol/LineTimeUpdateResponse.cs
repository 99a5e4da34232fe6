using System;

namespace QUAREVIA.Trader.DataAccess.DataServer.Protocol
{
	/// <summary>
	/// The current time of the data line (UTC), the answer to the line time update request of the logon.
	/// </summary>
	public sealed partial class LineTimeUpdateResponse : BaseDataServerData
	{
		public LineTimeUpdateResponse(uint token, DateTime timeStamp)
			: base(token)
		{
			TimeStamp = timeStamp;
		}

		/// <summary>
		/// Only the constructor sets the time stamp, so a response keeps the value it was created
		/// with.
		/// </summary>
		public DateTime TimeStamp { get; private set; }

		public override void AcceptDataServerDataVisitor(IDataServerDataVisitor visitor)
		{
			visitor.VisitLineTimeUpdateResponse(this);
		}
	}
}
