using System;
using QUAREVIA.Trader.Core.ComponentFramework;

namespace QUAREVIA.Trader.Domain.Instruments.TimeManager
{
    /// <summary>
    /// The ITime interface.
    /// </summary>
    [ComponentName("TimeManager")]
    public interface ITimeManager
    {
        /// <summary>
        /// The event fired when <see cref="UtcServerTimeChanged"/>  is changed.
        /// </summary>
        event Action<DateTime> UtcServerTimeChanged;

        /// <summary>
        /// The method gets UTC server time as per object defined time.
        /// </summary>
        /// <returns>The <see cref="DateTime"/> object.</returns>
        DateTime GetUtcTime();
    }
}
