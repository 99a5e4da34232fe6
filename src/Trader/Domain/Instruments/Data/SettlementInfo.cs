/*
 * Tracks one instrument's settlement flag, price and time as copied from its InstrumentState.
 * UpdateInfo copies them only when any of the three differs from the stored values, and then
 * writes a debug line naming the update's reason. Reset clears all three.
 */
using System;
using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.Core.Logger;
using QUAREVIA.Trader.DataAccess.DataServer.Price;

namespace QUAREVIA.Trader.Domain.Instruments.Data
{
    /// <summary>
    /// Whether an instrument has settled today, at which price and when, as its state last showed.
    /// </summary>
    public sealed class SettlementInfo
    {
        private readonly IInstrument _instrument;

        public SettlementInfo(IInstrument instrument)
        {
            _instrument = instrument;
        }

        public bool IsSettled { get; private set; }

        public ScaledPrice Settlement { get; private set; }

        public DateTime? SettlementTime { get; private set; }

        /// <summary>
        /// Takes the settlement from the instrument state; <paramref name="reason"/> names the update, for the log.
        /// </summary>
        internal void UpdateInfo(InstrumentState state, string reason)
        {
            var isSettled = state.IsSettled;
            // A state without a today bar gives a null price and time, so an unsettled instrument
            // with no bar matches a freshly reset instance.
            var settlement = state.TodayBar != null ? state.TodayBar.Settlement : null;
            var settlementTime = state.TodayBar != null ? state.TodayBar.SettlementTime : null;
            // When nothing changed, returning here skips both the assignments and the log line.
            if (isSettled == IsSettled && settlement == Settlement && settlementTime == SettlementTime)
            {
                return;
            }
            IsSettled = isSettled;
            Settlement = settlement;
            SettlementTime = settlementTime;
            var logger = ComponentHome<ILogger>.GetComponent();
            // The message is formatted only when debug logging is on.
            if (logger.IsDebugEnabled)
            {
                logger.Debug(string.Format("Settlement of {0} changed by {1}: IsSettled={2}, Settlement={3}, Time={4}",
                    _instrument.FullNameInGatewayFormat, reason, IsSettled, Settlement, SettlementTime));
            }
        }

        internal void Reset()
        {
            IsSettled = false;
            Settlement = null;
            SettlementTime = null;
        }
    }
}
