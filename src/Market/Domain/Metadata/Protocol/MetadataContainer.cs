namespace QUAREVIA.Market.Domain.Metadata.Protocol {
  using QUAREVIA.Framework.Core.Utility;
  using QUAREVIA.Framework.Domain.DataContract;
  using QUAREVIA.Framework.Domain.Data;
  using QUAREVIA.Market.Domain.Metadata.Instrument.Interfaces;
  using QUAREVIA.Market.Domain.Metadata.Sessions.Interfaces;

  using System;
  using System.Collections.Generic;

  /// <summary>
  /// Useful for any components which interact with a Metadata Delivery Service (such as local caches).
  /// </summary>
  public sealed class MetadataContainer : ISerializable  {
    /// <summary>
    /// Creates an empty container.
    /// </summary>
    public MetadataContainer() {  
    }

    /// <summary>
    /// Used for deserialization metadata from byte array.
    /// </summary>
    /// <param name="version">version of deserialization format</param>
    /// <param name="reader">reader with source byte array</param>
    public MetadataContainer(byte version, IBitReader reader) {
      // Sections that are missing from shorter input are skipped, so their dictionaries stay empty
      // in a new instance.
      Deserialize(version, reader);
    }

    /// <summary>
    /// Clears all containers.
    /// </summary>
    public void Clear() {
      _exchanges.Clear();
      _marketIdentifiers.Clear();
      _currencies.Clear();
      _commodities.Clear();
      _instruments.Clear();
      _optionSeries.Clear();
      _sessions.Clear();
      _commodityHolidays.Clear();
      _instrumentBusinessTypes.Clear();
    }

    /// <summary>
    /// Exchanges metadata from this container.
    /// </summary>
    public IDictionary<int, IExchangeMetadata> Exchanges {
      get { return _exchanges; }
    }

    /// <summary>
    /// Currencies metadata from this container.
    /// </summary>
    public IDictionary<int, ICurrencyMetadata> Currencies {
      get { return _currencies; }
    }

    /// <summary>
    /// Commodities metadata from this container.
    /// </summary>
    public IDictionary<int, ICommodityMetadata> Commodities {
      get { return _commodities; }
    }

    /// <summary>
    /// Instruments metadata from this container.
    /// </summary>
    public IDictionary<int, IInstrumentMetadata> Instruments {
      get { return _instruments; }
    }

    /// <summary>
    /// Option series metadata from this container.
    /// </summary>
    public IDictionary<int, IOptionSeriesMetadata> OptionSeries {
      get { return _optionSeries; }
    }

    /// <summary>
    /// Sessions metadata from this container.
    /// </summary>
    public IDictionary<int, ICommoditySessionMetadata> Sessions {
      get { return _sessions; }
    }

    /// <summary>
    /// Commodity holidays metadata from this container.
    /// </summary>
    public IDictionary<int, ICommodityHolidayMetadata> CommodityHolidays {
      get { return _commodityHolidays; }
    }

    /// <summary>
    /// MarketIdentifiers metadata from this container.
    /// </summary>
    public IDictionary<Int16, IMarketIdentifierMetadata> MarketIdentifiers {
      get { return _marketIdentifiers; }
    }

    /// <summary>
    /// InstrumentBusinessTypes metadata from this container.
    /// </summary>
    public IDictionary<Int16, IInstrumentBusinessTypeMetadata> InstrumentBusinessTypes {
      get { return _instrumentBusinessTypes; }
    }

    /// <summary>
    /// Returns total count of entities of this container (e.g. exchanges,
    /// instruments, sessions and so on).
    /// </summary>
    public int EntitiesCount {
      get {
        // This is the sum of all nine dictionaries. For example, 2 exchanges, 5 instruments and 1
        // session give 8.
        return _exchanges.Count + _marketIdentifiers.Count + _currencies.Count +
          _commodities.Count + _instruments.Count + _optionSeries.Count + _sessions.Count +
          _commodityHolidays.Count + _instrumentBusinessTypes.Count;
      }
    }

    /// <summary>
    /// Serialize includes all fields of metadata structure to Bit Writer QUAREVIAWriter - byte array stream.
    /// </summary>
    /// <param name="version">version of serialization format</param>
    /// <returns>
    /// byte array with serialized metadata 
    /// </returns>
    public IBitWriter Serialize(byte version) {
      IBitWriter writer = new BitWriter();
      serialize(version, writer);
      return writer;
    }

    /// <summary>
    /// Deserialize includes all fields of metadata structure from Bit Reader to CQGreader. This function modifies the CQGreader.
    /// </summary>
    /// <param name="version">version of deserialization format</param>
    /// <param name="reader">reader with source byte array</param>
    public void Deserialize(byte version, IBitReader reader) {
      deserialize(version, reader);
    }

    /// <summary>
    /// Serializes one "message" into the provided destination.
    /// </summary>
    private static void writeMessage<T>(byte version, IBitWriter writer, T message) 
      where T: ISerializable 
    {
      // Each item is written as its own counted byte array, so the reader can take it as a
      // separate block.
      ISerializationObject obj = SerializationFactory.NewSerializationObject(message);
      IBitWriter objWriter = SerializationFactory.SerializeObject(version, obj);

      writer.WriteCountedByteArray(objWriter.Bytes);
    }

    /// <summary>
    /// Deserializes one "message" from the provided reader.
    /// </summary>
    private static T readMessage<T>(IBitReader reader) {
      // The cast throws if the deserialized object is not a T.
      ISerializationObject obj = SerializationFactory.DeserializeObject(reader.GetCountedReader());
      return (T)obj.SerializationData;
    }

    /// <summary>
    /// Serializes multiple "messages" into the provided destination.
    /// </summary>
    private static void writeMessages<T>(byte version, IBitWriter writer, ICollection<T> messages) 
      where T: ISerializable 
    {
      // Items are buffered in a separate writer so the count, written first, covers only the items
      // that serialized. For example, 5 items with one failure write count 4 followed by 4 blocks.
      IBitWriter serializedMessageWriter = new BitWriter();
      ulong count = 0;
      foreach(T message in messages) {
        // One metadata item that fails to serialize MUST NOT cause the whole
        // metadata to fail; the error is logged and the item is skipped.
        try {
          writeMessage<T>(version, serializedMessageWriter, message);
          count++;
        } catch(Exception ex) {
          Log.Error(ex, "Error occurred during serialization of {0} \n It is not added to MetadataContainer.", message);
        }
      }

      // The count must precede the payload, because readMessages reads the count first and then
      // that many blocks.
      writer.WriteVarByteULong(count);
      writer.WriteByteArray(serializedMessageWriter.Bytes);
    }

    /// <summary>
    /// Reads (unused) obsolete instrument metadata types: legs, futures options and
    /// clearing partners
    /// </summary>
    private void readObsoleteFields(IBitReader reader) {
      // Each obsolete section is a count followed by that many counted blocks. The blocks are read
      // and discarded only to advance the reader.
      var count = (int)reader.ReadVarByteULong();
      for (var i = 0; i < count; i++) {
        reader.GetCountedReader();
      }
    }

    /// <summary>
    /// Reads value type serializable messages (e.g. MarketIdentifiers) from serialized container.
    /// </summary>
    private static void readMessages<TKey, T>(IBitReader reader, IDictionary<TKey, T> messages, GetMessageIdDelegate<TKey, T> getMessageId) {
      // The target is cleared first, so a repeated Deserialize replaces the section instead of
      // merging into it.
      messages.Clear();
      int itemsCount = (int)reader.ReadVarByteULong();

      for (int i = 0; i < itemsCount; i++) {
        var item = readMessage<T>(reader);
        // Dictionary.Add throws on a duplicate key, which aborts the rest of the deserialization.
        messages.Add(getMessageId(item), item);
      }
    }
    
    /// <summary>
    /// Serializes content of this container.
    /// </summary>
    private void serialize(byte version, IBitWriter writer) {
      // Exchanges
      writeMessages(version, writer, _exchanges.Values);
      // Currencies
      writeMessages(version, writer, _currencies.Values);
      // Commodities
      writeMessages(version, writer, _commodities.Values);
      // Instruments
      writeMessages(version, writer, _instruments.Values);
      // Option Series
      writeMessages(version, writer, _optionSeries.Values);
      
      // Write zeros to preserve backwards compatibility
      writer.WriteVarByteULong(0); writer.WriteVarByteULong(0); writer.WriteVarByteULong(0);
      // Align pads to a byte boundary. Deserialize aligns at the same points, so the positions
      // must stay paired.
      writer.Align();

      // MarketIdentifiers
      writeMessages(version, writer, _marketIdentifiers.Values);
      // Sessions
      writeMessages(version, writer, _sessions.Values);

      writer.Align();
      // CommodityHolidays
      writeMessages(version, writer, _commodityHolidays.Values);

      writer.Align();
      // Instrument business types
      writeMessages(version, writer, _instrumentBusinessTypes.Values);
    }
    
    /// <summary>
    /// Deserializes the provided reader into this container.
    /// </summary>
    private void deserialize(byte version, IBitReader reader) {
      // The section order below must match serialize: five sections, three obsolete counts, then
      // the aligned optional sections.
      QUAREVIAUtils.VerifyArgumentNotNull(reader, "reader");

      // Exchanges
      readMessages(reader, _exchanges, exchange => exchange.ExchangeId);
      // Currencies
      readMessages(reader, _currencies, currency => currency.CurrencyId);
      // Commodities
      readMessages(reader, _commodities, commodity => commodity.CommodityId);
      // Instruments
      readMessages(reader, _instruments, instrument => instrument.InstrumentId);
      // Option Series
      readMessages(reader, _optionSeries, optionSeries => optionSeries.OptionSeriesId);

      // Backwards compatibility - read legs (obsolete)
      readObsoleteFields(reader);
      // Backwards compatibility - read futures options (obsolete)
      readObsoleteFields(reader);
      // Backwards compatibility - read clearing partners (obsolete)
      readObsoleteFields(reader);
      // Each later section is read only while bits remain. Shorter input then leaves those
      // dictionaries untouched instead of failing.
      reader.Align();

      // backwards compatibility
      if (reader.AvailableBits > 0) {
        // MarketIdentifiers
        readMessages(reader, _marketIdentifiers, marketIdentifier => marketIdentifier.MarketIdentifierId);
        // Sessions
        readMessages(reader, _sessions, session => session.CommodityId);
      }
      // Sessions and holidays are both keyed by CommodityId. Two entries for one commodity
      // therefore throw in readMessages.
      reader.Align();

      // backwards compatibility
      if (reader.AvailableBits > 0) {
        // CommodityHolidays
        readMessages(reader, _commodityHolidays, commodityHoliday => commodityHoliday.CommodityId);
      }
      reader.Align();

      // backwards compatibility
      if (reader.AvailableBits > 0) {
        // InstrumentBusinessTypes
        readMessages(reader, _instrumentBusinessTypes, businessTypeMetadata => businessTypeMetadata.InstrumentBusinessTypeId);
      }
    }
    
    private delegate TKey GetMessageIdDelegate<TKey, T>(T message);

    /// <summary>
    /// Converts this container's state to string.
    /// </summary>
    public override string ToString() {
      return new ToStringUtility(typeof(MetadataContainer))
        .Append("Exchanges", _exchanges.Values)
        .Append("Currencies", _currencies.Values)
        .Append("Commodities", _commodities.Values)
        .Append("Instruments", _instruments.Values)
        .Append("OptionSeries", _optionSeries.Values)
        .Append("Sessions", _sessions.Values)
        .Append("MarketIdentifiers", _marketIdentifiers.Values)
        .Append("CommodityHolidays", _commodityHolidays.Values)
        .Append("InstrumentBusinessTypes", _instrumentBusinessTypes.Values)
        .ToString();
    }

    /// <summary>
    /// This overriden method executes correct equals comparison of Metadata Containers.
    /// </summary>
    public override bool Equals(object obj) {
      // A null or non-container argument returns false.
      MetadataContainer container = obj as MetadataContainer;
      if(container == null)
        return false;
      
      if(!ArrayUtil.DictionariesEquals(_exchanges, container._exchanges))
        return false;

      if(!ArrayUtil.DictionariesEquals(_currencies, container._currencies))
        return false;

      if(!ArrayUtil.DictionariesEquals(_commodities, container._commodities))
        return false;

      if(!ArrayUtil.DictionariesEquals(_instruments, container._instruments))
        return false;

      if(!ArrayUtil.DictionariesEquals(_optionSeries, container._optionSeries))
        return false;

      if(!ArrayUtil.DictionariesEquals(_sessions, container._sessions))
        return false;

      if(!ArrayUtil.DictionariesEquals(_commodityHolidays, container._commodityHolidays))
        return false;

      if(!ArrayUtil.DictionariesEquals(_marketIdentifiers, container._marketIdentifiers))
        return false;

      if(!ArrayUtil.DictionariesEquals(_instrumentBusinessTypes, container._instrumentBusinessTypes))
        return false;

      return true;
    }

    #region Fields
    /// <summary>
    /// The fields are readonly, and Clear and readMessages mutate them in place. The public
    /// properties return these same dictionaries, so callers edit the container's contents
    /// directly.
    /// </summary>
    private readonly IDictionary<int, IExchangeMetadata> _exchanges = new Dictionary<int, IExchangeMetadata>();
    private readonly IDictionary<Int16, IMarketIdentifierMetadata> _marketIdentifiers = new Dictionary<Int16, IMarketIdentifierMetadata>();
    private readonly IDictionary<int, ICurrencyMetadata> _currencies = new Dictionary<int, ICurrencyMetadata>();
    private readonly IDictionary<int, ICommodityMetadata> _commodities = new Dictionary<int, ICommodityMetadata>();
    private readonly IDictionary<int, IInstrumentMetadata> _instruments = new Dictionary<int, IInstrumentMetadata>();
    private readonly IDictionary<int, IOptionSeriesMetadata> _optionSeries = new Dictionary<int, IOptionSeriesMetadata>();
    private readonly IDictionary<int, ICommoditySessionMetadata> _sessions = new Dictionary<int, ICommoditySessionMetadata>();
    private readonly IDictionary<int, ICommodityHolidayMetadata> _commodityHolidays = new Dictionary<int, ICommodityHolidayMetadata>();
    private readonly IDictionary<Int16, IInstrumentBusinessTypeMetadata> _instrumentBusinessTypes = new Dictionary<Int16, IInstrumentBusinessTypeMetadata>();
    #endregion
  }
}
