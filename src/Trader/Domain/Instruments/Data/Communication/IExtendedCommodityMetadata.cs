/*
 * Adds an extension test that tells whether a commodity's options are future-style by comparing
 * its OptionStyle with OptionStyle.FutureStyle; the option conversion uses it to flag option
 * metadata.
 */
using QUAREVIA.Market.Domain.Metadata.Instrument;
using QUAREVIA.Market.Domain.Metadata.Instrument.Enums;
using QUAREVIA.Market.Domain.Metadata.Instrument.Interfaces;
using QUAREVIA.Market.Domain.Metadata.Protocol;

namespace QUAREVIA.Trader.Domain.Instruments.Data.Communication
{
    public static class CommodityMetadataExtensions
    {
        public static bool IsFutureStyleOption(this ICommodityMetadata commodityMetadata)
        {
            return commodityMetadata.OptionStyle == OptionStyle.FutureStyle;
        }
    }
}
