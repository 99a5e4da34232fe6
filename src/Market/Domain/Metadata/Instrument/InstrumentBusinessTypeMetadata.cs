/*
 * Defines numeric instrument business type codes and a metadata record for one such type that can
 * be copied, compared and carried through a bit stream. Codes are grouped in bands of 1000: each
 * root is a multiple of RootBase and each subtype is its root plus an offset, so the Is* tests and
 * ExtractRootBusinessType work on ranges rather than on lists. InstrumentBusinessTypeMetadata is
 * keyed by InstrumentBusinessTypeId; Assign and the copy constructor accept only a source with the
 * same id, while Deserialize overwrites every field, the id included. Serialize, Deserialize,
 * Assign and Clone share one lock object, and the property getters read fields without it.
 */
using System;

using QUAREVIA.Framework.Core.Utility;
using QUAREVIA.Framework.Domain.Data;
using QUAREVIA.Framework.Domain.DataContract;
using QUAREVIA.Market.Domain.Metadata.Instrument.Interfaces;

namespace QUAREVIA.Market.Domain.Metadata.Instrument
{
    /// <summary>
    /// Root codes run from 1000 to 10000 in steps of 1000, which fits in a short; values below
    /// 1000, Undefined included, belong to no root band.
    /// </summary>
    public static class InstrumentBusinessType
    {
        public const short Undefined = 0;

        /// <summary>
        /// Every root, subtype and range test below is derived from RootBase, so changing it
        /// renumbers all of them together.
        /// </summary>
        public const short RootBase = 1000;
        public const short CashRoot = 1 * RootBase;
        public const short EquityRoot = 2 * RootBase;
        public const short FixedIncomeRoot = 3 * RootBase;
        public const short ForeignExchangeRoot = 4 * RootBase;
        public const short ForwardRoot = 5 * RootBase;
        public const short FutureRoot = 6 * RootBase;
        public const short IndicatorRoot = 7 * RootBase;
        public const short MetricRoot = 8 * RootBase;
        public const short OptionRoot = 9 * RootBase;
        public const short StrategyRoot = 10 * RootBase;
        /// <summary>
        /// Subtype codes are a root plus an offset; for example OptionPut is 9000 + 2 = 9002, which
        /// IsOption accepts because 9000 &lt;= 9002 &lt; 10000.
        /// </summary>
        public const short GovernmentBond = FixedIncomeRoot + 1;
        public const short CalendarSpread = StrategyRoot + 2;
        public const short SupplementalService = StrategyRoot + 50;
        public const short OptionCall = OptionRoot + 1;
        public const short OptionPut = OptionRoot + 2;

        /// <summary>
        /// Each Is* test is a half-open range [root, next root), so a bare root such as 1000 counts
        /// as its own family, and 1999 is the last cash code.
        /// </summary>
        public static bool IsCash(short subType)
        {
            return subType >= CashRoot && subType < EquityRoot;
        }

        public static bool IsEquity(short subType)
        {
            return subType >= EquityRoot && subType < FixedIncomeRoot;
        }

        public static bool IsFixedIncome(short subType)
        {
            return subType >= FixedIncomeRoot && subType < ForeignExchangeRoot;
        }

        public static bool IsForeignExchange(short subType)
        {
            return subType >= ForeignExchangeRoot && subType < ForwardRoot;
        }

        public static bool IsForward(short subType)
        {
            return subType >= ForwardRoot && subType < FutureRoot;
        }

        public static bool IsFuture(short subType)
        {
            return subType >= FutureRoot && subType < IndicatorRoot;
        }

        public static bool IsIndicator(short subType)
        {
            return subType >= IndicatorRoot && subType < MetricRoot;
        }

        public static bool IsMetric(short subType)
        {
            return subType >= MetricRoot && subType < OptionRoot;
        }

        public static bool IsOption(short subType)
        {
            return subType >= OptionRoot && subType < StrategyRoot;
        }

