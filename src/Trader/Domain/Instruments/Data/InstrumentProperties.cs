/*
 * Holds three flag sets that name which instrument state, today-bar and yesterday-bar properties
 * changed, and reports whether any of them is set.
 */
namespace QUAREVIA.Trader.Domain.Instruments.Data
{
    /// <summary>
    /// The instrument state and day-bar properties that a master table update changed.
    /// </summary>
    public sealed class InstrumentProperties
    {
        public InstrumentStatePropertyType StateProperties { get; set; }

        public InstrumentBarPropertyType TodayBarProperties { get; set; }

        public InstrumentBarPropertyType YesterdayBarProperties { get; set; }

        public bool IsSomethingChanged
        {
            get
            {
                // True when at least one set differs from None; for example, a single today-bar
                // flag with both other sets at None is enough.
                return StateProperties != InstrumentStatePropertyType.None
                    || TodayBarProperties != InstrumentBarPropertyType.None
                    || YesterdayBarProperties != InstrumentBarPropertyType.None;
            }
        }
    }
}
