namespace QUAREVIA.Trader.DataAccess.DataServer.Protocol
{
	using Core.MemoryMapping;

	/// <summary>
	/// Provides an ability to produce specific Protocol Data Unit (PDU) objects 
	/// from a given binary stream.
	/// </summary>
	/// <remarks>Factory allows to check content of PDU, thus called "parse".
	/// Null pointer here is treating as parse error.
	/// </remarks>
	public interface IDataServerDataFactory
	{
		/// <summary>
		/// Checks consistency of data in stream and creates an appropriate Protocol Data Unit (or group of PDUs)
		/// </summary>
		/// <param name="token">Identifies that PDU response from server for some client message.</param>
		/// <param name="reader">A stream with a PDU protocol data.</param>
		/// <returns>An array of PDUs or null in case of inconsistence.</returns>
		IDataServerData[] CreateDataServerData(uint token, MemoryBinaryReader reader);
	}
}
