namespace QUAREVIA.Trader.DataAccess.DataServer.Protocol
{
	using DoM;

	/// <summary>
	/// The answer to a DOM request: the book of the contract when subscribing.
	/// </summary>
	public sealed partial class DoMBookInfoResponse : BaseDataServerData
	{
		/// <summary>
		/// The book may arrive with Valid false, and the answer still ends its request, because
		/// IsFinalizingResponse stays true.
		/// </summary>
		public DoMBookInfoResponse(uint token, DoMBookRawData doMBookRawData)
			: base(token)
		{
			DoMBookRawData = doMBookRawData;
		}

		public DoMBookRawData DoMBookRawData { get; private set; }

		public override void AcceptDataServerDataVisitor(IDataServerDataVisitor visitor)
		{
			visitor.VisitDoMBookInfoResponse(this);
		}
	}
}
