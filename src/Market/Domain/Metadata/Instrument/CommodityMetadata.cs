using System;
using System.Collections;
using System.Collections.Generic;
using QUAREVIA.Framework.Core.Utility;
using QUAREVIA.Framework.Domain.DataContract;
using QUAREVIA.Framework.Domain.Data;
using QUAREVIA.Market.Domain.Data;
using QUAREVIA.Market.Domain.Metadata.Instrument.Enums;
using QUAREVIA.Market.Domain.Metadata.Instrument.Interfaces;

namespace QUAREVIA.Market.Domain.Metadata.Instrument
{
    /// <summary>
    /// Implementation of <see cref="ICommodityMetadata"/> interface.
    /// </summary>
    [Serializable]
    public class CommodityMetadata : ICommodityMetadata, ISerializable, IAssignable, ICloneable
    {
        /// <summary>
        /// The width of InstrumentType field in serialized form in bits.
        /// </summary>
        public const int INSTRUMENT_TYPE_WIDTH = 5;

        /// <summary>
        /// The width of CommodityType field in serialized form in bits.
        /// </summary>
        public const int COMMODITY_TYPE_WIDTH = 7;

        /// <summary>
        /// The width of DisplayScale field in serialized form in bits.
        /// </summary>
        public const int SCALE_WIDTH = 8;

        private int _commodityId;

        private string _name;
        private TickerPlantCommodityType _commodityType;
        private ICurrencyMetadata _currency;
        private int _currencyId;

        private IExchangeMetadata _exchange;
        private int _exchangeId;

        private uint _legacyLookupExchangeId;

        private ICurrencyMetadata _foreignCurrency;
        private int _foreignCurrencyId;

        private double _minTickSize = 0;
        private double _tickValue = 0;
        private double _dailySettlementTickSize = 0;

        private DisplayScale _displayScale;

        private bool _isTradeable;

        private bool _isDomAllowed = false;

        private bool _isSendImpliedDom = false;

        /// <summary>
        /// This dictionary is keyed by InstrumentId and is also the lock object returned by
        /// SyncRoot.
        /// </summary>
        private readonly System.Collections.Generic.IDictionary<int, IInstrumentMetadata> _instruments = new Dictionary<int, IInstrumentMetadata>();
        /// <summary>
        /// A null value means the instrument count is unknown. It becomes null once an instrument
        /// is removed from a commodity whose counts came from a stream.
        /// </summary>
        private int? _instrumentsCount = 0;
        private IDictionary<InstrumentType, int> _instrumentsCountByType =
            new Dictionary<InstrumentType, int>();

        /// <summary>
        /// This flag determines if we calculated _instrumentsCount and _instrumentsCountByType.
        /// For simulated commodities and commodities from instrument metatada we should calculate this fields.
        /// For other commodities (from stream of commodities) we don't need this fields and should be just assigned.
        /// </summary>
        protected bool CountsAreCalculated = true;

        private readonly IList<TickSizeByDTE> _tickSizeByDTE = new List<TickSizeByDTE>();

        /// <summary>
        /// Entries with negative MinimumPrice are expected first. Serialization splits off only
        /// that leading run.
        /// </summary>
        private readonly IList<TickSizeByPrice> _tickSizeByPrice = new List<TickSizeByPrice>();

        private bool _priceCanBeNegative;
        private bool _contractVolumeForToday;

        private string _exchangeCommodityName = string.Empty;
        private string _description;
        private string _extendedDescription = string.Empty;
        private CSpecType _cSpecType;
        private string _cSpecTypeCode;
        private string _countryCode;
        private int _initialMargin;
        private int _maintenanceMargin;
        private string _limitMove = string.Empty;
        private string _quotedIn = string.Empty;
        private string _contractSize = string.Empty;
        private string _note = string.Empty;
        private short _optionStyle;
        private readonly IList<PrefixMetadata> _prefixMetadata = new List<PrefixMetadata>();
        /// <summary>
        /// MinValue here and in the similar fields below marks "not set". The constructor maps null
        /// arguments to the same markers.
        /// </summary>
        private short _marketIdentifierId = short.MinValue;
        private int _commodityNumber = int.MinValue;
        private HighLowRule _highLowRule;
        private bool _sessionSpansWeekend;
        private string _iSIN = string.Empty;

        private byte _defaultFractional32ndPriceDisplayCd;
        private byte _normalizedIntDisplayTypeCd;
        private byte _decimalDisplayPrecision;
        private short _compressDOMLadderRatio = short.MinValue;
        private bool _expectOffTickPrices;

        public event EventHandler<QUAREVIA.Market.Domain.Metadata.Instrument.EventArgs.InstrumentMetadataChangedEventArgs>
            InstrumentAdded;

        public event EventHandler<QUAREVIA.Market.Domain.Metadata.Instrument.EventArgs.InstrumentMetadataChangedEventArgs>
            InstrumentRemoved;

        public event EventHandler<System.EventArgs> DateRulesChanged;

