namespace QUAREVIA.Trader.Core.MemoryMapping
{
	using System.IO;

	/// <summary>
	/// Provides an ability to store structures in MemoryStreams any way object wants.
	/// </summary>
	public interface IStructureSerializer
	{
		/// <summary>
		/// Write structure to specified memory stream
		/// </summary>
		/// <param name="destination">Storage to be filled with sentence</param>
		void Serialize(MemoryStream destination);

		/// <summary>
		/// Size in bytes that is known in advance and do not varies depending of fields values
		/// </summary>
		int StructureSize { get; }
	}
}
