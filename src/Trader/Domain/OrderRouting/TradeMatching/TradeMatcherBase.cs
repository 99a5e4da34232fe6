/*
 * Keeps the trades of one account and pairs long fills against short fills. It publishes matches,
 * matched trades, unmatched trades and all trades as separate lists. Subclasses own the underlying
 * trade set and implement Rematch. The protected MatchedTrades and UnmatchedTrades working lists,
 * which DoFIFOMatch fills, reach the public lists only when RecalculateArrays runs. Assigning
 * Instrument pushes it to every working trade and recomputes the option premium from today's
 * trades.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using QUAREVIA.Trader.DataAccess.Gateway;
using QUAREVIA.Trader.Domain.Instruments.Data;
using QUAREVIA.Trader.Domain.OrderRouting.Account;

namespace QUAREVIA.Trader.Domain.OrderRouting.TradeMatching
{
    internal abstract class TradeMatcherBase
    {
        private readonly IAccount _account;

        /// <summary>
        /// These four lists are what the public getters return. Each recalculation replaces them
        /// with new lists, so a list obtained earlier keeps its old contents.
        /// </summary>
        private IList<MatchedTrade> _matchesArray = new List<MatchedTrade>();
        private IList<ITrade> _unmatchedTradesArray = new List<ITrade>();
        private IList<ITrade> _matchedTradesArray = new List<ITrade>();
        private IList<ITrade> _allTradesArray = new List<ITrade>();

        private IInstrument _instrument;
        private bool _hasManualFills;
        private decimal? _optionPremium;
        private bool _hasPremium;

        // Represents all trades currently being matched.
        protected IList<MatchedTrade> MatchedTrades = new List<MatchedTrade>();
        protected IList<ITradeInternal> UnmatchedTrades = new List<ITradeInternal>();

        public TradeMatcherBase(IAccount account)
        {
            if (account == null)
            {
                throw new ArgumentNullException("account");
            }

            _account = account;
        }

        public abstract void Rematch();

        public abstract void ModifyTrade(ITrade updatedTradeBiz);

        public abstract void DeleteTrade(GatewayId transactionID);

        /// <summary>
        /// Returns the stored list itself, not a copy.
        /// </summary>
        public IEnumerable<ITrade> GetAllTrades()
        {
            return _allTradesArray;
        }

        public IEnumerable<MatchedTrade> GetMatches()
        {
            return _matchesArray;
        }

        public IEnumerable<ITrade> GetMatchedTrades()
        {
            return _matchedTradesArray;
        }

        public IEnumerable<ITrade> GetUnmatchedTrades()
        {
            return _unmatchedTradesArray;
        }

        /// <summary>
        /// When rematch is true, matching reruns after every single trade. Pass false to add a
        /// batch and call Rematch once at the end.
        /// </summary>
        public void AddTrades(IEnumerable<ITrade> tradeBizs, bool rematch)
        {
            foreach (var trade in tradeBizs)
            {
                AddTrade(trade, rematch);
            }
        }

        public void AddTrades(IEnumerable<ITrade> tradeBizs)
        {
            AddTrades(tradeBizs, true);
        }

        public virtual void AddTrade(ITrade tradeBiz)
        {
            AddTrade(tradeBiz, true);
        }

        public virtual void AddTrade(ITrade tradeBiz, bool rematch)
        {
            // A trade from another account is rejected with an ApplicationException before
            // anything is stored.
            if (tradeBiz.AccountId != _account.AccountId)
            {
                throw new ApplicationException(string.Format(
                    "Account ID for trade ({0}) does not match the account id for this trade matcher ({1})", tradeBiz.AccountId,
                    _account.AccountId));
            }

            // The flag is only ever raised here; it is lowered by ClearOutdatedManualFills or
            // recomputed by CheckStillHaveManualFills.
            if (!_hasManualFills && tradeBiz is ManualTrade)
            {
                _hasManualFills = true;
            }

            // The cast requires the trade to implement ITradeInternal; a plain ITrade causes an
            // InvalidCastException.
            AddTradeInternal((ITradeInternal)tradeBiz, rematch);
        }

        public IInstrument Instrument
        {
            get
            {
                return _instrument;
            }
            set
            {
                // The new instrument reaches the working lists, then the subclass's own set,
                // before the premium is recomputed, so every trade's price and multiplier are up
                // to date first.
                _instrument = value;
                foreach (var trade in MatchedTrades)
                {
                    trade.Instrument = _instrument;
                }
                foreach (var trade in UnmatchedTrades)
                {
                    trade.Instrument = _instrument;
                }
                InitializeInternalSetOfTradesWithInstrument(_instrument);

                // A premium applies only to option instruments whose metadata allows market value.
                _hasPremium = Instrument != null && Instrument.IsOptionInstrument() && Instrument.GetMetadata().CanHaveMvo;
                recalculateOptionPremium();
            }
        }

        /// <summary>
        /// Keeps every non-manual trade, plus each manual one whose date is still valid against the
        /// last statement date. It replaces the subclass's set with that list and rematches. The
        /// manual-fill flag is reset first.
        /// </summary>
        public void ClearOutdatedManualFills(DateTime lastStatementDate)
        {
            var initialTrades = GetInitialSetOfTrades();
            var tradesToKeep = new List<ITrade>();

            foreach (var trade in initialTrades)
            {
                var manualTrade = trade as ManualTrade;
                if (manualTrade == null || ManualTrade.CheckManualFillDateIsValid(manualTrade.When, lastStatementDate))
                {
                    tradesToKeep.Add(trade);
                }
            }

            var validTrades = tradesToKeep.ToArray();
            _hasManualFills = false;
            SetInitialSetOfTrades(validTrades);
            Rematch();
        }

        protected abstract IList<ITradeInternal> GetInitialSetOfTrades();

        protected abstract void SetInitialSetOfTrades(IEnumerable<ITrade> trades);

        private void recalculateMatchedTrades(IEnumerable<MatchedTrade> matched)
        {
            _matchedTradesArray = new List<ITrade>();
            foreach (var match in matched)
            {
                _matchedTradesArray.Add(match.LongTrade);
                _matchedTradesArray.Add(match.ShortTrade);
            }
        }

        private void recalculateUnmatchedTrades(IEnumerable<ITradeInternal> unmatchedTradesArrayList)
        {
            _unmatchedTradesArray = unmatchedTradesArrayList.Cast<ITrade>().ToList();
        }

        private void recalculateMatches(IEnumerable<MatchedTrade> matchedTrades)
        {
            _matchesArray = new List<MatchedTrade>(matchedTrades);
        }

        public abstract bool ContainsTrade(ITrade trade);

        protected void AddTradeInternal(ITradeInternal tradeBiz)
        {
            AddTradeInternal(tradeBiz, true);
        }

        /// <summary>
        /// The instrument is attached before storing, so the trade's price and signed multiplier
        /// are ready when matching runs.
        /// </summary>
        protected void AddTradeInternal(ITradeInternal tradeBiz, bool rematch)
        {
            tradeBiz.Instrument = _instrument;
            AddTradeWithoutRematch(tradeBiz);
            if (rematch)
            {
                Rematch();
            }
        }

        /// <summary>
        /// Pairs long and short trades in the order they arrive, first with first. Unmatched trades
        /// are cleared first, while new pairs are appended to MatchedTrades, which is not cleared
        /// here. Example: longs 5 then 3 against one short 4 give a 4-lot match. Then a 1-lot
        /// remainder copy of the first long and the untouched long 3 become unmatched.
        /// </summary>
        protected void DoFIFOMatch(IEnumerable<ITradeInternal> allTrades, IList<ITradeInternal> unmatchedTrades)
        {
            unmatchedTrades.Clear();

            var originalTradesList = new List<TradeHolder>();
            var originalTradesShort = new List<TradeHolder>();

            //fill originalTrades with copies of IN parameter without detaching references to TradeBiz objects
            foreach (var holder in allTrades)
            {
                // A trade with no long size is treated as a short.
                if (holder.LongValue > 0)
                {
                    originalTradesList.Add(new TradeHolder(holder));
                }
                else
                {
                    originalTradesShort.Add(new TradeHolder(holder));
                }
            }

            var l = 0;
            var s = 0;
            while (l < originalTradesList.Count && s < originalTradesShort.Count)
            {
                var longHolder = originalTradesList[l];
                var shortHolder = originalTradesShort[s];
                // Each step closes the smaller remaining size, so at least one index advances and
                // the loop ends.
                var minQuantity = Math.Min(longHolder.RemainingQuantity, shortHolder.RemainingQuantity);

                // Both sides of a match are resized copies, so the original trades keep their full
                // quantities.
                var newTrade = new MatchedTrade(longHolder.Trade.GetPrice(minQuantity, 0),
                    shortHolder.Trade.GetPrice(0, minQuantity)){Instrument = Instrument};

                MatchedTrades.Add(newTrade);

                longHolder.RemainingQuantity -= minQuantity;
                shortHolder.RemainingQuantity -= minQuantity;

                if (0 == longHolder.RemainingQuantity)
                {
                    l++;
                }
                if (0 == shortHolder.RemainingQuantity)
                {
                    s++;
                }
            }

            if (l < originalTradesList.Count && s < originalTradesShort.Count)
            {
                throw new ApplicationException("There are unmatched long and short trades left after matching.");
            }

            if (l < originalTradesList.Count)
            {
                for (var i = l; i < originalTradesList.Count; i++)
                {
                    var holder = originalTradesList[i];
                    // A partly matched trade is represented by a copy holding only the leftover
                    // size. A trade never touched by matching is added as is.
                    if (holder.RemainingQuantity != holder.Trade.Quantity)
                    {
                        var remainingTradeBiz = holder.Trade.GetPrice(holder.RemainingQuantity, 0);
                        remainingTradeBiz.Instrument = Instrument;
                        unmatchedTrades.Add(remainingTradeBiz);
                    }
                    else
                    {
                        unmatchedTrades.Add(holder.Trade);
                    }
                }

                // Once leftovers on the long side are handled, the method returns, since the loop
                // exhausted at least one side.
                return;
            }

            if (s < originalTradesShort.Count)
            {
                for (var i = s; i < originalTradesShort.Count; i++)
                {
                    var holder = originalTradesShort[i];
                    if (holder.RemainingQuantity != holder.Trade.Quantity)
                    {
                        var remainingTradeBiz = holder.Trade.GetPrice(0, holder.RemainingQuantity);
                        remainingTradeBiz.Instrument = Instrument;
                        unmatchedTrades.Add(remainingTradeBiz);
                    }
                    else
                    {
                        unmatchedTrades.Add(holder.Trade);
                    }
                }
            }
        }

        protected void SetAllTradesArray(IList<ITradeInternal> value)
        {
            _allTradesArray = value.Cast<ITrade>().ToList();
            recalculateOptionPremium();
        }

        private void recalculateOptionPremium()
        {
            if (Instrument != null && _hasPremium)
            {
                var priceMultiplier = Instrument.PriceMultiplier;
                // Sums over today's trades only, subtracting money spent on longs and adding it
                // for shorts, then scales by the price multiplier. Example: bought 2 at 5 (10) and
                // sold 1 at 7 (7) with multiplier 100 give (-10 + 7) × 100 = -300. Null amounts
                // are skipped by Sum.
                _optionPremium = priceMultiplier*_allTradesArray.Where(trade => trade.TradeType == TradeType.Today).Sum(trade => trade.LongValue > 0 ? -trade.AmountOfMoneySpend : trade.AmountOfMoneySpend);
            }
            else
            {
                _optionPremium = null;
            }
        }

        protected void CheckStillHaveManualFills(IEnumerable<ITradeInternal> trades)
        {
            _hasManualFills = trades.Any(trade => trade.IsManualTrade());
        }

        /// <summary>
        /// Copies the working lists into new public lists, then lets the subclass rebuild the
        /// all-trades list.
        /// </summary>
        protected void RecalculateArrays()
        {
            recalculateMatches(MatchedTrades);
            recalculateMatchedTrades(MatchedTrades);
            recalculateUnmatchedTrades(UnmatchedTrades);

            RecalculateAllTrades();
        }

        /// <summary>
        /// Returns a new list, so later changes to the source do not affect it.
        /// </summary>
        protected static IList<ITradeInternal> CopyArrayListToArray(IEnumerable<ITradeInternal> arrayList)
        {
            return arrayList.ToList();
        }

        protected abstract void RecalculateAllTrades();

        protected abstract void AddTradeWithoutRematch(ITradeInternal tradeBiz);

        public bool HasManualFills
        {
            get
            {
                return _hasManualFills;
            }
        }

        public IAccount Account
        {
            [DebuggerStepThrough]
            get
            {
                return _account;
            }
        }

        /// <summary>
        /// It is null unless an option instrument with market value is attached.
        /// </summary>
        public decimal? OptionPremium
        {
            [DebuggerStepThrough]
            get
            {
                return _optionPremium;
            }
        }

        protected abstract void InitializeInternalSetOfTradesWithInstrument(IInstrument instrument);
    }
}
