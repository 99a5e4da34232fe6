using QUAREVIA.Framework.Domain;
using QUAREVIA.Framework.Domain.Data;
using QUAREVIA.Framework.Domain.DataContract;
using System;

namespace QUAREVIA.Market.Domain.Data.Quote
{
	/// <summary>
    /// Base class for all trade quotes
    /// </summary>
    public abstract class TradeBase : QuoteBase
    {
        /// <summary>
        /// 0 means no contributor. Only the absent flag is serialized in that case.
        /// </summary>
        public const int NOT_SET_CONTRIBUTOR_ID = 0;
        private const int CONTRIBUTOR_ID_IS_USED = 1;

        private bool _isFast = false;
        private int _contributorId;

        public TradeBase(DateTime utcDateTime, int instrumentId)
            : base(utcDateTime, instrumentId)
        {
        }

        public TradeBase(TradeBase quote)
            : base(quote)
        {
            // The private assign and deserialize are used for the same reason as in QuoteBase.
            // Virtual overrides must not run before the derived constructor.
            assign(quote);
        }

        public TradeBase(byte serializationVersion, IBitReader reader)
            : base(serializationVersion, reader)
        {
            deserialize(reader);
        }

        public bool IsFast
        {
            get { return _isFast; }
            set { _isFast = value; }
        }

        /// <summary>
        /// DB id of the contributor.
        /// </summary>
        public int ContributorId
        {
            get { return _contributorId; }
            set { _contributorId = value; }
        }

		#region ISerializable Implementation
        /// <summary>
		/// Serializes TradeBase instance.
		/// </summary>
		/// <param name="serializationVersion">Serialization version.</param>
		/// <returns>Reference to <see cref="IBitReader"/> instance.</returns>
        public override IBitWriter Serialize(byte serializationVersion)
        {
            IBitWriter writer = base.Serialize(serializationVersion);
            writer.WriteBool(_isFast);

            // A FIELD_EXIST flag precedes the id, so deserialize knows whether to read it.
            if (ContributorId != NOT_SET_CONTRIBUTOR_ID)
            {
                writer.WriteUInt(CONTRIBUTOR_ID_IS_USED, QuoteWidths.FIELD_EXIST);
                // A negative id is written as a large ulong. For example, -1 becomes
                // 18446744073709551615, and the unchecked (int) cast on read restores -1.
                writer.WriteVarByteULong((ulong)ContributorId);
            }
            else
                writer.WriteUInt(0, QuoteWidths.FIELD_EXIST);

            return writer;
        }

        /// <summary>
		/// Deserializes TradeBase instance.
		/// </summary>
		/// <param name="serializationVersion">Serialization version.</param>
		/// <param name="reader"><see cref="IBitReader"/> instance to deserialize from.</param>
        public override void Deserialize(byte serializationVersion, IBitReader reader)
        {
            base.Deserialize(serializationVersion, reader);
            deserialize(reader);
        }

        private void deserialize(IBitReader reader)
        {
            // Reads in the same order Serialize writes: the IsFast bit, the flag, then the
            // optional id.
            _isFast = reader.ReadBool();
            if (reader.ReadUInt(QuoteWidths.FIELD_EXIST) != 0)
            {
                _contributorId = (int)reader.ReadVarByteULong();
            }
            else
                _contributorId = NOT_SET_CONTRIBUTOR_ID;
        }
        #endregion // Implementation of ISerializable

        #region Implementation of IValueData

        /// <summary>
        /// Returns a value which represents object in string type. 
        /// </summary>
        /// <param name="format">The <see cref="string"/> format.</param>
        /// <returns>A <see cref="string"/> that represents the current object in required format.</returns>
        public override string ToString(string format)
        {
            if (format == "G")
            {
                // The short form shows only IsFast.
                return string.Format("TradeBase {0}", IsFast);
            }
            return this.ToString();
        }

        /// <summary>
        /// Returns a value which represents object in string type. 
        /// </summary>
        /// <returns>A <see cref="string"/> that represents the current object in required format.</returns>
            public override string ToString()
            {
                QUAREVIA.Framework.Domain.Data.ToStringUtility builder = new QUAREVIA.Framework.Domain.Data.ToStringUtility(typeof(TradeBase))
                        .AppendBase(base.ToString())
                        .Append("IsFast", IsFast);
            if (ContributorId != NOT_SET_CONTRIBUTOR_ID)
                builder.Append("ContributorId", ContributorId);

            return builder.ToString();
        }
        #endregion // ValueData Implementation

        #region ICloneable<TradeBase> Members
        /// <summary>
        /// Throws InvalidCastException when obj isn't a TradeBase. QuoteBase fields are copied
        /// first.
        /// </summary>
        public override void Assign(object obj)
        {
            base.Assign(obj);
            assign((TradeBase) obj);
        }

        private void assign(TradeBase obj)
        {
            _contributorId = obj._contributorId;
            _isFast = obj._isFast;
        }
        #endregion
    }
}
