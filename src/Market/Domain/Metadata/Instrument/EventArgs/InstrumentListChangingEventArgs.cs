using System;
using QUAREVIA.Market.Domain.Metadata.Instrument.Enums;

namespace QUAREVIA.Market.Domain.Metadata.Instrument.EventArgs
{
    /// <summary>
    /// Event arguments to indicate that symbol is going to change his symbol prefix key.
    /// </summary>
    public class InstrumentListChangingEventArgs : System.EventArgs
    {
        /// <summary>
        /// Holds the values before the change, so handlers see the old prefix key and list type.
        /// </summary>
        public readonly Int32 InstrumentKey;
        public readonly Int32 OldSymbolPrefixKey;
        public readonly InstrumentListType OldInstrumentListType;
        /// <summary>
        /// Int32.MinValue, the same value as LISTKEY_OPTION_NOTIN_LIST, when the three-argument
        /// constructor is used.
        /// </summary>
        public readonly Int32 OptionSeriesId;
        /// <summary>
        /// Neither IN_LIST, nor NOT_IN_LIST. For making InstrumentListChangingEventArgs that indicates "no change"
        /// </summary>
        public Int32 LISTKEY_NOTCHANGED = -1;
        /// <summary>
        /// Doesn't correspond to any InstrumentListType enum value, used for options.s
        /// </summary>
        public Int32 LISTKEY_OPTION_NOTIN_LIST = Int32.MinValue;

        /// <param name="instrumentKey">Instrument key</param>
        /// <param name="oldSymbolPrefixKey">Old symbol prefix key</param>
        /// <param name="oldInstrumentListType">Old instrument list type</param>
        public InstrumentListChangingEventArgs(Int32 instrumentKey, Int32 oldSymbolPrefixKey, InstrumentListType oldInstrumentListType) :
            this(instrumentKey, oldSymbolPrefixKey, Int32.MinValue, oldInstrumentListType)
        {
            InstrumentKey = instrumentKey;
            OldSymbolPrefixKey = oldSymbolPrefixKey;
            OldInstrumentListType = oldInstrumentListType;
        }
        /// <param name="instrumentKey">Instrument key</param>
        /// <param name="oldSymbolPrefixKey">Old symbol prefix key</param>
        /// <param name="optionSeriesId">Option series id</param>
        /// <param name="oldInstrumentListType">Old instrument list type</param>
        public InstrumentListChangingEventArgs(Int32 instrumentKey, Int32 oldSymbolPrefixKey, Int32 optionSeriesId, InstrumentListType oldInstrumentListType)
        {
            // OptionSeriesId is the only addition over the three-argument form; pass
            // Int32.MinValue for instruments that are not options.
            InstrumentKey = instrumentKey;
            OldSymbolPrefixKey = oldSymbolPrefixKey;
            OptionSeriesId = optionSeriesId;

            OldInstrumentListType = oldInstrumentListType;
        }
    }
}
