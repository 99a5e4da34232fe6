using System;
using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.DataAccess.DataServer.Price;
using QUAREVIA.Trader.DataAccess.Gateway;
using QUAREVIA.Trader.Domain.Instruments.Data.Metadata;
using QUAREVIA.Trader.Domain.Instruments.InstrumentManager;

namespace QUAREVIA.Trader.Domain.Instruments.Data
{
    /// <summary>
    /// Market prices of an instrument as orders see them: the price a market order of a side would meet, and the
    /// offsets of trailing orders from the price they trail.
    /// </summary>
    public static class InstrumentUtilities
    {
        /// <summary>
        /// True only for Put and Call instrument types; every other type, futures included, gives
        /// false.
        /// </summary>
        public static bool IsOptionInstrument(this IInstrument instrument)
        {
            return instrument.InstrumentType == InstrumentType.Put || instrument.InstrumentType == InstrumentType.Call;
        }

        /// <summary>
        /// The best ask for a buy, the best bid for a sell; the current price when that side is empty.
        /// </summary>
        public static ScaledPrice GetMarketPrice(string symbol, OrderSide side)
        {
            var instrument = getInstrument(symbol);
            // A buy meets the ask and a sell meets the bid. When that side is null the current
            // price is used, and if that is null too the result is null.
            return side == OrderSide.Buy ? instrument.BestAsk ?? instrument.CurrentPrice : instrument.BestBid ?? instrument.CurrentPrice;
        }

        /// <summary>
        /// The distance of a trailing stop from the market price of its side.
        /// </summary>
        public static ScaledPrice GetTrailStopOffset(string symbol, OrderSide side, decimal stopPrice)
        {
            // The offset is absolute, so a stop the same distance above or below the market gives
            // the same value. Example: market 101.25 and stop 100.00 give 1.25.
            return offset(GetMarketPrice(symbol, side), stopPrice);
        }

        /// <summary>
        /// The distance of a trailing limit from the price it is pegged to.
        /// </summary>
        public static ScaledPrice GetTrailLimitOffset(string symbol, OrderSide side, decimal limitPrice, TrailingPeg trailingPeg)
        {
            var instrument = getInstrument(symbol);
            ScaledPrice pegPrice;
            // The BestBid, BestAsk and LastTrade pegs use that price with no fallback, so an empty
            // peg price gives a null offset. Any other peg uses the market price of the order's
            // side.
            switch (trailingPeg)
            {
                case TrailingPeg.BestBid:
                    pegPrice = instrument.BestBid;
                    break;
                case TrailingPeg.BestAsk:
                    pegPrice = instrument.BestAsk;
                    break;
                case TrailingPeg.LastTrade:
                    pegPrice = instrument.LastTrade;
                    break;
                default:
                    pegPrice = GetMarketPrice(symbol, side);
                    break;
            }
            return offset(pegPrice, limitPrice);
        }

        /// <summary>
        /// The gateway symbol followed by the expiration date (yyyyMMdd) of a future or an option; the symbol alone otherwise.
        /// </summary>
        public static string GetSymbolInGatewayFormatWithExpirationDate(IInstrument instrument)
        {
            var future = instrument as IFutureInstrument;
            var option = instrument as IOptionInstrument;
            if (future == null && option == null)
            {
                return instrument.FullNameInGatewayFormat;
            }
            // An instrument that is both a future and an option takes the future's expiration
            // date.
            var expiration = future != null ? future.ExpirationDate : option.ExpirationDate;
            // The invariant culture keeps the date digits the same whatever the user's culture or
            // calendar.
            return instrument.FullNameInGatewayFormat + " " + expiration.ToString("yyyyMMdd", System.Globalization.CultureInfo.InvariantCulture);
        }

        private static ScaledPrice offset(ScaledPrice marketPrice, decimal price)
        {
            // A null market price gives a null offset instead of throwing.
            return marketPrice == null ? null : ScaledPrice.CreateScaledPriceSafe(Math.Abs(price - marketPrice.DecimalPrice));
        }

        private static IInstrument getInstrument(string symbol)
        {
            // Only resolved instruments count. A symbol that is not resolved throws
            // ArgumentException for the "symbol" parameter.
            var instrument = ComponentHome<IInstrumentManager>.GetComponent().GetResolvedByFullNameInstrument(symbol);
            if (instrument == null)
            {
                throw new ArgumentException("No resolved instrument " + symbol, "symbol");
            }
            return instrument;
        }
    }
}
