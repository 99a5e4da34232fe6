/*
 * Derives both forms of an instrument's price scale from its ContractScale. The metadata form is
 * the DisplayScale as is, and the gateway form is that scale's position in a fixed lookup table.
 */
using QUAREVIA.Market.Domain.Data;
using QUAREVIA.Market.Domain.Metadata.Instrument.Interfaces;

namespace QUAREVIA.Trader.Domain.Instruments.Data.Metadata
{
    internal sealed class PriceScaleHelper
    {
        /// <summary>
        /// Gateway scale code, or -1 when ContractScale is not in the table.
        /// </summary>
        private readonly int _priceScaleInGatewayFormat;
        /// <summary>
        /// The ContractScale exactly as read from the metadata.
        /// </summary>
        private readonly DisplayScale _priceScaleInMetadataFormat;

        public PriceScaleHelper(IInstrumentMetadata instrumentMetadata)
        {
            // IndexOf returns the first matching position, so TenMinusTwo gives 2, TwoMinusThree
            // gives 19 and HalfThirtySeconds gives 31. TenMinusZero is listed at 0 and again at 16
            // and always yields 0, and a scale not in the table yields -1.
            _priceScaleInGatewayFormat = System.Array.IndexOf(_gatewayPriceToMetadata, instrumentMetadata.ContractScale);
            _priceScaleInMetadataFormat = instrumentMetadata.ContractScale;
        }

        public int PriceScaleInGatewayFormat
        {
            get { return _priceScaleInGatewayFormat; }
        }

        public DisplayScale PriceScaleInMetadataFormat
        {
            get { return _priceScaleInMetadataFormat; }
        }

        /// <summary>
        /// Array where index represents given price scale in gateway format and value of specific index represents
        /// the corresponding metadata display scale.
        /// </summary>
        private static readonly DisplayScale[] _gatewayPriceToMetadata =
            new[]
            {
                DisplayScale.TenMinusZero,
                DisplayScale.TenMinusOne,
                DisplayScale.TenMinusTwo,
                DisplayScale.TenMinusThree,
                DisplayScale.TenMinusFour,
                DisplayScale.TenMinusFive,
                DisplayScale.TenMinusSix,
                DisplayScale.TenMinusSeven,
                DisplayScale.TenMinusEight,
                DisplayScale.TenMinusNine,
                DisplayScale.TenMinusTen,
                DisplayScale.TenMinusEleven,
                DisplayScale.TenMinusTwelve,
                DisplayScale.TenMinusThirteen,
                DisplayScale.TenMinusFourteen,
                DisplayScale.TenMinusFifteen,
                DisplayScale.TenMinusZero,
                DisplayScale.TwoMinusOne,
                DisplayScale.TwoMinusTwo,
                DisplayScale.TwoMinusThree,
                DisplayScale.TwoMinusFour,
                DisplayScale.TwoMinusFive,
                DisplayScale.TwoMinusSix,
                DisplayScale.TwoMinusSeven,
                DisplayScale.TwoMinusEight,
                DisplayScale.TwoMinusNine,
                DisplayScale.TwoMinusTen,
                DisplayScale.QuarterSixtyFourths,
                DisplayScale.HalfSixtyFourths,
                DisplayScale.EighthThirtySeconds,
                DisplayScale.QuarterThirtySeconds,
                DisplayScale.HalfThirtySeconds
            };
    }
}
