/*
 * Holds the metadata of one tradable instrument and moves it between three forms: constructor
 * arguments from a database row, a versioned bit stream, and another instance of the same
 * instrument. The constructors turn missing nullable inputs into Int32.MinValue or empty-string
 * sentinels. SetCommodity then links the owning commodity, and the exchange, currency, tick and
 * display properties read from that commodity on demand. serialize and deserialize walk the same
 * field order, and deserialize reads trailing sections only while bits remain, so shorter streams
 * still load. The copy constructor, Clone and Assign share the private assign routine, and the
 * stream, commodity, dialect and source-instrument methods lock SyncRoot.
 */
using System;
using System.Collections.Generic;
using QUAREVIA.Framework.Core.Utility;
using QUAREVIA.Framework.Domain.Data;
using QUAREVIA.Framework.Domain.DataContract;
using QUAREVIA.Market.Domain.Data;
using QUAREVIA.Market.Domain.Metadata.Instrument.Enums;
using QUAREVIA.Market.Domain.Metadata.Instrument.Interfaces;

namespace QUAREVIA.Market.Domain.Metadata.Instrument
{
	/// <summary>
	/// Equals, ToString, serialize, deserialize and assign each list the private fields by hand. A
	/// new field therefore has to be added to each of them that should carry it, or copies, streams
	/// and comparisons will silently drop it.
	/// </summary>
	public class InstrumentMetadata : IInstrumentMetadata, ISerializable, IAssignable, ICloneable
	{
		#region types

		/// <summary>
		/// Bit widths of packed enum fields in the stream: 3 bits hold values 0 to 7 and 5 bits
		/// hold 0 to 31, so an enum value above that range cannot be written intact.
		/// </summary>
		public const int HIGH_LOW_RULE_WIDTH = 3;
		public const int INSTRUMENT_TYPE_WIDTH = 5;
		public const int CSPEC_TYPE_WIDTH = 5;
		public const int MARKETSTATUSGROUP_SIZE = 8;

		/// <summary>
		/// Lock shared by the methods that rebuild collections, relink the commodity or read and
		/// write the stream; derived classes can take the same lock.
		/// </summary>
		protected object SyncRoot
		{
			get { return _synchRoot; }
		}

		#endregion

		#region data

		private int _commodityId;
		private ICommodityMetadata _commodity;
		private InstrumentType _instrumentType;
		private int _instrumentId;
		private CSpecType _cSpecType;
		/// <summary>
		/// True while this instance keeps its own derived-instrument tally through
		/// UpdateDerivedInstrumentCount. deserialize clears it, so a count that came from the
		/// stream is no longer adjusted.
		/// </summary>
		private bool _countsAreCalculated = true;
		private int? _derivedInstrumentsCount = 0;
		private bool _canTransmit;
		private int _invariantId;
		private int _contractNumber;
		private DisplayScale _contractScale;
		private double _couponRate;
		private DateTime _maturityDate;
		private bool _isBenchmark = false;
		/// <summary>
		/// Dialect records keyed by dialect code. They are written as a counted list in serialize
		/// and rebuilt from that list in deserialize.
		/// </summary>
		Dictionary<Byte, DialectMetadata> _dialectMetadataCache = new Dictionary<Byte, DialectMetadata>();

		private string _fullName = String.Empty;
		private string _displayName = String.Empty;
		private string _description = String.Empty;
		private string _extendedDescription = String.Empty;
		private string _cSpecTypeCode = String.Empty;
		private HighLowRule _highLowRule = HighLowRule.TradesOnly;
		private string _exchangeInstrumentName = String.Empty;
		private string _exchangeCountryAbbreviation = String.Empty;
		private string _instrumentFamily = String.Empty;
		private string _gatewayInstrumentName = String.Empty;
		private double _calculatedTickSize = -1e28;
		private double _calculatedDailySettlementTickSize = -1e28;
		private int _symbolPrefixId = Int32.MinValue;
		private int _relativeOrder = Int32.MinValue;
		private string _symbolPrefix = String.Empty;
		private string _bondAliasName = String.Empty;
		private string _bondAliasDescription = String.Empty;
		private InstrumentTickerPlantType _instrumentTickerPlantType;
		private int _currencyId1 = Int32.MinValue;
		private int _currencyId2 = Int32.MinValue;
		private int _tradingCurrency = Int32.MinValue;
		/// <summary>
		/// Each entry is one 64-bit group, built from 8 bytes in extractMarketStatusGroups or read
		/// as a var-byte value from the stream.
		/// </summary>
		private readonly List<UInt64> _marketStatusGroups = new List<ulong>();
		private bool _isMarketStatusSupported;
		private DateTime _firstTradableDate;
		private DateTime _lastTradableDate;
		private short _instrumentBusinessType;
		private string _cfiCode = String.Empty;
		private readonly object _synchRoot = new object();
		private string _iSIN = String.Empty;
		private string _instrumentISIN = String.Empty;
		/// <summary>
		/// Keys of source instruments, from the constructor or the stream. The matching resolved
		/// objects sit in _doubleQuotesFromInstruments, and comparing the two counts sets
		/// _sourceInstrumentInCache.
		/// </summary>
		private readonly List<int> _doubleQuotesFromInstrumentKeys = new List<int>(1);
		private readonly List<IInstrumentMetadata> _doubleQuotesFromInstruments = new List<IInstrumentMetadata>(1);
		private SourceInstrumentInCache _sourceInstrumentInCache = SourceInstrumentInCache.NoSourceOrSourceInCache;
		private int _listId;

		#endregion

