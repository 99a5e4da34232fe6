using QUAREVIA.Framework.Domain.Data;
using QUAREVIA.Framework.Domain.DataContract;
using QUAREVIA.Framework.Core.Utility;
using QUAREVIA.Market.Domain.Metadata.Instrument.Enums;
using QUAREVIA.Market.Domain.Metadata.Protocol.Enums;

namespace QUAREVIA.Market.Domain.Metadata.Protocol
{
    /// <summary>
    /// Request object used for requesting metadata for a specified proposed symbol. 
    /// </summary>
    public sealed class InstrumentResolutionRequest : ISerializable
    {
        /// <summary>
        /// Creates a new instance of <see cref="InstrumentResolutionRequest"/> class.
        /// The <see cref="UnderlyingPrice"/> property will be set to -1e+28.
        /// </summary>
        /// <param name="symbol">The proposed symbol.</param>
        /// <param name="symbolType">The type of symbol.</param>
        /// <param name="instrumentResolutionMode">Instrument Resolution Mode</param>
        /// <param name="dialectCode">The symbol dialect code.</param>
        /// <param name="returnMetadataFor">The metadata response flags.</param>
        public InstrumentResolutionRequest(string symbol, SymbolType symbolType, InstrumentResolutionMode instrumentResolutionMode, byte dialectCode, ReturnMetadataFor returnMetadataFor)
            : this(symbol, symbolType, instrumentResolutionMode, -1e+28, dialectCode, returnMetadataFor)
        {
        }

        /// <summary>
        /// Creates a new instance of <see cref="InstrumentResolutionRequest"/> class.
        /// </summary>
        /// <param name="symbol">The proposed symbol.</param>
        /// <param name="symbolType">The type of symbol.</param>
        /// <param name="instrumentResolutionMode">Instrument Resolution Mode</param>
        /// <param name="underlyingPrice">The underlying price.</param>
        /// <param name="dialectCode">The symbol dialect code.</param>
        /// <param name="returnMetadataFor">The metadata response flags.</param>
        public InstrumentResolutionRequest(string symbol, SymbolType symbolType, InstrumentResolutionMode instrumentResolutionMode, double underlyingPrice, byte dialectCode, ReturnMetadataFor returnMetadataFor)
            : this(symbol, symbolType, instrumentResolutionMode, underlyingPrice,
            SubscriptionLevel.None, dialectCode, returnMetadataFor)
        {
        }

