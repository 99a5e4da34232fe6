namespace QUAREVIA.Trader.Domain.Instruments.TimeManager
{
    /// <summary>
    /// <b>The singleton home of the time manager.</b>
    /// </summary>
    public sealed class TimeManagerHome : Core.ComponentFramework.ComponentHome<ITimeManager>
    {
        /// <summary>
        /// Private so the home is never instantiated; access goes through the generic base.
        /// </summary>
        private TimeManagerHome()
        {
        }
    }
}