		#region constructors
		/// <summary>
		/// Main constructor for a database row. Nullable ids become Int32.MinValue, and several
		/// optional strings become empty. fullName, displayName, description, instrumentFamily and
		/// cSpecTypeCode are stored as given, nulls included.
		/// </summary>
		public InstrumentMetadata(Int32 instrumentId,
		                          String fullName,
		                          String displayName,
		                          String description,
		                          HighLowRule highLowRule,
		                          InstrumentType instrumentType,
		                          String exchangeInstrumentName,
		                          bool canTransmit,
		                          String instrumentFamily,
		                          ICommodityMetadata commodity,
		                          Int32? invariantId,
		                          Int32? contractNumber,
		                          DisplayScale contractScale,
		                          String gatewayInstrumentName,
		                          String extendedDescription,
		                          CSpecType? cSpecType,
		                          String cSpecTypeCode,
		                          Double calculatedTickSize,
		                          Double calculatedDailySettlementTickSize,
		                          Int32? symbolPrefixId,
		                          String symbolPrefix,
		                          String bondAliasName,
		                          String bondAliasDescription,
		                          Double couponRate,
		                          DateTime? maturityDate,
		                          Boolean isBenchmark,
		                          InstrumentTickerPlantType instrumentTickerPlantType,
		                          Int32? currencyId1,
		                          Int32? currencyId2,
		                          byte[] marketStatusGroup,
		                          bool isMarketStatusSupported,
		                          DateTime firstTradableDate,
		                          DateTime lastTradableDate,
		                          short instrumentBusinessType,
		                          string cfiCode,
		                          string instrumentISIN,
		                          string iSIN,
		                          int? doubleQuotesFromInstrumentKey,
		                          int? listId)
		{
			_instrumentId = instrumentId;
			_fullName = fullName;
			_displayName = displayName;
			_description = description;
			_highLowRule = highLowRule;
			_instrumentType = instrumentType;
			_exchangeInstrumentName = exchangeInstrumentName ?? "";
			_canTransmit = canTransmit;
			_instrumentFamily = instrumentFamily;
			// A missing id becomes the sentinel Int32.MinValue (-2147483648), which serialize
			// writes and deserialize reads back unchanged.
			_invariantId = invariantId.HasValue ? invariantId.Value : Int32.MinValue;
			_contractNumber = contractNumber.HasValue ? contractNumber.Value : Int32.MinValue;
			_contractScale = contractScale;
			_gatewayInstrumentName = gatewayInstrumentName ?? "";
			_extendedDescription = extendedDescription ?? "";
			_cSpecType = cSpecType.HasValue ? cSpecType.Value : default(CSpecType);
			_cSpecTypeCode = cSpecTypeCode;
			_calculatedTickSize = calculatedTickSize;
			_calculatedDailySettlementTickSize = calculatedDailySettlementTickSize;
			_symbolPrefixId = symbolPrefixId.HasValue ? symbolPrefixId.Value : Int32.MinValue;
			_symbolPrefix = symbolPrefix ?? "";
			_bondAliasName = bondAliasName ?? "";
			_bondAliasDescription = bondAliasDescription ?? "";
			_couponRate = couponRate;
			// A missing maturity is stored as QUAREVIAEpoch.INVALID_TIME rather than a nullable
			// value.
			_maturityDate = maturityDate.HasValue ? maturityDate.Value : QUAREVIAEpoch.INVALID_TIME;
			_isBenchmark = isBenchmark;
			_instrumentTickerPlantType = instrumentTickerPlantType;
			_currencyId1 = currencyId1.HasValue ? currencyId1.Value : Int32.MinValue;
			_currencyId2 = currencyId2.HasValue ? currencyId2.Value : Int32.MinValue;
			_isMarketStatusSupported = isMarketStatusSupported;
			// The raw bytes are parsed only when market status is supported. Otherwise the group
			// list stays empty even if bytes were passed.
			if (_isMarketStatusSupported)
				extractMarketStatusGroups(marketStatusGroup);
			// Only the calendar day is kept; a value at 14:30 is stored as midnight of the same
			// day.
			_firstTradableDate = firstTradableDate.Date;
			_lastTradableDate = lastTradableDate.Date;
			// it is saved in DB as smallint but should be used as ushort
			_instrumentBusinessType = instrumentBusinessType;
			_cfiCode = cfiCode ?? "";
			_instrumentISIN = instrumentISIN ?? "";
			_iSIN = iSIN ?? "";
			// A source key marks the source as unresolved until SetSourceInstrument supplies the
			// matching object.
			if (doubleQuotesFromInstrumentKey.HasValue)
			{
				_doubleQuotesFromInstrumentKeys.Add(doubleQuotesFromInstrumentKey.Value);
				_sourceInstrumentInCache = SourceInstrumentInCache.SourceNotInCache;
			}
			// A missing list id becomes 0 here, unlike the Int32.MinValue used for the other
			// missing ids.
			_listId = listId.HasValue ? listId.Value : 0;
			// Called last because SetCommodity reads _currencyId2 to choose _tradingCurrency. For
			// example, with currencyId2 null the sentinel is in place and the commodity's
			// CurrencyId wins.
			SetCommodity(commodity);
		}

		/// <summary>
		/// Variant for when only the commodity id is known. It chains to the main constructor with
		/// a null commodity, so SetCommodity there changes nothing.
		/// </summary>
		public InstrumentMetadata(Int32 instrumentId,
		                          String fullName,
		                          String displayName,
		                          String description,
		                          HighLowRule highLowRule,
		                          InstrumentType instrumentType,
		                          String exchangeInstrumentName,
		                          bool canTransmit,
		                          String instrumentFamily,
		                          Int32 commodityId,
		                          Int32? invariantId,
		                          Int32? contractNumber,
		                          DisplayScale contractScale,
		                          String gatewayInstrumentName,
		                          String extendedDescription,
		                          CSpecType? cSpecType,
		                          String cSpecTypeCode,
		                          Double calculatedTickSize,
		                          Double calculatedDailySettlementTickSize,
		                          Int32? symbolPrefixId,
		                          String symbolPrefix,
		                          String bondAliasName,
		                          String bondAliasDescription,
		                          Double couponRate,
		                          DateTime? maturityDate,
		                          Boolean isBenchmark,
		                          InstrumentTickerPlantType instrumentTickerPlantType,
		                          Int32? currencyId1,
		                          Int32? currencyId2,
		                          byte[] marketStatusGroup,
		                          bool isMarketStatusSupported,
		                          DateTime firstTradableDate,
		                          DateTime lastTradableDate,
		                          short instrumentBusinessType,
		                          string cfiCode,
		                          string instrumentISIN,
		                          string iSIN,
		                          int? doubleQuotesFromInstrumentKey,
		                          int? listId)
			:
				this(instrumentId, fullName, displayName, description, highLowRule, instrumentType, exchangeInstrumentName, canTransmit,
				     instrumentFamily, null, invariantId, contractNumber, contractScale, gatewayInstrumentName, extendedDescription, cSpecType,
				     cSpecTypeCode, calculatedTickSize, calculatedDailySettlementTickSize, symbolPrefixId, symbolPrefix,
				     bondAliasName, bondAliasDescription, couponRate, maturityDate, isBenchmark,
				     instrumentTickerPlantType, currencyId1, currencyId2, marketStatusGroup, isMarketStatusSupported, firstTradableDate,
				     lastTradableDate, instrumentBusinessType, cfiCode, instrumentISIN, iSIN, doubleQuotesFromInstrumentKey, listId)
		{
			// Set after the chained call because SetCommodity(null) leaves _commodityId alone.
			// _tradingCurrency stays Int32.MinValue and the exchange abbreviation stays empty
			// until a commodity is linked.
			_commodityId = commodityId;
		}

