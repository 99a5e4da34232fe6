using System;
using System.Collections.Generic;

using QUAREVIA.Framework.Domain.Data;
using QUAREVIA.Framework.Domain.DataContract;
using QUAREVIA.Framework.Core.Utility;
using QUAREVIA.Market.Domain.Data;
using QUAREVIA.Market.Domain.Metadata.Instrument.Interfaces;
using QUAREVIA.Market.Domain.Metadata.Instrument.Enums;
using QUAREVIA.Market.Domain.Metadata.Instrument.EventArgs;

namespace QUAREVIA.Market.Domain.Metadata.Instrument
{
    /// <summary>IOptionCommodityMetadata domain object realization</summary>
    public class OptionCommodityMetadata : CommodityMetadata, IOptionCommodityMetadata
    {
        /// <summary>Length of bit-field to store member ExerciseType.</summary>
        public const int EXERCISE_TYPE_WIDTH = 4;

        private ExerciseType _exerciseType;
        private readonly IDictionary<int, IOptionSeriesMetadata> _optionSeries;
        /// <summary>
        /// Null means the count is unknown, and serialize then falls back to the dictionary size.
        /// It starts at 0 so a newly built commodity reports zero series rather than unknown.
        /// </summary>
        private int?_optionSeriesCount = 0;

        /// <summary>Constructs OptionCommodityMetadata domain object.</summary>
        /// <param name="commodityId">Commodity id</param>
        /// <param name="name">Commodity name</param>
        /// <param name="commodityType">Ticker plant commodity type</param>
        /// <param name="exchange">Commodity exchange</param>
        /// <param name="legacyLookupExchangeId">Lookup exchange id recieved from TP</param>
        /// <param name="currency">Commodity currency</param>
        /// <param name="foreignCurrency">Commodity foreign currency which is used in currency spreads</param>
        /// <param name="minTickSize">Commodity minimum tick size</param>
        /// <param name="tickValue">Commodity tick size value</param>
        /// <param name="dailySettlementTickSize">Commodity Daily Settlement tick size</param>
        /// <param name="displayScale">Commodity display scale</param>
        /// <param name="isTradeable">Commodity tradability boolean</param>
        /// <param name="priceCanBeNegative">True if price can be negative value</param>
        /// <param name="contractVolumeForToday">Show otday's volume</param>
        /// <param name="isDomAllowed">Is DOM vit allowed flag</param>
        /// <param name="isSendImpliedDom">Is send implied dom on initial screen</param>
        /// <param name="exchangeCommodityName">Commodity name recieved from exchange</param>
        /// <param name="description">Commodity description</param>
        /// <param name="extendedDescription">Commodity extended description</param>
        /// <param name="cSpecType">Commodity type flags</param>
        /// <param name="cSpecTypeCode">String code for CSpec type</param>
        /// <param name="countryCode">Commodity country</param>
        /// <param name="initialMargin">Commodity initial margin</param>
        /// <param name="maintenanceMargin">Commodity maintenance margin</param>
        /// <param name="limitMove">Commodity limit move</param>
        /// <param name="quotedIn">Commodity quoted in value</param>
        /// <param name="contractSize">Commodity contract size</param>
        /// <param name="note">Commodity note</param>
        /// <param name="optionStyle">Commodity option style flag</param>
        /// <param name="marketIdentifierId">Commodity market identifier</param>
        /// <param name="exerciseType">Option commodity exercise type flag</param>
        /// <param name="commodityNumber">Number of commodity</param>
        /// <param name="highLowRule">High Low rule</param>
        /// <param name="sessionSpansWeekend">Flag that indicates whether trading session is open during weekend</param>
        /// <param name="iSIN">International Securities ID if exist</param>
        /// <param name="defaultFractional32ndPriceDisplayCd">The default display style in 32nd is format for a price</param>
        /// <param name="normalizedIntDisplayTypeCd">Bond normalized integer value display</param>
        /// <param name="decimalDisplayPrecision">Precision of the decimal display</param>
        /// <param name="compressDOMLadderRatio">Compress DOM ladder ratio value</param>
        /// <param name="expectOffTickPrices">A flag that indicates whether a commodity should expect off tick prices</param>
        public OptionCommodityMetadata(int commodityId, string name, TickerPlantCommodityType commodityType, IExchangeMetadata exchange,
                                       uint legacyLookupExchangeId, ICurrencyMetadata currency, ICurrencyMetadata foreignCurrency, double minTickSize, double tickValue,
                                       double dailySettlementTickSize, DisplayScale displayScale, bool isTradeable, bool priceCanBeNegative, bool contractVolumeForToday, bool isDomAllowed,
                                       bool isSendImpliedDom, string exchangeCommodityName, string description, string extendedDescription, CSpecType cSpecType, string cSpecTypeCode,
                                       string countryCode, int? initialMargin, int? maintenanceMargin, string limitMove, string quotedIn, string contractSize,
                                       string note, short? optionStyle, short? marketIdentifierId, ExerciseType exerciseType, int? commodityNumber,
                                       HighLowRule highLowRule, bool sessionSpansWeekend, string iSIN, byte defaultFractional32ndPriceDisplayCd, byte normalizedIntDisplayTypeCd,
                                       byte decimalDisplayPrecision, short? compressDOMLadderRatio, bool expectOffTickPrices)
            : base(commodityId, name, commodityType, exchange, legacyLookupExchangeId, currency, foreignCurrency, minTickSize, tickValue, dailySettlementTickSize, displayScale, isTradeable, priceCanBeNegative, contractVolumeForToday, isDomAllowed,
                   isSendImpliedDom, exchangeCommodityName, description, extendedDescription, cSpecType, cSpecTypeCode, countryCode, initialMargin,
                   maintenanceMargin, limitMove, quotedIn, contractSize, note, optionStyle, marketIdentifierId, commodityNumber, highLowRule,
                   sessionSpansWeekend, iSIN, defaultFractional32ndPriceDisplayCd, normalizedIntDisplayTypeCd, decimalDisplayPrecision, compressDOMLadderRatio, expectOffTickPrices)
        {
            _exerciseType = exerciseType;
            _optionSeries = new Dictionary<int, IOptionSeriesMetadata>();
        }

