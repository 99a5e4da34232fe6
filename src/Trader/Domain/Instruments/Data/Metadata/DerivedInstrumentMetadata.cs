/*
 * Adds an underlying instrument ID, an expiration day, a relative order and a transmit flag to the
 * base instrument metadata, and is the type that FutureInstrumentMetadata and
 * OptionInstrumentMetadata build on. These extra fields take part in ToString, Equals and the
 * commodity-update copy, so every copy keeps them.
 */
using QUAREVIA.Framework.Domain.Data;
using System;
using QUAREVIA.Market.Domain.Metadata.Instrument.Interfaces;
using QUAREVIA.Trader.Core.Utility;

namespace QUAREVIA.Trader.Domain.Instruments.Data.Metadata
{
    public class DerivedInstrumentMetadata : InstrumentMetadata
    {
        public readonly int UnderlyingInstrumentId;
        public readonly DateTime ExpirationDate;
        public readonly int RelativeOrder;

        private readonly bool _canTransmit;

        public DerivedInstrumentMetadata(InstrumentMetadata instrumentMetadata, int underlyingInstrumentId, DateTime expirationDate, int relativeOrder, bool canTransmit) : base(instrumentMetadata)
        {
            UnderlyingInstrumentId = underlyingInstrumentId;
            // Only the date part is kept, so Expired compares whole days.
            ExpirationDate = expirationDate.Date;
            RelativeOrder = relativeOrder;
            _canTransmit = canTransmit;
        }

        /// <summary>
        /// Copy constructor for subclasses, so they can wrap an existing derived instance without
        /// repeating each field.
        /// </summary>
        protected DerivedInstrumentMetadata(DerivedInstrumentMetadata derivedInstrumentMetadata)
            : this(derivedInstrumentMetadata, derivedInstrumentMetadata.UnderlyingInstrumentId,
                derivedInstrumentMetadata.ExpirationDate, derivedInstrumentMetadata.RelativeOrder, derivedInstrumentMetadata._canTransmit) { }

        public override bool Expired
        {
            get
            {
                // The comparison is strictly greater and uses the UTC date. With expiration day D,
                // the instrument is not expired on day D and is expired from D+1 on, unless the
                // transmit flag is set, which keeps it unexpired.
                return DateTime.UtcNow.Date > ExpirationDate && !_canTransmit; 
            }
        }

        internal override InstrumentMetadata UpdateCommodityMetadata(ICommodityMetadata commodityMetadata)
        {
            return UpdateCommodityMetadataImpl(commodityMetadata);
        }

        /// <summary>
        /// Returns the narrower DerivedInstrumentMetadata type, so subclasses can pass the result
        /// straight to their constructors. base.UpdateCommodityMetadata gives a plain
        /// InstrumentMetadata with the commodity fields replaced, and this method wraps it again
        /// with this instance's derived fields.
        /// </summary>
        protected DerivedInstrumentMetadata UpdateCommodityMetadataImpl(ICommodityMetadata commodityMetadata)
        {
            return new DerivedInstrumentMetadata(base.UpdateCommodityMetadata(commodityMetadata), UnderlyingInstrumentId, ExpirationDate, RelativeOrder, _canTransmit);
        }

        #region Overrides of InstrumentMetadata

        public override string ToString()
        {
            return new ToStringUtility(typeof(DerivedInstrumentMetadata))
                .AppendBase(base.ToString())
                .Append("UnderlyingInstrumentId", UnderlyingInstrumentId)
                .Append("ExpirationDate", ExpirationDate)
                .Append("RelativeOrder", RelativeOrder)
                .Append("CanTransmit", _canTransmit)
                .ToString();
        }

        public override bool Equals(InstrumentMetadata obj)
        {
            if (!base.Equals(obj))
                return false;

            // The cast can't fail, because base.Equals has already returned false unless both
            // objects have the same runtime type.
            var derivedInstrumentMetadata = (DerivedInstrumentMetadata)obj;
            return UnderlyingInstrumentId == derivedInstrumentMetadata.UnderlyingInstrumentId
                   && ExpirationDate == derivedInstrumentMetadata.ExpirationDate
                   && RelativeOrder == derivedInstrumentMetadata.RelativeOrder
                   && _canTransmit == derivedInstrumentMetadata._canTransmit;
        }

        #endregion
    }
}
