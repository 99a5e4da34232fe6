namespace QUAREVIA.Trader.DataAccess.DataServer.Protocol
{
	/// <summary>
	/// The data server's acknowledgement of a real-time data filtering request.
	/// </summary>
	public sealed partial class RealTimeDataFilteringResponse : BaseDataServerData
	{
		/// <summary>
		/// Carries only the token of the request it answers. IsFinalizingResponse is left to the
		/// base class.
		/// </summary>
		public RealTimeDataFilteringResponse(uint token)
			: base(token)
		{
		}

		public override void AcceptDataServerDataVisitor(IDataServerDataVisitor visitor)
		{
			visitor.VisitRealTimeDataFilteringResponse(this);
		}
	}
}
