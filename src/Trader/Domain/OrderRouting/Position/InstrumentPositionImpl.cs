/*
 * Tracks one account's holding in one gateway symbol. Trades are kept in a swappable trade
 * matcher, and long and short totals are summed from them. Every assignment to NetPosition
 * recalculates profit/loss, average price, money on unmatched trades and yesterday OTE, and raises
 * change notifications when the net value moves. Instrument resolution is requested at
 * construction, and its callback attaches the instrument and triggers a full rematch. After
 * Release, the owner's handlers are no longer called.
 */
namespace QUAREVIA.Trader.Domain.OrderRouting.Position
{
  using System.Collections.Generic;
  using System.Linq;
  using QUAREVIA.Trader.Core.ComponentFramework;
  using QUAREVIA.Trader.Core.Exceptions;
  using QUAREVIA.Trader.Core.Logger;
  using QUAREVIA.Trader.Core.Utility;
  using QUAREVIA.Trader.DataAccess.DataServer.Price;
  using QUAREVIA.Trader.DataAccess.Gateway;
  using QUAREVIA.Trader.DataAccess.SessionManager;
  using QUAREVIA.Trader.Domain.Instruments.Data;
  using QUAREVIA.Trader.Domain.Instruments.Data.Metadata;
  using QUAREVIA.Trader.Domain.Instruments.Subscription;
  using QUAREVIA.Trader.Domain.OrderRouting.Account;
  using QUAREVIA.Trader.Domain.OrderRouting.TradeMatching;

  internal sealed class InstrumentPositionImpl : IInstrumentPositionInternal
  {
    private readonly IAccount _account;

    private readonly string _fullGatewayName;

    private readonly string
      _id;

    private System.Action<IInstrumentPosition>
      _positionChangeHandler;

    private System.Action<IInstrumentPosition>
      _instrumentChangeHandler;

    private TradeMatcherBase
      _tradeMatcher;

    /// <summary>
    /// Latch so the overflow message is logged once each time the net position rises above
    /// int.MaxValue; it is cleared when the value falls back.
    /// </summary>
    private bool _isNetPositionOverflow;

    private long _netPosition;

    private bool _resolutionComplete;

    private IInstrument
      _instrument;

    private bool
      _subscribedToStateChange;

    /// <summary>
    /// Sentinel that differs from any real settlement, so the first settlement seen always triggers
    /// a trade price update.
    /// </summary>
    private decimal
      _lastYesterdaySettlementPrice = decimal.MinValue;

    public InstrumentPositionImpl(
      string gatewaySymbolName,
      IAccount account,
      TradeMatcherBase tradeMatcher,
      System.Action<IInstrumentPosition> positionChangeHandler,
      System.Action<IInstrumentPosition> instrumentChangeHandler,
      ISubscriptionManager subscriptionManager)
    {
      QUAREVIAUtils.VerifyArgumentNotNullOrEmpty(gatewaySymbolName, "gatewaySymbolName");
      QUAREVIAUtils.VerifyArgumentNotNull(account, "account");
      QUAREVIAUtils.VerifyArgumentNotNull(positionChangeHandler, "positionChangeHandler");
      QUAREVIAUtils.VerifyArgumentNotNull(instrumentChangeHandler, "instrumentChangeHandler");
      QUAREVIAUtils.VerifyArgumentNotNull(subscriptionManager, "subscriptionManager");
      QUAREVIAUtils.VerifyArgumentNotNull(tradeMatcher, "tradeMatcher");
      _account = account;
      _fullGatewayName = gatewaySymbolName;
      // The object hash code makes instances with the same account and symbol usually get
      // different ids; hash codes are not guaranteed unique.
      _id = _account.AccountId + _fullGatewayName + GetHashCode();
      _positionChangeHandler = positionChangeHandler;
      _instrumentChangeHandler = instrumentChangeHandler;
      _tradeMatcher = tradeMatcher;
      // Kept last so every field is assigned even if the callback runs before the constructor
      // returns.
      subscriptionManager.ProcessInstrumentResolutionRequest(_fullGatewayName, processInstrumentResolution, SymbolNameFormat.Gateway);
    }

