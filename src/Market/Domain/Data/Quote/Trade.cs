/*
 * Holds a single trade print for an instrument: price, volume and three optional fields (trade id,
 * sales sub property, cumulative daily volume) on top of TradeBase. Serialize first lets the base
 * classes write their fields, then appends the price, a variable-length volume and only those
 * optional fields that differ from their not-set value, each prefixed by a field id. Deserialize
 * reads in the same order, resets the optional fields, and lets a handler fill back in whichever
 * ids appear, so the write and read paths must stay in step field by field.
 */
using System;
using QUAREVIA.Framework.Domain;
using QUAREVIA.Framework.Domain.Data;
using QUAREVIA.Framework.Domain.DataContract;

namespace QUAREVIA.Market.Domain.Data.Quote
{
	/// <summary>
    /// Trade quote.
    /// </summary>
	public sealed class Trade : TradeBase
    {
        public const SalesSubProperty DEFAULT_SALESSUBPROPERTY = QUAREVIA.Market.Domain.Data.Quote.SalesSubProperty.Regular;

        private double _price;
        /// <summary>
        /// Both volumes start as VolumeNotSet; the cumulative one is written to the stream only
        /// when it differs from that value.
        /// </summary>
        private ulong _volume = VolumeNotSet;
        private ulong _cumulativeVolumeOfDay = VolumeNotSet;
        /// <summary>
        /// Zero means no trade id, and such trades carry no TradeId field on the wire.
        /// </summary>
        private uint _tradeId = 0;
        private SalesSubProperty _salesSubProperty;

        /// <summary>
        /// Only price and volume are given here; trade id, sales sub property and cumulative volume
        /// keep their initial field values until set.
        /// </summary>
        public Trade (DateTime utcDateTime, int instrumentId, double price, ulong volume)
            : base(utcDateTime, instrumentId)
        {
            _price = price;
            _volume = volume;
        }

        public Trade(Trade trade) : base(trade)
        {
            assign(trade);
        }

        public Trade(byte serializationVersion, IBitReader reader)
			: base(serializationVersion, reader)
        {
            deserialize(reader);
        }
        
        /// <summary>
        /// Gets or sets trade price.
        /// </summary>
        public double Price
        {
            get
            {
                return _price;
            }
            set
            {
                _price = value;
            }
        }

        public uint PricePrecision
        {
            get
            {
                // The explicit double-to-decimal conversion throws OverflowException for NaN,
                // infinity or magnitudes beyond decimal's range, so this getter can throw for such
                // prices.
                var d = (decimal)_price; 
                return ExposedDecimal.GetPrecision(ref d);
            }
        }

        /// <summary>
        /// Gets or sets trade volume.
        /// </summary>
        public ulong Volume
        {
            get
            {
                return _volume;
            }
            set
            {
                _volume = value;
            }
        }

        /// <summary>
        /// Gets or sets the cumulative daily  volume
        /// </summary>
        public ulong CumulativeVolumeOfDay
        {
            get
            {
                return _cumulativeVolumeOfDay;
            }
            set
            {
                _cumulativeVolumeOfDay = value;
            }
        }

        /// <summary>
        /// Gets or sets trade id.
        /// </summary>
        public uint TradeId
        {
            get
            {
                return _tradeId;
            }
            set
            {
                _tradeId = value;
            }
        }

        /// <summary>
        /// Gets or sets the sales sub property of time and sales
        /// </summary>
        public SalesSubProperty SalesSubProperty
        {
            get
            {
                return _salesSubProperty;
            }
            set
            {
                _salesSubProperty = value;
            }
        }

        #region ISerializable Implementation
        /// <summary>
		/// Serializes Trade instance.
		/// </summary>
		/// <param name="serializationVersion">Serialization version.</param>
		/// <returns>Reference to <see cref="IBitReader"/> instance.</returns>
        public override IBitWriter Serialize(byte serializationVersion)
        {
            // Base fields must go first because the reading constructor and Deserialize consume
            // base data before calling deserialize here.
            IBitWriter writer = base.Serialize(serializationVersion);
            writer.WriteDouble(_price);
            writer.WriteVarByteULong(_volume);
            serializeTradeOptionalFields(writer);
            return writer;
        }

        /// <summary>
		/// Deserializes Trade instance.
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
            _price = reader.ReadDouble();
            _volume = reader.ReadVarByteULong();
            // The optional fields are reset before the handler runs, so a field missing from the
            // stream reads as not set and does not keep an earlier value when Deserialize reuses
            // this instance.
            _tradeId = 0;
            _salesSubProperty = default(SalesSubProperty);
            _cumulativeVolumeOfDay = VolumeNotSet;
			SerializationFactory.HandleOptionalFields(tradeOptionalFieldHandler, QuoteWidths.FIELD_ID, reader);
        }

