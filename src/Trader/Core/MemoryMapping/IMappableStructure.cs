namespace QUAREVIA.Trader.Core.MemoryMapping
{
	/// <summary>
	/// Simplifies casting binary data to structures. Primarily used within BinaryMappedStreamReader.
	/// Can be applied to A) simple classes that contain only (presumably public) fields and do not have any methods defined; 
	/// B) complex classes with their methods that implement "heavy logic" but contain a nested struct that aggregates _all_ the class fields;
	/// </summary>
	public interface IMappableStructure
	{
		/// <summary>
		/// Size of structure in bytes
		/// </summary>
		int StructureSize { get; }

		/// <summary>
		/// Method should copy content of memory to structure fields as is without any conversion or validation
		/// </summary>
		/// <param name="pointer">pointer to memory stream</param>
		unsafe void CastStructure(byte* pointer);
	}
}
