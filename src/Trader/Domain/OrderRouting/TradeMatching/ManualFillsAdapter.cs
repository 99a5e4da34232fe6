using System.Collections.Generic;
using System.Linq;
using QUAREVIA.Trader.DataAccess.Configuration;
using QUAREVIA.Trader.Domain.OrderRouting.Account;
using QUAREVIA.Trader.Domain.OrderRouting.Utility;
using Unity;

namespace QUAREVIA.Trader.Domain.OrderRouting.TradeMatching 
{
	/// <summary>
	/// The manual fills the trader adds to the accounts' positions, kept between runs in the ManualFills storage of the
	/// local configurator (as <see cref="ManualTradeContainer"/>s); fills of a closed statement or of an account the
	/// trader no longer has are dropped.
	/// </summary>
	internal sealed class ManualFillsAdapter : IManualFillsAdapter
	{
		private const string FILLS_VALUE_NAME = "ManualFills";

		private readonly ILocalConfigurator _localConfigurator;
		private readonly IOrderRoutingSettings _orderRoutingSettings;
		private List<ManualTradeContainer> _fills;
		/// <summary>
		/// Filled by AddFill and GetFillsForAccount. A fill loaded from storage can be removed by
		/// RemoveFill only after GetFillsForAccount has built its trade.
		/// </summary>
		private readonly Dictionary<int, ManualTradeContainer> _fillsByLocalTradeId = new Dictionary<int, ManualTradeContainer>();

		[InjectionConstructor]
		public ManualFillsAdapter(
			[Dependency("LocalConfigurator")] ILocalConfigurator localConfigurator,
			[Dependency("OrderRoutingSettings")] IOrderRoutingSettings orderRoutingSettings) {
			_localConfigurator = localConfigurator;
			_orderRoutingSettings = orderRoutingSettings;
			_localConfigurator.SupportType(StorageType.ManualFills, typeof(ManualTradeContainer[]));
		}

		/// <summary>The fills, read at first use, once the configurator has started.</summary>
		private List<ManualTradeContainer> fills {
			get {
				if (_fills == null) {
					// the configurator read its storages before the type was known: read the fills again
					_localConfigurator.ResetCache(StorageType.ManualFills);
					var savedFills = _localConfigurator.Load(StorageType.ManualFills, FILLS_VALUE_NAME) as ManualTradeContainer[];
					// Invalid stored fills are dropped on load. When nothing is stored, the list
					// starts empty.
					_fills = savedFills == null ? new List<ManualTradeContainer>() : savedFills.Where(fill => fill.IsValid()).ToList();
				}
				return _fills;
			}
		}

		public void ClearFillsForNonexistentAccounts(IEnumerable<int> accountIds) {
			var accounts = accountIds.ToList();
			// Also drops any fill that fails IsValid(), not just fills of unknown accounts.
			fills.RemoveAll(fill => !fill.IsValid(accounts));
		}

		public void AddFill(ITrade manualTrade) {
			var fill = new ManualTradeContainer(manualTrade);
			fills.Add(fill);
			_fillsByLocalTradeId[manualTrade.LocalTradeId] = fill;
		}

		public void RemoveFill(int localTradeId) {
			ManualTradeContainer fill;
			if (_fillsByLocalTradeId.TryGetValue(localTradeId, out fill)) {
				fills.Remove(fill);
				_fillsByLocalTradeId.Remove(localTradeId);
			}
		}

		public void Filter(IAccount account) {
			// Only this account's fills are removed, and only those whose fill time fails the
			// check against the account's last statement date.
			fills.RemoveAll(fill => fill.AccountID == account.AccountId && !ManualTrade.CheckManualFillDateIsValid(fill.FillTime, account.LastStatementDate));
		}

		public IEnumerable<ITrade> GetFillsForAccount(int accountId) {
			var trades = new List<ITrade>();
			foreach (var fill in fills.Where(fill => fill.AccountID == accountId)) {
				var trade = fill.GetManualTrade(_orderRoutingSettings);
				// GetManualTrade returns the same trade each time for a container, so the
				// LocalTradeId keeps pointing back to this fill.
				_fillsByLocalTradeId[trade.LocalTradeId] = fill;
				trades.Add(trade);
			}
			return trades;
		}

		public void SaveFillsCollection() {
			// The whole list is saved, replacing what was stored before.
			_localConfigurator.Save(StorageType.ManualFills, FILLS_VALUE_NAME, fills.ToArray());
		}
	}
}
