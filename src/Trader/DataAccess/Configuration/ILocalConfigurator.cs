namespace QUAREVIA.Trader.DataAccess.Configuration
{
	using System;
	using System.Collections;

	/// <summary>
	/// Identifies which configuration will be used
	/// </summary>
	public enum StorageType
	{
		/// <summary>
		/// Members take implicit values 0 to 5 in declaration order. Inserting or reordering a
		/// member renumbers those after it, which matters wherever the numeric value is stored or
		/// compared. Each member selects its own storage: GetFullFileName resolves one file per
		/// member, and ResetCache, ClearCachedData and SupportType each act on a single member.
		/// </summary>
		PersonalLocal,
		ManualFills,
		CachedEnablements,
		AllowedInstruments,
		OrderPlacement,
		/// <summary>
		/// Last member. A storage type added after it leaves the existing numbers unchanged.
		/// </summary>
		ContractRootSettings
	}

	/// <summary>
	/// Provides functionality to save and to load objects from local configuration
	/// </summary>
	[Core.ComponentFramework.ComponentName("LocalConfigurator")]
	public interface ILocalConfigurator
	{
		/// <summary>
		/// Saves a value to the local configuration storage
		/// </summary>
		/// <param name="type">Identifies a local storage to save the value</param>
		/// <param name="valueName">The name of the value which is saved</param>
		/// <param name="valueData">The value data to save in the storage</param>
		void Save(StorageType type, string valueName, object valueData);

		/// <summary>
		/// Saves a value to the local configuration storage
		/// </summary>
		/// <param name="type">Identifies a local storage to save the value</param>
		/// <param name="valueName">The name of the value which is saved</param>
		/// <param name="valueData">The value data to save in the storage</param>
		/// <param name="suppressException">Defines whether is it necessary to save the value ignoring possible error or not</param>
		void Save(StorageType type, string valueName, object valueData, bool suppressException);

		/// <summary>
		/// Save a set of values to the local configuration storage
		/// </summary>
		/// <param name="type">Identifies a local storage to save the values</param>
		/// <param name="list">List of value names and value data to save in the storage</param>
		/// <param name="suppressException">Defines whether is it necessary to save the values ignoring possible error or not</param>
		void Save(StorageType type, IDictionary list, bool suppressException);
		
		/// <summary>
		/// Loads a value from local storage
		/// </summary>
		/// <param name="type">Identifies a local storage to load values from</param>
		/// <param name="valueName">The name of the value to load</param>
		/// <returns>The value data</returns>
		object Load(StorageType type, string valueName);

		/// <summary>
		/// Loads a value from local storage
		/// </summary>
		/// <param name="type">Identifies a local storage to load values from</param>
		/// <param name="valueName">The name of the value to load</param>
		/// <param name="suppressException">Defines whether is it necessary to load
		/// the value ignoring possible error or not</param>
		/// <returns>The value data</returns>
		object Load(StorageType type, string valueName, bool suppressException);

		/// <summary>
		/// Removes a value from the local configuration storage
		/// </summary>
		/// <param name="type">Identifies a local storage to save the value</param>
		/// <param name="valueName">The name of the value which should be removed</param>
		void Remove(StorageType type, string valueName);

		/// <summary>
		/// Clears local configuration cache used in case of downloading to the cache
		/// </summary>
		/// <param name="type">The type of the storage to clear</param>
		void ClearCachedData(StorageType type);

		/// <summary>
		/// Allow specific storage type to store specific objects
		/// </summary>
		/// <param name="type">The type of the storage to allow</param>
		/// <param name="objectType">Type of objects to be stored</param>
		void SupportType(StorageType type, Type objectType);

		/// <summary>
		/// Reinitialize storage type cache by reading data from file
		/// </summary>
		/// <param name="type">The type of the storage which cache should be reseted</param>
		void ResetCache(StorageType type);

		/// <summary>
		/// Reinitialize all storages by reading data from files
		/// </summary>
		void Reset();

		/// <summary>
		/// Returns local configuration storage file full name
		/// </summary>
		/// <param name="type">Identifies a local storage see <see cref="StorageType"/></param>
		/// <returns>Full file name</returns>
		string GetFullFileName(StorageType type);
	}
}