    public event System.Action<IInstrumentPosition> NetPositionChanged;

    /// <summary>
    /// Raised with the current instrument, which is null after a failed resolution or a metadata
    /// error.
    /// </summary>
    public event System.Action<IInstrument> InstrumentMetadataChanged;

    public IAccount Account => _account;

    public string UniqueIdentifier => _id;

    public string FullSymbol => _fullGatewayName;

    public decimal? AveragePrice { get; private set; }

    public decimal? ProfitLoss { get; private set; }

    public decimal? TrueProfitLoss { get; private set; }

    public long TotalLongValue { get; private set; }

    public long TotalShortValue { get; private set; }

    public decimal? AmountOfMoneyOnUnmatchedTrades { get; private set; }

    public decimal? TrueAmountOfMoneyOnUnmatchedTrades { get; private set; }

    public decimal? YesterdayOTE { get; private set; }

    public bool PositionOpen => NetPosition != 0;

    public long NetPosition
    {
      get => _netPosition;
      // Profit/loss and average price are recalculated on every assignment, even an unchanged one.
      // Events fire only on a change, and only after recalculation, so listeners read current
      // values.
      private set
      {
        if (_netPosition != value)
        {
          _netPosition = value;
          checkAndLogPositionQuantityOverflow();
          calculateProfitLossAndAveragePrice();
          onNetPositionChanged();
          return;
        }

        calculateProfitLossAndAveragePrice();
      }
    }

    public bool HasManualFills => _tradeMatcher.HasManualFills;

    /// <summary>
    /// Based on the summed values, not on the matcher's trade list.
    /// </summary>
    public bool HasTrades => TotalShortValue != 0 || TotalLongValue != 0;

    public bool HasAveragePriceTrade { get; private set; }

    /// <summary>
    /// Uses the instrument's metadata currency, then the first stored trade's currency symbol;
    /// returns null when neither is available.
    /// </summary>
    public string Currency
    {
      get
      {
        string currency;
        if (Instrument != null)
        {
          currency = Instrument.GetMetadata().Currency;
          if (!string.IsNullOrEmpty(currency))
          {
            return currency;
          }
        }

        var trade = _tradeMatcher.GetAllTrades().FirstOrDefault();
        if (trade != null)
        {
          return trade.CurrencySymbol;
        }

        return null;
      }
    }

    public IInstrument Instrument => _instrument;

    /// <summary>
    /// Turns false again while the instrument is re-resolving, even after the first callback has
    /// run.
    /// </summary>
    public bool ResolutionComplete => _resolutionComplete && (Instrument == null || !Instrument.ReresolveInProgress);

    public string ShortSymbol
    {
      get
      {
        if (Instrument != null)
        {
          return Instrument.GetMetadata().DisplayName;
        }

        return FullSymbol;
      }
    }

    public IEnumerable<ITrade> GetMatchedTrades()
    {
      return _tradeMatcher.GetMatchedTrades();
    }

    public IEnumerable<ITrade> GetUnmatchedTrades()
    {
      return _tradeMatcher.GetUnmatchedTrades();
    }

    /// <summary>
    /// Returns zero when there is no option premium, and null when there is a premium but
    /// profit/loss is unknown. Example: premium 500, profit/loss 120 gives 380.
    /// </summary>
    public decimal? CalculateOptionPremiumMinusProfitLoss()
    {
      var optionPremium = _tradeMatcher.OptionPremium;
      if (!optionPremium.HasValue)
      {
        return decimal.Zero;
      }

      if (optionPremium.HasValue && ProfitLoss.HasValue)
      {
        return optionPremium - ProfitLoss;
      }

      return null;
    }