		/// <summary>
		/// Copy constructor used by Clone. It copies the fields that assign skips, then copies
		/// everything else through assign.
		/// </summary>
		public InstrumentMetadata(InstrumentMetadata obj)
		{
			// These are set before assign for two reasons. assign requires equal instrument ids,
			// and it reads _commodity to work out _tradingCurrency. assign itself never copies the
			// commodity link, relative order or dialect cache.
			_commodity = obj._commodity;
			_relativeOrder = obj._relativeOrder;
			_derivedInstrumentsCount = obj._derivedInstrumentsCount;
			_instrumentId = obj._instrumentId;
			// Passing true clones each resolved source instrument instead of sharing it with obj.
			assign(obj, true);
			// Entries are re-keyed by their own DialectCode into this instance's dictionary.
			foreach (DialectMetadata dm in obj._dialectMetadataCache.Values)
			{
				_dialectMetadataCache[dm.DialectCode] = dm;
			}
		}

		/// <summary>
		/// Builds an instance straight from a stream. deserialize runs without the lock because the
		/// object is still under construction.
		/// </summary>
		public InstrumentMetadata(byte version, IBitReader reader)
		{
			deserialize(version, reader);
		}

		#endregion

		#region serialization

		/// <summary>
		/// Writes the whole record into a new BitWriter under the lock, so a concurrent Deserialize
		/// cannot interleave with the write.
		/// </summary>
		public virtual IBitWriter Serialize(byte version)
		{
			lock (SyncRoot)
			{
				IBitWriter writer = new BitWriter();
				serialize(version, writer);
				return writer;
			}
		}

		public virtual void Deserialize(byte version, IBitReader reader)
		{
			lock (SyncRoot)
			{
				deserialize(version, reader);
			}
		}

		/// <summary>
		/// Reads fields in the exact order serialize writes them. The leading fields are mandatory,
		/// and every section after the market count is optional. Fields the stream never carries,
		/// such as the commodity link, instrument family, relative order and instrument ISIN, keep
		/// whatever values they already had.
		/// </summary>
		private void deserialize(byte version, IBitReader reader)
		{
			QUAREVIAUtils.VerifyArgumentNotNull(reader, "reader");
			// Marks the derived-instrument count as stream-owned, so UpdateDerivedInstrumentCount
			// stops changing it and assign copies it from its source.
			_countsAreCalculated = false;
			_commodityId = (int) reader.ReadVarByteULong();
			_instrumentType = (InstrumentType) reader.ReadUInt(INSTRUMENT_TYPE_WIDTH);
			_instrumentId = (int) reader.ReadVarByteULong();

			_fullName = reader.ReadString();
			// Reads and drops the string slot that serialize fills with an empty string.
			reader.ReadString(); // skip QUAREVIASymbol
			_displayName = reader.ReadString();
			_description = reader.ReadString();
			_highLowRule = (HighLowRule) (int) reader.ReadUInt(HIGH_LOW_RULE_WIDTH);
			_exchangeInstrumentName = reader.ReadString();
			_canTransmit = reader.ReadBool();
			// These bits are read and dropped at the same positions where serialize writes zero
			// placeholders, which keeps every later field at the right offset.
			reader.ReadUInt(2);
			reader.ReadBool();
			_invariantId = (int) reader.ReadVarByteULong();
			_contractNumber = (int) reader.ReadVarByteULong();
			_contractScale = (DisplayScale) reader.ReadUInt(8);
			reader.ReadUInt(1);
			_gatewayInstrumentName = reader.ReadString();
			_derivedInstrumentsCount = (int) reader.ReadVarByteULong();
			reader.ReadVarByteULong(); // skip market count
			// From here each section is read only while bits remain. A shorter stream leaves the
			// remaining fields at their current values.
			if (reader.AvailableBits > 0) 
				reader.ReadVarByteULong(); // skip InstrumentContractClock
			if (reader.AvailableBits > 0)
				reader.ReadVarByteULong(); // skip InstrumentMatchList
			if (reader.AvailableBits > 0)
				_calculatedTickSize = reader.ReadDouble();
			// Cleared before the optional section, so a stream without dialect data leaves the
			// cache empty rather than stale.
			_dialectMetadataCache.Clear();
			if (reader.AvailableBits > 0)
				for (int i = reader.ReadByte(); i > 0; i--)
				{
					// Each dialect record is length-prefixed and parsed by its own counted reader.
					// Dictionary.Add throws if two records share a dialect code.
					DialectMetadata dm = new DialectMetadata(version, reader.GetCountedReader());
					_dialectMetadataCache.Add(dm.DialectCode, dm);
				}
			if (reader.AvailableBits > 0)
				_cSpecTypeCode = reader.ReadString();
			if (reader.AvailableBits > 0)
				_bondAliasName = reader.ReadString();
			if (reader.AvailableBits > 0)
				_bondAliasDescription = reader.ReadString();
			if (reader.AvailableBits > 0)
				_cSpecType = (CSpecType) reader.ReadUInt(CSPEC_TYPE_WIDTH);
			// Align moves to the next byte boundary. The later groups are separated this way so
			// that each can be detected by AvailableBits.
			reader.Align();
			if (reader.AvailableBits > 0)
				_exchangeCountryAbbreviation = reader.ReadString();

			reader.Align();
			if (reader.AvailableBits > 0)
				_symbolPrefix = reader.ReadString();
			if (reader.AvailableBits > 0)
				_calculatedDailySettlementTickSize = reader.ReadDouble();
			if (reader.AvailableBits > 0)
				_symbolPrefixId = (int) reader.ReadVarByteLong();
			reader.Align();
			if (reader.AvailableBits > 0)
			{
				_couponRate = reader.ReadDouble();
				_maturityDate = reader.ReadQUAREVIADateTime();
				_isBenchmark = reader.ReadBool();
			}
			reader.Align();
			if (reader.AvailableBits > 0)
			{
				// A sentinel written as (uint)Int32.MinValue = 2147483648 is cast back here to
				// -2147483648.
				_currencyId1 = (int) reader.ReadVarByteULong();
				_currencyId2 = (int) reader.ReadVarByteULong();
			}
			reader.Align();
			if (reader.AvailableBits > 0)
				_tradingCurrency = (int) reader.ReadVarByteULong();
			reader.Align();
			if (reader.AvailableBits > 0)
			{
				_isMarketStatusSupported = reader.ReadBool();
				// The old groups are dropped before the count byte is read, so a count of 0 leaves
				// the list empty.
				_marketStatusGroups.Clear();
				int marketStatusGroupsCount = reader.ReadByte();
				for (int i = 0; i < marketStatusGroupsCount; i++)
					_marketStatusGroups.Add(reader.ReadVarByteULong());
			}
			reader.Align();
			if (reader.AvailableBits > 0)
			{
				_firstTradableDate = reader.ReadQUAREVIADateTime();
				_lastTradableDate = reader.ReadQUAREVIADateTime();
			}
			reader.Align();
			if (reader.AvailableBits > 0)
			{
				_instrumentBusinessType = (short) reader.ReadVarByteULong();
				_cfiCode = reader.ReadString();
			}
			reader.Align();
			if (reader.AvailableBits > 0)
				_iSIN = reader.ReadString();
			reader.Align();
			if (reader.AvailableBits > 0)
			{
				// Replaces the source keys from the constructor. It does not touch the resolved
				// instruments or _sourceInstrumentInCache, so callers resolve sources again
				// through SetSourceInstrument.
				_doubleQuotesFromInstrumentKeys.Clear();
				var count = (int) reader.ReadVarByteULong();
				if (count > 0)
					for (int i = 0; i < count; ++i)
						_doubleQuotesFromInstrumentKeys.Add((int) reader.ReadVarByteULong());
			}
			reader.Align();
			if (reader.AvailableBits > 0)
				_listId = (int) reader.ReadVarByteULong();
			reader.Align();
			if (reader.AvailableBits > 0)
				_extendedDescription = reader.ReadString();
		}

