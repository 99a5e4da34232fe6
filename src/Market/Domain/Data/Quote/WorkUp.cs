using QUAREVIA.Framework.Core.Utility;
using QUAREVIA.Framework.Domain;
using QUAREVIA.Framework.Domain.Data;
using QUAREVIA.Framework.Domain.DataContract;
using System;

namespace QUAREVIA.Market.Domain.Data.Quote
{
	/// <summary>
    /// WorkUp quote.
    /// </summary>
	public sealed class WorkUp : QuoteBase
	{
        public WorkUp(DateTime utcDateTime, int instrumentId)
            : base(utcDateTime, instrumentId)
		{
		}

        public WorkUp(WorkUp quote)
            : base(quote)
		{
			assign(quote);
		}

        public WorkUp(byte serializationVersion, IBitReader reader)
            : base(serializationVersion, reader)
        {
            deserialize(serializationVersion, reader);
        }

        private double _price;
		/// <summary>
		/// A new instance starts in the Reset state.
		/// </summary>
		private WorkupState _state = WorkupState.Reset;
		private WorkupDirection _direction;
		private bool _isOrdered = false;
		/// <summary>
		/// null means the id is absent. Serialization sets a flag bit only for non-null arrays, so
		/// an empty array still round-trips as present.
		/// </summary>
		private byte[] _workupId = null;
		private byte[] _aggressiveId = null;
		private byte[] _passiveId = null;

		/// <summary>
		/// Gets or sets workup price.
		/// </summary>
		public double WorkupPrice
		{
			get { return _price; }
			set { _price = value; }
		}

		/// <summary>
		/// Gets or sets workup state.
		/// </summary>
		public WorkupState WorkupState
		{
			get { return _state; }
			set { _state = value; }
		}

		/// <summary>
		/// Gets or sets workup direction.
		/// </summary>
		public WorkupDirection WorkupDirection
		{
			get { return _direction; }
			set { _direction = value; }
		}

		/// <summary>
		/// Gets or sets whether the entries are ordered or not,
		/// sorted by passive/aggressive order choise.
		/// </summary>
		public bool IsOrdered
		{
			get { return _isOrdered; }
			set { _isOrdered = value; }
		}

		/// <summary>
		/// Gets or sets workup id.
		/// </summary>
		public byte[] WorkupId
		{
			get { return _workupId; }
			// Stores the caller's array as given. Assign copies the arrays, but these setters do
			// not.
			set { _workupId = value; }
		}

		/// <summary>
		/// Gets or sets aggresive id.
		/// </summary>
		public byte[] AggressiveId
		{
			get { return _aggressiveId; }
			set { _aggressiveId = value; }
		}

