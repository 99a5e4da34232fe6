/*
 * Pairs one long trade with one short trade on the same symbol and of equal size. It computes
 * their profit or loss once an instrument is known. Setting Instrument pushes it onto both trades
 * and recalculates. UpdateTradePrice recalculates without changing the instrument.
 */
using System;
using QUAREVIA.Trader.Core.Utility;
using QUAREVIA.Trader.Domain.Instruments.Data;

namespace QUAREVIA.Trader.Domain.OrderRouting.TradeMatching 
{
	internal sealed class MatchedTrade 
	{
		public readonly ITradeInternal LongTrade;
		public readonly ITradeInternal ShortTrade;

		/// <summary>
		/// Throws ArgumentException unless both sides share FullSymbol, the long side has a
		/// positive LongValue, the short side has a positive ShortValue, and the two quantities are
		/// equal.
		/// </summary>
		public MatchedTrade(ITradeInternal longSide, ITradeInternal shortSide)
		{
			if (longSide.FullSymbol != shortSide.FullSymbol) {
				throw new ArgumentException(string.Format("longTrade is on {0}, while shortTrade is on {1}", longSide.FullSymbol, shortSide.FullSymbol));
			}
			if (longSide.LongValue <= 0) {
			    throw new ArgumentException("longSide trade must be long!");
			}
			if (shortSide.ShortValue <= 0) {
			    throw new ArgumentException("shortSide trade must be short!");
			}
			if (longSide.LongValue != shortSide.ShortValue) {
			    throw new ArgumentException(string.Format("Size must be the same, longTrade is long {0}, while shortTrade is short {1}", longSide.LongValue, shortSide.ShortValue));
			}
			LongTrade = longSide;
			ShortTrade = shortSide;
		}

		public IInstrument Instrument {
			get { return _instrument; }
			set {
				// The assignments chain right to left, so the pair and both trades end up with the
				// same instrument.
				LongTrade.Instrument = ShortTrade.Instrument = _instrument = value;
				UpdateTradePrice();
				recalculateProffitLoss();
			}
		}

		public decimal? ProfitLoss { get; private set; }
		public decimal? TrueProfitLoss { get; private set; }
		
		public string Currency {
			get {
				// Null both before an instrument is set and when its metadata currency is empty.
				if (_instrument == null) {
					return null;
				}
				string currency = _instrument.GetMetadata().Currency;
				return string.IsNullOrEmpty(currency) ? null : currency;
			}
		}

		private void recalculateProffitLoss()
		{
			if (_instrument == null) {
				return;
			}

			// Null when either side's TradePrice is null, and then ProfitLoss becomes null too.
			// Example: short at 105, long at 100, multiplier 50, size 2 gives 5 × 50 × 2 = 500.
			decimal? preLastValue = ShortTrade.TradePrice - LongTrade.TradePrice;

			decimal? lastValue = preLastValue == null ? (decimal?) null : (preLastValue.Value * _instrument.PriceMultiplier);

			ProfitLoss = lastValue == null ? (decimal?) null : (lastValue.Value * ShortTrade.ShortValue);
			// Same formula applied to the initial prices, so it ignores any later change to
			// TradePrice.
			TrueProfitLoss = (ShortTrade.InitialTradePrice - LongTrade.InitialTradePrice) * _instrument.PriceMultiplier * ShortTrade.ShortValue;
		}

		public void UpdateTradePrice() {
			recalculateProffitLoss();
		}

		#region Implementation

		private IInstrument _instrument;

		#endregion
	}
}
