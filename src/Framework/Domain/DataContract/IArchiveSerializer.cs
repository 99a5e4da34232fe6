namespace QUAREVIA.Framework.Domain.DataContract
{
	/// <summary>
	/// Archive is packing classes with IArchiveSerializer implementation
	/// </summary>
	public interface IArchiveSerializer<T>
	{
		/// <summary>
		/// Deserialize must read back exactly what Serialize wrote, field by field and in the same
		/// order.
		/// </summary>
		void Serialize(IBitWriter archive, T objectToSerialize);
		T Deserialize(IBitReader archive);
	}
}