    /// <summary>
    /// Moves all stored trades into the new matcher, rematches them, and then recomputes totals. A
    /// changed net position has already raised notifications through the setter. Otherwise the
    /// snapshots taken before recalculation decide whether to notify.
    /// </summary>
    public void ChangeTradeMatcher(TradeMatcherBase tradeMatcher)
    {
      QUAREVIAUtils.VerifyArgumentNotNull(tradeMatcher, "tradeMatcher");
      if (_tradeMatcher != null)
      {
        // Added unmatched, because the single Rematch below matches the whole set at once.
        tradeMatcher.AddTrades(_tradeMatcher.GetAllTrades(), false);
      }

      if (Instrument != null)
      {
        tradeMatcher.Instrument = Instrument;
      }

      _tradeMatcher = tradeMatcher;
      var oldPosition = NetPosition;
      _tradeMatcher.Rematch();
      var currentProfitLoss = ProfitLoss;
      var currentTrueProfitLoss = TrueProfitLoss;
      var currentAvgPrice = AveragePrice;
      var currentAmount = AmountOfMoneyOnUnmatchedTrades;
      var currentTrueAmount = TrueAmountOfMoneyOnUnmatchedTrades;
      recalculateTotalLongAndShortValuesAndNetPosition();
      if (oldPosition != NetPosition)
      {
        return;
      }

      if (currentProfitLoss != ProfitLoss || currentTrueProfitLoss != TrueProfitLoss || currentAvgPrice != AveragePrice || currentAmount != AmountOfMoneyOnUnmatchedTrades || currentTrueAmount != TrueAmountOfMoneyOnUnmatchedTrades)
      {
        onNetPositionChanged();
      }
    }

    /// <summary>
    /// Does nothing when no manual trade has this local id.
    /// </summary>
    public void DeleteManualFill(int localTradeId)
    {
      var manualFill = _tradeMatcher.GetAllTrades().FirstOrDefault(trade => trade.IsManualTrade() && trade.LocalTradeId == localTradeId);
      if (manualFill == null)
      {
        return;
      }

      DeleteTrade(manualFill.TransactionId);
    }

    /// <summary>
    /// Totals are rebuilt from scratch because the incremental update only supports additions.
    /// </summary>
    public void DeleteTrade(GatewayId transactionId)
    {
      _tradeMatcher.DeleteTrade(transactionId);
      recalculateTotalLongAndShortValuesAndNetPosition();
    }

    /// <summary>
    /// Matches immediately and adds the trade's values to the running totals. The subscription
    /// check comes afterwards because the first trade can enable the StateArrived subscription.
    /// </summary>
    public void ProcessTrade(ITrade trade)
    {
      if (addTrade(trade, true))
      {
        updateTotalLongAndShort(trade);
        calculateNetPosition();
      }

      checkInstrumentStateChangeSubscription();
    }

    /// <summary>
    /// Adds a batch without matching and then rematches once. If every trade is a skipped
    /// duplicate, nothing is rematched or recalculated.
    /// </summary>
    public void ProcessTrades(IEnumerable<ITrade> trades)
    {
      var needRematch = false;
      foreach (var trade in trades)
      {
        if (addTrade(trade, false))
        {
          needRematch = true;
          updateTotalLongAndShort(trade);
        }
      }

      if (needRematch)
      {
        _tradeMatcher.Rematch();
        calculateNetPosition();
      }

      checkInstrumentStateChangeSubscription();
    }

    /// <summary>
    /// Moves the StateArrived subscription from the old instrument to the new one, but attaches it
    /// only when trades exist. MetadataChanged is wired by the callers.
    /// </summary>
    private void setInstrument(IInstrument instrument)
    {
      if (_instrument != null)
      {
        _instrument.StateArrived -= processInstrumentStateArrived;
        _subscribedToStateChange = false;
      }

      _instrument = instrument;
      if (_instrument != null && HasTrades)
      {
        _instrument.StateArrived += processInstrumentStateArrived;
        _subscribedToStateChange = true;
      }

      _tradeMatcher.Instrument = instrument;
    }

