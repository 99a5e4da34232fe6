/*
 * Abstract base for quotes: adds an instrument id, a 16-bit exchange sequence number, a sales
 * property and a market condition to the time held by TimeQuote. Ordering defers to the base
 * comparison and breaks ties on the sequence number. Serialization writes the base part, then the
 * id, sequence number and sales property, then a counted block of optional fields; market
 * condition appears in that block only when it isn't Regular. Derived quotes such as DoM chain
 * both serialization and assignment through these base calls.
 */
#region

using System;
using System.Diagnostics;
using QUAREVIA.Framework.Core.Utility;
using QUAREVIA.Framework.Domain.Data;
using QUAREVIA.Framework.Domain.DataContract;
using QUAREVIA.Market.Domain.Data.Basic;

#endregion

namespace QUAREVIA.Market.Domain.Data.Quote
{
    [DebuggerDisplay("{InstrumentId}, {SalesProperty}, {UtcDateTime}")]
    public abstract class QuoteBase : TimeQuote, ICloneable, IAssignable
    {
        #region Constants

        public const MarketCondition DEFAULT_MARKET_CONDITION = MarketCondition.Regular;
        public const RebroadcastSourceType DEFAULT_REBROADCAST_TYPE = RebroadcastSourceType.None;
        public static readonly double PriceNotSet = PriceVolumePair.PriceNotSet;
        public static readonly ulong VolumeNotSet = PriceVolumePair.VolumeNotSet;
        private const ushort USHORT_BITS = 16;

        #endregion

        private SalesProperty _salesProperty;
        private ushort _exchangeSequenceNumber;
        private int _instrumentId = int.MinValue;
        protected MarketCondition _marketCondition = DEFAULT_MARKET_CONDITION;

        public QuoteBase(DateTime utcDateTime, int instrumentId) : base(utcDateTime)
        {
            _instrumentId = instrumentId;
        }

        public QuoteBase(QuoteBase quote) : base(quote)
        {
            assign(quote);
        }

        public QuoteBase(byte serializationVersion, IBitReader reader) : base(serializationVersion, reader)
        {
            deserialize(reader);
        }

        /// <summary>
        /// A non-zero base result decides the order; on a tie, the quote with the higher sequence
        /// number sorts later. An argument that isn't a QuoteBase, with a base tie, returns 0.
        /// </summary>
        public override int CompareTo(object objToCompare)
        {
            int r = base.CompareTo(objToCompare);
            if (r != 0)
            {
                return r;
            }
            var q = objToCompare as QuoteBase;
            if (q != null)
            {
                if (q._exchangeSequenceNumber > _exchangeSequenceNumber)
                {
                    return -1;
                }
                if (q._exchangeSequenceNumber < _exchangeSequenceNumber)
                {
                    return 1;
                }
            }

            return 0;
        }

        public int InstrumentId
        {
            get { return _instrumentId; }
            set { _instrumentId = value; }
        }

        public ushort ExchangeSequenceNumber
        {
            get { return _exchangeSequenceNumber; }
            set { _exchangeSequenceNumber = value; }
        }

        public SalesProperty SalesProperty
        {
            get { return _salesProperty; }
            set { _salesProperty = value; }
        }


        public MarketCondition MarketCondition
        {
            get { return _marketCondition; }
            set { _marketCondition = value; }
        }

        #region Public Methods

        /// <summary>
        /// Requires a non-null quote of the same instrument, otherwise it throws. Returns true when
        /// this quote's time is later, or when the times are equal and its sequence number is
        /// higher; equal time and equal sequence give false.
        /// </summary>
        public bool IsTimeAndSequenceNumberLater(QuoteBase quoteToCompare)
        {
            if (quoteToCompare == null)
            {
                throw new ArgumentNullException("quoteToCompare");
            }
            if (_instrumentId != quoteToCompare._instrumentId)
            {
                throw new ArgumentException(
                    string.Format(
                        "Trying to compare quotes from different instruments.  InstrumentIds: {0} and {1}.",
                        _instrumentId, quoteToCompare._instrumentId));
            }

            if (UtcDateTime > quoteToCompare.UtcDateTime)
            {
                return true;
            }
            if (UtcDateTime == quoteToCompare.UtcDateTime && _exchangeSequenceNumber > quoteToCompare._exchangeSequenceNumber)
            {
                return true;
            }

            return false;
        }

        #endregion Public Methods

        #region Object Overloads

