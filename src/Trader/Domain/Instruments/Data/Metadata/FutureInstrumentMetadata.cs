/*
 * Futures metadata: a derived instrument plus a contract year and month. The overrides keep the
 * runtime type when commodity data changes, and they report that futures can have OTE.
 */
using QUAREVIA.Framework.Domain.Data;
using QUAREVIA.Market.Domain.Metadata.Instrument.Interfaces;
using QUAREVIA.Trader.Core.Utility;

namespace QUAREVIA.Trader.Domain.Instruments.Data.Metadata
{
    public sealed class FutureInstrumentMetadata : DerivedInstrumentMetadata
    {
        public readonly int ContractYear;
        public readonly int ContractMonth;


        public FutureInstrumentMetadata(DerivedInstrumentMetadata derivedInstrumentMetadata, int contractYear, int contractMonth)
            : base(derivedInstrumentMetadata)
        {
            ContractYear = contractYear;
            ContractMonth = contractMonth;
        }


        #region Overriding InstrumentMetadata

        internal override InstrumentMetadata UpdateCommodityMetadata(ICommodityMetadata commodityMetadata)
        {
            // Wrapping the result again keeps it a FutureInstrumentMetadata. Returning the
            // DerivedInstrumentMetadata from UpdateCommodityMetadataImpl would change the runtime
            // type, and Equals would then always report a change.
            return new FutureInstrumentMetadata(UpdateCommodityMetadataImpl(commodityMetadata), ContractYear, ContractMonth);
        }

        #endregion

        #region Overriding DerivedInstrumentMetadata

        public override string ToString()
        {
            return new ToStringUtility(typeof(FutureInstrumentMetadata))
                .AppendBase(base.ToString())
                .Append("ContractYear", ContractYear)
                .Append("ContractMonth", ContractMonth)
                .ToString();
        }

        public override bool Equals(InstrumentMetadata obj)
        {
            if (!base.Equals(obj))
                return false;

            // The cast can't fail, because the base Equals chain compares runtime types first.
            var metadata = (FutureInstrumentMetadata)obj;
            return ContractYear == metadata.ContractYear
                   && ContractMonth == metadata.ContractMonth;
        }

        #endregion

        #region Overriding InstrumentMetadata

        /// <summary>
        /// Always true for futures, unlike the false default in InstrumentMetadata.
        /// </summary>
        public override bool CanHaveOte
        {
            get { return true; }
        }

        #endregion
    }
}
