/*
 * Option metadata: a derived instrument plus a strike price and whether the option is
 * future-style. The future-style flag decides whether OTE or MVO and UPL apply. That flag is
 * refreshed from the commodity on every commodity update, while the strike price is carried over.
 */
using QUAREVIA.Framework.Domain.Data;
using QUAREVIA.Market.Domain.Metadata.Instrument.Interfaces;
using QUAREVIA.Trader.Core.Utility;
using QUAREVIA.Trader.DataAccess.DataServer.Price;
using QUAREVIA.Trader.Domain.Instruments.Data.Communication;

namespace QUAREVIA.Trader.Domain.Instruments.Data.Metadata
{
    public sealed class OptionInstrumentMetadata : DerivedInstrumentMetadata
    {
        public readonly ScaledPrice StrikePrice;

        /// <summary>
        /// Drives CanHaveMvo, CanHaveUpl and CanHaveOte below.
        /// </summary>
        private readonly bool _isFutureStyleOption;

        public OptionInstrumentMetadata(DerivedInstrumentMetadata derivedInstrumentMetadata, ScaledPrice strikePrice, bool isFutureStyleOption)
            : base(derivedInstrumentMetadata)
        {
            StrikePrice = strikePrice;
            _isFutureStyleOption = isFutureStyleOption;
        }

        #region Overriding InstrumentMetadata

        internal override InstrumentMetadata UpdateCommodityMetadata(ICommodityMetadata commodityMetadata)
        {
            // Unlike the strike price, the future-style flag comes from the commodity, so a
            // commodity change can switch which flags apply. The result stays an
            // OptionInstrumentMetadata, so Equals still compares it like for like.
            return new OptionInstrumentMetadata(UpdateCommodityMetadataImpl(commodityMetadata), StrikePrice, commodityMetadata.IsFutureStyleOption());
        }

        #endregion

        #region Overriding DerivedInstrumentMetadata

        public override string ToString()
        {
            return new ToStringUtility(typeof(OptionInstrumentMetadata))
                .AppendBase(base.ToString())
                .Append("StrikePrice", StrikePrice)
                .Append("IsFutureStyleOption", _isFutureStyleOption)
                .ToString();
        }

        public override bool Equals(InstrumentMetadata obj)
        {
            if (!base.Equals(obj))
                return false;

            // The cast can't fail, because base.Equals has already required the same runtime type.
            var metadata = (OptionInstrumentMetadata)obj;
            return StrikePrice == metadata.StrikePrice
                   && _isFutureStyleOption == metadata._isFutureStyleOption;
        }

        public override int GetHashCode()
        {
            // Combines the ID hash with the strike's hash by XOR. Equals compares both the ID and
            // the strike.
            return base.GetHashCode() ^ StrikePrice.GetHashCode();
        }

        #endregion

        #region Overriding InstrumentMetadata

        public override bool CanHaveMvo
        {
            [System.Diagnostics.DebuggerStepThrough]
            get
            {
                // A non-future-style option has MVO and UPL, and a future-style one has OTE
                // instead, so exactly one of the two groups is true.
                return !_isFutureStyleOption;
            }
        }

        public override bool CanHaveUpl
        {
            [System.Diagnostics.DebuggerStepThrough]
            get
            {
                return !_isFutureStyleOption;
            }
        }

        public override bool CanHaveOte
        {
            [System.Diagnostics.DebuggerStepThrough]
            get
            {
                return _isFutureStyleOption;
            }
        }

        #endregion
    }
}
