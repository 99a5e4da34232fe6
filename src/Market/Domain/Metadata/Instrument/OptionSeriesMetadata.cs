/*
 * Keeps the metadata for one option series and sorts its option instruments into three
 * dictionaries keyed by instrument id: tradeable calls, tradeable puts, and non-tradeable options.
 * Callers pass instrument changes through ApplyInstrument, which adds, removes or moves an entry
 * between these dictionaries. Each change can adjust the instrument count, tell the underlying
 * instrument its derived count changed, and raise InstrumentListChanging. The series can be
 * written to and read from a bit stream, copied field by field through Assign, and cloned. Every
 * public member that touches the dictionaries locks the instance itself.
 */
using System;
using System.Collections.Generic;
using QUAREVIA.Framework.Core.Utility;
using QUAREVIA.Framework.Domain.Data;
using QUAREVIA.Market.Domain.Data;
using QUAREVIA.Market.Domain.Metadata.Instrument.EventArgs;
using System.Linq;
using QUAREVIA.Market.Domain.Metadata.Instrument.Enums;
using QUAREVIA.Market.Domain.Metadata.Instrument.Interfaces;
using QUAREVIA.Framework.Domain.DataContract;

namespace QUAREVIA.Market.Domain.Metadata.Instrument
{
  /// <summary>
  /// <see cref="IOptionSeriesMetadata"/>
  /// </summary>
  public class OptionSeriesMetadata : IOptionSeriesMetadata, QUAREVIA.Framework.Domain.DataContract.ISerializable,
    QUAREVIA.Framework.Domain.DataContract.IAssignable, ICloneable
  {
    #region Fields

    private int _optionSeriesId;
    private DateTime _expirationDateTime;

    private readonly Dictionary<int, IOptionInstrumentMetadata> _tradeableCalls = new Dictionary<int, IOptionInstrumentMetadata>();
    private readonly Dictionary<int, IOptionInstrumentMetadata> _tradeablePuts = new Dictionary<int, IOptionInstrumentMetadata>();
    private readonly Dictionary<int, IOptionInstrumentMetadata> _nonTradeableOptions = new Dictionary<int, IOptionInstrumentMetadata>();
    /// <summary>
    /// Number of instruments in the series, or null when it is no longer known. It starts at 0 and
    /// is incremented and decremented while counts are calculated locally. Otherwise it holds the
    /// value taken from deserialized or copied data.
    /// </summary>
    private int? _instrumentsCount = 0;
    private QUAREVIA.Market.Domain.Data.DisplayScale _strikePriceScale;
    private string _symbol;
    private IOptionCommodityMetadata _commodity;
    private int _commodityId;
    private int _leadingDigitsRemovedFromStrikeSymbol;
    private int _trailingDigitsRemovedFromStrikeSymbol;
    private int _derivedFromInstrumentKey;
    private int _relativeOrder;
    private string _exchangePutsName;
    private string _exchangeCallsName;
    private int _symbolPrefixKey = int.MinValue;
    private string _symbolPrefix;
    private string _description;
    private bool _isTradable;
    /// <summary>
    /// True while this instance keeps _instrumentsCount in step with its own dictionaries. The
    /// deserializing and copying paths set it to false, because their count comes from outside data
    /// rather than from entries added here.
    /// </summary>
    private bool _countsAreCalculated = true;

    private string _iSIN = string.Empty;

    #endregion Fields

    #region Construction

    public OptionSeriesMetadata(int optionSeriesId, DateTime expirationDate, DisplayScale strikePriceScale,
      string symbol, int leadingDigitsRemovedFromStrikeSymbol, int trailingDigitsRemovedFromStrikeSymbol,
      int derivedFromInstrumentKey, IOptionCommodityMetadata commodity, int? relativeOrder, int symbolPrefixKey, string symbolPrefix,
      string exchangePutsName, string exchangeCallsName, string description, bool isTradable, string iSIN)
    {
      _optionSeriesId = optionSeriesId;
      _expirationDateTime = expirationDate;
      _strikePriceScale = strikePriceScale;
      _symbol = symbol;
      _leadingDigitsRemovedFromStrikeSymbol = leadingDigitsRemovedFromStrikeSymbol;
      _trailingDigitsRemovedFromStrikeSymbol = trailingDigitsRemovedFromStrikeSymbol;
      _derivedFromInstrumentKey = derivedFromInstrumentKey;
      // A missing relative order is stored as int.MinValue, which deserialize also uses when the
      // field is absent from the stream.
      _relativeOrder = relativeOrder ?? int.MinValue;
      _exchangePutsName = exchangePutsName;
      _exchangeCallsName = exchangeCallsName;
      _symbolPrefixKey = symbolPrefixKey;
      _symbolPrefix = symbolPrefix;
      _description = description;
      _isTradable = isTradable;
        _iSIN = iSIN ?? string.Empty;
      // Goes through SetCommodity so _commodityId follows the commodity's own id. When commodity
      // is null the id is left as it is, which the overload below relies on.
      SetCommodity(commodity);
    }

    public OptionSeriesMetadata(int optionSeriesId, DateTime expirationDate, DisplayScale strikePriceScale,
      string symbol, int leadingDigitsRemovedFromStrikeSymbol, int trailingDigitsRemovedFromStrikeSymbol,
      int derivedFromInstrumentKey, int commodityId, int? relativeOrder, int symbolPrefixKey, string symbolPrefix,
      string exchangePutsName, string exchangeCallsName, string description, bool isTradable, string iSIN)
      : this(optionSeriesId, expirationDate, strikePriceScale, symbol, leadingDigitsRemovedFromStrikeSymbol,
      trailingDigitsRemovedFromStrikeSymbol, derivedFromInstrumentKey, null, relativeOrder,
      symbolPrefixKey, symbolPrefix, exchangePutsName, exchangeCallsName, description, isTradable, iSIN)
    {
      // Runs after the chained constructor, which passed a null commodity, so this id is the one
      // that stays until SetCommodity gets a non-null commodity.
      _commodityId = commodityId;
    }

    /// <summary>
    /// The dictionaries are shared with obj, not copied, so instruments applied to either instance
    /// show up in both. _optionSeriesId is set before assign because assign checks that both ids
    /// match.
    /// </summary>
    public OptionSeriesMetadata(OptionSeriesMetadata obj)
    {
      // Set false before assign so assign copies obj's count and does not push series fields to
      // the instruments.
      _countsAreCalculated = false;
      _tradeableCalls = obj._tradeableCalls;
      _tradeablePuts = obj._tradeablePuts;
      _nonTradeableOptions = obj._nonTradeableOptions;
      _instrumentsCount = obj._instrumentsCount;
      _optionSeriesId = obj._optionSeriesId;
      assign(obj);
    }

    /// <summary>
    /// version is not used; the reader's content alone decides which optional trailing fields are
    /// read.
    /// </summary>
    public OptionSeriesMetadata(byte version, IBitReader reader)
    {
      deserialize(reader);
    }

    #endregion Construction

    /// <summary>
    /// Locks use the instance itself. Assign and Clone take the lock and then call code that locks
    /// again, which works because Monitor locks are reentrant on the same thread.
    /// </summary>
    private object syncRoot { get { return this; } }

    #region IInstrumentTree Members

    public event EventHandler<InstrumentListChangingEventArgs> InstrumentListChanging;

    /// <summary>
    /// <see cref="IOptionSeriesMetadata.OptionSeriesId"/>
    /// </summary>
    public int OptionSeriesId { get { return _optionSeriesId; } }

    /// <summary>
    /// <see cref="IOptionSeriesMetadata.ExpirationDate"/>
    /// </summary>
    public DateTime ExpirationDate { get { return _expirationDateTime.Date; } }

    /// <summary>
    /// <see cref="IOptionSeriesMetadata.ExpirationDateTime"/>
    /// </summary>
    public DateTime ExpirationDateTime { get { return _expirationDateTime; } }

    /// <summary>
    /// <see cref="IOptionSeriesMetadata.Instruments"/>
    /// </summary>
    public IList<IOptionInstrumentMetadata> Instruments
    {
      get
      {
        lock (syncRoot)
        {
          // Only tradeable calls and puts are returned; non-tradeable options are available
          // through NonTradeableOptions. The list is a fresh copy, so the caller can change it
          // without affecting the series.
          var instruments = new List<IOptionInstrumentMetadata>(_tradeableCalls.Values);
          instruments.AddRange(_tradeablePuts.Values);
          return instruments;
        }
      }
    }

    public IList<IInstrumentMetadata> TradeableCalls
    {
      get
      {
        lock (syncRoot)
        {
          // Sorted by strike price. Because the indexer overwrites, two calls with the same strike
          // (for example two at 100.0) end up as one entry, the one enumerated last.
          var sortedCalls = new SortedList<double, IInstrumentMetadata>(_tradeableCalls.Count);
          foreach (var optionInstrument in _tradeableCalls.Values)
          {
            sortedCalls[optionInstrument.StrikePrice] = optionInstrument;
          }
          return sortedCalls.Values;
        }
      }
    }

    public IList<IInstrumentMetadata> TradeablePuts
    {
      get
      {
        lock (syncRoot)
        {
          // Same strike-keyed sort as TradeableCalls, so puts that share a strike collapse into
          // one entry.
          var sortedPuts = new SortedList<double, IInstrumentMetadata>(_tradeablePuts.Count);
          foreach (var optionInstrument in _tradeablePuts.Values)
          {
            sortedPuts[optionInstrument.StrikePrice] = optionInstrument;
          }
          return sortedPuts.Values;
        }
      }
    }

    public IList<IOptionInstrumentMetadata> NonTradeableOptions
    {
      get
      {
        lock (syncRoot)
        {
          // Returns a snapshot array copied under the lock, in dictionary order.
          var options = new IOptionInstrumentMetadata[_nonTradeableOptions.Count];
          _nonTradeableOptions.Values.CopyTo(options, 0);
          return options;
        }
      }
    }

    /// <summary>
    /// <see cref="IOptionSeriesMetadata.ApplyInstrument"/>
    /// </summary>
    public bool ApplyInstrument(IOptionInstrumentMetadata cachedInstrument, IOptionInstrumentMetadata newInstrument, IInstrumentMetadata underlyingInstrument)
    {
      // A null new instrument with a known cached one is a removal. A null cached instrument is an
      // addition. Otherwise both exist and the call is an update, which only acts when
      // tradeability changes.
      if (newInstrument == null && cachedInstrument != null)
      {
        return removeInstrument(cachedInstrument, underlyingInstrument);
      }
      if (cachedInstrument == null)
      {
        return addInstrument(newInstrument, underlyingInstrument);
      }
      return updateInstrument(cachedInstrument, newInstrument);
    }

    /// <summary>
    /// <see cref="IOptionSeriesMetadata.UpdateUnderlying"/>
    /// </summary>
    public void UpdateUnderlying(IInstrumentMetadata newUnderlyingInstrument, IInstrumentMetadata oldunderlyingInstrument)
    {
      lock (syncRoot)
      {
        // Moves this series' whole instrument count from the old underlying to the new one.
        // Example: with 12 instruments, the old underlying gets -12 and the new one +12. Nothing
        // is moved when the count is null or 0.
        if (InstrumentsCount.HasValue && InstrumentsCount.Value > 0)
        {
          if (oldunderlyingInstrument != null)
          {
            oldunderlyingInstrument.UpdateDerivedInstrumentCount(-InstrumentsCount.Value);
          }
          if (newUnderlyingInstrument != null)
          {
            newUnderlyingInstrument.UpdateDerivedInstrumentCount(InstrumentsCount.Value);
          }
        }
      }
    }

    public int? InstrumentsCount
    {
      get
      {
        return _instrumentsCount;
      }
    }

    #endregion IInstrumentTree Members

    #region IOptionSeriesMetadata Members

    /// <summary>
    /// <see cref="IOptionSeriesMetadata.StrikePriceScale"/>
    /// </summary>
    public DisplayScale StrikePriceScale { get { return _strikePriceScale; } }

    /// <summary>
    /// <see cref="IOptionSeriesMetadata.Symbol"/>
    /// </summary>
    public string Symbol { get { return _symbol; } }

    /// <summary>
    /// <see cref="IOptionSeriesMetadata.Commodity"/>
    /// </summary>
    public IOptionCommodityMetadata Commodity { get { return _commodity; } }

    public void SetCommodity(IOptionCommodityMetadata commodity)
    {
      lock (syncRoot)
      {
        _commodity = commodity;
        if (commodity != null)
        {
          // _commodityId is only overwritten for a non-null commodity, so clearing the commodity
          // keeps the last known id.
          _commodityId = _commodity.CommodityId;
        }
      }
    }
    /// <summary>
    /// <see cref="IOptionSeriesMetadata.CommodityId"/>
    /// </summary>
    public int CommodityId { get { return _commodityId; } }

    /// <summary>
    /// <see cref="IOptionSeriesMetadata.LeadingDigitsRemovedFromStrikeSymbol"/>
    /// </summary>
    public int LeadingDigitsRemovedFromStrikeSymbol { get { return _leadingDigitsRemovedFromStrikeSymbol; } }

    /// <summary>
    /// <see cref="IOptionSeriesMetadata.TrailingDigitsRemovedFromStrikeSymbol"/>
    /// </summary>
    public int TrailingDigitsRemovedFromStrikeSymbol { get { return _trailingDigitsRemovedFromStrikeSymbol; } }

    /// <summary>
    /// <see cref="IOptionSeriesMetadata.DerivedFromInstrumentKey"/>
    /// </summary>
    public int DerivedFromInstrumentKey { get { return _derivedFromInstrumentKey; } }

    /// <summary>
    /// <see cref="IOptionSeriesMetadata.RelativeOrder"/>
    /// </summary>
    public int RelativeOrder { get { return _relativeOrder; } }

    /// <summary>
    /// Defaults to int.MinValue at field level, and onInstrumentListChanging uses the same value
    /// when the removed instrument was not tradeable.
    /// </summary>
    public int SymbolPrefixKey { get { return _symbolPrefixKey; } }

    public string QUAREVIASymbolPrefix { get => _symbolPrefix; }

    public string ExchangePutsName
    {
      get { return _exchangePutsName; }
      internal set { _exchangePutsName = value; }
    }

    public string ExchangeCallsName
    {
      get { return _exchangeCallsName; }
      internal set { _exchangeCallsName = value; }
    }

    public string Description { get { return _description; } }
    public bool IsTradable { get { return _isTradable; } }

    #endregion IOptionSeriesMetadata Members

    public string ISIN { get { return _iSIN; } }

    #region Framework.Domain.Metadata.ISerializable Members

    /// <summary>
    /// version is not used. The writer is filled by serialize under the lock so fields cannot
    /// change halfway through writing.
    /// </summary>
    public IBitWriter Serialize(byte version)
    {
      lock (syncRoot)
      {
        IBitWriter writer = new BitWriter();
        serialize(writer);
        return writer;
      }
    }

    public void Deserialize(byte version, IBitReader reader)
    {
      lock (syncRoot)
      {
        deserialize(reader);
      }
    }

    private void serialize(IBitWriter writer)
    {
      // When the count is null (after a removal on a non-calculated instance), the stream gets the
      // live sum of all three dictionaries instead. Example: 3 calls + 2 puts + 1 non-tradeable
      // writes 6.
      int instrumentsCount = _instrumentsCount ?? (_tradeableCalls.Count + _tradeablePuts.Count + _nonTradeableOptions.Count);

      writer.WriteVarByteULong((ulong)_optionSeriesId);
      // Only the date part is written, so a time of day in _expirationDateTime does not survive a
      // serialize and deserialize round trip.
      writer.WriteQUAREVIADate(this.ExpirationDate);
      writer.WriteVarByteULong((ulong)_strikePriceScale);
      writer.WriteString(_symbol);
      writer.WriteVarByteULong((ulong)_commodityId);
      writer.WriteVarByteULong((ulong)instrumentsCount);

      writer.WriteVarByteULong((ulong)_leadingDigitsRemovedFromStrikeSymbol);

      writer.WriteVarByteULong((ulong)_trailingDigitsRemovedFromStrikeSymbol);

      writer.WriteVarByteULong((ulong)_derivedFromInstrumentKey);

      // int.MinValue, meaning "no order", is written as (uint) 2147483648. In an unchecked context
      // deserialize's (int) cast turns it back into int.MinValue.
      writer.WriteVarByteULong((uint)_relativeOrder);

      // The Align calls here match the ones in deserialize so both sides read the optional strings
      // from the same position. The exchange names, symbol prefix and tradable flag are not part
      // of the stream.
      writer.Align();

      writer.WriteString(_description ?? string.Empty);
      writer.Align();
      writer.WriteString(_iSIN);
    }

    private void deserialize(IBitReader reader)
    {
      QUAREVIAUtils.VerifyArgumentNotNull(reader, "reader");

      // Deserialized counts come from the stream, so local add and remove no longer adjust the
      // count incrementally. A later removal sets it to null instead.
      _countsAreCalculated = false;
      _optionSeriesId = (int)reader.ReadVarByteULong();
      _expirationDateTime = reader.ReadQUAREVIADate();
      _strikePriceScale = (DisplayScale)reader.ReadVarByteULong();
      _symbol = reader.ReadString();
      _commodityId = (int)reader.ReadVarByteULong();
      // Existing instruments are dropped, so after deserializing the dictionaries are empty while
      // _instrumentsCount holds the streamed number.
      _tradeableCalls.Clear();
      _tradeablePuts.Clear();
      _nonTradeableOptions.Clear();
      _instrumentsCount = (int)reader.ReadVarByteULong();

      _leadingDigitsRemovedFromStrikeSymbol = (int)reader.ReadVarByteULong();
      _trailingDigitsRemovedFromStrikeSymbol = (int)reader.ReadVarByteULong();

      _derivedFromInstrumentKey = (int)reader.ReadVarByteULong();

      // The trailing fields are optional: if the stream ends early, relative order becomes
      // int.MinValue. A missing description or ISIN keeps whatever value the instance already had.
      _relativeOrder = reader.AvailableBits > 0 ? (int)reader.ReadVarByteULong() : int.MinValue;

      reader.Align();
      if (reader.AvailableBits > 0)
      {
        _description = reader.ReadString();
      }
      reader.Align();
      if (reader.AvailableBits > 0)
      {
        _iSIN = reader.ReadString();
      }
    }

    #endregion Framework.Domain.Metadata.ISerializable Members

    #region IAssignable Members

    /// <summary>
    /// <see cref="IOptionSeriesMetadata.Assign"/>
    /// </summary>
    public void Assign(object obj)
    {
      lock (syncRoot)
      {
        // The cast throws if obj is not an OptionSeriesMetadata. The private assign then takes the
        // same lock again.
        assign((OptionSeriesMetadata)obj);
      }
    }

    private void assign(OptionSeriesMetadata obj)
    {
      // Assigning only works between objects for the same series, so a mismatched id fails here
      // before any field is changed.
      QUAREVIAUtils.VerifyArgument(_optionSeriesId == obj._optionSeriesId,
        "Assigned option series has different OptionSeriesId ({0}) than assignable ({1}).", new object[] { obj._optionSeriesId, _optionSeriesId });
      // Worked out before the fields are overwritten, because the utility checks compare this
      // instance's current values with obj's. It is skipped entirely when this instance does not
      // calculate its own counts, which includes the copy constructor path.
      bool updateOptionInstruments = _countsAreCalculated && (DomainMetadataUtility.OptionSeriesChangeAffectsOptionInstruments(this, obj) || DomainMetadataUtility.OptionSeriesISINChanged(this, obj));
      lock (syncRoot)
      {
        _countsAreCalculated = obj._countsAreCalculated;
        _expirationDateTime = obj._expirationDateTime;
        _strikePriceScale = obj._strikePriceScale;
        _symbol = obj._symbol;
        _commodityId = obj._commodityId;
        _leadingDigitsRemovedFromStrikeSymbol = obj._leadingDigitsRemovedFromStrikeSymbol;
        _trailingDigitsRemovedFromStrikeSymbol = obj._trailingDigitsRemovedFromStrikeSymbol;
        _derivedFromInstrumentKey = obj._derivedFromInstrumentKey;
        _description = obj._description;
        _isTradable = obj._isTradable;

        // Uses the flag just copied from obj: the count is taken from obj only when obj's counts
        // are not locally calculated.
        if (!_countsAreCalculated)
        {
          _instrumentsCount = obj._instrumentsCount;
        }
        _relativeOrder = obj._relativeOrder;
        _symbolPrefixKey = obj.SymbolPrefixKey;
        _symbolPrefix = obj.QUAREVIASymbolPrefix;
        _exchangeCallsName = obj.ExchangeCallsName;
        _exchangePutsName = obj.ExchangePutsName;
        _iSIN = obj._iSIN;
      }
      if (updateOptionInstruments == true)
      {
        // Runs after the lock is released, so each instrument reads the series' new values when it
        // refreshes its copied series fields.
        this.updateOptionInstruments();
      }

    }

    private void updateOptionInstruments()
    {
      // Pushes the new series values into every instrument in all three dictionaries, tradeable or
      // not. No lock is held here.
      foreach (var ins in _tradeableCalls.Values)
      {
        ins.UpdateOptionSeriesFields(this);
      }
      foreach (var ins in _tradeablePuts.Values)
      {
        ins.UpdateOptionSeriesFields(this);
      }
      foreach (var ins in _nonTradeableOptions.Values)
      {
        ins.UpdateOptionSeriesFields(this);
      }
    }

    #endregion IAssignable Members

    #region ICloneable Members

    /// <summary>
    /// <see cref="IOptionSeriesMetadata.Clone"/>
    /// </summary>
    public object Clone()
    {
      lock (syncRoot)
      {
        // Goes through the copy constructor, so the clone shares this instance's instrument
        // dictionaries.
        return new OptionSeriesMetadata(this);
      }
    }

    #endregion ICloneable Members

    #region Object methods

    /// <summary>
    /// <see cref="IOptionSeriesMetadata.ToString"/>
    /// </summary>
    public override string ToString()
    {
      // Prints the instrument count as stored, so a null count shows as null rather than as a live
      // total.
      return new ToStringUtility(typeof(OptionSeriesMetadata))
          .Append("OptionSeriesId", _optionSeriesId)
          .Append("ExpirationDate", ExpirationDate)
          .Append("StrikePriceScale", _strikePriceScale)
          .Append("Symbol", _symbol)
          .Append("CommodityId", _commodityId)
          .Append("InstrumentsCount", _instrumentsCount)
          .Append("LeadingDigitsRemovedFromStrikeSymbol", _leadingDigitsRemovedFromStrikeSymbol)
          .Append("TrailingDigitsRemovedFromStrikeSymbol", _trailingDigitsRemovedFromStrikeSymbol)
          .Append("DerivedFromInstrumentKey", _derivedFromInstrumentKey)
          .Append("RelativeOrder", _relativeOrder)
          .Append("SymbolPrefixKey", _symbolPrefixKey)
          .Append("SymbolPrefix", _symbolPrefix)
          .Append("ExchangeCallsName", _exchangeCallsName)
          .Append("ExchangePutsName", _exchangePutsName)
          .Append("Description", _description)
          .Append("IsTradable", _isTradable)
          .Append("ISIN", _iSIN)
          .ToString();
    }

    public override bool Equals(object obj)
    {
      var optSeries = obj as OptionSeriesMetadata;
      if (optSeries == null)
      {
        return false;
      }
      if (_optionSeriesId != optSeries._optionSeriesId)
      {
        return false;
      }
      if (this.ExpirationDate != optSeries.ExpirationDate)
      {
        return false;
      }
      if (_strikePriceScale != optSeries._strikePriceScale)
      {
        return false;
      }
      if (_symbol != optSeries._symbol)
      {
        return false;
      }
      if (_commodityId != optSeries._commodityId)
      {
        return false;
      }
      // The instrument count is part of equality, so two series that match in every other field
      // but hold different counts are not equal. The exchange names, symbol prefix key and symbol
      // prefix are not compared.
      if (_instrumentsCount != optSeries._instrumentsCount)
      {
        return false;
      }

      if (_leadingDigitsRemovedFromStrikeSymbol != optSeries._leadingDigitsRemovedFromStrikeSymbol)
      {
        return false;
      }

      if (_trailingDigitsRemovedFromStrikeSymbol != optSeries._trailingDigitsRemovedFromStrikeSymbol)
      {
        return false;
      }

      if (_derivedFromInstrumentKey != optSeries._derivedFromInstrumentKey)
      {
        return false;
      }

      if (_relativeOrder != optSeries._relativeOrder)
      {
        return false;
      }

      if (_description != optSeries._description)
      {
        return false;
      }

      if (_isTradable != optSeries._isTradable)
      {
        return false;
      }

      if (_iSIN != optSeries._iSIN)
      {
        return false;
      }
      return true;
    }

    #endregion Object methods

    private bool addInstrument(IOptionInstrumentMetadata instrument, IInstrumentMetadata underlyingInstrument)
    {
      bool wasAdded;
      lock (syncRoot)
      {
        // The id is looked up in all three dictionaries, so an instrument already held as
        // tradeable or non-tradeable is not added a second time, and the method returns false.
        wasAdded = !isInOptionsList(instrument.InstrumentId);
        if (wasAdded)
        {
          addToOptionsList(instrument);
          if (_countsAreCalculated)
          {
            // Lifted arithmetic on int?: if the count is null it stays null.
            _instrumentsCount++;
          }
          if (underlyingInstrument != null)
          {
            // The underlying is told about each added option, whether it is tradeable or not.
            underlyingInstrument.UpdateDerivedInstrumentCount(1);
          }
        }
      }
      return wasAdded;
    }

    private bool removeInstrument(IOptionInstrumentMetadata instrument, IInstrumentMetadata underlyingInstrument)
    {
      bool isRemoved;
      lock (syncRoot)
      {
        // Removal looks in the dictionary picked by the given instrument's own CanTransmit and
        // type. An instrument stored under a different state is therefore not found.
        isRemoved = removeFromOptionsList(instrument);
        if (isRemoved == true)
        {
          if (_countsAreCalculated)
          {
            _instrumentsCount--;
          }
          else
          {
            // On a non-calculated instance the streamed count can no longer be adjusted reliably,
            // so it is cleared. serialize then falls back to counting the dictionaries.
            _instrumentsCount = null;
          }
          if (underlyingInstrument != null)
          {
            underlyingInstrument.UpdateDerivedInstrumentCount(-1);
          }
        }
      }
      // The event is raised outside the lock, and only for tradeable instruments.
      if (isRemoved && instrument.CanTransmit)
      {
        onInstrumentListChanging(instrument);
      }
      return isRemoved;
    }

    private bool updateInstrument(IOptionInstrumentMetadata cachedInstrument,
      IOptionInstrumentMetadata newInstrument)
    {
      QUAREVIAUtils.Verify(cachedInstrument.InstrumentId == newInstrument.InstrumentId,
        "In order to perform update it is necessary that updating and updated instruments have same IDs. " +
        "UpdatingInstrumentID '{0}'. UpdatedInstrumentID '{1}'.", new object[] { newInstrument.InstrumentId, cachedInstrument.InstrumentId });

      // Only a change in tradeability counts as an update. Any other difference between the two
      // instruments leaves the dictionaries untouched and returns false.
      if (cachedInstrument.CanTransmit == newInstrument.CanTransmit)
      {
        return false;
      }

      // The target dictionary is chosen from the new instrument's state and the source dictionary
      // from the cached one's. The cached object itself is moved, not replaced by newInstrument.
      // Example: a cached non-tradeable call whose new version is tradeable moves from
      // _nonTradeableOptions to _tradeableCalls.
      var tradableList = getOptionList(newInstrument);
      var nonTradableList = getOptionList(cachedInstrument);

      lock (syncRoot)
      {
        tradableList[cachedInstrument.InstrumentId] = cachedInstrument;
        nonTradableList.Remove(cachedInstrument.InstrumentId);
      }
      // Receives the cached instrument, so the event carries the series id and prefix key only
      // when the instrument was tradeable before the change.
      onInstrumentListChanging(cachedInstrument);
      return true;
    }

    private void addToOptionsList(IOptionInstrumentMetadata instrument)
    {
      var instruments = getOptionList(instrument);
      // Uses the indexer, so an entry with the same id is replaced. addInstrument checks for
      // duplicates before calling this.
      instruments[instrument.InstrumentId] = instrument;
    }

    private bool removeFromOptionsList(IOptionInstrumentMetadata instrument)
    {
      var instruments = getOptionList(instrument);
      return instruments.Remove(instrument.InstrumentId);
    }

    private Dictionary<int, IOptionInstrumentMetadata> getOptionList(IOptionInstrumentMetadata instrument)
    {
      Dictionary<int, IOptionInstrumentMetadata> instruments;
      // Non-tradeable options share one dictionary whatever their type. Tradeable ones are split,
      // and any ticker plant type other than Call goes to the puts dictionary.
      if (instrument.CanTransmit)
      {
        instruments =
            instrument.InstrumentTickerPlantType == InstrumentTickerPlantType.Call ? _tradeableCalls : _tradeablePuts;

      }
      else
      {
        instruments = _nonTradeableOptions;
      }
      return instruments;
    }

    private bool isInOptionsList(int instrumentId)
    {
      return _tradeableCalls.ContainsKey(instrumentId)
        || _tradeablePuts.ContainsKey(instrumentId)
        || _nonTradeableOptions.ContainsKey(instrumentId);
    }

    private void onInstrumentListChanging(IOptionInstrumentMetadata oldInstrument)
    {
      if (InstrumentListChanging != null)
      {
        // For an instrument that was not tradeable, the event gets int.MinValue for both the
        // prefix key and the series id.
        int oldSymbolPrefixKey = oldInstrument.CanTransmit ? _symbolPrefixKey : int.MinValue;
        int oldOptionSeriesId = oldInstrument.CanTransmit ? _optionSeriesId : int.MinValue;
        // The handler runs on the caller's thread. Both callers raise the event after releasing
        // the lock.
        InstrumentListChanging(this,
            new InstrumentListChangingEventArgs(oldInstrument.InstrumentId, oldSymbolPrefixKey, oldOptionSeriesId, InstrumentListType.OptionSeries));
      }
    }
  }
}
