using System;

namespace QUAREVIA.Trader.Domain.OrderRouting.EnvironmentChange
{
    /// <summary>
    /// Data structure for the statementEx. responses and events
    /// </summary>
    public struct StatementExData
    {
        /// <summary>
        /// Mutable struct with public fields. A copy taken from a property or collection is
        /// separate, so writing its fields does not change the original.
        /// </summary>
        public int AccountId;
        public DateTime StatementDate;
        public DateTime Timestamp;
        /// <summary>
        /// Raw byte with no enum to limit its values.
        /// </summary>
        public byte State;
        public DateTime CutoffTimestamp;
    }
}
