/*
 * Turns the untyped messages of a quote batch into calls on an instrument's quote receiver.
 * GetWrapperFor tests a message's runtime type, loads the message into the single static wrapper
 * kept for that kind and returns that wrapper. The caller reads InstrumentId to find the
 * instrument, then calls ApplyToInstrument, which passes the message to the matching Apply method
 * and releases it. Because each kind has only one shared wrapper, a returned wrapper must be
 * applied before the next message of the same kind is wrapped.
 */
namespace QUAREVIA.Trader.Domain.Instruments.InstrumentManager
{
  using QUAREVIA.Market.Domain.Data.Quote;
  using QUAREVIA.Trader.DataAccess.DataServer.QPAdapter.Data;
  using QUAREVIA.Trader.Domain.Instruments.Data;

  internal abstract class SecBufMessageWrapper
  {
    /// <summary>
    /// Checks run in a fixed order and the first match wins; the MTUpdateBase check also matches
    /// any subclass. A null or unrecognised message returns null, which the caller skips.
    /// </summary>
    public static SecBufMessageWrapper GetWrapperFor(object mesage)
    {
      if (mesage is DomQuote)
      {
        return _domWrapper.Assign(mesage);
      }

      if (mesage is BestBidAsk)
      {
        return _bbaWrapper.Assign(mesage);
      }

      if (mesage is Trade)
      {
        return _tradeWrapper.Assign(mesage);
      }

      if (mesage is MTUpdateBase)
      {
        return _mtUpdateWrapper.Assign(mesage);
      }

      if (mesage is IndicativeOpen)
      {
        return _indicativeOpenWrapper.Assign(mesage);
      }

      if (mesage is Special)
      {
        return _specialWrapper.Assign(mesage);
      }

      if (mesage is QUAREVIA.Market.Domain.Data.Quote.QPCorrection)
      {
        return _correctionWrapper.Assign(mesage);
      }

      return null;
    }

    /// <summary>
    /// Passes the assigned message to the receiver method for its kind; it is called once after
    /// each Assign.
    /// </summary>
    public abstract void ApplyToInstrument(IQuoteReceiver instrument);

    /// <summary>
    /// Set by Assign from the message itself; a correction takes it from its CorrectionData.
    /// </summary>
    public int InstrumentId { get; protected set; }

    #region Nested types

    private class CorrectionWrapper : SecBufMessageWrapper
    {
      /// <summary>
      /// The cast is unchecked because GetWrapperFor calls Assign only after a matching type test.
      /// </summary>
      public SecBufMessageWrapper Assign(object message)
      {
        this._data = (QUAREVIA.Market.Domain.Data.Quote.QPCorrection)message;
        this.InstrumentId = this._data.CorrectionData.InstrumentId;
        return this;
      }

      public override void ApplyToInstrument(IQuoteReceiver instrument)
      {
        instrument.ApplyCorrection(this._data);
        // Clearing the field stops the static wrapper from holding on to the message after it has
        // been applied.
        this._data = null;
      }

      private QUAREVIA.Market.Domain.Data.Quote.QPCorrection _data;
    }

    private class TradeWrapper : SecBufMessageWrapper
    {
      public SecBufMessageWrapper Assign(object message)
      {
        // Same assign, apply and clear pattern as CorrectionWrapper, but the ID is read directly
        // from the trade.
        this._data = (Trade) message;
        this.InstrumentId = this._data.InstrumentId;
        return this;
      }

      public override void ApplyToInstrument(IQuoteReceiver instrument)
      {
        instrument.ApplyTrade(this._data);
        this._data = null;
      }

      private Trade _data;
    }
    
    private class SpecialWrapper: SecBufMessageWrapper
    {
      public SecBufMessageWrapper Assign(object message)
      {
        this._data = (Special) message;
        this.InstrumentId = this._data.InstrumentId;
        return this;
      }

      public override void ApplyToInstrument(IQuoteReceiver instrument)
      {
        instrument.ApplySpecial(this._data);
        this._data = null;
      }

      private Special _data;
    }

    private class DomQuoteWrapper : SecBufMessageWrapper
    {
      public SecBufMessageWrapper Assign(object message)
      {
        this._data = (DomQuote) message;
        this.InstrumentId = this._data.InstrumentId;
        return this;
      }

      public override void ApplyToInstrument(IQuoteReceiver instrument)
      {
        instrument.ApplyDomQuote(this._data);
        this._data = null;
      }

      private DomQuote _data;
    }

    private class BbaWrapper : SecBufMessageWrapper
    {
      public SecBufMessageWrapper Assign(object message)
      {
        this._data = (BestBidAsk) message;
        this.InstrumentId = this._data.InstrumentId;
        return this;
      }

      public override void ApplyToInstrument(IQuoteReceiver instrument)
      {
        instrument.ApplyBestBidAsk(this._data);
        this._data = null;
      }

      private BestBidAsk _data;
    }

    private class MasterTableUpdateWrapper : SecBufMessageWrapper
    {
      public SecBufMessageWrapper Assign(object message)
      {
        this._data = (MTUpdateBase) message;
        this.InstrumentId = this._data.InstrumentId;
        return this;
      }

      public override void ApplyToInstrument(IQuoteReceiver instrument)
      {
        instrument.ApplyMasterTableUpdate(this._data);
        this._data = null;
      }

      private MTUpdateBase _data;
    }

    private class IndicativeOpenWrapper : SecBufMessageWrapper
    {
      public SecBufMessageWrapper Assign(object message)
      {
        this._data = (IndicativeOpen) message;
        this.InstrumentId = this._data.InstrumentId;
        return this;
      }

      public override void ApplyToInstrument(IQuoteReceiver instrument)
      {
        instrument.ApplyIndicativeOpen(this._data);
        this._data = null;
      }

      private IndicativeOpen _data;
    }

    /// <summary>
    /// One instance per message kind, created once and reused for every message; Assign overwrites
    /// its state each time.
    /// </summary>
    private static readonly CorrectionWrapper _correctionWrapper = new CorrectionWrapper();
    private static readonly TradeWrapper _tradeWrapper = new TradeWrapper();
    private static readonly SpecialWrapper _specialWrapper = new SpecialWrapper();
    private static readonly BbaWrapper _bbaWrapper = new BbaWrapper();
    private static readonly DomQuoteWrapper _domWrapper = new DomQuoteWrapper();
    private static readonly MasterTableUpdateWrapper _mtUpdateWrapper = new MasterTableUpdateWrapper();
    private static readonly IndicativeOpenWrapper _indicativeOpenWrapper = new IndicativeOpenWrapper();
    #endregion
  }
}