		/// <summary>
		/// Writes every section unconditionally, so a stream from this writer fills all optional
		/// fields that deserialize looks for. Any field added here must be read at the same
		/// position in deserialize.
		/// </summary>
		private void serialize(byte version, IBitWriter writer)
		{
			// Snapshot of the nullable count, cast to ulong when it is written further down.
			Int32? derivedInstrumentsCount = _derivedInstrumentsCount;
			// Let's keep the structure of serialization close to one in file. The same - it should
			// be written in it's numerical/logical order.
			writer.WriteVarByteULong((ulong) _commodityId);

			writer.WriteUInt((uint) _instrumentType, INSTRUMENT_TYPE_WIDTH);
			writer.WriteVarByteULong((ulong) _instrumentId);

			writer.WriteString(_fullName);

			// Fills the string slot that deserialize reads and discards.
			writer.WriteString(String.Empty); // QUAREVIASymbol: we don't serialize unused data
			writer.WriteString(_displayName);
			writer.WriteString(_description);
			writer.WriteUInt((uint) _highLowRule, HIGH_LOW_RULE_WIDTH);
			writer.WriteString(_exchangeInstrumentName);
			writer.WriteBool(_canTransmit);
			// Zero placeholders that keep the bit layout deserialize expects.
			writer.WriteUInt(0, 2);
			writer.WriteBool(false);

			// The uint cast keeps the Int32.MinValue sentinel at 32 bits: it is written as
			// 2147483648 and read back as -2147483648.
			writer.WriteVarByteULong((uint) _invariantId);
			writer.WriteVarByteULong((uint) _contractNumber);
			writer.WriteUInt((uint) _contractScale, 8);
			writer.WriteUInt(0, 1);
			writer.WriteString(_gatewayInstrumentName);
			writer.WriteVarByteULong((ulong) derivedInstrumentsCount);
			// Zeros for the three var-byte slots that deserialize reads and discards.
			writer.WriteVarByteULong(0); // MarketCount (unused)
			writer.WriteVarByteULong(0); // ContractClock (unused)
			writer.WriteVarByteULong(0); // MatchList (unused)
			// Always written, so readers always take the tick size from the stream rather than
			// keeping the -1e28 initializer.
			writer.WriteDouble(_calculatedTickSize);

			// The dialect count is a single byte, matching the ReadByte loop in deserialize.
			writer.WriteByte((byte) _dialectMetadataCache.Count);
			foreach (DialectMetadata dm in _dialectMetadataCache.Values)
				writer.WriteCountedByteArray(dm.Serialize(version).Bytes);

			writer.WriteString(_cSpecTypeCode);
			writer.WriteString(_bondAliasName);
			writer.WriteString(_bondAliasDescription);
			writer.WriteUInt((uint) _cSpecType, CSPEC_TYPE_WIDTH);
			writer.WriteString(_exchangeCountryAbbreviation);
			writer.WriteString(_symbolPrefix);
			writer.WriteDouble(_calculatedDailySettlementTickSize);
			// Written as a signed var-byte, so the negative sentinel round-trips through
			// ReadVarByteLong.
			writer.WriteVarByteLong(_symbolPrefixId);
			writer.Align();
			writer.WriteDouble(_couponRate);
			writer.WriteQUAREVIADateTime(_maturityDate);
			writer.WriteBool(_isBenchmark);
			writer.Align();
			writer.WriteVarByteULong((uint) _currencyId1);
			writer.WriteVarByteULong((uint) _currencyId2);
			writer.Align();
			// A ulong cast sign-extends, so Int32.MinValue becomes 0xFFFFFFFF80000000. The
			// reader's int cast truncates it back to Int32.MinValue.
			writer.WriteVarByteULong((ulong) _tradingCurrency);
			writer.Align();
			writer.WriteBool(_isMarketStatusSupported);
			int groupCount = _marketStatusGroups.Count;
			// The group count is a single byte, matching ReadByte in deserialize.
			writer.WriteByte((byte) groupCount);
			foreach (ulong group in _marketStatusGroups)
				writer.WriteVarByteULong(group);
			writer.Align();
			writer.WriteQUAREVIADateTime(_firstTradableDate);
			writer.WriteQUAREVIADateTime(_lastTradableDate);
			writer.Align();
			writer.WriteVarByteULong((uint) _instrumentBusinessType);
			writer.WriteString(_cfiCode);
			writer.Align();
			writer.WriteString(_iSIN);
			writer.Align();
			int count = _doubleQuotesFromInstrumentKeys.Count;
			writer.WriteVarByteULong((ulong) count);
			if (count > 0)
				foreach (int key in _doubleQuotesFromInstrumentKeys)
					writer.WriteVarByteULong((ulong) key);
			writer.Align();
			writer.WriteVarByteULong((ulong) _listId);
			writer.Align();
			writer.WriteString(_extendedDescription);
		}