        /// <summary>
        /// Initializes a new instance of the <see cref="CommodityMetadata"/> class.
        /// </summary>
        /// <param name="commodityId">Commodity id.</param>
        /// <param name="name">Commodity name.</param>
        /// <param name="commodityType">The commodity type.</param>
        /// <param name="exchange">The exchange.</param>
        /// <param name="legacyLookupExchangeId">The legacy lookup exchange id.</param>
        /// <param name="currency">The currency.</param>
        /// <param name="foreignCurrency">The foreign currency.</param>
        /// <param name="minTickSize">Minimum tick size.</param>
        /// <param name="tickValue">Tick value.</param>
        /// <param name="dailySettlementTickSize">Daily settlement tick size.</param>
        /// <param name="displayScale">The display scale.</param>
        /// <param name="isTradeable">if set to <c>true</c> [is tradeable].</param>
        /// <param name="priceCanBeNegative">if set to <c>true</c> [price can be negative].</param>
        /// <param name="contractVolumeForToday">if set to <c>true</c> [contract volume for today].</param>
        /// <param name="isDomAllowed">if set to <c>true</c> [is dom allowed].</param>
        /// <param name="isSendImpliedDom">if set to <c>true</c> [is send implied dom].</param>
        /// <param name="exchangeCommodityName">Name of the exchange commodity.</param>
        /// <param name="description">The description.</param>
        /// <param name="extendedDescription">The extended description.</param>
        /// <param name="cSpecType">Type of the c spec.</param>
        /// <param name="cSpecTypeCode">The c spec type code.</param>
        /// <param name="countryCode">The country code.</param>
        /// <param name="initialMargin">The initial margin.</param>
        /// <param name="maintenanceMargin">The maintenance margin.</param>
        /// <param name="limitMove">The limit move.</param>
        /// <param name="quotedIn">The quoted in.</param>
        /// <param name="contractSize">Size of the contract.</param>
        /// <param name="note">The note.</param>
        /// <param name="optionStyle">The option style.</param>
        /// <param name="marketIdentifierId">The market identifier id.</param>
        /// <param name="commodityNumber">The commodity number.</param>
        /// <param name="highLowRule">The high low rule.</param>
        /// <param name="sessionSpansWeekend">if set to <c>true</c> [session spans weekend].</param>
        /// <param name="iSIN">The I SIN.</param>
        /// <param name="defaultFractional32ndPriceDisplayCd">The default fractional32nd price display cd.</param>
        /// <param name="normalizedIntDisplayTypeCd">The normalized int display type cd.</param>
        /// <param name="decimalDisplayPrecision">The decimal display precision.</param>
        public CommodityMetadata(int commodityId, string name, TickerPlantCommodityType commodityType,
            IExchangeMetadata exchange, uint legacyLookupExchangeId, ICurrencyMetadata currency,
            ICurrencyMetadata foreignCurrency, double minTickSize, double tickValue, double dailySettlementTickSize,
            DisplayScale displayScale, bool isTradeable, bool priceCanBeNegative, bool contractVolumeForToday,
            bool isDomAllowed, bool isSendImpliedDom, string exchangeCommodityName, string description, string extendedDescription,
            CSpecType cSpecType, string cSpecTypeCode, string countryCode, int? initialMargin, int? maintenanceMargin,
            string limitMove, string quotedIn, string contractSize, string note, short? optionStyle,
            short? marketIdentifierId, int? commodityNumber, HighLowRule highLowRule, bool sessionSpansWeekend, string iSIN,
            byte defaultFractional32ndPriceDisplayCd, byte normalizedIntDisplayTypeCd, byte decimalDisplayPrecision,
            short? compressDOMLadderRatio, bool expectOffTickPrices)
        {
            // Nullable numbers that are null become MinValue markers. Null strings become empty,
            // except name, description, spec type code and country code, which may stay null.
            _commodityId = commodityId;
            _name = name;
            _commodityType = commodityType;
            // When exchange, currency or foreign currency is null, the setters leave the matching
            // id unchanged, at 0 on a new instance.
            SetExchange(exchange);
            _legacyLookupExchangeId = legacyLookupExchangeId;
            SetCurrency(currency);
            SetForeignCurrency(foreignCurrency);
            _minTickSize = minTickSize;
            _tickValue = tickValue;
            _dailySettlementTickSize = dailySettlementTickSize;
            _displayScale = displayScale;
            _isTradeable = isTradeable;
            _priceCanBeNegative = priceCanBeNegative;
            _contractVolumeForToday = contractVolumeForToday;
            _isDomAllowed = isDomAllowed;
            _isSendImpliedDom = isSendImpliedDom;
            _exchangeCommodityName = exchangeCommodityName ?? string.Empty;
            _description = description;
            _extendedDescription = extendedDescription ?? string.Empty;
            _cSpecType = cSpecType;
            _cSpecTypeCode = cSpecTypeCode;
            _countryCode = countryCode;
            _initialMargin = initialMargin ?? int.MinValue;
            _maintenanceMargin = maintenanceMargin ?? int.MinValue;
            _limitMove = limitMove ?? string.Empty;
            _quotedIn = quotedIn ?? string.Empty;
            _contractSize = contractSize ?? string.Empty;
            _note = note ?? string.Empty;
            _optionStyle = optionStyle ?? short.MinValue;
            _marketIdentifierId = marketIdentifierId ?? short.MinValue;
            _commodityNumber = commodityNumber ?? int.MinValue;
            _highLowRule = highLowRule;
            _sessionSpansWeekend = sessionSpansWeekend;
            _iSIN = iSIN ?? string.Empty;
            _defaultFractional32ndPriceDisplayCd = defaultFractional32ndPriceDisplayCd;
            _normalizedIntDisplayTypeCd = normalizedIntDisplayTypeCd;
            _decimalDisplayPrecision = decimalDisplayPrecision;
            _compressDOMLadderRatio = compressDOMLadderRatio ?? short.MinValue;
            _expectOffTickPrices = expectOffTickPrices;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CommodityMetadata"/> class.
        /// This constructor is used to simplify verification.
        /// SetExchange, SetCurrency and SetForeignCurrency methods will initialize ExchangeId, CurrencyId
        /// and ForeignCurrencyId respectively.
        /// </summary>
        /// <param name="commodityId">Commodity id.</param>
        /// <param name="name">Commodity name.</param>
        /// <param name="commodityType">The commodity type.</param>
        /// <param name="exchangeId">The exchange id.</param>
        /// <param name="legacyLookupExchangeId">The legacy lookup exchange id.</param>
        /// <param name="currencyId">The currency id.</param>
        /// <param name="foreignCurrencyId">The foreign currency id.</param>
        /// <param name="minTickSize">Minimum tick size.</param>
        /// <param name="tickValue">Tick value.</param>
        /// <param name="dailySettlementTickSize">Daily settlement tick size.</param>
        /// <param name="displayScale">The display scale.</param>
        /// <param name="isTradeable">if set to <c>true</c> [is tradeable].</param>
        /// <param name="priceCanBeNegative">if set to <c>true</c> [price can be negative].</param>
        /// <param name="contractVolumeForToday">if set to <c>true</c> [contract volume for today].</param>
        /// <param name="isDomAllowed">if set to <c>true</c> [is dom allowed].</param>
        /// <param name="isSendImpliedDom">if set to <c>true</c> [is send implied dom].</param>
        /// <param name="exchangeCommodityName">Name of the exchange commodity.</param>
        /// <param name="description">The description.</param>
        /// <param name="extendedDescription">The extended description.</param>
        /// <param name="cSpecType">Type of the c spec.</param>
        /// <param name="cSpecTypeCode">The c spec type code.</param>
        /// <param name="countryCode">The country code.</param>
        /// <param name="initialMargin">The initial margin.</param>
        /// <param name="maintenanceMargin">The maintenance margin.</param>
        /// <param name="limitMove">The limit move.</param>
        /// <param name="quotedIn">The quoted in.</param>
        /// <param name="contractSize">Size of the contract.</param>
        /// <param name="note">The note.</param>
        /// <param name="optionStyle">The option style.</param>
        /// <param name="marketIdentifierId">The market identifier id.</param>
        /// <param name="commodityNumber">The commodity number.</param>
        /// <param name="highLowRule">The high low rule.</param>
        /// <param name="sessionSpansWeekend">if set to <c>true</c> [session spans weekend].</param>
        /// <param name="iSIN">The I SIN.</param>
        /// <param name="defaultFractional32ndPriceDisplayCd">The default fractional32nd price display cd.</param>
        /// <param name="normalizedIntDisplayTypeCd">The normalized int display type cd.</param>
        /// <param name="decimalDisplayPrecision">The decimal display precision.</param>
        public CommodityMetadata(int commodityId, string name, TickerPlantCommodityType commodityType,
            int exchangeId, uint legacyLookupExchangeId, int currencyId,
            int foreignCurrencyId, double minTickSize, double tickValue, double dailySettlementTickSize,
            DisplayScale displayScale, bool isTradeable, bool priceCanBeNegative, bool contractVolumeForToday,
            bool isDomAllowed, bool isSendImpliedDom, string exchangeCommodityName, string description, string extendedDescription,
            CSpecType cSpecType, string cSpecTypeCode, string countryCode, int? initialMargin, int? maintenanceMargin,
            string limitMove, string quotedIn, string contractSize, string note, short? optionStyle,
            short? marketIdentifierId, int? commodityNumber, HighLowRule highLowRule, bool sessionSpansWeekend,
            string iSIN, byte defaultFractional32ndPriceDisplayCd, byte normalizedIntDisplayTypeCd,
            byte decimalDisplayPrecision, short? compressDOMLadderRatio, bool expectOffTickPrices)
            : this(commodityId, name, commodityType, null, legacyLookupExchangeId, null, null, minTickSize,
                tickValue, dailySettlementTickSize, displayScale, isTradeable, priceCanBeNegative, contractVolumeForToday,
                isDomAllowed, isSendImpliedDom, exchangeCommodityName, description, extendedDescription, cSpecType, cSpecTypeCode,
                countryCode, initialMargin, maintenanceMargin, limitMove, quotedIn, contractSize, note,
                optionStyle, marketIdentifierId, commodityNumber, highLowRule, sessionSpansWeekend, iSIN,
                defaultFractional32ndPriceDisplayCd, normalizedIntDisplayTypeCd, decimalDisplayPrecision,
                compressDOMLadderRatio, expectOffTickPrices)
        {
            // The chained constructor received null references, so the ids are set here. Exchange,
            // Currency and ForeignCurrency stay null until their setters are called.
            _exchangeId = exchangeId;
            _currencyId = currencyId;
            _foreignCurrencyId = foreignCurrencyId;
        }

        /// <summary>
        /// Copy constructor.
        /// </summary>
        /// <param name="obj">Source object.</param>
        public CommodityMetadata(CommodityMetadata obj)
        {
            // Setting this false before assign also stops assign from recalculating instrument
            // ISINs during the copy.
            CountsAreCalculated = false; // we must add instruments to set proper counts value
            // The copy shares this dictionary with the source rather than duplicating it. It also
            // shares the lock, because SyncRoot returns this dictionary. Adding or removing an
            // instrument through either object changes both.
            _instruments = obj._instruments;
            _instrumentsCount = obj._instrumentsCount;
            // The per-type counts are copied, so the two objects' counts can diverge even though
            // their instruments are shared.
            _instrumentsCountByType = obj._instrumentsCountByType == null ? null : new Dictionary<InstrumentType, int>(obj._instrumentsCountByType);
            // The id must be set before assign, which rejects a source with a different
            // CommodityId.
            _commodityId = obj._commodityId;
            assign(obj);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CommodityMetadata"/> class.
        /// This constructor is used for deserialization.
        /// </summary>
        /// <param name="version">Serialization version.</param>
        /// <param name="reader">Serialized data.</param>
        public CommodityMetadata(byte version, IBitReader reader)
        {
            deserialize(version, reader);
        }

        /// <summary>
        /// Synchronization object.
        /// </summary>
        protected object SyncRoot
        {
            get { return _instruments; }
        }

        /// <summary>
        /// Serializes CommodityMetadata.
        /// </summary>
        /// <param name="version">Serialization version.</param>
        /// <returns>Serialized <see cref="IBitWriter"/>.</returns>
        public virtual IBitWriter Serialize(byte version)
        {
            lock (SyncRoot)
            {
                IBitWriter writer = new BitWriter();
                serialize(version, writer);
                return writer;
            }
        }

        /// <summary>
        /// Deserializes CommodityMetadata.
        /// </summary>
        /// <param name="version">Serialization version.</param>
        /// <param name="reader">Data to deserialize.</param>
        public virtual void Deserialize(byte version, IBitReader reader)
        {
            lock (SyncRoot)
            {
                deserialize(version, reader);
            }
        }

        /// <summary>
        /// The order of writes here is the wire format, and deserialize must read the same fields
        /// in the same order with the same bit widths. The constant zeros and defaults are fixed
        /// slots that deserialize reads and discards. Removing one shifts every later field. Enum
        /// values must fit their widths: commodity type 0..127 (7 bits), display scale 0..255 (8
        /// bits), instrument type 0..31 (5 bits).
        /// </summary>
        private void serialize(byte version, IBitWriter writer)
        {
            var instrumentsCount = _instrumentsCount;
            // A null per-type map is written as an empty map, so a reader gets an empty map, not
            // null.
            var instrumentsCountByType = _instrumentsCountByType ?? new Dictionary<InstrumentType, int>();
            writer.WriteVarByteULong((ulong)_commodityId);
            writer.WriteUInt((uint)_commodityType, COMMODITY_TYPE_WIDTH);
            writer.WriteString(_name);
            writer.WriteVarByteULong(_legacyLookupExchangeId);
            writer.WriteDouble(_minTickSize);
            writer.WriteDouble(_tickValue);
            writer.WriteDouble(0);
            writer.WriteUInt((uint)_displayScale, SCALE_WIDTH);
            writer.WriteUInt(0, 3);
            writer.WriteUInt(0, 3);
            writer.WriteBool(_isTradeable);
            writer.WriteBool(default(bool));
            writer.WriteVarByteULong((ulong)_exchangeId);
            writer.WriteVarByteULong((ulong)_currencyId);
            writer.WriteVarByteULong((ulong)_foreignCurrencyId);
            // An unknown count is written as the number of instruments held right now.
            writer.WriteVarByteULong((ulong)(instrumentsCount ?? _instruments.Count));
            writer.WriteBool(default(bool));
            writer.WriteUInt(default(byte), 8);
            writer.WriteBool(default(bool));
            writer.WriteVarByteULong(0);
            writer.WriteVarByteULong(0);
            writer.WriteBool(_priceCanBeNegative);
            writer.WriteBool(_contractVolumeForToday);
            writer.WriteBool(_isDomAllowed);
            writer.WriteBool(_isSendImpliedDom);

            writer.WriteVarByteULong((ulong)instrumentsCountByType.Count);
            foreach (var instrumentTypeCountPair in instrumentsCountByType)
            {
                writer.WriteUInt((uint)instrumentTypeCountPair.Key, INSTRUMENT_TYPE_WIDTH);
                writer.WriteVarByteULong((ulong)instrumentTypeCountPair.Value);
            }

            writer.WriteVarByteULong(0);
            writer.WriteVarByteULong(0);

            writer.WriteVarByteULong((ulong)_tickSizeByDTE.Count);
            foreach (var tsDTE in _tickSizeByDTE)
            {
                writer.WriteCountedByteArray(tsDTE.Serialize(version).Bytes);
            }

            // Only the leading run of entries with negative MinimumPrice is moved to the later
            // section, because the loop stops at the first non-negative price. For prices -10, -5,
            // 0, 5, negativeValuesEnd is 2. The main block gets 0 and 5, and the tail block gets
            // -10 and -5. A negative entry after a non-negative one stays in the main block.
            int negativeValuesEnd = 0;
            foreach (var item in _tickSizeByPrice)
            {
                if (item.MinimumPrice >= 0)
                    break;
                negativeValuesEnd++;
            }
            writer.WriteVarByteULong((ulong)(_tickSizeByPrice.Count - negativeValuesEnd));
            // Write only positive values.
            for (int i = negativeValuesEnd; i < _tickSizeByPrice.Count; i++)
            {
                writer.WriteCountedByteArray(_tickSizeByPrice[i].Serialize(version).Bytes);
            }

            writer.WriteString(_description);

            // In the default unchecked context a negative int round-trips through the ulong cast.
            // An unset margin of int.MinValue is written as 0xFFFFFFFF80000000 and read back as
            // int.MinValue.
            writer.WriteVarByteULong((ulong)_initialMargin);
            writer.WriteVarByteULong((ulong)_maintenanceMargin);

            writer.WriteString(_limitMove);
            writer.WriteString(_quotedIn);
            writer.WriteString(_contractSize);
            writer.WriteString(_note);
            writer.WriteVarByteULong((ulong)_optionStyle);
            writer.WriteString(_countryCode);

            writer.WriteVarByteULong((ulong)_prefixMetadata.Count);
            if (_prefixMetadata.Count > 0)
            {
                foreach (var item in _prefixMetadata)
                {
                    writer.WriteCountedByteArray(item.Serialize(version).Bytes);
                }
            }

            writer.WriteVarByteLong(_marketIdentifierId);
            writer.WriteVarByteLong(_commodityNumber);
            writer.WriteByte((byte)_highLowRule);
            // Each later section starts on a byte boundary, and deserialize aligns at exactly the
            // same points. That is how it can test AvailableBits section by section.
            writer.Align();
            // start of bytes with own alignment (none)
            writer.WriteDouble(_dailySettlementTickSize);
            writer.Align();
            // start of bytes with own alignment (bytes)
            writer.WriteVarByteULong((ulong)negativeValuesEnd);
            // Write negative tick size by price values after marker
            for (int i = 0; i < negativeValuesEnd; ++i)
            {
                writer.WriteCountedByteArray(_tickSizeByPrice[i].Serialize(version).Bytes);
            }

            writer.Align();
            // start of bytes with own alignment (bytes)
            writer.WriteBool(_sessionSpansWeekend);
            writer.Align();
            // start of bytes with own alignment (none)
            writer.WriteString(_iSIN);
            writer.Align();
            // start of bytes with own alignment (bytes)
            writer.WriteString(_exchangeCommodityName);
            writer.Align();
            // start of bytes with own alignment (bytes)
            writer.WriteByte(_defaultFractional32ndPriceDisplayCd);
            writer.WriteByte(_normalizedIntDisplayTypeCd);
            writer.WriteByte(_decimalDisplayPrecision);
            writer.Align();
            // start of bytes with own alignment (bytes)
            writer.WriteVarByteLong(_compressDOMLadderRatio);
            writer.WriteBool(_expectOffTickPrices);
        }

        private void deserialize(byte version, IBitReader reader)
        {
            QUAREVIAUtils.VerifyArgumentNotNull(reader, "reader");
            // Counts now come from the stream rather than from added instruments. The instrument
            // dictionary is emptied below, so a deserialized commodity holds no instruments, only
            // counts.
            CountsAreCalculated = false;
            _commodityId = (int)reader.ReadVarByteULong();
            _commodityType = (TickerPlantCommodityType)reader.ReadUInt(COMMODITY_TYPE_WIDTH);
            _name = reader.ReadString();
            _legacyLookupExchangeId = (uint)reader.ReadVarByteULong();
            _minTickSize = reader.ReadDouble();
            _tickValue = reader.ReadDouble();
            reader.ReadDouble();
            _displayScale = (DisplayScale)reader.ReadUInt(SCALE_WIDTH);
            reader.ReadUInt(3);
            reader.ReadUInt(3);
            _isTradeable = reader.ReadBool();
            reader.ReadBool();
            _exchangeId = (int)reader.ReadVarByteULong();
            _currencyId = (int)reader.ReadVarByteULong();
            _foreignCurrencyId = (int)reader.ReadVarByteULong();

            _instruments.Clear();
            _instrumentsCount = (int)reader.ReadVarByteULong();

            reader.ReadBool();
            reader.ReadUInt(8);
            reader.ReadBool();

            reader.ReadVarByteULong();
            reader.ReadVarByteULong();

            _priceCanBeNegative = reader.ReadBool();
            _contractVolumeForToday = reader.ReadBool();
            _isDomAllowed = reader.ReadBool();
            _isSendImpliedDom = reader.ReadBool();

            int count = (int)reader.ReadVarByteULong();
            if (_instrumentsCountByType == null)
            {
                _instrumentsCountByType = new Dictionary<InstrumentType, int>();
            }
            else
            {
                _instrumentsCountByType.Clear();
            }
            for (int i = 0; i < count; i++)
            {
                InstrumentType type = (InstrumentType)reader.ReadUInt(INSTRUMENT_TYPE_WIDTH);
                // Add throws if the stream repeats an instrument type.
                _instrumentsCountByType.Add(type, (int)reader.ReadVarByteULong());
            }
            // These two values are read and discarded, matching the zeros written after the
            // counts-by-type map.
            count = (int)reader.ReadVarByteULong();
            count = (int)reader.ReadVarByteULong();

            _tickSizeByDTE.Clear();
            count = (int)reader.ReadVarByteULong();
            for (int i = 0; i < count; i++)
            {
                _tickSizeByDTE.Add(new TickSizeByDTE(version, reader.GetCountedReader()));
            }
            _tickSizeByPrice.Clear();
            count = (int)reader.ReadVarByteULong();
            for (int i = 0; i < count; i++)
            {
                _tickSizeByPrice.Add(new TickSizeByPrice(version, reader.GetCountedReader()));
            }
            // Every field from here on is read only while bits remain, so a shorter payload is
            // accepted. Missing fields keep their previous values. On a fresh instance those are
            // the field initializers: margins stay 0, while the market identifier, commodity
            // number and DOM ladder ratio stay at their MinValue markers.
            if (reader.AvailableBits > 0)
            {
                _description = reader.ReadString();
            }
            if (reader.AvailableBits > 0)
            {
                _initialMargin = (int)reader.ReadVarByteULong();
            }
            if (reader.AvailableBits > 0)
            {
                _maintenanceMargin = (int)reader.ReadVarByteULong();
            }
            if (reader.AvailableBits > 0)
            {
                _limitMove = reader.ReadString();
            }
            if (reader.AvailableBits > 0)
            {
                _quotedIn = reader.ReadString();
            }
            if (reader.AvailableBits > 0)
            {
                _contractSize = reader.ReadString();
            }
            if (reader.AvailableBits > 0)
            {
                _note = reader.ReadString();
            }
            if (reader.AvailableBits > 0)
            {
                _optionStyle = (short)reader.ReadVarByteULong();
            }
            if (reader.AvailableBits > 0)
            {
                _countryCode = reader.ReadString();
            }

            // The prefix list is cleared before the availability check, so a payload without this
            // section leaves it empty rather than stale.
            _prefixMetadata.Clear();
            if (reader.AvailableBits > 0)
            {
                count = (int)reader.ReadVarByteULong();
                for (int i = 0; i < count; i++)
                {
                    _prefixMetadata.Add(new PrefixMetadata(version, reader.GetCountedReader()));
                }
            }

            // These three values are written and read together, so they are present or absent as
            // one group.
            if (reader.AvailableBits > 0)
            {
                _marketIdentifierId = (short)reader.ReadVarByteLong();
                _commodityNumber = (int)reader.ReadVarByteLong();
                _highLowRule = (HighLowRule)reader.ReadByte();
            }
            reader.Align();
            // start of bytes with own alignment (none)
            if (reader.AvailableBits > 0)
            {
                _dailySettlementTickSize = reader.ReadDouble();
            }
            reader.Align();
            // start of bytes with own alignment (bytes)
            if (reader.AvailableBits > 0)
            {
                // Read negative tick size by price values after marker
                count = (int)reader.ReadVarByteULong();
                for (int i = 0; i < count; i++)
                {
                    // Inserting at index i puts the negative entries back in front of the positive
                    // ones read earlier. This restores the list order that was serialized.
                    _tickSizeByPrice.Insert(i, new TickSizeByPrice(version, reader.GetCountedReader()));
                }
            }
            reader.Align();
            // start of bytes with own alignment (bytes)
            if (reader.AvailableBits > 0)
            {
                _sessionSpansWeekend = reader.ReadBool();
            }
            reader.Align();
            // start of bytes with own alignment (none)
            if (reader.AvailableBits > 0)
            {
                _iSIN = reader.ReadString();
            }
            reader.Align();
            // start of bytes with own alignment (bytes)
            if (reader.AvailableBits > 0)
            {
                _exchangeCommodityName = reader.ReadString();
            }
            reader.Align();
            // start of bytes with own alignment (bytes)
            if (reader.AvailableBits > 0)
            {
                _defaultFractional32ndPriceDisplayCd = reader.ReadByte();
                _normalizedIntDisplayTypeCd = reader.ReadByte();
                _decimalDisplayPrecision = reader.ReadByte();
            }
            reader.Align();
            // start of bytes with own alignment (bytes)
            if (reader.AvailableBits > 0)
            {
                _compressDOMLadderRatio = (short)reader.ReadVarByteLong();
                _expectOffTickPrices = reader.ReadBool();
            }
        }

        /// <summary>
        /// The commodity identifier.
        /// </summary>
        public int CommodityId
        {
            get { return _commodityId; }
        }

        /// <summary>
        /// Gets the commodity type.
        /// </summary>
        public TickerPlantCommodityType CommodityType
        {
            get { return _commodityType; }
        }

        /// <summary>
        /// Gets the currency metadata.
        /// </summary>
        public ICurrencyMetadata Currency
        {
            get { return _currency; }
        }

        /// <summary>
        /// Set the currency metadata.
        /// </summary>
        /// <param name="currency">Currency metadata.</param>
        public void SetCurrency(ICurrencyMetadata currency)
        {
            // A null currency clears the reference but keeps the previous CurrencyId. The same
            // holds for SetExchange and SetForeignCurrency.
            lock (SyncRoot)
            {
                _currency = currency;
                if (currency != null)
                {
                    _currencyId = _currency.CurrencyId;
                }
            }
        }

        /// <summary>
        /// The currency identifier used on the exchange for commodity.
        /// </summary>
        public int CurrencyId
        {
            get { return _currencyId; }
        }

        /// <summary>
        /// Gets the display scale of prices for commodity.
        /// </summary>
        public QUAREVIA.Market.Domain.Data.DisplayScale DisplayScale
        {
            get { return _displayScale; }
        }

        /// <summary>
        /// Exchange metadata.
        /// </summary>
        public IExchangeMetadata Exchange
        {
            get { return _exchange; }
        }

        /// <summary>
        /// Sets the exchange.
        /// </summary>
        /// <param name="exchange">The exchange metadata.</param>
        public void SetExchange(IExchangeMetadata exchange)
        {
            lock (SyncRoot)
            {
                _exchange = exchange;
                if (exchange != null)
                {
                    _exchangeId = _exchange.ExchangeId;
                }
            }
        }

        /// <summary>
        /// The exchange identifier.
        /// </summary>
        public int ExchangeId
        {
            get { return _exchangeId; }
        }

        /// <summary>
        /// Name of the exchange commodity.
        /// </summary>
        public string ExchangeCommodityName
        {
            get { return _exchangeCommodityName; }
        }

        /// <summary>
        /// Description of the commodity.
        /// </summary>
        public string Description
        {
            get { return _description; }
        }

        /// <summary>
        /// The extended description
        /// </summary>
        public string ExtendedDescription
        {
            get { return _extendedDescription; }
        }

        /// <summary>
        /// The commodity specification type.
        /// </summary>
        public CSpecType CSpecType
        {
            get { return _cSpecType; }
        }

        /// <summary>
        /// The commodity specification type code.
        /// </summary>
        public string CSpecTypeCode
        {
            get { return _cSpecTypeCode; }
        }

        /// <summary>
        /// The commodity country code.
        /// </summary>
        public string CountryCode
        {
            get { return _countryCode; }
        }

        /// <summary>
        /// Gets the foreign currency metadata.
        /// </summary>
        public ICurrencyMetadata ForeignCurrency
        {
            get { return _foreignCurrency; }
        }

        /// <summary>
        /// Set the foreign currency metadata.
        /// </summary>
        /// <param name="foreignCurrency">Foreign currency metadata.</param>
        public void SetForeignCurrency(ICurrencyMetadata foreignCurrency)
        {
            lock (SyncRoot)
            {
                _foreignCurrency = foreignCurrency;
                if (foreignCurrency != null)
                {
                    _foreignCurrencyId = _foreignCurrency.CurrencyId;
                }
            }
        }

        /// <summary>
        /// The foreign currency identifier used only by cross-currency commodity (used on the exchange).
        /// </summary>
        public int ForeignCurrencyId
        {
            get { return _foreignCurrencyId; }
        }

        /// <summary>
        /// Gets the instruments of the commodity.
        /// </summary>
        public System.Collections.Generic.IList<IInstrumentMetadata> Instruments
        {
            get
            {
                lock (SyncRoot)
                {
                    // This returns a snapshot array. Later adds and removals do not show in it,
                    // and writing to it does not change the commodity.
                    var arr = new IInstrumentMetadata[_instruments.Count];
                    _instruments.Values.CopyTo(arr, 0);
                    return arr;
                }
            }
        }

        /// <summary>
        /// Returns instrument of commodity by instrumentId.
        /// </summary>
        /// <param name="instrumentId">The instrument Id.</param>
        /// <returns>Instrument interface</returns>
        public IInstrumentMetadata GetInstrument(Int32 instrumentId)
        {
            IInstrumentMetadata instrument;
            lock (SyncRoot)
            {
                _instruments.TryGetValue(instrumentId, out instrument);
            }
            return instrument;
        }

        /// <summary>
        /// Adds the instrument.
        /// </summary>
        /// <param name="instrument">The instrument to add.</param>
        /// <returns>True if the instrument was a new one and was added, false otherwise.</returns>
        public bool AddInstrument(IInstrumentMetadata instrument)
        {
            bool result;
            lock (SyncRoot)
            {
                // A duplicate InstrumentId returns false without changing counts or raising the
                // event. A null instrument throws here.
                result = false == _instruments.ContainsKey(instrument.InstrumentId);
                if (result)
                {
                    _instruments.Add(instrument.InstrumentId, instrument);
                    // Counts loaded from a stream are left untouched when instruments are added.
                    if (CountsAreCalculated)
                    {
                        _instrumentsCount = _instrumentsCount + 1;
                        int count;

                        _instrumentsCountByType.TryGetValue(instrument.InstrumentType, out count);
                        _instrumentsCountByType[instrument.InstrumentType] = count + 1;
                    }
                }
            }
            // The event is raised outside the lock, so handlers can call back into this object.
            if (result)
            {
                this.onInstrumentChanged(this.InstrumentAdded, instrument);
            }
            return result;
        }

        /// <summary>
        /// Removes the instrument.
        /// </summary>
        /// <param name="instrument">The instrument to remove.</param>
        /// <returns>True if the instrument existed and was removed, false otherwise.</returns>
        public bool RemoveInstrument(IInstrumentMetadata instrument)
        {
            bool result;
            lock (SyncRoot)
            {
                result = _instruments.Remove(instrument.InstrumentId);
                if (result)
                {
                    if (CountsAreCalculated)
                    {
                        _instrumentsCount = _instrumentsCount - 1;
                        int count;

                        _instrumentsCountByType.TryGetValue(instrument.InstrumentType, out count);
                        // The entry is removed when its count reaches zero. A type whose last
                        // instrument is gone then looks the same as a type never added, which
                        // keeps dictionary equality in Equals consistent.
                        if (--count > 0)
                        {
                            _instrumentsCountByType[instrument.InstrumentType] = count;
                        }
                        else
                        {
                            _instrumentsCountByType.Remove(instrument.InstrumentType);
                        }
                    }
                    else
                    {
                        // When counts came from a stream they can no longer be kept exact, so both
                        // become unknown. Serialization then falls back to the dictionary's size.
                        _instrumentsCount = null;
                        _instrumentsCountByType = null;
                    }
                }
            }
            if (result)
            {
                this.onInstrumentChanged(this.InstrumentRemoved, instrument);
            }
            return result;
        }

        /// <summary>
        /// The handler is passed in as a value, so the null check and the call use the same
        /// delegate even if subscribers change meanwhile.
        /// </summary>
        private void onInstrumentChanged(EventHandler<QUAREVIA.Market.Domain.Metadata.Instrument.EventArgs.InstrumentMetadataChangedEventArgs> handler, IInstrumentMetadata instrument)
        {
            if (handler != null)
            {
                // The event arguments carry only the instrument id.
                QUAREVIA.Market.Domain.Metadata.Instrument.EventArgs.InstrumentMetadataChangedEventArgs ea = new QUAREVIA.Market.Domain.Metadata.Instrument.EventArgs.InstrumentMetadataChangedEventArgs(instrument.InstrumentId);
                handler(this, ea);
            }
        }

        /// <summary>
        /// Returns count of Instruments of the commodity. 
        /// </summary>
        /// <remarks>May return null for CommodityMetadata from commodities stream.</remarks>
        public int? InstrumentsCount
        {
            get { return _instrumentsCount; }
        }

        /// <summary>
        /// Returns count of Instruments of the commodity by instrument type. 
        /// </summary>
        /// <param name="instrumentType">Instrument type.</param>
        /// <returns>Returns count of Instruments of the commodity by instrument type.</returns>
        /// <remarks>May return null for CommodityMetadata from commodities stream.</remarks>
        public int? InstrumentsCountOfType(InstrumentType instrumentType)
        {
            lock (SyncRoot)
            {
                if (_instrumentsCountByType == null)
                {
                    return null;
                }
                int result;
                _instrumentsCountByType.TryGetValue(instrumentType, out result);
                // A type with no entry yields 0. Null is returned only when the whole per-type map
                // is unknown.
                return result;
            }
        }

        /// <summary>
        /// Has the commodity been set for trading on an allowed exchange.
        /// </summary>
        public bool IsTradeable
        {
            get { return _isTradeable; }
        }

        /// <summary>
        /// Exchange Id used in lookups on QUAREVIA's GW protocol
        /// How may products for a commodity could not be vendor provided commodity id, a secodary id.
        /// It is not available from vendors for all marketses.
        /// </summary>
        public uint LegacyLookupExchangeId
        {
            get { return _legacyLookupExchangeId; }
        }

        /// <summary>
        /// The minimum tick size for commodity.
        /// </summary>
        public double MinTickSize
        {
            get { return _minTickSize; }
        }

        /// <summary>
        /// The minimum daily settlement tick size for commodity.
        /// </summary>
        public double DailySettlementTickSize
        {
            get { return _dailySettlementTickSize; }
        }

        /// <summary>
        /// Commodity name.
        /// </summary>
        public string Name
        {
            get { return _name; }
        }

        /// <summary>
        /// The tick size by days to expiration range.
        /// </summary>
        public System.Collections.Generic.IList<TickSizeByDTE> TickSizeByDTE
        {
            get { return _tickSizeByDTE; }
        }

        /// <summary>
        /// The tick size by price range.
        /// </summary>
        public System.Collections.Generic.IList<TickSizeByPrice> TickSizeByPrice
        {
            get { return _tickSizeByPrice; }
        }

        /// <summary>
        /// The binary currency value amount of one tick for a commodity.
        /// </summary>
        public double TickValue
        {
            get { return _tickValue; }
        }

        /// <summary>
        /// Flag indicating if the commodity can accept prices that are negative.
        /// Generally this only applies to spreads.
        /// </summary>
        public bool PriceCanBeNegative
        {
            get { return _priceCanBeNegative; }
        }

        /// <summary>
        /// Flag indicating that the commodity uses Day starting not at midnight, but at session start (ContractVolumeForToday).
        /// </summary>
        public bool ContractVolumeForToday
        {
            get { return _contractVolumeForToday; }
        }

        /// <summary>
        /// Flag indicating if the commodity allows creating a DOM (depends on Market Depth access)
        /// </summary>
        public bool IsDomAllowed
        {
            get { return _isDomAllowed; }
        }

        /// <summary>
        /// Flag indicating if a commodity is allowed sending implied DOM for.
        /// </summary>
        public bool IsSendImpliedDom
        {
            get { return _isSendImpliedDom; }
        }

        /// <summary>
        /// The commodity initial margin, if defined.
        /// </summary>
        public int InitialMargin
        {
            get { return _initialMargin; }
        }

        /// <summary>
        /// The commodity maintenance margin, if defined.  FCMs usually
        /// take initial margin amounts instead.
        /// </summary>
        public int MaintenanceMargin
        {
            get { return _maintenanceMargin; }
        }

        /// <summary>
        /// The limit move, if defined.
        /// </summary>
        public string LimitMove
        {
            get { return _limitMove; }
        }

        /// <summary>
        /// The quoted in, if defined.
        /// </summary>
        public string QuotedIn
        {
            get { return _quotedIn; }
        }

        /// <summary>
        /// The contract size, if defined.
        /// </summary>
        public string ContractSize
        {
            get { return _contractSize; }
        }

        /// <summary>
        /// The note, if defined.
        /// </summary>
        public string Note
        {
            get { return _note; }
        }

        /// <summary>
        /// The option style flags, if applicable to the commodity.
        /// </summary>
        public short OptionStyle
        {
            get { return _optionStyle; }
        }

        /// <summary>
        /// The list of prefix avaliable for this CommodityMetadata.
        /// </summary>
        public IList<PrefixMetadata> PrefixMetadata
        {
            get { return _prefixMetadata; }
        }

        /// <summary>
        /// Commodity market identifier id.
        /// </summary>
        public short MarketIdentifierId
        {
            get { return _marketIdentifierId; }
        }

        /// <summary>
        /// Commodity mic (commodity number).
        /// </summary>
        public int CommodityNumber
        {
            get { return _commodityNumber; }
        }

        /// <summary>
        /// Commodity high low rule type.
        /// </summary>
        public HighLowRule HighLowRule
        {
            get { return _highLowRule; }
        }

        /// <summary>
        /// This property is only valid for commodities that have
        /// InstrumentType.Spot or when this commodity is used to create
        /// OTC instruments.
        /// If this flag is true the market session spans weekend, otherwise
        /// it does not.  So, for closed Saturday conditions will be:
        /// SessionSpansWeekend = true: start = Saturday at midnight, end = Saturday at midnight
        /// SessionSpansWeekend = false: start = Friday at midnight, end = Saturday midnight
        /// </summary>
        public bool SessionSpansWeekend
        {
            get { return _sessionSpansWeekend; }
        }

        /// <summary>
        /// ISIN identifier of the commodity.
        /// </summary>
        public string ISIN
        {
            get { return _iSIN; }
        }

        /// <summary>
        /// Normalized fractional values type.
        /// </summary>
        public byte DefaultFractional32ndPriceDisplayCd
        {
            get { return _defaultFractional32ndPriceDisplayCd; }
        }

        /// <summary>
        /// Normalized integer component values type.
        /// </summary>
        public byte NormalizedIntDisplayTypeCd
        {
            get { return _normalizedIntDisplayTypeCd; }
        }

        /// <summary>
        /// Decimal component display precision.
        /// </summary>
        public byte DecimalDisplayPrecision
        {
            get { return _decimalDisplayPrecision; }
        }

        /// <summary>
        /// Commodity DOM ladder ratio.
        /// </summary>
        public short CompressDOMLadderRatio
        {
            get { return _compressDOMLadderRatio; }
        }

        /// <summary>
        /// Expect off ticks; Translate off-tick prices into (off-tick = false) or
        /// match aggregated accuracy to match commodity tick size (Off-tick promote used by SIMEX, HKFE).
        /// </summary>
        public bool ExpectOffTickPrices
        {
            get { return _expectOffTickPrices; }
        }

        /// <summary>
        /// Assign parameters from another CommodityMetadata object.
        /// </summary>
        /// <param name="obj">Reference to the object to copy parameters from.</param>
        public virtual void Assign(object obj)
        {
            // A source that is not a CommodityMetadata throws InvalidCastException.
            var metaData = ((CommodityMetadata)obj);
            // The date rules are compared before assign overwrites the DTE list. The event is
            // raised after the lock is released, with null arguments.
            bool dateRulesChanged = !ArrayUtil.ListEquals(_tickSizeByDTE, metaData._tickSizeByDTE);

            lock (SyncRoot)
            {
                assign(metaData);
            }

            if (dateRulesChanged && null != DateRulesChanged)
            {
                DateRulesChanged(this, null);
            }
        }

        private void assign(CommodityMetadata obj)
        {
            // CommodityId is never copied, so both objects must already have the same id. A
            // mismatch fails here.
            QUAREVIAUtils.VerifyArgument(_commodityId == obj._commodityId, "Assigned commodity has different CommodityId ({0}) than assignable ({1}).", obj._commodityId, _commodityId);
            // This must be computed before any field is overwritten, because it compares the
            // current ISIN with the incoming one. It also relies on this object's
            // CountsAreCalculated, which is replaced a few lines below.
            bool updateInstruments = CountsAreCalculated && DomainMetadataUtility.CommodityMetadataChangeAffectsInstruments(this, obj);
            // Monitor locks are re-entrant, so calling this from Assign while it already holds the
            // lock does not block.
            lock (SyncRoot)
            {
                CountsAreCalculated = obj.CountsAreCalculated;
                // Only the ids are copied. The Exchange, Currency and ForeignCurrency references
                // keep whatever this object held.
                _exchangeId = obj._exchangeId;
                _currencyId = obj._currencyId;
                _foreignCurrencyId = obj._foreignCurrencyId;
                _commodityType = obj._commodityType;
                _displayScale = obj._displayScale;
                _isTradeable = obj._isTradeable;
                _legacyLookupExchangeId = obj._legacyLookupExchangeId;
                _minTickSize = obj._minTickSize;
                _dailySettlementTickSize = obj._dailySettlementTickSize;
                _name = obj._name;
                _tickValue = obj._tickValue;
                _priceCanBeNegative = obj._priceCanBeNegative;
                _contractVolumeForToday = obj._contractVolumeForToday;
                _isDomAllowed = obj._isDomAllowed;
                _isSendImpliedDom = obj._isSendImpliedDom;
                _exchangeCommodityName = obj._exchangeCommodityName;
                _description = obj._description;
                _extendedDescription = obj._extendedDescription;
                _cSpecType = obj._cSpecType;
                _cSpecTypeCode = obj._cSpecTypeCode;
                _countryCode = obj._countryCode;
                // The incoming counts are taken only when this object no longer tracks its own.
                // Calculated counts stay in step with this object's own instruments.
                if (!CountsAreCalculated)
                {
                    _instrumentsCount = obj._instrumentsCount;
                    if (obj._instrumentsCountByType == null)
                    {
                        _instrumentsCountByType = null;
                    }
                    else
                    {
                        if (_instrumentsCountByType == null)
                        {
                            _instrumentsCountByType = new Dictionary<InstrumentType, int>();
                        }
                        else
                        {
                            _instrumentsCountByType.Clear();
                        }
                        foreach (var entry in obj._instrumentsCountByType)
                        {
                            _instrumentsCountByType.Add(entry.Key, entry.Value);
                        }
                    }
                }
                _tickSizeByDTE.Clear();
                foreach (var item in obj._tickSizeByDTE)
                {
                    _tickSizeByDTE.Add(item);
                }

                _tickSizeByPrice.Clear();
                foreach (var item in obj._tickSizeByPrice)
                {
                    _tickSizeByPrice.Add(item);
                }
                _initialMargin = obj._initialMargin;
                _maintenanceMargin = obj._maintenanceMargin;
                _limitMove = obj._limitMove;
                _quotedIn = obj._quotedIn;
                _contractSize = obj._contractSize;
                _note = obj._note;
                _optionStyle = obj._optionStyle;

                _prefixMetadata.Clear();
                foreach (var item in obj._prefixMetadata)
                {
                    _prefixMetadata.Add(item);
                }

                _marketIdentifierId = obj._marketIdentifierId;
                _commodityNumber = obj._commodityNumber;
                _highLowRule = obj._highLowRule;
                _sessionSpansWeekend = obj._sessionSpansWeekend;
                _iSIN = obj._iSIN;
                _defaultFractional32ndPriceDisplayCd = obj._defaultFractional32ndPriceDisplayCd;
                _normalizedIntDisplayTypeCd = obj._normalizedIntDisplayTypeCd;
                _decimalDisplayPrecision = obj._decimalDisplayPrecision;
                _compressDOMLadderRatio = obj._compressDOMLadderRatio;
                _expectOffTickPrices = obj._expectOffTickPrices;
            }
            // This runs after the lock is released, once every field, including the ISIN, holds
            // the new value.
            if (updateInstruments)
            {
                this.updateInstruments();
            }
        }

        private void updateInstruments()
        {
            foreach (var instr in _instruments.Values)
            {
                instr.CalculateISIN();
            }
        }

        /// <summary>
        /// Creates a copy of the object.
        /// </summary>
        /// <returns>Object's copy.</returns>
        public virtual object Clone()
        {
            // The clone shares this instance's instrument dictionary and lock.
            lock (SyncRoot)
            {
                return new CommodityMetadata(this);
            }
        }

        /// <summary>
        /// Returns a <see cref="String"/> that represents the current <see cref="CommodityMetadata"/>.
        /// </summary>
        /// <returns>A <see cref="String"/> that represents the current <see cref="CommodityMetadata"/>.</returns>
        public override System.String ToString()
        {
            return
                (new ToStringUtility(typeof(CommodityMetadata)))
                    .Append("CommodityId", _commodityId)
                    .Append("CommodityType", _commodityType)
                    .Append("DisplayScale", _displayScale)
                    .Append("IsTradeable", _isTradeable)
                    .Append("LegacyLookupExchangeId", _legacyLookupExchangeId)
                    .Append("MinTickSize", _minTickSize)
                    .Append("DailySettlementTickSize", _dailySettlementTickSize)
                    .Append("Name", _name)
                    .Append("TickValue", _tickValue)
                    .Append("CurrencyId", _currencyId)
                    .Append("ExchangeId", _exchangeId)
                    .Append("ForeignCurrencyId", _foreignCurrencyId)
                    .Append("InstrumentsCount", _instrumentsCount)
                    .Append("InstrumentsCountByType", _instrumentsCountByType)
                    .Append("TickSizeByDTE", _tickSizeByDTE)
                    .Append("TickSizeByPrice", _tickSizeByPrice)
                    .Append("PriceCanBeNegative", _priceCanBeNegative)
                    .Append("ContractVolumeForToday", _contractVolumeForToday)
                    .Append("IsDomAllowed", _isDomAllowed)
                    .Append("IsSendImpliedDom", _isSendImpliedDom)
                    .Append("ExchangeCommodityName", _exchangeCommodityName)
                    .Append("Description", _description)
                    .Append("ExtendedDescription", _extendedDescription)
                    .Append("CSpecType", _cSpecType)
                    .Append("CSpecTypeCode", _cSpecTypeCode)
                    .Append("CountryCode", _countryCode)
                    .Append("InitialMargin", _initialMargin)
                    .Append("MaintenanceMargin", _maintenanceMargin)
                    .Append("LimitMove", _limitMove)
                    .Append("QuotedIn", _quotedIn)
                    .Append("ContractSize", _contractSize)
                    .Append("Note", _note)
                    .Append("OptionStyle", _optionStyle)
                    .Append("CountryCode", _countryCode)
                    .Append("PrefixMetadata", _prefixMetadata)
                    .Append("MarketIdentifierId", _marketIdentifierId)
                    .Append("CommodityNumber", _commodityNumber)
                    .Append("HighLowRule", _highLowRule)
                    .Append("SessionSpansWeekend", _sessionSpansWeekend)
                    .Append("ISIN", _iSIN)
                    .Append("DefaultFractional32ndPriceDisplayCd", _defaultFractional32ndPriceDisplayCd)
                    .Append("NormalizedIntDisplayTypeCd", _normalizedIntDisplayTypeCd)
                    .Append("DecimalDisplayPrecision", _decimalDisplayPrecision)
                    .Append("CompressDOMLadderRatio", _compressDOMLadderRatio)
                    .Append("ExpectOffTickPrices", _expectOffTickPrices)
                    .ToString();
        }

        /// <summary>
        /// Determines whether the specified <see cref="System.Object"/> is equal to this instance.
        /// </summary>
        /// <param name="obj">The <see cref="System.Object"/> to compare with this instance.</param>
        /// <returns>
        /// 	<c>true</c> if the specified <see cref="System.Object"/> is equal to this instance; otherwise, <c>false</c>.
        /// </returns>
        public override bool Equals(object obj)
        {
            // Instruments are compared only through their counts, not by content. Extended
            // description, spec type and spec type code are not compared either. They are also not
            // serialized, so a serialized round trip still compares equal.
            CommodityMetadata other = obj as CommodityMetadata;

            if (other == null)
                return false;
#pragma warning disable 162
            if (_commodityId != other._commodityId)
                return false;
            if (_commodityType != other._commodityType)
                return false;
            if (this._currencyId != other._currencyId)
                return false;
            if (this._displayScale != other._displayScale)
                return false;
            if (this._exchangeId != other._exchangeId)
                return false;
            if (this._foreignCurrencyId != other._foreignCurrencyId)
                return false;
            if (this._isTradeable != other._isTradeable)
                return false;
            if (this._legacyLookupExchangeId != other._legacyLookupExchangeId)
                return false;
            if (this._minTickSize != other._minTickSize)
                return false;
            if (this._dailySettlementTickSize != other._dailySettlementTickSize)
                return false;
            if (this._name != other._name)
                return false;
            if (this._tickValue != other._tickValue)
                return false;

            // Both counts being null counts as equal, while null and 0 differ.
            if (this._instrumentsCount != other._instrumentsCount)
                return false;
            if (false == ArrayUtil.DictionariesEquals(this._instrumentsCountByType, other._instrumentsCountByType))
                return false;

            if (false == ArrayUtil.ListEquals(this._tickSizeByDTE, other._tickSizeByDTE))
                return false;
            if (false == ArrayUtil.ListEquals(this._tickSizeByPrice, other._tickSizeByPrice))
                return false;
            if (this._priceCanBeNegative != other._priceCanBeNegative)
                return false;
            if (this._contractVolumeForToday != other._contractVolumeForToday)
                return false;
            if (this._isDomAllowed != other._isDomAllowed)
                return false;
            if (this._isSendImpliedDom != other._isSendImpliedDom)
                return false;
            if (this._description != other._description)
                return false;
            if (this._initialMargin != other._initialMargin)
                return false;
            if (this._maintenanceMargin != other._maintenanceMargin)
                return false;
            if (this._limitMove != other._limitMove)
                return false;
            if (this._quotedIn != other._quotedIn)
                return false;
            if (this._contractSize != other._contractSize)
                return false;
            if (this._note != other._note)
                return false;
            if (this._optionStyle != other._optionStyle)
                return false;
            if (this._countryCode != other._countryCode)
                return false;
            if (false == ArrayUtil.ListEquals(this._prefixMetadata, other._prefixMetadata))
                return false;
            if (this._marketIdentifierId != other._marketIdentifierId)
                return false;
            if (this._commodityNumber != other._commodityNumber)
                return false;
            if (this._highLowRule != other._highLowRule)
                return false;
            if (this._sessionSpansWeekend != other._sessionSpansWeekend)
                return false;
            if (this._iSIN != other._iSIN)
                return false;
            if (this._exchangeCommodityName != other._exchangeCommodityName)
                return false;
            if (this._defaultFractional32ndPriceDisplayCd != other._defaultFractional32ndPriceDisplayCd)
                return false;
            if (this._normalizedIntDisplayTypeCd != other._normalizedIntDisplayTypeCd)
                return false;
            if (this._decimalDisplayPrecision != other._decimalDisplayPrecision)
                return false;
            if (this._compressDOMLadderRatio != other._compressDOMLadderRatio)
                return false;
            if (this._expectOffTickPrices != other._expectOffTickPrices)
                return false;
#pragma warning restore 162
            return true;
        }

    }
}