        /// <summary>Constructs OptionCommodityMetadata domain object.</summary>
        /// <param name="commodityId">Commodity id</param>
        /// <param name="name">Commodity name</param>
        /// <param name="commodityType">Ticker plant commodity type</param>
        /// <param name="exchangeId">Commodity exchange id</param>
        /// <param name="legacyLookupExchangeId">Lookup exchange id recieved from TP</param>
        /// <param name="currencyId">Commodity currency id</param>
        /// <param name="foreignCurrencyId">Commodity foreign currency id which is used in currency spreads</param>
        /// <param name="minTickSize">Commodity minimum tick size</param>
        /// <param name="tickValue">Commodity tick size value</param>
        /// <param name="dailySettlementTickSize">Commodity Daily Settlement tick size</param>
        /// <param name="displayScale">Commodity display scale</param>
        /// <param name="isTradeable">Commodity tradability boolean</param>
        /// <param name="priceCanBeNegative">True if price can be negative value</param>
        /// <param name="contractVolumeForToday">Show otday's volume</param>
        /// <param name="isDomAllowed">Is DOM vit allowed flag</param>
        /// <param name="isSendImpliedDom">Is send implied dom on initial screen</param>
        /// <param name="exchangeCommodityName">Commodity name recieved from exchange</param>
        /// <param name="description">Commodity description</param>
        /// <param name="extendedDescription">Commodity extended description</param>
        /// <param name="cSpecType">Commodity type flags</param>
        /// <param name="cSpecTypeCode">String code for CSpec type</param>
        /// <param name="countryCode">Commodity country</param>
        /// <param name="initialMargin">Commodity initial margin</param>
        /// <param name="maintenanceMargin">Commodity maintenance margin</param>
        /// <param name="limitMove">Commodity limit move</param>
        /// <param name="quotedIn">Commodity quoted in value</param>
        /// <param name="contractSize">Commodity contract size</param>
        /// <param name="note">Commodity note</param>
        /// <param name="optionStyle">Commodity option style flag</param>
        /// <param name="marketIdentifierId">Commodity market identifier</param>
        /// <param name="exerciseType">Option commodity exercise type flag</param>
        /// <param name="commodityNumber">Number of commodity</param>
        /// <param name="highLowRule">High Low rule</param>
        /// <param name="sessionSpansWeekend">Flag that indicates whether trading session is open during weekend</param>
        /// <param name="iSIN">International Securities ID if exist</param>
        /// <param name="defaultFractional32ndPriceDisplayCd">The default display style in 32nd is format for a price</param>
        /// <param name="normalizedIntDisplayTypeCd">Bond normalized integer value display</param>
        /// <param name="decimalDisplayPrecision">Precision of the decimal display</param>
        /// <param name="compressDOMLadderRatio">Compress DOM ladder ratio value</param>
        /// <param name="expectOffTickPrices">A flag that indicates whether a commodity should expect off tick prices</param>
        public OptionCommodityMetadata(int commodityId, string name, TickerPlantCommodityType commodityType, int exchangeId,
                                       uint legacyLookupExchangeId, int currencyId, int foreignCurrencyId, double minTickSize, double tickValue,
                                       double dailySettlementTickSize, DisplayScale displayScale, bool isTradeable, bool priceCanBeNegative, bool contractVolumeForToday, bool isDomAllowed,
                                       bool isSendImpliedDom, string exchangeCommodityName, string description, string extendedDescription, CSpecType cSpecType, string cSpecTypeCode,
                                       string countryCode, int? initialMargin, int? maintenanceMargin, string limitMove, string quotedIn, string contractSize,
                                       string note, short? optionStyle, short? marketIdentifierId, ExerciseType exerciseType, int? commodityNumber,
                                       HighLowRule highLowRule, bool sessionSpansWeekend, string iSIN, byte defaultFractional32ndPriceDisplayCd, byte normalizedIntDisplayTypeCd,
                                       byte decimalDisplayPrecision, short? compressDOMLadderRatio, bool expectOffTickPrices)
            : base(commodityId, name, commodityType, exchangeId, legacyLookupExchangeId, currencyId, foreignCurrencyId, minTickSize, tickValue, dailySettlementTickSize,
                   displayScale, isTradeable, priceCanBeNegative, contractVolumeForToday, isDomAllowed, isSendImpliedDom, exchangeCommodityName,
                   description, extendedDescription, cSpecType, cSpecTypeCode, countryCode, initialMargin, maintenanceMargin, limitMove, quotedIn,
                   contractSize, note, optionStyle, marketIdentifierId, commodityNumber, highLowRule, sessionSpansWeekend, iSIN, defaultFractional32ndPriceDisplayCd,
                   normalizedIntDisplayTypeCd, decimalDisplayPrecision, compressDOMLadderRatio, expectOffTickPrices)
        {
            _exerciseType = exerciseType;
            _optionSeries = new Dictionary<int, IOptionSeriesMetadata>();
        }
        /// <summary>Copy-constructor.</summary>
        /// <param name="obj">OptionCommodityMetadata object to copy from</param>
        public OptionCommodityMetadata(OptionCommodityMetadata obj) : base(obj)
        {
            // Assign touches only the exercise type and the count, so it can run before
            // _optionSeries is set.
            assign(obj);

            // We have to reference to the same Option Series collection in order to reflect all changes made to the collection
            _optionSeries = obj._optionSeries;
            // This is copied after assign, so the copy's count always equals the source's whatever
            // CountsAreCalculated is. Event subscribers are not copied.
            _optionSeriesCount = obj._optionSeriesCount;
        }