		/// <summary>
		/// Gets or sets passive id.
		/// </summary>
		public byte[] PassiveId
		{
			get { return _passiveId; }
			set { _passiveId = value; }
		}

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
				return string.Format("WorkUp {0}", this.WorkupPrice);
			}
			return this.ToString();
		}

		/// <summary>
		/// Returns a value which represents object in string type. 
		/// </summary>
		/// <returns>A <see cref="string"/> that represents the current object in required format.</returns>
		public override string ToString()
		{
			QUAREVIA.Framework.Domain.Data.ToStringUtility builder = new QUAREVIA.Framework.Domain.Data.ToStringUtility(typeof(WorkUp))
                .AppendBase(base.ToString())
				.Append("Price", this.WorkupPrice)
				.Append("State", this.WorkupState)
				.Append("Direction", this.WorkupDirection)
				.Append("IsOrdered", this.IsOrdered);
			// Ids are shown as hex and skipped when null.
			if (_workupId != null)
				builder.Append("WorkupId", ArrayUtil.ByteArrayAsHexString(_workupId, _workupId.Length));

			if (_aggressiveId != null)
				builder.Append("AggressiveId", ArrayUtil.ByteArrayAsHexString(_aggressiveId, _aggressiveId.Length));

			if (_passiveId != null)
				builder.Append("PassiveId", ArrayUtil.ByteArrayAsHexString(_passiveId, _passiveId.Length));

			return builder.ToString();
		}
		#endregion // ValueData Implementation

		#region ICloneable Members
		protected override object Clone()
		{
			WorkUp wp = new WorkUp(this);
			return wp;
		}
		#endregion

		#region ISerializable Members
	    /// <summary>
		/// Serializes WorkUp instance.
		/// </summary>
		/// <param name="serializationVersion">Serialization version.</param>
		/// <returns>Reference to <see cref="BitWriter"/> instance.</returns>
		public override IBitWriter Serialize(byte serializationVersion)
		{
            // Layout after the base: price, state, direction, IsOrdered, the ids flag field, then
            // the counted arrays in flag-bit order. deserialize must read in the same order.
            IBitWriter writer = base.Serialize(serializationVersion);
			writer.WriteDouble(_price);
            writer.WriteUInt((byte)_state, QuoteWidths.WORKUP_STATE_TYPE_FIELD);
            writer.WriteUInt((byte)_direction, QuoteWidths.WORKUP_DIRECTION_TYPE_FIELD);
			writer.WriteBool(_isOrdered);

			IdsType ids = 0;
			// Ids go into a separate writer so that the flag field, which depends on them, can be
			// written first.
			IBitWriter idsWriter = new BitWriter();
			if (_workupId != null)
			{
				ids |= IdsType.workupId;
				idsWriter.WriteCountedByteArray(_workupId);
			}
			if (_aggressiveId != null)
			{
				ids |= IdsType.aggressiveId;
				idsWriter.WriteCountedByteArray(_aggressiveId);
			}
			if (_passiveId != null)
			{
				ids |= IdsType.passiveId;
				idsWriter.WriteCountedByteArray(_passiveId);
			}

            writer.WriteUInt((byte)ids, QuoteWidths.WORKUP_IDS_TYPE_FIELD);
			// deserialize reads the counted arrays straight after the flag field, so these bytes
			// must follow it with no framing of their own.
			writer.WriteByteArray(idsWriter.Bytes);

			return writer;
		}

        /// <summary>
		/// Deserializes WorkUp instance.
		/// </summary>
		/// <param name="serializationVersion">Serialization version.</param>
		/// <param name="reader"><see cref="IBitReader"/> instance to deserialize from.</param>
		public override void Deserialize(byte serializationVersion, IBitReader reader)
		{
			base.Deserialize(serializationVersion, reader);
            deserialize(serializationVersion, reader);
        }

        private void deserialize(byte serializationVersion, IBitReader reader)
        {
            // Versions 0 to 3 share one layout. For any other version nothing is read, and the
            // fields keep their current values.
            switch (serializationVersion)
            {
                case 0:
                case 1:
                case 2:
                case 3:
                    _price = reader.ReadDouble();
                    _state = (WorkupState)(byte)reader.ReadUInt(QuoteWidths.WORKUP_STATE_TYPE_FIELD);
                    _direction = (WorkupDirection)(byte)reader.ReadUInt(QuoteWidths.WORKUP_DIRECTION_TYPE_FIELD);
                    _isOrdered = reader.ReadBool();

                    var ids = (byte)reader.ReadUInt(QuoteWidths.WORKUP_IDS_TYPE_FIELD);

                    // Checked in the same order the arrays were written: workup, aggressive,
                    // passive.
                    if ((ids & (byte)IdsType.workupId) == (byte)IdsType.workupId)
                        _workupId = reader.ReadCountedByteArray();

                    if ((ids & (byte)IdsType.aggressiveId) == (byte)IdsType.aggressiveId)
                        _aggressiveId = reader.ReadCountedByteArray();

                    if ((ids & (byte)IdsType.passiveId) == (byte)IdsType.passiveId)
                        _passiveId = reader.ReadCountedByteArray();
                    break;
            }
        }

		/// <summary>
		/// These bit values go on the wire. With all three set the field holds 0x7, so
		/// WORKUP_IDS_TYPE_FIELD must be wide enough for that.
		/// </summary>
		[Flags] 
		public enum IdsType : byte 
		{ 
			workupId = 0x1, 
			aggressiveId = 0x2, 
			passiveId = 0x4 
		};

		#endregion // ISerializable Implementation

		#region ICloneable<WorkUp> Members

		public override void Assign(object obj)
		{
			base.Assign(obj);
			assign((WorkUp)obj);
		}

		private void assign(WorkUp obj)
		{
			_price = obj._price;
			_state = obj._state;
			_direction = obj._direction;
			_isOrdered = obj._isOrdered;
			// Arrays are cloned so the copy does not share buffers with the source.
			_workupId = obj._workupId != null ? (byte[]) obj._workupId.Clone() : null;
			_aggressiveId = obj._aggressiveId != null ? (byte[])obj._aggressiveId.Clone() : null;
			_passiveId = obj._passiveId != null ? (byte[])obj._passiveId.Clone() : null;
		}
		#endregion
    }
}