		#endregion

		#region ICommodityMetadataId members

		public ICommodityMetadata Commodity
		{
			get { return _commodity; }
		}

		#endregion

		#region IInstrumentMetadataEditable members

		/// <summary>
		/// Links the owning commodity and takes from it the commodity id, the exchange country
		/// abbreviation and, when no second currency id is set, the trading currency.
		/// </summary>
		public void SetCommodity(ICommodityMetadata commodity)
		{
			lock (SyncRoot)
			{
				_commodity = commodity;
				// A null commodity clears the link but leaves the id, abbreviation and trading
				// currency as they were.
				if (commodity != null)
				{
					// Without an exchange, only a warning is logged and the abbreviation keeps its
					// previous value.
					if (_commodity.Exchange != null)
						_exchangeCountryAbbreviation = _commodity.Exchange.CountryAbbreviation;
					else
						Log.Warn("This is not expected, but check to avoid an exception.");

					_commodityId = commodity.CommodityId;

					// The explicit second currency id wins. For example, _currencyId2 = 7 gives a
					// trading currency of 7, while the sentinel makes it fall back to the
					// commodity's CurrencyId.
					_tradingCurrency = _currencyId2 != Int32.MinValue ? _currencyId2 : _commodity.CurrencyId;
				}
			}
		}

		/// <summary>
		/// Adds a signed delta to the tally only while counts are calculated locally. The result is
		/// floored at zero, for example 2 + (-5) = -3, which is stored as 0. A null count stays
		/// null.
		/// </summary>
		public void UpdateDerivedInstrumentCount(int count)
		{
			lock (SyncRoot)
			{
				if (_countsAreCalculated)
				{
					_derivedInstrumentsCount += count;
					if (_derivedInstrumentsCount < 0)
						_derivedInstrumentsCount = 0;
				}
			}
		}

		#endregion

		#region IInstrumentMetadata members

		public int? DerivedInstrumentsCount
		{
			get { return _derivedInstrumentsCount; }
		}

		public Int32 InstrumentId
		{
			get { return _instrumentId; }
		}

		/// <summary>
		/// Returns UInt32.MaxValue when no commodity is linked.
		/// </summary>
		public uint ExchangeId
		{
			get { return null == _commodity ? UInt32.MaxValue : (uint) _commodity.ExchangeId; }
		}

		public uint LegacyLookupExchangeId
		{
			get { return null == _commodity ? UInt32.MaxValue : _commodity.LegacyLookupExchangeId; }
		}

		public String ExchangeCountryAbbreviation
		{
			get { return _exchangeCountryAbbreviation; }
		}

		public String FullName
		{
			get { return _fullName; }
		}

		public String DisplayName
		{
			get { return _displayName; }
			set { _displayName = value; }
		}

		public string CurrencyName
		{
			// Returns an empty string when no commodity is linked; otherwise reads the commodity's
			// Currency.
			get { return _commodity == null ? String.Empty : _commodity.Currency.CurrencyName; }
		}

		public double MinTickSize
		{
			// Returns Double.MaxValue as a sentinel when no commodity is linked; TickValue below
			// does the same.
			get { return _commodity == null ? Double.MaxValue : _commodity.MinTickSize; }
		}

		public double TickValue
		{
			get { return _commodity == null ? Double.MaxValue : _commodity.TickValue; }
		}

		public String Description
		{
			get { return _description; }
		}

		public string ExtendedDescription
		{
			get { return _extendedDescription; }
		}

		public CSpecType CSpecType
		{
			get { return _cSpecType; }
		}

		public String CSpecTypeCode
		{
			get { return _cSpecTypeCode; }
		}

		public HighLowRule HighLowRule
		{
			get { return _highLowRule; }
		}

		public InstrumentType InstrumentType
		{
			get { return _instrumentType; }
		}

		public DisplayScale DisplayScale
		{
			// Falls back to TenMinusZero when no commodity is linked.
			get { return _commodity == null ? DisplayScale.TenMinusZero : _commodity.DisplayScale; }
		}

		public string ExchangeInstrumentName
		{
			get { return _exchangeInstrumentName; }
			// commodities and exchanges use that setter, but this class doesn't 
			protected set { _exchangeInstrumentName = value; }
		}

		/// <summary>
		/// The base instrument never reports itself expired; derived classes override this and the
		/// expiration properties.
		/// </summary>
		public virtual bool IsExpired(DateTime currentUtcTime)
		{
			return false;
		}

		public virtual DateTime ExpirationDate
		{
			get { return QUAREVIAEpoch.EARLIEST_TIME; }
		}

		public virtual DateTime ExpirationDateTime
		{
			get { return QUAREVIAEpoch.EARLIEST_TIME; }
			// The setter discards the value in this base class.
			set { }
		}

		/// <summary>
		/// Only futures report OTE, and only calls and puts report MVO and UPL.
		/// </summary>
		public bool HasOTE
		{
			get { return InstrumentType == InstrumentType.Future; }
		}

		public bool HasMVO
		{
			get { return InstrumentType == InstrumentType.Call || InstrumentType == InstrumentType.Put; }
		}

		public bool HasUPL
		{
			get { return InstrumentType == InstrumentType.Call || InstrumentType == InstrumentType.Put; }
		}

		/// <summary>
		/// False when no commodity is linked, whatever the commodity-level flag would say.
		/// </summary>
		public bool IsTradeable
		{
			get { return _commodity != null && _commodity.IsTradeable; }
		}

		public bool CanTransmit
		{
			get { return _canTransmit; }
			set { _canTransmit = value; }
		}

		public String InstrumentFamily
		{
			get { return _instrumentFamily; }
		}

		public int CommodityId
		{
			get { return _commodityId; }
		}

		public int InvariantId
		{
			get { return _invariantId; }
		}

		public int ContractNumber
		{
			get { return _contractNumber; }
		}

		public DisplayScale ContractScale
		{
			get { return _contractScale; }
		}