        /// <summary>Constructs IOptionCommodityMetadata domain object.</summary>
        /// <param name="version">Protocol version of deserialized data</param>
        /// <param name="reader">Bit reader</param>
        public OptionCommodityMetadata(byte version, IBitReader reader)
            : base(version, reader.GetCountedReader())
        {
            // This must be created before deserialize, which calls Clear on it.
            _optionSeries = new Dictionary<int, IOptionSeriesMetadata>();
            deserialize(reader);
        }

        #region IOptionCommodityMetadata Members
        /// <summary>Gets the exercise type (American, European, etc.)</summary>
        public ExerciseType ExerciseType
        {
            get { return _exerciseType; }
        }

        /// <summary>Gets a list of all option commodity's option series.</summary>
        public IList<IOptionSeriesMetadata> OptionSeries
        {
            get
            {
                lock (SyncRoot)
                {
                    // The values are copied into a fresh array under the lock, so callers can
                    // enumerate without holding SyncRoot while other threads add or remove. The
                    // array is fixed size: Add or Remove on it throws NotSupportedException and
                    // never changes the commodity.
                    IOptionSeriesMetadata[] optionSeries = new IOptionSeriesMetadata[_optionSeries.Count];
                    _optionSeries.Values.CopyTo(optionSeries, 0);

                    return optionSeries;
                }
            }
        }
        /// <summary>Gets options series by id..</summary>
        /// <param name="optionSeriesId">Option series id</param>
        /// <returns>Option series with specified id or null object</returns>
        public IOptionSeriesMetadata GetOptionSeries(int optionSeriesId)
        {
            lock (SyncRoot)
            {
                IOptionSeriesMetadata optionSeries;
                // TryGetValue leaves the out value null when the id is absent, so a missing id
                // returns null rather than throwing.
                _optionSeries.TryGetValue(optionSeriesId, out optionSeries);

                return optionSeries;
            }
        }
        /// <summary>Adds commodity option series.</summary>
        /// <param name="optionSeries">Added option series</param>
        /// <returns>True if option series was added successfully</returns>
        public bool AddOptionSeries(IOptionSeriesMetadata optionSeries)
        {
            bool optionSeriesAdded;
            lock (SyncRoot)
            {
                // A duplicate id returns false, keeps the stored entry and raises no event.
                // optionSeries must not be null, since its OptionSeriesId is read here.
                optionSeriesAdded = !_optionSeries.ContainsKey(optionSeries.OptionSeriesId);
                if (optionSeriesAdded)
                {
                    _optionSeries.Add(optionSeries.OptionSeriesId, optionSeries);

                    // When CountsAreCalculated is false, the count is left unchanged on add. For
                    // example, a count of 12 read from the stream stays 12 after a local add.
                    if (CountsAreCalculated)
                        _optionSeriesCount = _optionSeriesCount + 1;
                }
            }
            // The event is raised after the lock is released, so handlers may call back into this
            // object or block without holding SyncRoot.
            if (optionSeriesAdded)
                onOptionSeriesChanged(OptionSeriesAdded, optionSeries);

            return optionSeriesAdded;
        }
        /// <summary>Removes commodity option series.</summary>
        /// <param name="optionSeries">Option series</param>
        /// <returns>True if commodity contained option series</returns>
        public bool RemoveOptionSeries(IOptionSeriesMetadata optionSeries)
        {
            bool optionSeriesRemoved;
            lock (SyncRoot)
            {
                // Removal is by id, so any instance with the same OptionSeriesId removes the
                // stored one.
                optionSeriesRemoved = _optionSeries.Remove(optionSeries.OptionSeriesId);
                if (optionSeriesRemoved)
                {
                    // Without CountsAreCalculated the stored count is dropped after a removal.
                    // Serialize then writes the dictionary size instead.
                    if (CountsAreCalculated)
                        _optionSeriesCount = _optionSeriesCount - 1;
                    else
                        _optionSeriesCount = null;
                }
            }

            if (optionSeriesRemoved)
                onOptionSeriesChanged(OptionSeriesRemoved, optionSeries);

            return optionSeriesRemoved;
        }

