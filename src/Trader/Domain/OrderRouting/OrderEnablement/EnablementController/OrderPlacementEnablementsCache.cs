/*
 * Stores order placement enablement text through the ILocalConfigurator component under the
 * OrderPlacement storage type, together with its own version marker. Saving writes the version,
 * then the text, then clears the configurator's cached data for that storage type.
 * IsStoredEnablementsHasValidVersion lets a reader reject text saved under a different
 * CURRENT_VERSION_VALUE. Without a configured ILocalConfigurator, saving does nothing, reading
 * returns null and the version check returns false.
 */
using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.DataAccess.Configuration;

namespace QUAREVIA.Trader.Domain.OrderRouting.OrderEnablement.EnablementController
{
	public static class OrderPlacementEnablementsCache
	{
		public static void SaveOrderEnablementsIntoCache(string enablements)
		{
			if (ComponentHome<ILocalConfigurator>.IsComponentConfigured())
			{
				ILocalConfigurator configurator = ComponentHome<ILocalConfigurator>.GetComponent();
				configurator.Save(StorageType.OrderPlacement, VERSION_SECTION, CURRENT_VERSION_VALUE);
				configurator.Save(StorageType.OrderPlacement, ENABLEMENTS_SECTION, enablements);
				configurator.ClearCachedData(StorageType.OrderPlacement);
			}
		}

		public static string ReadOrderEnablementsFromCache()
		{
			if (!ComponentHome<ILocalConfigurator>.IsComponentConfigured())
			{
				return null;
			}

			// Returns null when nothing is stored or the stored value is not a string.
			return ComponentHome<ILocalConfigurator>.GetComponent().Load(
					StorageType.OrderPlacement, ENABLEMENTS_SECTION) as string;
		}

		public static bool IsStoredEnablementsHasValidVersion()
		{
			if (!ComponentHome<ILocalConfigurator>.IsComponentConfigured())
			{
				return false;
			}
			var version = ComponentHome<ILocalConfigurator>.GetComponent().Load(
					StorageType.OrderPlacement, VERSION_SECTION) as string;
			// A missing version is null and fails the comparison, so unversioned data is treated
			// as invalid.
			return version == CURRENT_VERSION_VALUE;
		}

		#region Constants

		private const string ENABLEMENTS_SECTION = "OrderPlacement";
		private const string VERSION_SECTION = "OrderPlacementVersion";
		//! Important!! Update version when info. value type or structure is changed.
		private const string CURRENT_VERSION_VALUE = "4.1";

		#endregion
	}
}
