namespace QUAREVIA.Framework.Domain.DataContract
{
	/// <summary>
	/// Not System.Runtime.Serialization.ISerializable; qualify the name where both namespaces are
	/// imported.
	/// </summary>
	public interface ISerializable
	{
		/// <returns>Could return null - in that case DataWarehouse will not process this object and will not pass it to Gateways</returns>
		IBitWriter Serialize(byte version);
		/// <param name="reader"><c>null</c> means that DataWarehouse couldn't (or don't want to) deserialize this object</param>
		void Deserialize(byte version, IBitReader reader);
	}
}