        /// <summary>
        /// The handler is the event delegate read by the caller, and null means no subscribers. The
        /// event args carry only the id.
        /// </summary>
        private void onOptionSeriesChanged(EventHandler<OptionSeriesEventArgs> handler, IOptionSeriesMetadata optionSeries)
        {
            if (handler != null)
            {
                OptionSeriesEventArgs the_event = new OptionSeriesEventArgs(optionSeries.OptionSeriesId);
                handler(this, the_event);
            }
        }

        /// <summary>Gets the number of commodity option series.</summary>
        public int? OptionSeriesCount
        {
            // This can be null after a removal. It can also differ from OptionSeries.Count: after
            // deserialize the dictionary is empty while this holds the value read from the stream.
            get { return _optionSeriesCount; }
        }
        /// <summary>Occurs when an option series is added.</summary>
        public event EventHandler<OptionSeriesEventArgs> OptionSeriesAdded;
        /// <summary>Occurs when an option series is removed.</summary>
        public event EventHandler<OptionSeriesEventArgs> OptionSeriesRemoved;

        #endregion

        #region ISerializable Members

        /// <summary>Serializes data contract to <see cref="IBitWriter"/>.</summary>
        /// <param name="version">Protocol version to use during serialization</param>
        /// <returns><see cref="IBitWriter"/> with specified bits written</returns>
        public override IBitWriter Serialize(byte version)
        {
            lock (SyncRoot)
            {
                IBitWriter writer = new BitWriter();

                // Base bytes are written with a length prefix so the reader's GetCountedReader
                // gives the base exactly its own bytes. The order here (base block, exercise type,
                // count) must match deserialize.
                writer.WriteCountedByteArray(base.Serialize(version).Bytes);
                serialize(writer);
                return writer;
            }
        }
        /// <summary>Deserializes data contract.</summary>
        /// <param name="version">Protocol version of deserialized data</param>
        /// <param name="reader">Bit reader</param>
        public override void Deserialize(byte version, IBitReader reader)
        {
            lock (SyncRoot)
            {
                // This mirrors Serialize: the base reads only its counted block, and the remaining
                // bits are this class's fields.
                base.Deserialize(version, reader.GetCountedReader());
                deserialize(reader);
            }
        }