        private void serializeTradeOptionalFields(IBitWriter targetWriter)
        {
            if (_tradeId != 0)
            {
                // Each optional field is written as an id of QuoteWidths.FIELD_ID bits followed by
                // its value; the handler below must read each value back with the same encoding
                // and width.
                targetWriter.WriteUInt((uint)FieldId.TradeId, QuoteWidths.FIELD_ID);
                targetWriter.WriteVarByteULong(_tradeId);
            }

            if (_salesSubProperty != Quote.SalesSubProperty.Undefined)
            {
                targetWriter.WriteUInt((uint)FieldId.SalesSubProperty, QuoteWidths.FIELD_ID);
                targetWriter.WriteUInt((byte)_salesSubProperty, QuoteWidths.SALES_SUB_PROPERTY);
            }

            if (_cumulativeVolumeOfDay != VolumeNotSet)
            {
                targetWriter.WriteUInt((uint)FieldId.CumulativeDailyVolume, QuoteWidths.FIELD_ID);
                targetWriter.WriteVarByteULong(_cumulativeVolumeOfDay);
            }
        }

		/// <summary>
		/// Handles optional field data for packed quote.
		/// </summary>
		/// <param name="fieldId">Id of field</param>
		/// <param name="fieldReader">Field data.</param>
		/// <returns>return <b>true</b> if field was handled; otherwise return <b>false</b>.</returns>
		private bool tradeOptionalFieldHandler(uint fieldId, IBitReader fieldReader)
		{
			switch ((FieldId) fieldId)
			{
			case FieldId.SalesSubProperty:
				_salesSubProperty = (SalesSubProperty)(byte)fieldReader.ReadUInt(QuoteWidths.SALES_SUB_PROPERTY);
				return true;
			case FieldId.CumulativeDailyVolume:
				_cumulativeVolumeOfDay = fieldReader.ReadVarByteULong();
				return true;
			// The Zero id is accepted without reading any data.
			case FieldId.Zero:
				return true;
			case FieldId.TradeId:
				// The id was written with the ulong variable-length writer, so it is read back the
				// same way and narrowed to uint.
				_tradeId = (uint)fieldReader.ReadVarByteULong();
				return true;
			// This class reports any other id as not handled.
			default:
				return false;
			}
		}
        #endregion // Implementation of ISerializable

        #region Implementation of ValueData

        /// <summary>
        /// Returns a value which represents object in string type. 
        /// </summary>
        /// <param name="format">The <see cref="string"/> format.</param>
        /// <returns>A <see cref="string"/> that represents the current object in required format.</returns>
        public override string ToString(string format)
        {
            if (format == "G")
            {
                // The short form shows volume then price; for example, Volume 100 and Price 12.5
                // give Trade 100 @ 12.5.
                return string.Format("Trade {0} @ {1}", Volume, Price);
            }
            return this.ToString();
        }

        /// <summary>
        /// Returns a value which represents object in string type. 
        /// </summary>
        /// <returns>A <see cref="string"/> that represents the current object in required format.</returns>
        public override string ToString()
        {
            QUAREVIA.Framework.Domain.Data.ToStringUtility builder = new QUAREVIA.Framework.Domain.Data.ToStringUtility(typeof(Trade))
                    .AppendBase(base.ToString())
                    .Append("Price", Price);

            // Optional parts are left out of the text when they hold their not-set values.
            if (Volume != VolumeNotSet)
                builder.Append("Volume", Volume);
            if (TradeId != 0)
                builder.Append("TradeId", TradeId);
            if (SalesSubProperty != Quote.SalesSubProperty.Undefined)
                builder.Append("SalesSubProperty", SalesSubProperty);
            if (CumulativeVolumeOfDay != 10000000000000000000ul)
                builder.Append("CumulativeVolumeOfDay", CumulativeVolumeOfDay);

            return builder.ToString();
        }
        #endregion // Implementation of ValueData

        #region ICloneable Members
        protected override object Clone()
        {
            // Copying goes through the copy constructor, which runs the base copy chain and then
            // copies all five Trade fields.
            Trade trade = new Trade(this);
            return trade;
        }

        #endregion

        #region ICloneable<Trade> Members

        public override void Assign(object obj)
        {
            base.Assign(obj);
            // The cast throws InvalidCastException when obj is not a Trade; base fields are copied
            // before this class's own.
            assign((Trade)obj);
        }

        private void assign(Trade obj)
        {
            _cumulativeVolumeOfDay = obj._cumulativeVolumeOfDay;
            _price = obj._price;
            _salesSubProperty = obj._salesSubProperty;
            _tradeId = obj._tradeId;
            _volume = obj._volume;
        }
        #endregion
    }
}
