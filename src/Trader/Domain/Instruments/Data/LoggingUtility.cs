/*
 * Builds single-line log texts for depth-of-market and best bid/ask updates, writing each level as
 * price v volume in brackets. DoMToLogString gives the best bid and ask and at most five levels
 * per side. BbaToLogString gives the time of each side and the last price type.
 */
using QUAREVIA.Market.Domain.Data.Basic;
using QUAREVIA.Market.Domain.Data.Quote;
using QUAREVIA.Trader.DataAccess.DataServer.Price;
using QUAREVIA.Trader.DataAccess.DataServer.QPAdapter.Data;
using System;
using System.Text;

namespace QUAREVIA.Trader.Domain.Instruments.Data
{
    internal static class LoggingUtility
    {
        /// <summary>
        /// Caps how many levels per side formatList writes, so a deep book yields at most five
        /// entries per side.
        /// </summary>
        private const int MAXIMUM_PRICE_VOLUME_LIST_LENGTH = 5;


        /// <summary>
        /// Log the new DoM in raw format (before tick size adjustment).
        /// Do not calculate the string if the logger will not log the information.
        /// </summary>
        public static string DoMToLogString(DoM newDoM)
        {
            // A null DoM gives an empty string rather than an exception.
            if (newDoM == null)
            {
                return string.Empty;
            }

            var result = new StringBuilder();
            result.AppendFormat("[InstrumentState] DoM data changed: InstrumentId={0}", newDoM.InstrumentId);
            if (newDoM.BestBid != null)
            {
                result.AppendFormat(", BestBid=[{0}v{1}]", newDoM.BestBid.Price, newDoM.BestBid.Volume);
            }
            if (newDoM.BestAsk != null)
            {
                result.AppendFormat(", BestAsk=[{0}v{1}]", newDoM.BestAsk.Price, newDoM.BestAsk.Volume);
            }
            // Both sides are written as soon as either list exists; a null list comes out as an
            // empty text from formatList.
            if (newDoM.Bids != null || newDoM.Asks != null)
            {
                result.AppendFormat(", DoMBids={0}, DoMAsks={1}", formatList(newDoM.Bids, true), formatList(newDoM.Asks, false));
            }

            return result.ToString();
        }

        private static string formatList(PriceVolumeList list, bool backwards)
        {
            var result = new StringBuilder();
            if (list != null)
            {
                // Only the first five entries are read, or fewer when the list is shorter.
                var length = Math.Min(list.Count, MAXIMUM_PRICE_VOLUME_LIST_LENGTH);
                for (int i = 0; i < length; i++)
                {
                    var text = string.Format("[{0}v{1}];", list[i].Price, list[i].Volume);
                    // Bid entries are prepended, so they appear in reverse of list order: list
                    // entries A, B, C are written as C;B;A.
                    if (backwards)
                    {
                        result.Insert(0, text);
                    }
                    else
                    {
                        result.AppendFormat(text);
                    }
                }
            }

            return result.ToString();
        }

        /// <summary>
        /// Log the new BBA in raw format (before tick size adjustment).
        /// Do not calculate the string if the logger will not log the information.
        /// </summary>
        internal static string BbaToLogString(int instrumentId, PriceVolumePair ask, DateTime? askTime, PriceVolumePair bid, DateTime? bidTime, LastPriceType lastPriceType)
        {
            var result = new StringBuilder();
            result.AppendFormat("[InstrumentState] BBA data changed: InstrumentId={0}", instrumentId);
            if (bid != null)
            {
                result.AppendFormat(", BestBid=[{0}v{1}:{2}]", bid.Price, bid.Volume, formatTime(bidTime));
            }
            if (ask != null)
            {
                result.AppendFormat(", BestAsk=[{0}v{1}:{2}]", ask.Price, ask.Volume, formatTime(askTime));
            }
            // The last price type is always written, labelled Bate, even when neither side is
            // present.
            result.AppendFormat(", Bate={0}", lastPriceType);

            return result.ToString();
        }

        private static string formatTime(DateTime? nullableTime)
        {
            if (!nullableTime.HasValue)
            {
                return "null";
            }

            // Times are written with millisecond precision in the invariant culture, so the text
            // does not depend on the machine locale; a missing time is written as null.
            return nullableTime.Value.ToString("yyyy-MM-dd HH:mm:ss.fff", System.Globalization.CultureInfo.InvariantCulture);
        }
    }
}