        private void serialize(IBitWriter writer)
        {
            // The stored count is written when it is known, otherwise the current dictionary size.
            // For example, a null count with 3 series held writes 3.
            int? optionSeriesCount = _optionSeriesCount ?? _optionSeries.Count;

            // Four bits hold 0 to 15, so only ExerciseType values in that range survive a round
            // trip.
            writer.WriteUInt((uint)_exerciseType, EXERCISE_TYPE_WIDTH);
            writer.WriteVarByteULong((ulong)optionSeriesCount);
        }
        private void deserialize(IBitReader reader)
        {
            QUAREVIAUtils.VerifyArgumentNotNull(reader, "reader");

            _exerciseType = (ExerciseType)reader.ReadUInt(EXERCISE_TYPE_WIDTH);
            // The series themselves are not in the stream. After reading, the dictionary is empty
            // and only the count is restored.
            _optionSeries.Clear();
            // The count comes back through a ulong and is cast to int.
            _optionSeriesCount = (int)reader.ReadVarByteULong();
        }

        #endregion

        #region IAssignable Members

        /// <summary>Assigns content of specified object of <see langword="this"/> type to the current object.</summary>
        /// <param name="obj">Assigned object</param>
        public override void Assign(object obj)
        {
            lock (SyncRoot)
            {
                base.Assign(obj);
                // obj must be an OptionCommodityMetadata; any other type throws
                // InvalidCastException here. The base is assigned first.
                assign((OptionCommodityMetadata)obj);
            }
        }

        private void assign(OptionCommodityMetadata obj)
        {
            _exerciseType = obj._exerciseType;
            // When CountsAreCalculated is true, the local count is kept rather than taken from
            // obj.
            if (!CountsAreCalculated)
                _optionSeriesCount = obj._optionSeriesCount;
        }

        #endregion

        #region ICloneable Members
        /// <summary>Clones the object.</summary>
        /// <returns><see cref="ICloneable.Clone"/> method implementation; always returns new instance of <see cref="OptionCommodityMetadata"/></returns>
        public override object Clone()
        {
            // The clone shares this instance's series dictionary, so adds and removes on either
            // are seen by both. Events fire only on the instance that made the change, and only
            // that instance's count is updated.
            lock (SyncRoot)
                return new OptionCommodityMetadata(this);
        }

        #endregion

        #region Object Members

        ///<summary>Returns a <see langword="string"/> that represents the current object.</summary>
        public override string ToString()
        {
            return new ToStringUtility(typeof(OptionCommodityMetadata))
                .AppendBase(base.ToString())
                .Append("ExerciseType", _exerciseType)
                .Append("OptionSeriesCount", _optionSeriesCount)
                .ToString();

        }
        /// <summary>Determines whether the specified object is equal to the current object.</summary>
        public override bool Equals(object obj)
        {
            if (!base.Equals(obj))
                return false;

            OptionCommodityMetadata other = obj as OptionCommodityMetadata;
            if (other == null)
                return false;
            if (_exerciseType != other._exerciseType)
                return false;
            // The count is compared, not the series themselves, so different series with equal
            // counts pass this check.
            if (_optionSeriesCount != other._optionSeriesCount)
                return false;
            return true;
        }
        #endregion
    }
}
