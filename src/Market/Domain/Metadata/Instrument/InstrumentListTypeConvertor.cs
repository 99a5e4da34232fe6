/*
 * Maps a ticker plant instrument type onto the coarser instrument list category.
 */
using System;

using QUAREVIA.Market.Domain.Metadata.Instrument.Enums;

namespace QUAREVIA.Market.Domain.Metadata.Instrument
{
    public class InstrumentListTypeConvertor
    {
        /// <summary>
        /// Several types collapse into one: CashVol and Study both become Cash, and Put and Call
        /// both become Option. Any value without a case, including an undefined enum number,
        /// becomes Unknown.
        /// </summary>
        public static InstrumentListType Convert(InstrumentTickerPlantType instrumentTickerPlantType)
        {
            switch (instrumentTickerPlantType)
            {
                case InstrumentTickerPlantType.Future:
                    return InstrumentListType.Future;
                case InstrumentTickerPlantType.Cash:
                    return InstrumentListType.Cash;
                case InstrumentTickerPlantType.CashVol:
                    return InstrumentListType.Cash;
                case InstrumentTickerPlantType.Study:
                    return InstrumentListType.Cash;
                // Bond is the only ticker plant type routed to FixedIncome.
                case InstrumentTickerPlantType.Bond:
                    return InstrumentListType.FixedIncome;
                case InstrumentTickerPlantType.Put:
                case InstrumentTickerPlantType.Call:
                    return InstrumentListType.Option;
                case InstrumentTickerPlantType.Strategy:
                    return InstrumentListType.Strategy;
                default:
                    return InstrumentListType.Unknown;
            }
        }
    }
}
