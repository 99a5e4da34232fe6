using System;
using System.Diagnostics;

namespace QUAREVIA.Trader.DataAccess.SessionManager.ConnectionState
{
    /// <summary>
    /// The connection quality of a service changed.
    /// </summary>
    public sealed class ConnectionStatusEventArgs : EventArgs
    {
        private readonly ConnectionQualityInfo _info;
        /// <summary>
        /// The monitor reads this after storing Info, outside its lock, so it already counts the
        /// new quality and may count a later report too.
        /// </summary>
        private readonly ConnectionQuality _worstQuality;

        /// <summary>
        /// Holds values only; nothing here is checked for null.
        /// </summary>
        public ConnectionStatusEventArgs(ConnectionQualityInfo info, ConnectionQuality worstQuality)
        {
            _info = info;
            _worstQuality = worstQuality;
        }

        /// <summary>
        /// The service whose quality changed, with its new quality.
        /// </summary>
        public ConnectionQualityInfo Info
        {
            [DebuggerStepThrough]
            get { return _info; }
        }

        /// <summary>
        /// The worst quality among all the services after the change.
        /// </summary>
        public ConnectionQuality WorstQuality
        {
            [DebuggerStepThrough]
            get { return _worstQuality; }
        }
    }
}
