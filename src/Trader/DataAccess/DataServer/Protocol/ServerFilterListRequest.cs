namespace QUAREVIA.Trader.DataAccess.DataServer.Protocol
{
	/// <summary>
	/// The data server asks the client for its filter list (the contracts it is subscribed to), e.g. after the
	/// server lost it: the client subscribes again.
	/// </summary>
	public sealed partial class ServerFilterListRequest : BaseDataServerData
	{
		public ServerFilterListRequest(uint token)
			: base(token)
		{
		}

		/// <summary>
		/// Never finalizing: the server sends this on its own, not as the last answer to a client
		/// request.
		/// </summary>
		public override bool IsFinalizingResponse
		{
			get { return false; }
		}

		public override void AcceptDataServerDataVisitor(IDataServerDataVisitor visitor)
		{
			visitor.VisitServerFilterListRequest(this);
		}
	}
}