    /// <summary>
    /// Covers an instrument that was set before any trades arrived.
    /// </summary>
    private void checkInstrumentStateChangeSubscription()
    {
      if (_subscribedToStateChange)
      {
        return;
      }

      if (_instrument != null && HasTrades)
      {
        _instrument.StateArrived += processInstrumentStateArrived;
        _subscribedToStateChange = true;
      }
    }

    /// <summary>
    /// Waits until instrument state exists, then reacts only to a new settlement-or-last price.
    /// Example: 101.25 differs from the sentinel and updates trades; a repeated 101.25 is ignored.
    /// </summary>
    private void processInstrumentStateArrived(IInstrument obj)
    {
      if (!_instrument.HasInstrumentState)
      {
        return;
      }

      var settlement = _instrument.YesterdayBar?.GetSettlementOrLast();
      if (settlement != null && settlement.DecimalPrice != _lastYesterdaySettlementPrice)
      {
        _lastYesterdaySettlementPrice = settlement.DecimalPrice;
        updateTradesPrice();
        onInstrumentMetadataChanged();
      }
    }

    private void updateTradesPrice()
    {
      // The cast requires every trade from the matcher to implement ITradeInternal, or an
      // InvalidCastException is thrown.
      foreach (var trade in _tradeMatcher.GetAllTrades().Concat(_tradeMatcher.GetUnmatchedTrades()).Concat(_tradeMatcher.GetMatchedTrades()))
      {
        ((ITradeInternal)trade).Update();
      }

      foreach (var match in _tradeMatcher.GetMatches())
      {
        match.UpdateTradePrice();
      }

      calculateProfitLossAndAveragePrice();
    }

    /// <summary>
    /// Duplicate detection applies only to Today trades; other types are always added.
    /// HasAveragePriceTrade stays true once any APS trade is added.
    /// </summary>
    private bool addTrade(ITrade trade, bool match)
    {
      if (trade.TradeType == TradeType.Today && _tradeMatcher.ContainsTrade(trade))
      {
        var logger = ComponentHome<ILogger>.GetComponent();
        if (logger.IsGWLoggingEnabled)
        {
          logger.Debug(string.Format(
            "InstrumentPosition: Trade [Symbol {0}, AccountId {1}, GWTradeId {2}, TransactionId {3}] already matched. Skip processing.",
            trade.FullSymbol,
            trade.AccountId,
            trade.TradeId,
            trade.TransactionId));
        }

        return false;
      }

      HasAveragePriceTrade |= trade.IsAPS;
      _tradeMatcher.AddTrade(trade, match);
      return true;
    }

    /// <summary>
    /// The account's last statement date decides which manual fills are removed; the totals are
    /// then rebuilt.
    /// </summary>
    public void ClearOutdatedManualFills()
    {
      if (!HasManualFills || !HasTrades)
      {
        return;
      }

      var statementDate = Account.LastStatementDate;
      _tradeMatcher.ClearOutdatedManualFills(statementDate);

      recalculateTotalLongAndShortValuesAndNetPosition();
    }

    /// <summary>
    /// The public events are not cleared here, and the instrument stays referenced.
    /// </summary>
    public void Release()
    {
      if (_instrument != null)
      {
        _instrument.MetadataChanged -= processMetadataChanged;
        _instrument.StateArrived -= processInstrumentStateArrived;
      }

      _positionChangeHandler = null;
      _instrumentChangeHandler = null;
    }

    private void calculateProfitLossAndAveragePrice()
    {
      calculateProfitLoss();
      calculatePriceAndMoney();
    }