        public override string ToString()
        {
            ToStringUtility toStringUtility = new ToStringUtility(GetType())
                .AppendBase(base.ToString())
                .Append("InstrumentId", _instrumentId)
                .Append("SalesProperty", _salesProperty)
                .Append("ExchangeSequenceNumber", _exchangeSequenceNumber);
            // Regular, the default, is left out of the text.
            if (_marketCondition != MarketCondition.Regular)
            {
                toStringUtility.Append("MarketCondition", _marketCondition);
            }
            // Day is the day count that ToDays computes from UtcDateTime.
            toStringUtility.Append("Day", UtcDateTime.ToDays());

            return toStringUtility.ToString();
        }


        #endregion Object Overloads

        #region IAssignable<QuoteBase> Members

        /// <summary>
        /// The explicit ICloneable.Clone routes to the virtual Clone, so a derived type can return
        /// a copy built by its own constructor; the default here is a shallow MemberwiseClone.
        /// </summary>
        object ICloneable.Clone()
        {
            return Clone();
        }

        protected virtual object Clone()
        {
            return MemberwiseClone();
        }

        #endregion

        #region Serialization Methods

        public override IBitWriter Serialize(byte serializationVersion)
        {
            IBitWriter targetWriter = base.Serialize(serializationVersion);

            // The id is written as its 32-bit unsigned pattern, so a negative id still has a value
            // to write; deserialize casts it back to int.
            targetWriter.WriteVarByteULong((uint) _instrumentId);
            targetWriter.WriteUInt(_exchangeSequenceNumber, USHORT_BITS);
            // The sales property takes QuoteWidths.SALES_PROPERTY bits, which is 2, so its values
            // must fit in 0 to 3.
            targetWriter.WriteUInt((byte) _salesProperty, QuoteWidths.SALES_PROPERTY);

            serializeQuoteOptionalFields(serializationVersion, targetWriter);

            return targetWriter;
        }

        public override void Deserialize(byte serializationVersion, IBitReader reader)
        {
            base.Deserialize(serializationVersion, reader);
            deserialize(reader);
        }

        #endregion Serialization Methods

        #region Private Methods

        private void deserialize(IBitReader reader)
        {
            _instrumentId = (int) reader.ReadVarByteULong();
            _exchangeSequenceNumber = (ushort) reader.ReadUInt(USHORT_BITS);

            _salesProperty = (SalesProperty) (byte) reader.ReadUInt(QuoteWidths.SALES_PROPERTY);
            // Reset before the optional block is read, because that block carries market condition
            // only when it differs from Regular; an absent field therefore means Regular.
            _marketCondition = DEFAULT_MARKET_CONDITION;
            SerializationFactory.HandleOptionalFields(quoteOptionalFieldHandler, QuoteWidths.FIELD_ID,
                                                      reader.GetCountedReader());
        }

        /// <summary>
        /// Called for each optional field id; returns true when it consumed the field and false for
        /// an id this class doesn't handle.
        /// </summary>
        private bool quoteOptionalFieldHandler(uint fieldId, IBitReader fieldReader)
        {
            var id = (FieldId) fieldId;
            if (id == FieldId.MarketCondition)
            {
                _marketCondition = (MarketCondition) (byte) fieldReader.ReadUInt(QuoteWidths.MARKET_CONDITION);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Collects the optional fields in a separate writer and emits them as one length-prefixed
        /// byte array; the array is written even when it is empty.
        /// </summary>
        private void serializeQuoteOptionalFields(byte serializationVersion, IBitWriter targetWriter)
        {
            IBitWriter optionalWriter = new BitWriter();

            if (_marketCondition != MarketCondition.Regular)
            {
                optionalWriter.WriteUInt((uint) FieldId.MarketCondition, QuoteWidths.FIELD_ID);
                optionalWriter.WriteUInt((byte) _marketCondition, QuoteWidths.MARKET_CONDITION);
            }

            targetWriter.WriteCountedByteArray(optionalWriter.Bytes);
        }

        #endregion Private Methods

        #region IAssignable<QuoteBase> Members

        /// <summary>
        /// Casts to QuoteBase, so an object of another type throws InvalidCastException. It copies
        /// the four quote fields and UtcDateTime.
        /// </summary>
        public virtual void Assign(object obj)
        {
            assign((QuoteBase) obj);
        }

        private void assign(QuoteBase obj)
        {
            _exchangeSequenceNumber = obj._exchangeSequenceNumber;
            _instrumentId = obj._instrumentId;
            _marketCondition = obj._marketCondition;
            _salesProperty = obj._salesProperty;
            UtcDateTime = obj.UtcDateTime;
        }

        #endregion
    }
}
