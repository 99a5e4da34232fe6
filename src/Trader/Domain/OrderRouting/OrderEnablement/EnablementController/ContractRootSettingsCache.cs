/*
 * Stores contract root settings text through the ILocalConfigurator component under the
 * ContractRootSettings storage type, next to a version marker, and reads both back. A save writes
 * the version first, then the data, then clears the configurator's cached data for that storage
 * type. A reader should check HasValidVersion before loading, so that text written under another
 * CURRENT_VERSION_VALUE is not parsed. Every method does nothing, returns null or returns false
 * when no ILocalConfigurator is configured.
 */
using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.DataAccess.Configuration;

namespace QUAREVIA.Trader.Domain.OrderRouting.OrderEnablement.EnablementController
{
	public static class ContractRootSettingsCache
	{
		public static void SaveContractRootSettingsIntoCache(string contractRootSettings)
		{
			if (ComponentHome<ILocalConfigurator>.IsComponentConfigured())
			{
				ILocalConfigurator configurator = ComponentHome<ILocalConfigurator>.GetComponent();
				configurator.Save(StorageType.ContractRootSettings, VERSION_SECTION, CURRENT_VERSION_VALUE);
				configurator.Save(StorageType.ContractRootSettings, ENABLEMENTS_SECTION, contractRootSettings);
				configurator.ClearCachedData(StorageType.ContractRootSettings);
			}
		}

		public static string ReadContractRootSettingsFromCache()
		{
			if (!ComponentHome<ILocalConfigurator>.IsComponentConfigured())
			{
				return null;
			}

			// The "as string" cast yields null when nothing is stored or the stored value is not a
			// string, so callers must handle null as well as empty text.
			return ComponentHome<ILocalConfigurator>.GetComponent().Load(
					StorageType.ContractRootSettings, ENABLEMENTS_SECTION) as string;
		}

		public static bool HasValidVersion()
		{
			if (!ComponentHome<ILocalConfigurator>.IsComponentConfigured())
			{
				return false;
			}
			var version = ComponentHome<ILocalConfigurator>.GetComponent().Load(StorageType.ContractRootSettings, VERSION_SECTION) as string;
			// A missing version loads as null and compares unequal, so data saved with no version
			// marker counts as invalid.
			return version == CURRENT_VERSION_VALUE;
		}

		#region Constants and static fields

		private const string ENABLEMENTS_SECTION = "ContractRootSettings";
		private const string VERSION_SECTION = "ContractRootSettingsVersion";
		//! Important!! Update version when info. value type or structure is changed.
		private const string CURRENT_VERSION_VALUE = "5.0";

		#endregion
	}
}