    /// <summary>
    /// Null without an instrument. Otherwise match results are summed, and any match with null
    /// profit/loss makes both totals null. Example: 50 and -20 give 30.
    /// </summary>
    private void calculateProfitLoss()
    {
      if (Instrument == null)
      {
        ProfitLoss = null;
        TrueProfitLoss = null;
        return;
      }

      ProfitLoss = 0;
      TrueProfitLoss = 0;
      foreach (var match in _tradeMatcher.GetMatches())
      {
        if (match.ProfitLoss == null)
        {
          ProfitLoss = null;
          TrueProfitLoss = null;
          return;
        }

        ProfitLoss += match.ProfitLoss;
        TrueProfitLoss += match.TrueProfitLoss;
      }
    }

    /// <summary>
    /// Average price is the summed AmountOfMoneySpend of unmatched trades divided by their summed
    /// quantity. Example: 200 over 2 lots and 303 over 3 lots give 503/5 = 100.6.
    /// </summary>
    private void calculatePriceAndMoney()
    {
      decimal? totalPrice = 0;
      long totalLots = 0;
      decimal? totalIniMoneyUnmatchedTrades = 0;
      decimal? totalIniMoneyInPriceUnmatchedTrades = 0;
      foreach (var unmatchedTrade in _tradeMatcher.GetUnmatchedTrades())
      {
        totalIniMoneyUnmatchedTrades += unmatchedTrade.AmountOfMoneySpend;
        // The true amount uses quantity times the initial trade price instead of
        // AmountOfMoneySpend.
        totalIniMoneyInPriceUnmatchedTrades += unmatchedTrade.Quantity * unmatchedTrade.InitialTradePrice;
        totalPrice += unmatchedTrade.AmountOfMoneySpend;
        totalLots += unmatchedTrade.Quantity;
      }

      // Example: trade price 102, initial price 100, multiplier 50 and signed quantity -3 add
      // 2*50*-3 = -300.
      if (_instrument != null && _instrument.YesterdaySettlement != null)
      {
        YesterdayOTE = 0;
        foreach (var trade in _tradeMatcher.GetAllTrades())
        {
          YesterdayOTE += (trade.TradePrice - trade.InitialTradePrice) * Instrument.PriceMultiplier * trade.SignedQuantity();
        }
      }
      else
      {
        YesterdayOTE = null;
      }

      // Reset first, so the values stay null when there are no unmatched lots or the calculation
      // overflows.
      AveragePrice = null;
      AmountOfMoneyOnUnmatchedTrades = null;
      TrueAmountOfMoneyOnUnmatchedTrades = null;
      try
      {
        if (totalLots != 0)
        {
          if (Instrument != null)
          {
            // The sign is +1 only for a positive net position; zero and short positions use -1.
            AmountOfMoneyOnUnmatchedTrades = totalIniMoneyUnmatchedTrades * (NetPosition > 0 ? 1 : -1) * Instrument.PriceMultiplier;
            TrueAmountOfMoneyOnUnmatchedTrades = totalIniMoneyInPriceUnmatchedTrades * (NetPosition > 0 ? 1 : -1) * Instrument.PriceMultiplier;
          }

          AveragePrice = totalPrice / totalLots;
        }
      }
      catch (System.OverflowException)
      {
        // Values assigned before the exception keep their results; the rest remain null.
        ComponentHome<ILogger>.GetComponent().Error(string.Format("Can't calculate average price due to overflow. totalPrice={0} totalLots={1}.", totalPrice, totalLots));
      }
    }

    private void updateTotalLongAndShort(ITrade trade)
    {
      TotalLongValue += trade.LongValue;
      TotalShortValue += trade.ShortValue;
    }

    /// <summary>
    /// Setting NetPosition through the setter also refreshes profit/loss and notifies on change.
    /// </summary>
    private void recalculateTotalLongAndShortValuesAndNetPosition()
    {
      TotalShortValue = 0L;
      TotalLongValue = 0L;
      foreach (var trade in _tradeMatcher.GetAllTrades())
      {
        TotalShortValue += trade.ShortValue;
        TotalLongValue += trade.LongValue;
      }

      calculateNetPosition();
    }

