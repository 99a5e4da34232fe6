namespace QUAREVIA.Trader.Core.MemoryMapping
{
	/// <summary>
	/// Simplifies validation data into structures. Primarily used within BinaryMappedStreamReader after cast from byte[].
	/// </summary>
	public interface IValidatedStructure
	{
		/// <summary>
		/// Method uses a content of array to perform additional work with structure fields: conversion, validation and so on.
		/// Contents of array may be changed due to struture fields are conversed from foreign format (endness, for example).
		/// </summary>
		void Validate(byte[] array);
	}
}