		public String GatewayInstrumentName
		{
			get { return _gatewayInstrumentName; }
		}

		public double CalculatedTickSize
		{
			get { return _calculatedTickSize; }
			set { _calculatedTickSize = value; }
		}

		public double CalculatedDailySettlementTickSize
		{
			get { return _calculatedDailySettlementTickSize; }
			set { _calculatedDailySettlementTickSize = value; }
		}

		/// <summary>
		/// Returns null when no record exists for the code.
		/// </summary>
		public DialectMetadata GetDialectMetadata(byte dialectCode)
		{
			DialectMetadata dm;
			lock (SyncRoot)
			{
				_dialectMetadataCache.TryGetValue(dialectCode, out dm);
			}
			return dm;
		}

		/// <summary>
		/// Stores or replaces the record for the code. Passing null removes the entry instead of
		/// storing null.
		/// </summary>
		public void AddDialectMetadata(byte dialectCode, DialectMetadata dialectMetadata)
		{
			lock (SyncRoot)
			{
				if (dialectMetadata != null)
				{
					_dialectMetadataCache[dialectCode] = dialectMetadata;
					return;
				}
				_dialectMetadataCache.Remove(dialectCode);
			}
		}

		/// <summary>
		/// Exposes the live dictionary without taking the lock. Replacing it through the setter
		/// changes what serialize, Equals and ToString see.
		/// </summary>
		public Dictionary<Byte, DialectMetadata> DialectMetadataCache
		{
			get { return _dialectMetadataCache; }
			set { _dialectMetadataCache = value; }
		}

		public int SymbolPrefixId
		{
			get { return _symbolPrefixId; }
			set { _symbolPrefixId = value; }
		}

		public int RelativeOrder
		{
			get { return _relativeOrder; }
			set { _relativeOrder = value; }
		}

		public string QUAREVIASymbolPrefix
		{
			get { return _symbolPrefix; }
			set { _symbolPrefix = value; }
		}

		public double CouponRate
		{
			get { return _couponRate; }
		}

		public DateTime MaturityDate
		{
			get { return _maturityDate; }
			set { _maturityDate = value; }
		}

		public bool IsBenchmark
		{
			get { return _isBenchmark; }
		}

		public string BondAliasName
		{
			get { return _bondAliasName; }
		}

		public string BondAliasDescription
		{
			get { return _bondAliasDescription; }
		}

		public InstrumentTickerPlantType InstrumentTickerPlantType
		{
			get { return _instrumentTickerPlantType; }
		}

		public int CurrencyId1
		{
			get { return _currencyId1; }
		}

		public int CurrencyId2
		{
			get { return _currencyId2; }
		}

		public int TradingCurrency
		{
			get { return _tradingCurrency; }
		}

		public List<UInt64> MarketStatusGroups
		{
			get { return _marketStatusGroups; }
		}

		public bool IsMarketStatusSupported
		{
			get { return _isMarketStatusSupported; }
		}

		public DateTime FirstTradableDate
		{
			get { return _firstTradableDate; }
		}

		public DateTime LastTradableDate
		{
			get { return _lastTradableDate; }
		}
		// it is saved in DB as smallint but should be used as ushort
		public Int16 InstrumentBusinessType
		{
			get { return _instrumentBusinessType; }
		}

		public string CFICode
		{
			get { return _cfiCode; }
		}

		public string InstrumentISIN
		{
			get { return _instrumentISIN; }
		}

		public string ISIN
		{
			get { return _iSIN; }
			protected set { _iSIN = value; }
		}

		/// <summary>
		/// Chooses the ISIN in priority order: the instrument's own ISIN, then the commodity's,
		/// then an empty string.
		/// </summary>
		public virtual void CalculateISIN()
		{
			lock (SyncRoot)
			{
				if (!String.IsNullOrEmpty(InstrumentISIN))
					ISIN = InstrumentISIN;
				else if (Commodity != null && !String.IsNullOrEmpty(Commodity.ISIN))
					ISIN = Commodity.ISIN;
				else
					ISIN = "";
			}
		}

		public List<Int32> DoubleQuotesFromInstrumentKeys
		{
			get { return _doubleQuotesFromInstrumentKeys; }
		}

		public List<IInstrumentMetadata> DoubleQuotesFromInstruments
		{
			get { return _doubleQuotesFromInstruments; }
		}

		/// <summary>
		/// The first resolved source instrument, or null when none is set.
		/// </summary>
		public IInstrumentMetadata DoubleQuotesFromInstrument
		{
			get
			{
				lock (SyncRoot)
				{
					return (_doubleQuotesFromInstruments.Count > 0) ? _doubleQuotesFromInstruments[0] : null;
				}
			}
		}

		/// <summary>
		/// The first source key, or 0 when there is none.
		/// </summary>
		public Int32 DoubleQuotesFromInstrumentKey
		{
			get
			{
				lock (SyncRoot)
				{
					return (_doubleQuotesFromInstrumentKeys.Count > 0) ? _doubleQuotesFromInstrumentKeys[0] : 0;
				}
			}
		}

		/// <summary>
		/// Stores at most one resolved source, then compares it with the key count. One key with a
		/// null source gives 0 &lt; 1, so SourceNotInCache. One key with a source gives 1 &lt; 1
		/// false, so NoSourceOrSourceInCache.
		/// </summary>
		public void SetSourceInstrument(IInstrumentMetadata sourceInstrumentMetadata)
		{
			lock (SyncRoot)
			{
				_doubleQuotesFromInstruments.Clear();
				if (sourceInstrumentMetadata != null)
					_doubleQuotesFromInstruments.Add(sourceInstrumentMetadata);
				_sourceInstrumentInCache = _doubleQuotesFromInstruments.Count < _doubleQuotesFromInstrumentKeys.Count
				                           	? SourceInstrumentInCache.SourceNotInCache
				                           	: SourceInstrumentInCache.NoSourceOrSourceInCache;
			}
		}

		public SourceInstrumentInCache SourceInstrumentInCache
		{
			get { return _sourceInstrumentInCache; }
		}

		public int ListId
		{
			get { return _listId; }
		}
		#endregion

		#region IAssignable members

		/// <summary>
		/// The cast throws for anything other than an InstrumentMetadata. Resolved source
		/// instruments are shared with obj rather than cloned.
		/// </summary>
		public virtual void Assign(object obj)
		{
			lock (SyncRoot)
			{
				assign((InstrumentMetadata) obj, false);
			}
		}

