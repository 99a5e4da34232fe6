namespace QUAREVIA.Trader.DataAccess.DataServer.Protocol
{
	/// <summary>
	/// Basic unit of communication between client and server is Protocol Data Unit (PDU). 
	/// All the information that is exchanged between two parties is encapsulated in those PDU.
	/// </summary>
	/// <remarks>
	/// Provides an ability to accept visitors for certain type of objects.
	/// </remarks>
	public interface IDataServerData
	{
		/// <summary>
		/// Token is an identificator of response. It binds response to request.
		/// </summary>
		uint Token { get; }
		/// <summary>
		/// Marks whether this PDU ends the responses for its Token.
		/// </summary>
		bool IsFinalizingResponse { get; }

		/// <summary>
		/// Method allows external visitor to traverse specific PDU.
		/// </summary>
		/// <param name="visitor">Implementation of visitor</param>
		void AcceptDataServerDataVisitor(IDataServerDataVisitor visitor);
	}
}
