using System;

namespace QUAREVIA.Framework.Core.ComponentsContract
{
	/// <summary>
	/// Creates objects by type. Passing no arguments means the chosen constructor must be one that
	/// takes none.
	/// </summary>
	public interface IComponentManager
	{
		/// <summary>
		/// Instantiates a concrete implementation of the specified type.
		/// Any parameters you specify will be passed to the constructor of choice
		/// </summary>
		TObject CreateObject<TObject>(params object[] inputParameters);
		/// <summary>
		/// Instantiates a concrete implementation of the specified type.
		/// Any parameters you specify will be passed to the constructor of choice
		/// </summary>
		object CreateObject(Type objectType, params object[] inputParameters);
	}
}
