/*
 * Matches trades first-in-first-out in two passes. Trades since the last statement are matched
 * against each other first, and only the rest meet historical trades. A trade with TradeType.Today
 * goes into one list and also registers its TradeId. Any other trade goes into a historical list
 * that ModifyTrade and DeleteTrade never touch. Rematch matches the intraday list alone. It then
 * merges the intraday trades left unmatched with all historical trades, sorts them by WhenForSort,
 * and matches that merged list into UnmatchedTrades.
 */
using System.Collections.Generic;
using System.Linq;
using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.Core.Logger;
using QUAREVIA.Trader.Core.Utility;
using QUAREVIA.Trader.DataAccess.Gateway;
using QUAREVIA.Trader.Domain.OrderRouting.Account;
using QUAREVIA.Trader.Domain.OrderRouting.BusinessObjects;

namespace QUAREVIA.Trader.Domain.OrderRouting.TradeMatching {
	internal sealed class FIFOIntradayAwareTradeMatcher : TradeMatcherBase {
		/// <summary>
		/// Today's trades only. These are the only trades that can be modified, deleted, or checked
		/// with ContainsTrade.
		/// </summary>
		private readonly SortingArrayList<ITradeInternal, string> _tradesSinceLastStatement = new SortingArrayList<ITradeInternal, string>(TradeByWhenSort.Instance);
		/// <summary>
		/// Trades of any TradeType other than Today. Nothing in this class removes from this list,
		/// and SetInitialSetOfTrades does not clear it.
		/// </summary>
		private readonly SortingArrayList<ITradeInternal, string> _historicalTrades = new SortingArrayList<ITradeInternal, string>(TradeByWhenSort.Instance);
		private readonly IDictionary<GatewayId, object> _allTradeIDs = new Dictionary<GatewayId, object>();

		public FIFOIntradayAwareTradeMatcher(IAccount account) : base(account) {}


		protected override IList<ITradeInternal> GetInitialSetOfTrades() {
			// Only intraday trades are returned here. Historical trades enter the full set through
			// RecalculateAllTrades instead.
			return CopyArrayListToArray(_tradesSinceLastStatement);
		}

		protected override void SetInitialSetOfTrades(IEnumerable<ITrade> trades) {
			_tradesSinceLastStatement.Clear();
			_allTradeIDs.Clear();

			if (trades == null) return;

			AddTrades(trades, false);
		}

		protected override void AddTradeWithoutRematch(ITradeInternal tradeBiz) {
			if (tradeBiz.TradeType == TradeType.Today) {
				_tradesSinceLastStatement.Add(tradeBiz, tradeBiz.UniqueIdentifier);
				try {
					_allTradeIDs.Add(tradeBiz.TradeId, null);
				} catch (System.ArgumentException ex) {
					ComponentHome<ILogger>.GetComponent().Error(
						string.Format(
							"Matcher already processed trade with such TradeId {0}",
							tradeBiz.TradeId),
						ex);
				}
			} else {
				_historicalTrades.Add(tradeBiz, tradeBiz.UniqueIdentifier);
			}
		}

		protected override void RecalculateAllTrades() {
			// Historical trades come first, followed by intraday trades, each group in its own
			// list order. The concatenation is not re-sorted.
			SetAllTradesArray(_historicalTrades.Concat(_tradesSinceLastStatement).ToList());
		}

		protected override void InitializeInternalSetOfTradesWithInstrument(QUAREVIA.Trader.Domain.Instruments.Data.IInstrument instrument) {
			foreach (ITradeInternal trade in _tradesSinceLastStatement) {
				trade.Instrument = instrument;
			}

			foreach (ITradeInternal trade in _historicalTrades) {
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
			CheckStillHaveManualFills(_tradesSinceLastStatement);
			Rematch();
		}

		public override void Rematch() {
			UnmatchedTrades.Clear();
			MatchedTrades.Clear();
			// Receives whatever the intraday-only pass leaves unmatched. That is the only intraday
			// input to the second pass.
			IList<ITradeInternal> unmatchedIntradayTrades = new List<ITradeInternal>();
			DoFIFOMatch(_tradesSinceLastStatement, unmatchedIntradayTrades);

			List<ITradeInternal> mergedList = new List<ITradeInternal>(unmatchedIntradayTrades.Count + _historicalTrades.Count);
			mergedList.AddRange(unmatchedIntradayTrades);
			mergedList.AddRange(_historicalTrades);

			// AddRange puts the intraday leftovers before all historical trades, so an older
			// historical trade would otherwise follow newer intraday ones. Sorting by WhenForSort
			// restores time order before the second match.
			mergedList.Sort(TradeDataComparer.Instance);

			DoFIFOMatch(mergedList, UnmatchedTrades);

			RecalculateArrays();
		}

		public override bool ContainsTrade(ITrade trade) {
			return _allTradeIDs.ContainsKey(trade.TradeId);
		}

		private void deleteTradeInternal(GatewayId transactionID) {
			for (int i = 0; i < _tradesSinceLastStatement.Count;) {
				ITradeInternal trade = _tradesSinceLastStatement.GetKey(i);
				if (trade.TransactionId == transactionID) {
					_allTradeIDs.Remove(trade.TradeId);
					_tradesSinceLastStatement.RemoveAt(i);
				} else {
					i++;
				}
			}
		}
		#region Helpers

		private sealed class TradeDataComparer : IComparer<ITradeInternal>
		{
			private TradeDataComparer() {}

			public int Compare(ITradeInternal lhs, ITradeInternal rhs) {
				// Orders by WhenForSort alone, earliest first. Trades with equal times compare as
				// 0.
				return System.DateTime.Compare(lhs.WhenForSort, rhs.WhenForSort);
			}

			public static readonly IComparer<ITradeInternal> Instance = new TradeDataComparer();
		}

		#endregion
	}
}
