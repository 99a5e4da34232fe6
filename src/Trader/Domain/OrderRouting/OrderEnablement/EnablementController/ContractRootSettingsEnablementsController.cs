/*
 * Keeps contract root settings keyed by root name, filled either from gateway query responses or
 * from the local cache, and answers lookups by symbol. The base class drives the request; each
 * response chunk is parsed, default settings are dropped, the first setting seen for a name is
 * kept, and the accepted settings are appended as tabulated text to DataForCache. SaveCache later
 * writes that text through ContractRootSettingsCache, and InitializeFromCache rebuilds the
 * dictionary from it with the same filtering.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.Core.Logger;
using QUAREVIA.Trader.DataAccess.Gateway.Protocol;
using QUAREVIA.Trader.DataAccess.Gateway.Protocol.Enablements;
using QUAREVIA.Trader.DataAccess.Gateway.Protocol.Enablements.Responses;

namespace QUAREVIA.Trader.Domain.OrderRouting.OrderEnablement.EnablementController
{
	sealed class ContractRootSettingsEnablementsController : EnablementsControllerBase
	{
		public void RequestEnablements() { RequestEnablementsBase(); }

		internal Dictionary<string, ContractRootSetting> ContractRootSettings { [DebuggerStepThrough] get { return _contractRootSettings; } }

		public ContractRootSetting GetContractRootSettingForSymbol(string symbol)
		{
			// While the status is Generated, the default setting is returned whatever the
			// dictionary holds.
			if (Status == EnablementsManagerStatus.Generated) { return ContractRootSetting.Default; }

			// Lookups use the base symbol from RequestedSymbolsCache, so every symbol sharing a
			// base symbol gets the same setting; an unknown base gets the default.
			string baseSymbol = RequestedSymbolsCache.GetBaseSymbol(symbol);
			ContractRootSetting contractRootSetting;
			if (!ContractRootSettings.TryGetValue(baseSymbol, out contractRootSetting))
			{
				return ContractRootSetting.Default;
			}
			return contractRootSetting;
		}

		#region Base realization of requesting enablements by type

		protected override void OnClearData()
		{
			_contractRootSettings.Clear();
		}

		protected override C2SQueryMessage CreateQuery()
		{
			return new ContractRootSettingsQuery();
		}

		protected override bool ProcessEnablementsFromGateway(S2CQueryResponse queryResponseMessage)
		{
			var allContractRootSettingsFromGateway = new ContractRootSettingsResponse(queryResponseMessage.DList);
			ContractRootSetting[] acceptedSettings = allContractRootSettingsFromGateway
				.ParseData().Where(setting => setting.IsNotDefault()).ToArray();
			foreach (ContractRootSetting setting in acceptedSettings)
			{
				// Duplicate root names, within a chunk or across chunks, keep the first setting
				// and ignore later ones.
				if (!_contractRootSettings.ContainsKey(setting.ContractRootName))
				{
					_contractRootSettings.Add(setting.ContractRootName, setting);
				}
			}
			// All accepted settings of the chunk go into the cache text, including duplicates that
			// the dictionary ignored.
			ContractRootSettingsResponse.ToTabulatedData(acceptedSettings, DataForCache);

			// Returns true only for the final chunk of the response.
			return queryResponseMessage.IsLastChunk();
		}

		#endregion

		protected override bool InitializeFromCache() { return readFromCache(); }

		private bool readFromCache()
		{
			// A version mismatch returns false without logging; only a valid version with missing
			// or empty text is logged as an error.
			if (!ContractRootSettingsCache.HasValidVersion()) { return false; }

			string enablements = ContractRootSettingsCache.ReadContractRootSettingsFromCache();
			if (string.IsNullOrEmpty(enablements))
			{
				ComponentHome<ILogger>.GetComponent().Error("Cannot read contract root settings from cache.");
				return false;
			}

			var contractRootSettingsResponse = new ContractRootSettingsResponse(enablements);
			foreach (ContractRootSetting setting in contractRootSettingsResponse.ParseData())
			{
				if (setting.IsNotDefault() && !_contractRootSettings.ContainsKey(setting.ContractRootName))
				{
					_contractRootSettings.Add(setting.ContractRootName, setting);
				}
			}
			return true;
		}

		protected override void SaveCache()
		{
			// Writes everything accumulated in DataForCache as one string, replacing the
			// previously stored text.
			ContractRootSettingsCache.SaveContractRootSettingsIntoCache(DataForCache.ToString());
		}

		private readonly Dictionary<string, ContractRootSetting> _contractRootSettings = new Dictionary<string, ContractRootSetting>();
	}
}