        /// <summary>
        /// Strategy is the last root, so its upper bound is computed as StrategyRoot + RootBase =
        /// 11000 instead of naming a next root.
        /// </summary>
        public static bool IsStrategy(short subType)
        {
            return subType >= StrategyRoot && subType < StrategyRoot + RootBase;
        }

        /// <summary>
        /// Unlike the family tests, this matches one exact code, 3001; other fixed income subtypes
        /// return false.
        /// </summary>
        public static bool IsGovernmentBond(short subType)
        {
            return subType == GovernmentBond;
        }

        /// <summary>
        /// Only the exact codes 9001 and 9002 get a name; any other option subtype, or the bare
        /// OptionRoot, yields an empty string.
        /// </summary>
        public static string GetOptionTypeName(short subType)
        {
            switch (subType)
            {
                case OptionCall:
                    return "Call";
                case OptionPut:
                    return "Put";
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Expects a root code, not a subtype. 9001 is not a case label and comes back as the text
        /// "9001", so pass subtypes through ExtractRootBusinessType first (9001 -&gt; 9000 -&gt;
        /// "Option").
        /// </summary>
        public static string GetRootTypeName(short rootType)
        {
            switch (rootType)
            {
                case CashRoot:
                    return "Cash";
                case EquityRoot:
                    return "Equity";
                case FixedIncomeRoot:
                    return "FixedIncome";
                case ForeignExchangeRoot:
                    return "ForeignExchange";
                case ForwardRoot:
                    return "Forward";
                case FutureRoot:
                    return "Future";
                case IndicatorRoot:
                    return "Indicator";
                case MetricRoot:
                    return "Metric";
                case OptionRoot:
                    return "Option";
                case StrategyRoot:
                    return "Strategy";
                default:
                    return rootType.ToString();
            }
        }

        /// <summary>
        /// Accepts a raw database value. Null and DBNull map to Undefined, and anything else goes
        /// through Convert.ToInt16, which throws for values outside the short range or for text
        /// that is not a number.
        /// </summary>
        public static short ExtractRootBusinessType(object value)
        {
            if (value == null || value is DBNull)
                return InstrumentBusinessType.Undefined;
            return ExtractRootBusinessType(Convert.ToInt16(value));
        }

        /// <summary>
        /// Integer division drops the offset: 6015 / 1000 = 6, and 6 * 1000 = 6000 (FutureRoot).
        /// 999 gives 0 (Undefined), and because division truncates toward zero, -1500 gives -1000,
        /// which is not a defined root.
        /// </summary>
        public static short ExtractRootBusinessType(short value)
        {
            return (short)(value / RootBase * RootBase);
        }
    }

    /// <summary>
    /// Metadata for one business type, keyed by InstrumentBusinessTypeId; the id can change only
    /// through deserialization, since assign insists on matching ids.
    /// </summary>
    public class InstrumentBusinessTypeMetadata : IInstrumentBusinessTypeMetadata, ISerializable, IAssignable, ICloneable
    {
        #region Variables
        private short _instrumentBusinessTypeId;
        private string _name = string.Empty;
        private string _description = string.Empty;
        private string _quareviaInstrumentTypeIdentifier = string.Empty;
        private bool _hasBenchmark;
        private bool _isUnderlying;
        private bool _allowFutureLegs;
        private bool _allowOptionLegs;
        private bool _allowMixedLegs;
        private string _legRatio = string.Empty;
        private bool _definedSellSide;
        /// <summary>
        /// Holds short.MinValue when the constructor got no value; that value is kept through
        /// serialization, Assign, Equals and ToString.
        /// </summary>
        private short _definedFromTheOtherSideTypeCd;
        private bool _containsCallsAndPuts;
        /// <summary>
        /// Holds int.MinValue when no maximum was given, so check for that value before treating it
        /// as a count.
        /// </summary>
        private int _maxLegCount;
        private string _cfiCode;
        #endregion

        public InstrumentBusinessTypeMetadata(
            short instrumentBusinessTypeId
            , string name
            , string description
            , string quareviaInstrumentTypeIdentifier
            , bool hasBenchmark
            , bool isUnderlying
            , bool allowFutureLegs
            , bool allowOptionLegs
            , bool allowMixedLegs
            , string legRatio
            , bool definedSellSide
            , short? definedFromTheOtherSideTypeCd
            , bool containsCallsAndPuts
            , int? maxLegCount
            , string cfiCode)

        {
            _instrumentBusinessTypeId = instrumentBusinessTypeId;
            _name = name;
            _description = description;
            _quareviaInstrumentTypeIdentifier = quareviaInstrumentTypeIdentifier;
            _hasBenchmark = hasBenchmark;
            _isUnderlying = isUnderlying;
            _allowFutureLegs = allowFutureLegs;
            _allowOptionLegs = allowOptionLegs;
            _allowMixedLegs = allowMixedLegs;
            _legRatio = legRatio;
            _definedSellSide = definedSellSide;
            // Nullable inputs are flattened to MinValue markers, so afterwards a missing value
            // cannot be told apart from an explicit MinValue.
            _definedFromTheOtherSideTypeCd = (definedFromTheOtherSideTypeCd.HasValue) ? definedFromTheOtherSideTypeCd.Value : short.MinValue;
            _containsCallsAndPuts = containsCallsAndPuts;
            _maxLegCount = maxLegCount.HasValue ? maxLegCount.Value : int.MinValue;
            // Only the CFI code is turned from null into an empty string; name, description,
            // identifier and leg ratio are stored as passed, null included.
            _cfiCode = cfiCode ?? string.Empty;
        }

        /// <summary>
        /// obj must not be null, because its id is read directly before assign runs.
        /// </summary>
        public InstrumentBusinessTypeMetadata(InstrumentBusinessTypeMetadata obj)
        {
            // The id is copied first because assign checks that both ids match; with the default 0
            // in place, any source whose id is not 0 would be rejected.
            _instrumentBusinessTypeId = obj._instrumentBusinessTypeId;
            assign(obj);
        }

        /// <summary>
        /// version is not used; every field, the id included, comes from the reader, which
        /// deserialize requires to be non-null.
        /// </summary>
        public InstrumentBusinessTypeMetadata(byte version, IBitReader reader)
        {
            deserialize(reader);
        }

        #region Properties
        /// <summary>
        /// One lock object per instance keeps Serialize, Deserialize, Assign and Clone from running
        /// at the same time; the getters below read fields without taking it.
        /// </summary>
        protected object SyncRoot
        {
            get
            {
                return _syncRoot;
            }
        }

        public short InstrumentBusinessTypeId
        {
            get
            {
                return _instrumentBusinessTypeId;
            }
        }

        public string Name
        {
            get
            {
                return _name;
            }
        }

        public string Description
        {
            get
            {
                return _description;
            }
        }

        public string QUAREVIAInstrumentTypeIdentifier
        {
            get
            {
                return _quareviaInstrumentTypeIdentifier;
            }
        }

        public bool HasBenchmark
        {
            get
            {
                return _hasBenchmark;
            }
        }

        public bool IsUnderlying
        {
            get
            {
                return _isUnderlying;
            }
        }

        public bool AllowFutureLegs
        {
            get
            {
                return _allowFutureLegs;
            }
        }

        public bool AllowOptionLegs
        {
            get
            {
                return _allowOptionLegs;
            }
        }

        public bool AllowMixedLegs
        {
            get
            {
                return _allowMixedLegs;
            }
        }

        public string LegRatio
        {
            get
            {
                return _legRatio;
            }
        }

        public bool DefinedSellSide
        {
            get
            {
                return _definedSellSide;
            }
        }

        public short DefinedFromTheOtherSideTypeCd
        {
            get
            {
                return _definedFromTheOtherSideTypeCd;
            }
        }

        public bool ContainsCallsAndPuts
        {
            get
            {
                return _containsCallsAndPuts;
            }
        }

        public int MaxLegCount
        {
            get
            {
                return _maxLegCount;
            }
        }

        public string CFICode
        {
            get
            {
                return _cfiCode;
            }
        }
        #endregion

        #region ISerializable Members
        /// <summary>
        /// version is ignored; each call builds a new BitWriter and returns it holding the whole
        /// record.
        /// </summary>
        public IBitWriter Serialize(byte version)
        {
            lock (SyncRoot)
            {
                IBitWriter writer = new BitWriter();
                serialize(writer);
                return writer;
            }
        }

        public void Deserialize(byte version, IBitReader reader)
        {
            lock (SyncRoot)
            {
                deserialize(reader);
            }
        }

        /// <summary>
        /// The stream has no field tags, so this write order must match deserialize exactly, and
        /// adding or reordering a field here needs the same change there. The MinValue markers are
        /// written as negative signed var-byte values.
        /// </summary>
        private void serialize(IBitWriter writer)
        {
            writer.WriteVarByteLong(_instrumentBusinessTypeId);
            writer.WriteString(_name);
            writer.WriteString(_description);
            writer.WriteString(_quareviaInstrumentTypeIdentifier);
            writer.WriteBool(_hasBenchmark);
            writer.WriteBool(_isUnderlying);
            writer.WriteBool(_allowFutureLegs);
            writer.WriteBool(_allowOptionLegs);
            writer.WriteBool(_allowMixedLegs);
            writer.WriteString(_legRatio);
            writer.WriteBool(_definedSellSide);
            writer.WriteVarByteLong(_definedFromTheOtherSideTypeCd);
            writer.WriteBool(_containsCallsAndPuts);
            writer.WriteVarByteLong(_maxLegCount);
            writer.WriteString(_cfiCode);
        }

        /// <summary>
        /// Overwrites every field, the id included, without the matching-id check that assign
        /// applies. Each var-byte value is cast back to its field's width, so short.MinValue and
        /// int.MinValue read back unchanged.
        /// </summary>
        private void deserialize(IBitReader reader)
        {
            QUAREVIAUtils.VerifyArgumentNotNull(reader, "reader");

            _instrumentBusinessTypeId = (short)reader.ReadVarByteLong();
            _name = reader.ReadString();
            _description = reader.ReadString();
            _quareviaInstrumentTypeIdentifier = reader.ReadString();
            _hasBenchmark = reader.ReadBool();
            _isUnderlying = reader.ReadBool();
            _allowFutureLegs = reader.ReadBool();
            _allowOptionLegs = reader.ReadBool();
            _allowMixedLegs = reader.ReadBool();
            _legRatio = reader.ReadString();
            _definedSellSide = reader.ReadBool();
            _definedFromTheOtherSideTypeCd = (short)reader.ReadVarByteLong();
            _containsCallsAndPuts = reader.ReadBool();
            _maxLegCount = (int)reader.ReadVarByteLong();
            _cfiCode = reader.ReadString();
        }
        #endregion

        #region IAssignable Members
        /// <summary>
        /// A source of another type becomes null through the as cast and is ignored without error.
        /// </summary>
        public void Assign(object obj)
        {
            lock (SyncRoot)
            {
                assign(obj as InstrumentBusinessTypeMetadata);
            }
        }

        /// <summary>
        /// Copies every field except the id. A null source leaves this instance unchanged, and a
        /// source with a different id fails VerifyArgument before any field is touched; the message
        /// gets the source id first, then this instance's id.
        /// </summary>
        private void assign(InstrumentBusinessTypeMetadata obj)
        {
            if (obj != null)
            {
                QUAREVIAUtils.VerifyArgument(
                    _instrumentBusinessTypeId == obj._instrumentBusinessTypeId
                    , "Assigned instrument business type Identifier has different InstrumentBusinessTypeId ({0}) than assignable ({1})."
                    , obj._instrumentBusinessTypeId
                    , _instrumentBusinessTypeId);

                _name = obj._name;
                _description = obj._description;
                _quareviaInstrumentTypeIdentifier = obj._quareviaInstrumentTypeIdentifier;
                _hasBenchmark = obj._hasBenchmark;
                _isUnderlying = obj._isUnderlying;
                _allowFutureLegs = obj._allowFutureLegs;
                _allowOptionLegs = obj._allowOptionLegs;
                _allowMixedLegs = obj._allowMixedLegs;
                _legRatio = obj._legRatio;
                _definedSellSide = obj._definedSellSide;
                _definedFromTheOtherSideTypeCd = obj._definedFromTheOtherSideTypeCd;
                _containsCallsAndPuts = obj._containsCallsAndPuts;
                _maxLegCount = obj._maxLegCount;
                _cfiCode = obj._cfiCode;
            }
        }
        #endregion

        #region ICloneable Members
        /// <summary>
        /// Cloning under the lock keeps the copy from overlapping an Assign or Deserialize on this
        /// instance; the copy gets its own lock object.
        /// </summary>
        public object Clone()
        {
            lock (SyncRoot)
            {
                return new InstrumentBusinessTypeMetadata(this);
            }
        }
        #endregion

        #region ToString()
        /// <summary>
        /// Lists every field, with missing optional values shown as their raw MinValue markers.
        /// </summary>
        public override string ToString()
        {
            return new ToStringUtility(typeof(InstrumentBusinessTypeMetadata))
                .Append("InstrumentBusinessTypeId", _instrumentBusinessTypeId)
                .Append("Name", _name)
                .Append("Description", _description)
                .Append("QUAREVIAInstrumentTypeIdentifier", _quareviaInstrumentTypeIdentifier)
                .Append("HasBenchmark", _hasBenchmark)
                .Append("IsUnderlying", _isUnderlying)
                .Append("AllowFutureLegs", _allowFutureLegs)
                .Append("AllowOptionLegs", _allowOptionLegs)
                .Append("AllowMixedLegs", _allowMixedLegs)
                .Append("LegRatio", _legRatio)
                .Append("DefinedSellSide", _definedSellSide)
                .Append("DefinedFromTheOtherSideTypeCd", _definedFromTheOtherSideTypeCd)
                .Append("ContainsCallsAndPuts", _containsCallsAndPuts)
                .Append("MaxLegCount", _maxLegCount)
                .Append("CFICode", _cfiCode)
                .ToString();
        }
        #endregion

        #region EqualsAndHashCode
        /// <summary>
        /// Compares all fields by value, strings included, so two records with the same id but one
        /// differing flag are not equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            var o = obj as InstrumentBusinessTypeMetadata;
            if (o == null)
                return false;

            if (_instrumentBusinessTypeId != o._instrumentBusinessTypeId)
                return false;
            if (_name != o._name)
                return false;
            if (_description != o._description)
                return false;
            if (_quareviaInstrumentTypeIdentifier != o._quareviaInstrumentTypeIdentifier)
                return false;
            if (_hasBenchmark != o._hasBenchmark)
                return false;
            if (_isUnderlying != o._isUnderlying)
                return false;
            if (_allowFutureLegs != o._allowFutureLegs)
                return false;
            if (_allowOptionLegs != o._allowOptionLegs)
                return false;
            if (_allowMixedLegs != o._allowMixedLegs)
                return false;
            if (_legRatio != o._legRatio)
                return false;
            if (_definedSellSide != o._definedSellSide)
                return false;
            if (_definedFromTheOtherSideTypeCd != o._definedFromTheOtherSideTypeCd)
                return false;
            if (_containsCallsAndPuts != o._containsCallsAndPuts)
                return false;
            if (_maxLegCount != o._maxLegCount)
                return false;
            if (_cfiCode != o._cfiCode)
                return false;
            return true;
        }

        /// <summary>
        /// Hashing only the id agrees with Equals, because equal records always have equal ids;
        /// records that differ only in other fields share a hash.
        /// </summary>
        public override int GetHashCode()
        {
            return _instrumentBusinessTypeId.GetHashCode();
        }
        #endregion

        #region Private Fields
        /// <summary>
        /// Field initialisers run before constructor bodies, so this lock object exists in every
        /// constructor, including the copy and stream ones.
        /// </summary>
        private readonly object _syncRoot = new object();
        #endregion
    }
}
