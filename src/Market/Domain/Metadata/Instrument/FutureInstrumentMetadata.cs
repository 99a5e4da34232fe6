/*
 * Holds the futures-specific part of an instrument's metadata on top of DerivedInstrumentMetadata:
 * expiration, notice, settlement and delivery dates, contract year and month, period type and
 * value, most-active and spot-month flags, deliverable bond keys and strategy legs. Both value
 * constructors pass the shared fields to the base and then call initialize, while the copy
 * constructor and Assign go through assign. Serialize writes the base as one counted byte block
 * followed by this class's fields, and deserialize reads them back in the same order, stopping at
 * each optional field when the reader has no bits left. Serialize, Deserialize, Assign and Clone
 * each run under the base SyncRoot lock.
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
    public class FutureInstrumentMetadata : DerivedInstrumentMetadata, IFutureInstrumentMetadata
    {
        #region Member Variables

        /// <summary>
        /// Keeps the time of day as given; ExpirationDate strips it, and only the date part is
        /// serialized.
        /// </summary>
        private DateTime _expirationDateTime;
        /// <summary>
        /// Stored as a date only, both in initialize and when read back from a stream.
        /// </summary>
        private DateTime _firstNoticeDate;
        private int _contractYear;
        /// <summary>
        /// Derived from the period, not passed in: it equals _periodValue when the period type is
        /// Month and the value is 1-12, otherwise 0.
        /// </summary>
        private int _contractMonth;
        private bool _isMostActive;
        private PeriodType _periodType;
        private int _periodValue;
        private bool _isSpotMonth;
        private DateTime _finalSettlementDate;
        private DateTime _lastDeliveryDate;
        /// <summary>
        /// Not readonly because deserialize and assign replace the whole list instead of clearing
        /// it.
        /// </summary>
        private List<int> _deliverableBondInstrumentKeys = new List<int>();

        /// <summary>
        /// The same list instance lives as long as the object; deserialize clears and refills it,
        /// and assignStrategyLegList updates its elements in place.
        /// </summary>
        private readonly List<StrategyMetadata> _strategyLegsList = new List<StrategyMetadata>();

        #endregion

        #region Construction

        /// <summary>
        /// Variant taking the commodity as an object; every future-specific argument goes to
        /// initialize after the base constructor has run.
        /// </summary>
        public FutureInstrumentMetadata(
            int instrumentId,
            string fullName,
            string displayName,
            string description,
            HighLowRule highLowRule,
            InstrumentType instrumentType,
            string exchangeInstrumentName,
            bool canTransmit,
            string instrumentFamily,
            ICommodityMetadata commodity,
            int? invariantId,
            int? contractNumber,
            DisplayScale contractScale,
            string gatewayInstrumentName,
            string extendedDescription,
            CSpecType? cSpecType,
            string cSpecTypeCode,
            int underlyingInstrumentId,
            DateTime expirationDate,
            DateTime firstNoticeDate,
            int contractYear,
            int periodValue,
            bool isMostActive,
            double calculatedTickSize,
            double calculatedDailySettlementTickSize,
            PeriodType periodType,
            int? symbolPrefixId,
            InstrumentTickerPlantType instrumentTickerPlantType,
            int? currencyId1,
            int? currencyId2,
            byte[] marketStatusGroup,
            bool isMarketStatusSupported,
            bool isSpotMonth,
            DateTime firstTradableDate,
            DateTime lastTradableDate,
            short instrumentBusinessType,
            string cfiCode,
            DateTime finalSettlementDate,
            DateTime lastDeliveryDate,
            string instrumentISIN,
            string iSIN,
            int? doubleQuotesFromInstrumentKey,
            int? listId)
            : base(
            instrumentId,
            fullName,
            displayName,
            description,
            highLowRule,
            instrumentType,
            exchangeInstrumentName,
            canTransmit,
            instrumentFamily,
            commodity,
            invariantId,
            contractNumber,
            contractScale,
            gatewayInstrumentName,
            extendedDescription,
            cSpecType,
            cSpecTypeCode,
            underlyingInstrumentId,
            calculatedTickSize,
            calculatedDailySettlementTickSize,
            symbolPrefixId,
            instrumentTickerPlantType,
            currencyId1,
            currencyId2,
            marketStatusGroup,
            isMarketStatusSupported,
            firstTradableDate,
            lastTradableDate,
            instrumentBusinessType,
            cfiCode,
            instrumentISIN,
            iSIN,
            doubleQuotesFromInstrumentKey,
            listId)
        {
            initialize(expirationDate, firstNoticeDate, contractYear, periodValue, isMostActive, 
                       periodType, isSpotMonth, finalSettlementDate, lastDeliveryDate);
        }

        /// <summary>
        /// Variant taking a commodity id plus symbol prefix and bond alias data, all of which are
        /// forwarded to the base constructor.
        /// </summary>
        public FutureInstrumentMetadata(
            int instrumentId,
            string fullName,
            string displayName,
            string description,
            HighLowRule highLowRule,
            InstrumentType instrumentType,
            string exchangeInstrumentName,
            bool canTransmit,
            string instrumentFamily,
            int commodityId,
            int? invariantId,
            int? contractNumber,
            DisplayScale contractScale,
            string gatewayInstrumentName,
            string extendedDescription,
            CSpecType? cSpecType,
            string cSpecTypeCode,
            int underlyingInstrumentId,
            DateTime expirationDate,
            DateTime firstNoticeDate,
            int contractYear,
            int periodValue,
            bool isMostActive,
            double calculatedTickSize,
            double calculatedDailySettlementTickSize,
            PeriodType periodType,
            int? symbolPrefixId,
            string symbolPrefix,
            string bondAliasName,
            string bondAliasDescription,
            double couponRate,
            DateTime? maturityDate,
            bool isBenchmark,
            InstrumentTickerPlantType instrumentTickerPlantType,
			int? currencyId1,
			int? currencyId2,
            byte[] marketStatusGroup,
            bool isMarketStatusSupported,
            bool isSpotMonth,
            DateTime firstTradableDate,
            DateTime lastTradableDate,
            short instrumentBusinessType,
            string cfiCode,
            DateTime finalSettlementDate,
            DateTime lastDeliveryDate,
            string instrumentISIN,
            string iSIN,
            int? doubleQuotesFromInstrumentKey,
            int? listId)
            : base(
            instrumentId,
            fullName,
            displayName,
            description,
            highLowRule,
            instrumentType,
            exchangeInstrumentName,
            canTransmit,
            instrumentFamily,
            commodityId,
            invariantId,
            contractNumber,
            contractScale,
            gatewayInstrumentName,
            extendedDescription,
            cSpecType,
            cSpecTypeCode,
            underlyingInstrumentId,
            calculatedTickSize,
            calculatedDailySettlementTickSize,
            symbolPrefixId,
            symbolPrefix,
            bondAliasName,
            bondAliasDescription,
            couponRate,
            maturityDate,
            isBenchmark,
            instrumentTickerPlantType,
			currencyId1,
			currencyId2,
            marketStatusGroup,
            isMarketStatusSupported,
            firstTradableDate,
            lastTradableDate,
            instrumentBusinessType,
            cfiCode,
            instrumentISIN,
            iSIN,
            doubleQuotesFromInstrumentKey,
            listId)
        {
            initialize(expirationDate, firstNoticeDate, contractYear, periodValue, isMostActive,
                       periodType, isSpotMonth, finalSettlementDate, lastDeliveryDate);
        }

        /// <summary>
        /// Normalizes the first notice, final settlement and last delivery dates to midnight, but
        /// keeps the expiration time of day.
        /// </summary>
        private void initialize(DateTime expirationDate, DateTime firstNoticeDate, int contractYear, int periodValue,
            bool isMostActive, PeriodType periodType, bool isSpotMonth, DateTime finalSettlementDate,
            DateTime lastDeliveryDate)
        {
            _expirationDateTime = expirationDate;
            _firstNoticeDate = firstNoticeDate.Date;
            _contractYear = contractYear;
            _periodValue = periodValue;
            _isMostActive = isMostActive;
            _periodType = periodType;
            // Example: Month with 3 gives 3; Month with 13 gives 0; any other period type gives 0
            // whatever the value.
            _contractMonth = isCorrectMonth(periodType, periodValue) ? periodValue : 0;
            _isSpotMonth = isSpotMonth;
            _finalSettlementDate = finalSettlementDate.Date;
            _lastDeliveryDate = lastDeliveryDate.Date;
        }

        private static bool isCorrectMonth(PeriodType periodType, int periodValue)
        {
            return ((periodType == PeriodType.Month) && (periodValue >= 1) && (periodValue <= 12));
        }

        #endregion
        #region Copy Construction and Cloning

        /// <summary>
        /// base(obj) copies the inherited fields first; assign then copies this class's fields, and
        /// because the new leg list starts empty every leg is cloned.
        /// </summary>
        public FutureInstrumentMetadata(FutureInstrumentMetadata obj)
            : base(obj)
        {
            assign(obj);
        }

        #endregion
        #region Deserialization Construction

        /// <summary>
        /// The base reads only from a counted sub-reader, matching the counted block Serialize
        /// writes, so the remaining fields are read from the outer reader afterwards; this path
        /// takes no lock.
        /// </summary>
        public FutureInstrumentMetadata(byte version, IBitReader reader)
            : base(version, reader.GetCountedReader())
        {
            deserialize(version, reader);
        }

        #endregion
        #region Public Properties/Indexers/Methods

        public override DateTime ExpirationDate
        {
            get
            {
                return _expirationDateTime.Date;
            }
        }

        public override DateTime ExpirationDateTime
        {
            get
            {
                return _expirationDateTime;
            }
            set
            {
            	_expirationDateTime = value;
            }
        }

        public DateTime FirstNoticeDate
        {
            get
            {
                return _firstNoticeDate;
            }
        }

        public int ContractYear
        {
            get
            {
                return _contractYear;
            }
        }

        public int ContractMonth
        {
            get
            {
                return _contractMonth;
            }
        }

        /// <summary>
        /// Example: a contract expiring on day D is not expired on D itself; on D+1 it counts as
        /// expired only if CanTransmit is false.
        /// </summary>
        public override bool IsExpired(DateTime currentUtcTime)
        {
            return currentUtcTime.Date > ExpirationDate && !CanTransmit;
        }

        public bool IsMostActive
        {
            get
            {
                return _isMostActive;
            }
        }

        public PeriodType PeriodType
        {
            get
            {
                return _periodType;
            }
        }

        public int PeriodValue
        {
            get
            {
                return _periodValue;
            }
        }

        public bool IsSpotMonth
        {
            get
            {
                return _isSpotMonth;
            }
        }

        public DateTime FinalSettlementDate
        {
            get
            {
                return _finalSettlementDate;
            }
        }

        public DateTime LastDeliveryDate
        {
            get
            {
                return _lastDeliveryDate;
            }
        }

        /// <summary>
        /// Returns the stored list itself, so edits made through it are serialized and compared;
        /// after Deserialize or Assign a previously obtained reference is no longer the stored
        /// list.
        /// </summary>
        public List<int> DeliverableBondInstrumentKeys
        {
            get
            {
                return _deliverableBondInstrumentKeys;
            }
        }

        /// <summary>
        /// Returns the live list; it is never replaced, only cleared or updated in place.
        /// </summary>
        public List<StrategyMetadata> StrategyLegsList
        {
            get
            {
                return _strategyLegsList;
            }
        }

        #endregion
        #region Serialization/Cloning/Comparison/Etc.

        /// <summary>
        /// The base bytes are length-prefixed so that Deserialize can hand the base exactly that
        /// block through GetCountedReader, whatever size the base writes.
        /// </summary>
        public override IBitWriter Serialize(byte version)
        {
        	lock (SyncRoot)
        	{
                IBitWriter writer = new BitWriter();
                // Serialize Base first in a counted array to allow backward compatibility
                writer.WriteCountedByteArray(base.Serialize(version).Bytes);
                serialize(version, writer);
                return writer;
        	}
        }

        public override void Deserialize(byte version, IBitReader reader)
        {
			lock (SyncRoot)
			{
                // Deserialize Base first from a counted array to allow backward compatibility
                base.Deserialize(version, reader.GetCountedReader());
                deserialize(version, reader);
			}
        }

        private void serialize(byte version, IBitWriter writer)
        {
            // Only the date is written, so the expiration time of day does not survive a round
            // trip.
            writer.WriteQUAREVIADate(_expirationDateTime.Date);
            // Encodes the contract month as a month count for the first day of that month, or
            // EARLIEST_TIME when the period is not a valid month; on read it sets year and month
            // before the explicit fields override them.
            DateTime time = isCorrectMonth(_periodType, _periodValue) ?
                    TimeUtilities.CreateTime(_contractYear, _contractMonth, 1) :
                    QUAREVIAEpoch.EARLIEST_TIME;
            writer.WriteUInt((uint)TimeUtilities.ToMonths(time), QUAREVIAEpoch.MONTHS_WIDTH);
            // A fixed placeholder value that deserialize reads and discards, kept so later fields
            // stay in place.
            writer.WriteQUAREVIADateTime(QUAREVIAEpoch.INVALID_TIME);
            writer.WriteBool(_isMostActive);
            // From here on the field order must match deserialize exactly, since each optional
            // field there is read only while bits remain.
            writer.WriteVarByteULong((uint)RelativeOrder);
            writer.WriteVarByteLong(_contractYear);
            writer.WriteByte((byte)_periodType);
            writer.WriteVarByteLong(_periodValue);
            writer.WriteQUAREVIADate(_firstNoticeDate);
            // Alignment points here and below mirror the reader.Align calls in deserialize;
            // removing one on either side shifts every later field.
            writer.Align();
            writer.WriteQUAREVIADate(_finalSettlementDate);
            writer.WriteQUAREVIADate(_lastDeliveryDate);
            writer.Align();
            int deliverableBondInstrumentKeysCount = _deliverableBondInstrumentKeys.Count;
            // The count goes first so the reader knows how many keys follow.
            writer.WriteVarByteULong((ulong)deliverableBondInstrumentKeysCount);
            for (int i = 0; i < deliverableBondInstrumentKeysCount; i++)
                writer.WriteVarByteULong((ulong)(_deliverableBondInstrumentKeys[i]));
            writer.Align();

            int strategyLegsListCount = _strategyLegsList.Count;
            writer.WriteVarByteULong((ulong)strategyLegsListCount);
            foreach (StrategyMetadata item in _strategyLegsList)
            {
                // Each leg is its own counted block, read back through one GetCountedReader per
                // leg.
                writer.WriteCountedByteArray(item.Serialize(version).Bytes);
            }
            // Written last, so a stream that ends before it reads back as false.
            writer.WriteBool(_isSpotMonth);
        }

        /// <summary>
        /// Every field after the ignored placeholder is optional: when no bits are left, it gets a
        /// default or keeps its current value, so shorter streams still load.
        /// </summary>
        private void deserialize(byte version, IBitReader reader)
        {
            QUAREVIAUtils.VerifyArgumentNotNull(reader, "reader");
            _expirationDateTime = reader.ReadQUAREVIADate();
            // Year and month come first from the month count; an explicit year and period value
            // later in the stream override them.
            DateTime time = TimeUtilities.FromMonths(reader.ReadUInt(QUAREVIAEpoch.MONTHS_WIDTH));
            _contractYear = time.Year;
            _contractMonth = time.Month;
            reader.ReadQUAREVIADateTime(); // ignored
            // Defaults to false when the stream ends here.
            _isMostActive = reader.AvailableBits > 0 ? reader.ReadBool() : false;
            // Int32.MinValue marks a relative order that was not present in the stream.
            RelativeOrder = reader.AvailableBits > 0 ? (int)reader.ReadVarByteULong() : Int32.MinValue;
            if (reader.AvailableBits > 0)
                _contractYear = (int)reader.ReadVarByteLong();
            // When absent, the period type is the enum value 1.
            _periodType = (PeriodType)(reader.AvailableBits > 0 ? reader.ReadByte() : 1);
            if (reader.AvailableBits > 0) {
                _periodValue = (int)reader.ReadVarByteLong();
                // The month is recomputed only when a period value is present; otherwise the month
                // decoded from the month count stays.
                _contractMonth = isCorrectMonth(_periodType, _periodValue) ? _periodValue : 0;
            }
            if (reader.AvailableBits > 0)
                _firstNoticeDate = reader.ReadQUAREVIADate();
            reader.Align();
            // Settlement and delivery dates follow the same rule: read if bits remain, otherwise
            // left unchanged.
            if (reader.AvailableBits > 0)
                _finalSettlementDate = reader.ReadQUAREVIADate();
            if (reader.AvailableBits > 0)
                _lastDeliveryDate = reader.ReadQUAREVIADate();
            reader.Align();
            // A fresh list is created, so the keys from any earlier deserialize or assign are
            // dropped even when the stream has none.
            _deliverableBondInstrumentKeys = new List<int>();
            if (reader.AvailableBits > 0)
            {
                int deliverableBondInstrumentKeysCount = (int)reader.ReadVarByteULong();
                for (int i = 0; i < deliverableBondInstrumentKeysCount; i++)
                    _deliverableBondInstrumentKeys.Add((int)reader.ReadVarByteULong());
            }
            reader.Align();
            _strategyLegsList.Clear();
            if (reader.AvailableBits > 0)
            {
                int strategyLegsListCount = (int)reader.ReadVarByteULong();
                for (int i = 0; i < strategyLegsListCount; i++)
                {
                    // Each leg is built from its own counted sub-reader, so its length need not be
                    // known here.
                    _strategyLegsList.Add(new StrategyMetadata(version, reader.GetCountedReader()));
                }
            }
            _isSpotMonth = reader.AvailableBits > 0 ? reader.ReadBool() : false;
        }

        /// <summary>
        /// Only this object's SyncRoot is taken, not the source's; obj must be a
        /// FutureInstrumentMetadata, or the cast throws InvalidCastException.
        /// </summary>
        public override void Assign(object obj)
        {
        	lock (SyncRoot)
        	{
                base.Assign(obj);
                // Runs after base.Assign, so the inherited fields are already copied when this
                // class's fields are set.
                assign((FutureInstrumentMetadata)obj);
        	}
        }

        private void assign(FutureInstrumentMetadata obj)
        {
            _expirationDateTime = obj._expirationDateTime;
            _firstNoticeDate = obj._firstNoticeDate;
            _contractYear = obj._contractYear;
            _contractMonth = obj._contractMonth;
            _isMostActive = obj._isMostActive;
            _periodType = obj.PeriodType;
            _periodValue = obj.PeriodValue;
            _isSpotMonth = obj._isSpotMonth;
            _finalSettlementDate = obj._finalSettlementDate;
            _lastDeliveryDate = obj._lastDeliveryDate;
            // Copied into a new list so the two objects never share the key list.
            _deliverableBondInstrumentKeys = new List<int>(obj._deliverableBondInstrumentKeys);
            assignStrategyLegList(obj._strategyLegsList);
        }

        /// <summary>
        /// Reconciles legs in place so existing leg objects are reused. Example: with 3 legs here
        /// and 2 in obj, min is 2, the first two are updated where they differ, nothing is
        /// appended, and RemoveRange(2, 1) drops the last one. With 1 here and 3 in obj, the first
        /// leg is updated and two clones are appended.
        /// </summary>
        private void assignStrategyLegList(List<StrategyMetadata> obj)
        {
            int min = Math.Min(_strategyLegsList.Count, obj.Count);
            for(int i = 0; i < min; i++)
            {
                // Equal legs are skipped, so Assign runs only on legs that differ.
                if(!_strategyLegsList[i].Equals(obj[i]))
                    _strategyLegsList[i].Assign(obj[i]);
            }
            for (int i = min; i < obj.Count; i++)
            {
                _strategyLegsList.Add((StrategyMetadata)obj[i].Clone());
            }
            // Removes everything past min, which here is the tail beyond obj's count.
            if (_strategyLegsList.Count > obj.Count)
                _strategyLegsList.RemoveRange(min, _strategyLegsList.Count - min);
        }

        public override object Clone()
        {
			lock ( SyncRoot )
			{
				// The copy constructor runs under this object's lock, so the source cannot change
				// while it is being copied.
				return new FutureInstrumentMetadata( this );
			}
        }

        public override string ToString()
        {
            // Prints the full expiration date and time, not only the date ExpirationDate returns.
            return new ToStringUtility(typeof (FutureInstrumentMetadata))
                .AppendBase(base.ToString())
                .Append("ExpirationDate", _expirationDateTime)
                .Append("ContractYear", _contractYear)
                .Append("ContractMonth", _contractMonth)
                .Append("IsMostActive", _isMostActive)
                .Append("PeriodType", _periodType)
                .Append("PeriodValue", _periodValue)
                .Append("FirstNoticeDate", _firstNoticeDate)
                .Append("IsSpotMonth", _isSpotMonth)
                .Append("FinalSettlementDate", _finalSettlementDate)
                .Append("LastDeliveryDate", _lastDeliveryDate)
                .Append("DeliverableBondInstrumentKeys", ArrayUtil.EnumerableToString(_deliverableBondInstrumentKeys,", "))
                .Append("StrategyLegsList", ArrayUtil.EnumerableToString(_strategyLegsList, ", "))
                .ToString();
        }

        public override bool Equals(object obj)
        {
            // Base fields are compared first, and a false result there ends the comparison early.
            if (!base.Equals(obj))
            {
                return false;
            }
            var futureInstrumentMetadata = obj as FutureInstrumentMetadata;

            if (futureInstrumentMetadata == null)
            {
                return false;
            }

            // Compares the full expiration date and time, so two objects differing only in time of
            // day are not equal.
            if (_expirationDateTime != futureInstrumentMetadata._expirationDateTime) return false;
            if (_firstNoticeDate != futureInstrumentMetadata._firstNoticeDate) return false;
            if (_contractYear != futureInstrumentMetadata._contractYear) return false;
            if (_contractMonth != futureInstrumentMetadata._contractMonth) return false;
            if (_isMostActive != futureInstrumentMetadata._isMostActive) return false;
            if (_periodType != futureInstrumentMetadata._periodType) return false;
            if (_periodValue != futureInstrumentMetadata._periodValue) return false;
            if (_isSpotMonth != futureInstrumentMetadata._isSpotMonth) return false;
            if (_finalSettlementDate != futureInstrumentMetadata._finalSettlementDate) return false;
            if (_lastDeliveryDate != futureInstrumentMetadata._lastDeliveryDate) return false;
            // Both lists are compared element by element in order through ArrayUtil.ListEquals.
            if (!ArrayUtil.ListEquals(_deliverableBondInstrumentKeys, futureInstrumentMetadata._deliverableBondInstrumentKeys)) return false;
            if (!ArrayUtil.ListEquals(_strategyLegsList, futureInstrumentMetadata._strategyLegsList)) return false;
            return true;
        }

        #endregion
    }
}