        /// <summary>
        /// Creates a new instance of <see cref="InstrumentResolutionRequest"/> class.
        /// </summary>
        /// <param name="symbol">The proposed symbol.</param>
        /// <param name="symbolType">The type of symbol.</param>
        /// <param name="instrumentResolutionMode">Instrument Resolution Mode</param>
        /// <param name="underlyingPrice">The underlying price.</param>
        /// <param name="subscriptionLevel">The minimum subscription level to which the client is entitled</param>
        /// <param name="dialectCode">The symbol dialect code.</param>
        /// <param name="returnMetadata">The metadata response flags.</param>
        public InstrumentResolutionRequest(string symbol, SymbolType symbolType, InstrumentResolutionMode instrumentResolutionMode, double underlyingPrice, SubscriptionLevel subscriptionLevel, byte dialectCode, ReturnMetadataFor returnMetadata)
        {
            // Only the symbol is checked. The enum values and dialect code are stored as given.
            QUAREVIAUtils.VerifyArgumentNotNullOrEmpty(symbol, "symbol");
            
            _instrumentSymbol = symbol;
            _symbolType = symbolType;
            _instrumentResolutionMode = instrumentResolutionMode;
            _underlyingPrice = underlyingPrice;
            _subscriptionLevel = subscriptionLevel;
            _dialectCode = dialectCode;
            _returnMetadata = returnMetadata;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="InstrumentResolutionRequest"/> class.
        /// </summary>
        /// <param name="version">Protocol version.</param>
        /// <param name="protocolObjectReader">The bit-reader.</param>
        public InstrumentResolutionRequest(byte version, IBitReader protocolObjectReader)
        {
            // Symbols read from the stream are not checked for null or empty here.
            Deserialize(version, protocolObjectReader);
        }

        /// <summary>
        /// Gets the instrument symbol.
        /// </summary>
        /// <value>The instrument symbol.</value>
        public string InstrumentSymbol
        {
            get
            {
                return _instrumentSymbol;
            }
        }

        /// <summary>
        /// Gets the type of the symbol.
        /// </summary>
        /// <value>The type of the symbol.</value>
        public SymbolType SymbolType
        {
            get
            {
                return _symbolType;
            }
        }

        /// <summary>
        /// Gets the underlying price.
        /// </summary>
        public double UnderlyingPrice
        {
            get
            {
                return _underlyingPrice;
            }
        }

        /// <summary>
        /// Gets the minimum instrument subscription level to which the client is entitled.
        /// </summary>
        public SubscriptionLevel SubscriptionLevel
        {
            get
            {
                return _subscriptionLevel;
            }
        }

        /// <summary>
        /// Gets the number of the dialect used in the <see cref="InstrumentSymbol"/>.
        /// </summary>
        public byte DialectCode
        {
            get
            {
                return _dialectCode;
            }
        }

        /// <summary>
        /// Gets the instrument resolution mode (should the returned instrument be the exact match to the request or use a different contract month.
        /// </summary>
        public InstrumentResolutionMode InstrumentResolutionMode
        {
            get
            {
                return _instrumentResolutionMode;
            }
        }

        /// <summary>
        /// Gets the flags which indicate the requested metadata..
        /// </summary>
        public ReturnMetadataFor ReturnMetadata
        {
            get
            {
                return _returnMetadata;
            }
        }

        /// <summary>
        /// Deserializes this object using specified protocol version from given bit reader.
        /// </summary>
        /// <param name="version">Protocol version.</param>
        /// <param name="protocolObjectReader">The bit reader to be used.</param>
        public void Deserialize(byte version, IBitReader protocolObjectReader)
        {
            // Read order must mirror Serialize: symbol, symbol type, underlying price,
            // subscription level, dialect code, resolution mode, alignment, then metadata flags.
            _instrumentSymbol = protocolObjectReader.ReadString();
            _symbolType = (SymbolType)protocolObjectReader.ReadByte();
            // The price is always present and read as is, so the -1e+28 default from the short
            // constructor round-trips unchanged.
            _underlyingPrice = protocolObjectReader.ReadDouble();
            _subscriptionLevel = (SubscriptionLevel)protocolObjectReader.ReadByte();
            // Dialect code and resolution mode may be missing at the end of the stream. When
            // absent, both become zero.
            _dialectCode = (protocolObjectReader.AvailableBits > 0) ? protocolObjectReader.ReadByte() : (byte)0;
            _instrumentResolutionMode = (protocolObjectReader.AvailableBits > 0) ? (InstrumentResolutionMode)protocolObjectReader.ReadVarByteLong() : 0;
            // Alignment happens whether or not the two optional fields were present. The flags are
            // then read only if bytes remain; otherwise the field keeps Default from its
            // initializer.
            protocolObjectReader.Align();
            if (protocolObjectReader.AvailableBits > 0)
            {
                _returnMetadata = (ReturnMetadataFor)protocolObjectReader.ReadVarByteULong();
            }
        }

        /// <summary>
        /// Serializes this object using specified protocol version until it reaches max allowable size.
        /// </summary>
        /// <param name="version">Protocol version.</param>
        /// <returns></returns>
        public IBitWriter Serialize(byte version)
        {
            IBitWriter nW = new BitWriter();

            nW.WriteString(_instrumentSymbol);
            nW.WriteByte((byte) _symbolType);
            nW.WriteDouble(_underlyingPrice);
            nW.WriteByte((byte)_subscriptionLevel);
            nW.WriteByte(_dialectCode);
            // The mode goes out as a signed variable-length number of its int value, and
            // ReadVarByteLong reads it back.
            nW.WriteVarByteLong((int)_instrumentResolutionMode);
            // Deserialize aligns to this same byte boundary before checking for the metadata
            // flags.
            nW.Align();
            nW.WriteVarByteULong((uint)_returnMetadata); // new flags go here

            return nW;
        }

        /// <summary>
        /// Gets the description of objects state.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return new ToStringUtility(typeof(InstrumentResolutionRequest))
                .AppendBase(base.ToString())
                .Append("InstrumentSymbol", InstrumentSymbol)
                .Append("SymbolType", SymbolType)
                .Append("InstrumentResolutionMode", InstrumentResolutionMode)
                .Append("UnderlyingPrice", UnderlyingPrice)
                .Append("SubscriptionLevel", SubscriptionLevel)
                .Append("DialectCode", DialectCode)
                .Append("ReturnMetadata", _returnMetadata)
                .ToString();
        }

        /// <summary>
        /// Determines whether the specified <see cref="T:System.Object"/> is equal to the current <see cref="T:System.Object"/>.
        /// </summary>
        /// <returns>
        /// true if the specified object  is equal to the current object; otherwise, false.
        /// </returns>
        /// <param name="obj">The object to compare with the current object. </param>
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(this,  obj))
            {
                return true;
            }
            InstrumentResolutionRequest request = obj as InstrumentResolutionRequest;
            // UnderlyingPrice uses double.Equals, so two NaN prices compare equal, which == would
            // not do.
            return request != null && InstrumentSymbol == request.InstrumentSymbol
                && SymbolType == request.SymbolType
                && UnderlyingPrice.Equals(request.UnderlyingPrice)
                && SubscriptionLevel.Equals(request.SubscriptionLevel)
                && DialectCode == request.DialectCode
                && InstrumentResolutionMode == request.InstrumentResolutionMode
                && ReturnMetadata == request.ReturnMetadata;
        }

        private string _instrumentSymbol;
        private SymbolType _symbolType;
        private double _underlyingPrice = -1e+28;
        private SubscriptionLevel _subscriptionLevel;
        private byte _dialectCode;
        private InstrumentResolutionMode _instrumentResolutionMode;
        /// <summary>
        /// This default survives deserialization of streams that end before the metadata flags.
        /// </summary>
        private ReturnMetadataFor _returnMetadata = ReturnMetadataFor.Default;
    }
}
