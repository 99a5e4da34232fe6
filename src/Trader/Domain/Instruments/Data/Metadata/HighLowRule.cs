using System.Diagnostics.CodeAnalysis;

namespace QUAREVIA.Trader.Domain.Instruments.Data.Metadata
{
    /// <summary>
    /// Ways we decide a new High of a new Low for an Instrument on a BestBidAsk movement (up or down). 
    /// </summary>
    /// <remarks>Values correspond to gateway's DW metadata CONTRACT.HIGH_LO_RULE_ID</remarks>
    public enum HighLowRule : uint
    {
        /// <summary>
        /// Bid must be higher than prior bid to set new high and ask must be lower than 
        /// prior ask to set new low and the new ask cannot be first.
        /// </summary>
        BidHighAskLowButNotFirst = 1,

        /// <summary>
        /// Bid must be higher than the prior bid to set a new high and ask must be lower than prior ask to set a new low.
        /// This rule is like the first rule, only the new ask can be the first one for a low. 
        /// </summary>
        BidHighAskLowCanBeFirst = 2,

        /// <summary>
        /// Bid has no Highs, ask has no Lows. 
        /// </summary>
        NoBidHighOrAskLow = 3,

        /// <summary>
        /// A new price equal to the prior price on a bid or ask 
        /// can be set new high or new low. 
        /// </summary>
        BidOrAskHighOrLow = 4,

        /// <summary>
        /// Only consider bid movements setting highs and lows.
        /// </summary>
        BidOnly = 5,

        /// <summary>
        /// Only consider ask movements for setting highs and lows.
        /// </summary>
        AskOnly = 6,

        /// <summary>
        /// Bid must be higher than prior bid to set new high, can be equal.
        /// </summary>
        BTS = 7,

        /// <summary>
        /// Ask must be lower than prior ask to set new low, can be equal.
        /// </summary>
        ATS = 8
    }
}
