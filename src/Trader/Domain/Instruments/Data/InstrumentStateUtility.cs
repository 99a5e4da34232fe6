/*
 * Rounds prices in price-volume data to an instrument's tick size through
 * DataServerPriceUtility.AdjustByTickSize, for a single pair or for every pair of a list.
 */
using QUAREVIA.Market.Domain.Data.Basic;
using QUAREVIA.Trader.DataAccess.DataServer.Price;

namespace QUAREVIA.Trader.Domain.Instruments.Data
{
    internal static class InstrumentStateUtility
    {
        public static void AdjustByTickSize(PriceVolumeList priceVolumeList, decimal tickSize)
        {
            if (priceVolumeList == null)
            {
                return;
            }

            foreach (var priceVolumePair in priceVolumeList.List)
            {
                // The price is captured before the in-place adjustment so a change can be detected
                // and the entry can be removed under the price it was stored with.
                var price = priceVolumePair.Price;
                AdjustByTickSize(priceVolumePair, tickSize);
                if (price != priceVolumePair.Price)
                {
                    // Price has been adjusted, need reposition in the list
                    priceVolumeList.Remove(new PriceVolumePair(priceVolumePair.ClearPrice, price, priceVolumePair.Volume));
                    priceVolumeList.Add(priceVolumePair);
                }
            }
        }

        public static void AdjustByTickSize(PriceVolumePair priceVolumePair, decimal tickSize)
        {
            // Pairs carrying QuoteBase.PriceNotSet are left untouched so the unset marker keeps
            // its value; a null pair is ignored.
            if (priceVolumePair != null && priceVolumePair.Price != QUAREVIA.Market.Domain.Data.Quote.QuoteBase.PriceNotSet)
            {
                priceVolumePair.SetPrice(DataServerPriceUtility.AdjustByTickSize(priceVolumePair.Price, tickSize));
            }
        }
    }
}