		/// <summary>
		/// Copies obj's state onto this instance for the same instrument id. It does not copy the
		/// commodity link, relative order or dialect cache; the copy constructor handles those
		/// itself.
		/// </summary>
		private void assign(InstrumentMetadata obj, bool cloneObjects)
		{
			// Assignment is allowed only between records of the same instrument; the message
			// reports both ids.
			QUAREVIAUtils.VerifyArgument(_instrumentId == obj._instrumentId,
			                        "Assigned instrument has different InstrumentId ({0}) than assignable ({1}).",
			                        obj._instrumentId, _instrumentId);
			// The flag is copied first because the derived-count step below depends on it.
			_countsAreCalculated = obj._countsAreCalculated;

			_fullName = obj._fullName;
			_displayName = obj._displayName;
			_description = obj._description;
			_extendedDescription = obj._extendedDescription;
			_cSpecType = obj._cSpecType;
			_cSpecTypeCode = obj._cSpecTypeCode;
			_highLowRule = obj._highLowRule;
			_instrumentType = obj._instrumentType;
			_exchangeInstrumentName = obj._exchangeInstrumentName;
			_canTransmit = obj._canTransmit;
			_instrumentFamily = obj._instrumentFamily;
			_invariantId = obj._invariantId;
			_contractNumber = obj._contractNumber;
			_contractScale = obj._contractScale;
			_gatewayInstrumentName = obj._gatewayInstrumentName;
			_commodityId = obj._commodityId;
			_calculatedTickSize = obj._calculatedTickSize;
			_calculatedDailySettlementTickSize = obj._calculatedDailySettlementTickSize;
			_symbolPrefixId = obj._symbolPrefixId;
			_symbolPrefix = obj._symbolPrefix;
			_couponRate = obj._couponRate;
			_maturityDate = obj._maturityDate;
			_isBenchmark = obj._isBenchmark;
			_bondAliasName = obj._bondAliasName;
			_bondAliasDescription = obj._bondAliasDescription;
			_exchangeCountryAbbreviation = obj._exchangeCountryAbbreviation;
			// A locally calculated tally is kept. Only a stream-owned count is taken from obj.
			if (!_countsAreCalculated)
				_derivedInstrumentsCount = obj._derivedInstrumentsCount;
			_instrumentTickerPlantType = obj._instrumentTickerPlantType;
			_currencyId1 = obj._currencyId1;
			_currencyId2 = obj._currencyId2;
			// Recomputed rather than copied. The second currency id wins, then this instance's
			// commodity currency, and only without a commodity is obj's value used.
			_tradingCurrency = _currencyId2 != Int32.MinValue ? _currencyId2 : (_commodity == null ? obj._tradingCurrency : _commodity.CurrencyId);

			_isMarketStatusSupported = obj._isMarketStatusSupported;
			_marketStatusGroups.Clear();
			_marketStatusGroups.AddRange(obj._marketStatusGroups);

			_firstTradableDate = obj._firstTradableDate;
			_lastTradableDate = obj._lastTradableDate;
			_instrumentBusinessType = obj._instrumentBusinessType;
			_cfiCode = obj._cfiCode;
			_instrumentISIN = obj._instrumentISIN;
			_iSIN = obj._iSIN;
			_doubleQuotesFromInstrumentKeys.Clear();
			_doubleQuotesFromInstrumentKeys.AddRange(obj._doubleQuotesFromInstrumentKeys);
			_doubleQuotesFromInstruments.Clear();
			// The cloneObjects choice decides whether the two records share source instruments or
			// own separate copies.
			if (!cloneObjects)
				_doubleQuotesFromInstruments.AddRange(obj._doubleQuotesFromInstruments);
			else
				foreach (IInstrumentMetadata instrument in obj._doubleQuotesFromInstruments)
					_doubleQuotesFromInstruments.Add((IInstrumentMetadata) ((ICloneable) instrument).Clone());

			// Read through the property from obj, so it matches the keys and instruments just
			// copied.
			_sourceInstrumentInCache = obj.SourceInstrumentInCache;
			_listId = obj._listId;
		}

		#endregion

		#region ICloneable Members

		/// <summary>
		/// The lock on this instance keeps its state steady while the copy constructor reads it.
		/// </summary>
		public virtual object Clone()
		{
			lock (SyncRoot)
			{
				return new InstrumentMetadata(this);
			}
		}

		#endregion

		#region object members

		/// <summary>
		/// Market status groups print as unpadded hex joined with no separator after one "0x". For
		/// example, groups 1 and 255 give "0x1FF".
		/// </summary>
		public override string ToString()
		{
			return new ToStringUtility(typeof (InstrumentMetadata))
				.Append("InstrumentId", _instrumentId)
				.Append("FullName", _fullName)
				.Append("DisplayName", _displayName)
				.Append("Description", _description)
				.Append("ExtendedDescription", _extendedDescription)
				.Append("CSpecType", _cSpecType)
				.Append("CSpecTypeCode", _cSpecTypeCode)
				.Append("HighLowRule", _highLowRule)
				.Append("InstrumentType", _instrumentType)
				.Append("ExchangeInstrumentName", _exchangeInstrumentName)
				.Append("CanTransmit", _canTransmit)
				.Append("InstrumentFamily", _instrumentFamily)
				.Append("InvariantId", _invariantId)
				.Append("ContractNumber", _contractNumber)
				.Append("ContractScale", _contractScale)
				.Append("GatewayInstrumentName", _gatewayInstrumentName)
				.Append("CommodityId", _commodityId)
				.Append("DerivedInstrumentsCount", _derivedInstrumentsCount)
				.Append("CalculatedTickSize", _calculatedTickSize)
				.Append("CalculatedDailySettlementTickSize", _calculatedDailySettlementTickSize)
				.Append("DialectMetadata", DumpToStringUtil.DumpItems(_dialectMetadataCache))
				.Append("SymbolPrefixId", _symbolPrefixId)
				.Append("RelativeOrder", _relativeOrder)
				.Append("QUAREVIASymbolPrefix", _symbolPrefix)
				.Append("ExchangeCountryAbbreviation", _exchangeCountryAbbreviation)
				.Append("couponRate", _couponRate)
				.Append("MaturityDate", _maturityDate)
				.Append("IsBenchmark", _isBenchmark)
				.Append("BondAliasName", _bondAliasName)
				.Append("BondAliasDescription", _bondAliasDescription)
				.Append("InstrumentTickerPlantType", _instrumentTickerPlantType)
				.Append("CurrencyId1", _currencyId1)
				.Append("CurrencyId2", _currencyId2)
				.Append("TradingCurrency", _tradingCurrency)
				.Append("FirstTradableDate", _firstTradableDate)
				.Append("LastTradableDate", _lastTradableDate)
				.Append("InstrumentBusinessType", _instrumentBusinessType)
				.Append("CFICode", _cfiCode)
				.Append("IsMarketStatusSupported", _isMarketStatusSupported)
				.Append("MarketStatusGroups", _marketStatusGroups.Count > 0
				                              	? "0x" + ArrayUtil.EnumerableToString(_marketStatusGroups, "", (item => item.ToString("X")))
				                              	: "")
				.Append("InstrumentISIN", _instrumentISIN)
				.Append("ISIN", _iSIN)
				.Append("DoubleQuotesFromInstrumentKeys", _doubleQuotesFromInstrumentKeys.Count > 0
				                                          	? ArrayUtil.EnumerableToString(_doubleQuotesFromInstrumentKeys, ", ")
				                                          	: "")
				.Append("ListId", _listId)
				.ToString();
		}