    /// <summary>
    /// Example: long 10 and short 4 give a net position of 6.
    /// </summary>
    private void calculateNetPosition()
    {
      NetPosition = TotalLongValue - TotalShortValue;
    }

    /// <summary>
    /// The public event fires first, then the owner's handler.
    /// </summary>
    private void onNetPositionChanged()
    {
      var handler = NetPositionChanged;
      if (handler != null)
      {
        handler(this);
      }

      onPositionChanged();
    }

    /// <summary>
    /// Example: 3,000,000,000 logs once and stays flagged until the value drops to int.MaxValue or
    /// below.
    /// </summary>
    private void checkAndLogPositionQuantityOverflow()
    {
      if (NetPosition > int.MaxValue)
      {
        if (!_isNetPositionOverflow)
        {
          _isNetPositionOverflow = true;
          ComponentHome<ILogger>.GetComponent().Info(
            string.Format(
              "2 billion overflow occurred formatting NetPosition for {0}: {1}",
              FullSymbol,
              NetPosition));
        }
      }
      else
      {
        _isNetPositionOverflow = false;
      }
    }

    /// <summary>
    /// Resolution counts as complete on any outcome. Timeouts and resolution failures clear the
    /// instrument; other outcomes use the instrument supplied in the event.
    /// </summary>
    private void processInstrumentResolution(InstrumentResolutionResponseEventArgs eventArgs)
    {
      _resolutionComplete = true;
      if (eventArgs.HasException)
      {
        if (eventArgs.Exception is QUAREVIATimeoutException || eventArgs.Exception is InstrumentResolutionException)
        {
          ComponentHome<ILogger>.GetComponent().Error(
            string.Format(
              "Failed to resolve symbol {0} for account {1} due to {2}.",
              FullSymbol,
              Account.AccountDisplayName,
              eventArgs.Exception.Message));
          setInstrument(null);
          updateOnMetadataChange();
          return;
        }
      }

      setInstrument(eventArgs.Instrument);
      Instrument.MetadataChanged += processMetadataChanged;
      updateOnMetadataChange();
    }

    /// <summary>
    /// A metadata error detaches and clears the instrument. Every path then rematches and
    /// recalculates against the current instrument, or none.
    /// </summary>
    private void processMetadataChanged(MetadataChangedEventArgs eventArgs)
    {
      QUAREVIAUtils.Verify(Instrument != null, "Instrument can't be null for metadata update event");
      if (eventArgs.HasException)
      {
        ComponentHome<ILogger>.GetComponent().Error(string.Format("MetadataUpdate with exception: {0} for instrument {1}", eventArgs.Exception, Instrument));
        if (Instrument != null)
        {
          Instrument.MetadataChanged -= processMetadataChanged;
        }

        setInstrument(null);
      }

      updateOnMetadataChange();
    }

    /// <summary>
    /// Notification comes last so listeners see the rematched and recalculated values.
    /// </summary>
    private void updateOnMetadataChange()
    {
      _tradeMatcher.Rematch();
      recalculateTotalLongAndShortValuesAndNetPosition();
      calculateProfitLossAndAveragePrice();
      onInstrumentMetadataChanged();
    }

    private void onInstrumentMetadataChanged()
    {
      var handler = InstrumentMetadataChanged;
      if (handler != null)
      {
        handler(Instrument);
      }

      if (_instrumentChangeHandler != null)
      {
        _instrumentChangeHandler(this);
      }
    }

    /// <summary>
    /// Becomes a no-op after Release has cleared the handler.
    /// </summary>
    private void onPositionChanged()
    {
      if (_positionChangeHandler != null)
      {
        _positionChangeHandler(this);
      }
    }
  }
}
