/*
 * Event data naming the commodity whose metadata changed, by its integer CommodityId, fixed at
 * construction.
 */
using System;

namespace QUAREVIA.Market.Domain.Metadata.Instrument.EventArgs
{
    public class CommodityMetadataChangedEventArgs : System.EventArgs
    {
        public readonly Int32 CommodityId;

        public CommodityMetadataChangedEventArgs(Int32 commodityId)
        {
            CommodityId = commodityId;
        }
    }
}