		/// <summary>
		/// Compares field by field and returns false on the first difference. The commodity link,
		/// instrument family, ticker plant type, resolved source instruments and source-cache state
		/// are not compared.
		/// </summary>
		public override bool Equals(object obj)
		{
			var instrument = obj as InstrumentMetadata;
			if (null == instrument)
				return false;
			if (_instrumentId != instrument._instrumentId)
				return false;
			if (_fullName != instrument._fullName)
				return false;
			if (_displayName != instrument._displayName)
				return false;
			if (_description != instrument._description)
				return false;
			if (_highLowRule != instrument._highLowRule)
				return false;
			if (_instrumentType != instrument._instrumentType)
				return false;
			if (_exchangeInstrumentName != instrument._exchangeInstrumentName)
				return false;
			if (_exchangeCountryAbbreviation != instrument._exchangeCountryAbbreviation)
				return false;
			if (_canTransmit != instrument._canTransmit)
				return false;
			if (_invariantId != instrument._invariantId)
				return false;
			if (_contractNumber != instrument._contractNumber)
				return false;
			if (_contractScale != instrument._contractScale)
				return false;
			if (_gatewayInstrumentName != instrument._gatewayInstrumentName)
				return false;
			if (_commodityId != instrument._commodityId)
				return false;
			if (_derivedInstrumentsCount != instrument._derivedInstrumentsCount)
				return false;
			if (_calculatedTickSize != instrument._calculatedTickSize)
				return false;
			if (_calculatedDailySettlementTickSize != instrument._calculatedDailySettlementTickSize)
				return false;
			// Differing dialect counts return false before the full dictionary comparison runs.
			if (_dialectMetadataCache.Count != instrument._dialectMetadataCache.Count)
				return false;
			if (!ArrayUtil.DictionariesEquals(_dialectMetadataCache, instrument._dialectMetadataCache))
				return false;
			if (_cSpecTypeCode != instrument._cSpecTypeCode)
				return false;
			if (_cSpecType != instrument._cSpecType)
				return false;
			if (_symbolPrefixId != instrument._symbolPrefixId)
				return false;
			if (_relativeOrder != instrument._relativeOrder)
				return false;
			if (_symbolPrefix != instrument._symbolPrefix)
				return false;
			if (_couponRate != instrument._couponRate)
				return false;
			if (_maturityDate != instrument._maturityDate)
				return false;
			if (_isBenchmark != instrument._isBenchmark)
				return false;
			if (_bondAliasName != instrument._bondAliasName)
				return false;
			if (_bondAliasDescription != instrument._bondAliasDescription)
				return false;
			if (_currencyId1 != instrument._currencyId1)
				return false;
			if (_currencyId2 != instrument._currencyId2)
				return false;
			if (_tradingCurrency != instrument._tradingCurrency)
				return false;
			if (_isMarketStatusSupported != instrument._isMarketStatusSupported)
				return false;
			if (!ArrayUtil.ListEquals(_marketStatusGroups, instrument._marketStatusGroups))
				return false;
			if (_firstTradableDate != instrument._firstTradableDate)
				return false;
			if (_lastTradableDate != instrument._lastTradableDate)
				return false;
			if (_instrumentBusinessType != instrument._instrumentBusinessType)
				return false;
			if (_cfiCode != instrument._cfiCode)
				return false;
			if (_iSIN != instrument._iSIN)
				return false;
			if (_instrumentISIN != instrument._instrumentISIN)
				return false;
			if (!ArrayUtil.ListEquals(_doubleQuotesFromInstrumentKeys, instrument._doubleQuotesFromInstrumentKeys))
				return false;
			if (_listId != instrument._listId)
				return false;
			if (_extendedDescription != instrument._extendedDescription)
				return false;
			return true;
		}

		#endregion

		#region utility methods

		/// <summary>
		/// Splits the raw bytes into 8-byte groups. A null array or a length that is not a multiple
		/// of 8 leaves the list empty; the second case also logs an error.
		/// </summary>
		private void extractMarketStatusGroups(byte[] md_MarketStatusGroup)
		{
			_marketStatusGroups.Clear();
			if (md_MarketStatusGroup == null)
				return;
			if (md_MarketStatusGroup.Length%8 != 0)
			{
				Log.Error("Size of MarketStatusGroups {0} in MD should be a multiple of 8, _instrumentId {1}", md_MarketStatusGroup.Length, _instrumentId);
				return;
			}

			for (var index = 0; index < md_MarketStatusGroup.Length; index += 8)
			{
				UInt64 group64 = convertBytesToUint64(md_MarketStatusGroup, index);
				_marketStatusGroups.Add(group64);
			}
		}

		/// <summary>
		/// Reads 8 bytes big-endian: each step shifts left one byte and ORs in the next. For
		/// example, bytes 00 00 00 00 00 00 01 02 give 0x0102 = 258.
		/// </summary>
		private static UInt64 convertBytesToUint64(byte[] marketStatusGroups, int offset)
		{
			ulong result = 0;
			for (int i = offset; i < offset + 8; ++i)
			{
				result <<= 8;
				result |= marketStatusGroups[i];
			}
			return result;
		}

		#endregion
	}
}
