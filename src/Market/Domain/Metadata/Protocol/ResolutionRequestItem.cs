/*
 * Holds one symbol resolution request: the proposed symbol, its symbol type, a resolution mode, an
 * optional underlying price, a subscription level and a dialect bitmask. Serialize writes the
 * fields in a fixed order: symbol, type byte, price flag with the price if present, subscription
 * byte, dialect byte, and resolution mode as a variable-length number. Deserialize reads them back
 * in the same order. The last two fields are read only when bits remain, so a shorter stream still
 * reads and leaves them at zero. Equals compares all six fields.
 */
namespace QUAREVIA.Market.Domain.Metadata.Protocol {
  using QUAREVIA.Framework.Domain.Data;
  using QUAREVIA.Framework.Domain.DataContract;
  using QUAREVIA.Market.Domain.Metadata.Instrument.Enums;
  using QUAREVIA.Market.Domain.Metadata.Protocol.Enums;

  /// <summary>
  /// Request for resolution's item
  /// </summary>
  public class ResolutionRequestItem: ISerializable {
    /// <summary>
    /// Delegates to the full constructor with SubscriptionLevel.None.
    /// </summary>
    public ResolutionRequestItem(string proposedSymbol, SymbolType symbolType, InstrumentResolutionMode instrumentResolutionMode, double? underlyingPrice, byte dialectCode)
      : this(proposedSymbol, symbolType, instrumentResolutionMode, underlyingPrice, SubscriptionLevel.None, dialectCode) {
    }

    public ResolutionRequestItem(string proposedSymbol, SymbolType symbolType,
      InstrumentResolutionMode instrumentResolutionMode, double? underlyingPrice,
      SubscriptionLevel subscriptionLevel, byte dialectCode) {
      _proposedSymbol = proposedSymbol;
      _symbolType = symbolType;
      _instrumentResolutionMode = instrumentResolutionMode;
      _underlyingPrice = underlyingPrice;
      _subscriptionLevel = subscriptionLevel;
      _dialectCode = dialectCode;
    }

    /// <summary>
    /// Used for deserialization.
    /// </summary>
    public ResolutionRequestItem(byte version, IBitReader protocolObjectReader) {
      Deserialize(version, protocolObjectReader);
    }

    /// <summary>
    /// Propozed symbol
    /// </summary>
    public string ProposedSymbol {
      get { return _proposedSymbol; }
    }

    /// <summary>
    /// Instrument type 
    /// </summary>
    public SymbolType SymbolType {
      get { return _symbolType; }
    }

    /// <summary>
    /// Instrument resolution mode 
    /// </summary>
    public InstrumentResolutionMode InstrumentResolutionMode {
      get { return _instrumentResolutionMode; }
    }

    /// <summary>
    /// Underlying price
    /// </summary>
    public double? UnderlyingPrice {
      get { return _underlyingPrice; }
    }

    /// <summary>
    /// Subscription level
    /// </summary>
    public SubscriptionLevel SubscriptionLevel {
      get { return _subscriptionLevel; }
    }
    
    /// <summary>
    /// Dialect code - bitmask with bits of enabled dialects
    /// </summary>
    public byte DialectCode {
      get { return _dialectCode; }
    }


    #region ISerializable Members

    public void Deserialize(byte version, IBitReader protocolObjectReader) {
      _proposedSymbol = protocolObjectReader.ReadString();
      _symbolType = (SymbolType)protocolObjectReader.ReadByte();
      // Deserialize is public and can run on an existing instance, so the price is cleared first;
      // a false flag then leaves no stale value.
      _underlyingPrice = null;
      if(protocolObjectReader.ReadBool())
        _underlyingPrice = protocolObjectReader.ReadDouble();
      _subscriptionLevel = (SubscriptionLevel) protocolObjectReader.ReadByte();
      // Fewer than 8 bits left means the dialect byte is absent, so 0 is used. For example, a
      // stream ending right after the subscription byte yields a dialect code of 0 and a
      // resolution mode of 0.
      _dialectCode = protocolObjectReader.AvailableBits >= 8
                       ? protocolObjectReader.ReadByte()
                       : (byte) 0; // new format for dialect convention
      // This check runs after the dialect read. If exactly 8 bits remained, they were taken as the
      // dialect, and the mode falls back to 0.
      _instrumentResolutionMode = (InstrumentResolutionMode) (protocolObjectReader.AvailableBits > 0
                                                                ? protocolObjectReader.ReadVarByteLong()
                                                                : 0); // hardcode a value for old protocol
    }

    public IBitWriter Serialize(byte version) {
      IBitWriter protocolObjectWriter = new BitWriter();
      protocolObjectWriter.WriteString(_proposedSymbol);
      protocolObjectWriter.WriteByte((byte)_symbolType);
      // The presence flag comes before the double, so a null price writes only the flag;
      // Deserialize relies on this order.
      protocolObjectWriter.WriteBool(_underlyingPrice.HasValue);
      if(_underlyingPrice.HasValue)
        protocolObjectWriter.WriteDouble(_underlyingPrice.Value);
      protocolObjectWriter.WriteByte((byte)_subscriptionLevel);
      // The dialect byte must come before the mode so that the AvailableBits checks in Deserialize
      // read the two trailing fields in the right order.
      protocolObjectWriter.WriteByte(_dialectCode);
      // The mode is cast to int, written as a variable-length signed number, and cast back from
      // ReadVarByteLong on reading.
      protocolObjectWriter.WriteVarByteLong((int) _instrumentResolutionMode);
      return protocolObjectWriter;
    }

    #endregion

    /// <summary>
    /// Converts content of this request item to string.
    /// </summary>
    public override string ToString() {
      return new ToStringUtility(typeof(ResolutionRequestItem))
        .Append("ProposedSymbol", _proposedSymbol)
        .Append("SymbolType", _symbolType)
        .Append("InstrumentResolutionMode", _instrumentResolutionMode)
        .Append("UnderlyingPrice", _underlyingPrice)
        .Append("SubscriptionLevel", _subscriptionLevel)
        .Append("DialectCode", _dialectCode)
        .ToString();
    }

    public override bool Equals(object obj) {
      if (ReferenceEquals(this, obj)) return true;
      var resolutionRequestItem = obj as ResolutionRequestItem;
      if (resolutionRequestItem == null) return false;
      // String inequality here compares the characters, not the references, and two null symbols
      // count as equal.
      if (_proposedSymbol != resolutionRequestItem._proposedSymbol) return false;
      if (_symbolType != resolutionRequestItem._symbolType) return false; 
      if(_instrumentResolutionMode != resolutionRequestItem._instrumentResolutionMode) return false;
      // Lifted nullable comparison: two null prices are equal, while a null price and a set price
      // are not.
      if(_underlyingPrice != resolutionRequestItem._underlyingPrice) return false;
      if (_subscriptionLevel != resolutionRequestItem._subscriptionLevel) return false;
      if (_dialectCode != resolutionRequestItem._dialectCode) return false;
      return true;
    }

    private string _proposedSymbol;
    private SymbolType _symbolType;
    private InstrumentResolutionMode _instrumentResolutionMode;
    private double? _underlyingPrice;
    private SubscriptionLevel _subscriptionLevel;
    private byte _dialectCode;
  }
}
