namespace QUAREVIA.Trader.DataAccess.DataServer.Protocol
{
	/// <summary>
	/// A ping of the data server (not bound to a request); <see cref="Packet"/> is the packet as received.
	/// </summary>
	public sealed class ServerPingRequest : BaseDataServerData
	{
		/// <summary>
		/// Token 0, as a ping answers no request. The array reference is kept, not copied.
		/// </summary>
		public ServerPingRequest(byte[] packet)
			: base(0)
		{
			Packet = packet;
		}

		public byte[] Packet { get; private set; }

		public override bool IsFinalizingResponse
		{
			get { return false; }
		}

		public override void AcceptDataServerDataVisitor(IDataServerDataVisitor visitor)
		{
			visitor.VisitServerPingRequest(this);
		}
	}
}
