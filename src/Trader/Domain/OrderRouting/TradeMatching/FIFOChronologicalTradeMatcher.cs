/*
 * Matches one account's trades first-in-first-out over a single list that holds every trade,
 * today's and historical alike. The list is built with TradeByWhenSort and keyed by each trade's
 * UniqueIdentifier. A separate set of TradeIds answers ContainsTrade, and it is filled only for
 * today's trades. ModifyTrade and DeleteTrade remove every entry with the given TransactionId from
 * both stores. Rematch then clears the matched and unmatched results and runs DoFIFOMatch over the
 * whole list.
 */
using System.Collections.Generic;
using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.Core.Logger;
using QUAREVIA.Trader.Core.Utility;
using QUAREVIA.Trader.DataAccess.Gateway;
using QUAREVIA.Trader.Domain.OrderRouting.Account;
using QUAREVIA.Trader.Domain.OrderRouting.BusinessObjects;

namespace QUAREVIA.Trader.Domain.OrderRouting.TradeMatching {
	internal sealed class FIFOChronologicalTradeMatcher : TradeMatcherBase {
		/// <summary>
		/// Holds every trade regardless of TradeType. GetInitialSetOfTrades returns a copy of it,
		/// and Rematch matches over it.
		/// </summary>
		private readonly SortingArrayList<ITradeInternal, string> _allTrades = new SortingArrayList<ITradeInternal, string>(TradeByWhenSort.Instance);
		/// <summary>
		/// Used as a set: values are always null and only the keys matter. It holds TradeIds of
		/// today's trades only, so ContainsTrade is false for historical trades.
		/// </summary>
		private readonly IDictionary<GatewayId, object> _allTradeIDs = new Dictionary<GatewayId, object>();

		public FIFOChronologicalTradeMatcher(IAccount account) : base(account) {}

		protected override IList<ITradeInternal> GetInitialSetOfTrades() {
			return CopyArrayListToArray(_allTrades);
		}

		protected override void SetInitialSetOfTrades(IEnumerable<ITrade> trades) {
			_allTrades.Clear();
			_allTradeIDs.Clear();

			// Null input leaves the matcher empty instead of failing. Both stores were already
			// cleared, so no earlier trade survives a reset.
			if (trades == null) return;

			AddTrades(trades, false);
		}

		protected override void AddTradeWithoutRematch(ITradeInternal tradeBiz) {
			_allTrades.Add(tradeBiz, tradeBiz.UniqueIdentifier);

			if (tradeBiz.TradeType == TradeType.Today) {
				try {
					// Dictionary.Add throws on a repeated TradeId. That case is only logged, and
					// the trade has already been added to _allTrades above.
					_allTradeIDs.Add(tradeBiz.TradeId, null);
				} catch (System.ArgumentException ex) {
					ComponentHome<ILogger>.GetComponent().Error(
						string.Format(
							"Matcher already processed trade with such TradeId {0}",
							tradeBiz.TradeId),
						ex);
				}
			}
		}

		protected override void RecalculateAllTrades() {
			SetAllTradesArray(GetInitialSetOfTrades());
		}

		protected override void InitializeInternalSetOfTradesWithInstrument(QUAREVIA.Trader.Domain.Instruments.Data.IInstrument instrument) {
			foreach (ITradeInternal trade in _allTrades) {
				trade.Instrument = instrument;
			}
		}

		public override void ModifyTrade(ITrade tradeBiz) {
			if (tradeBiz.TradeType != TradeType.Today) {
				throw new System.ApplicationException("Cannot modify a historical trade");
			}
			deleteTradeInternal(tradeBiz.TransactionId);
			AddTrade(tradeBiz);
			Rematch();
		}

		public override void DeleteTrade(GatewayId transactionID) {
			deleteTradeInternal(transactionID);
			CheckStillHaveManualFills(_allTrades);
			Rematch();
		}

		public override void Rematch() {
			UnmatchedTrades.Clear();
			MatchedTrades.Clear();
			DoFIFOMatch(_allTrades, UnmatchedTrades);
			RecalculateArrays();
		}

		public override bool ContainsTrade(ITrade trade) {
			return _allTradeIDs.ContainsKey(trade.TradeId);
		}

		#region Helpers

		private void deleteTradeInternal(GatewayId transactionID) {
			// The index advances only when nothing is removed, because RemoveAt shifts the next
			// entry into slot i. This removes every entry that shares the TransactionId, not just
			// the first.
			for (int i = 0; i < _allTrades.Count;) {
				ITradeInternal trade = _allTrades.GetKey(i);
				if (trade.TransactionId == transactionID) {
					_allTradeIDs.Remove(trade.TradeId);
					_allTrades.RemoveAt(i);
				} else {
					i++;
				}
			}
		}

		#endregion
	}
}
