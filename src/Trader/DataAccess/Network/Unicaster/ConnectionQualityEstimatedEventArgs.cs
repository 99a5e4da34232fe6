/*
 * Immutable event data for a change in a channel's estimated connection quality: the channel, the
 * new quality and the host name of the target concerned, set once by the constructor and then only
 * read through the properties.
 */
using System;
using System.Diagnostics;
using QUAREVIA.Trader.DataAccess.SessionManager.ConnectionState;

namespace QUAREVIA.Trader.DataAccess.Network.Unicaster
{
    /// <summary>
    /// An outbound channel estimated a new quality of its connection.
    /// </summary>
    public sealed class ConnectionQualityEstimatedEventArgs : EventArgs
    {
        private readonly UnicasterChannels _channel;
        private readonly ConnectionQuality _quality;
        /// <summary>
        /// Whatever host name the raiser passes is stored as given, without a check.
        /// </summary>
        private readonly string _hostName;

        public ConnectionQualityEstimatedEventArgs(UnicasterChannels channel, ConnectionQuality quality, string hostName)
        {
            _channel = channel;
            _quality = quality;
            _hostName = hostName;
        }

        public UnicasterChannels Channel
        {
            [DebuggerStepThrough]
            get { return _channel; }
        }

        public ConnectionQuality Quality
        {
            [DebuggerStepThrough]
            get { return _quality; }
        }

        public string HostName
        {
            [DebuggerStepThrough]
            get { return _hostName; }
        }
    }
}
