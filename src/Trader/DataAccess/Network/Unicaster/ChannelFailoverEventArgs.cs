using System;
using System.Diagnostics;

namespace QUAREVIA.Trader.DataAccess.Network.Unicaster
{
    /// <summary>
    /// The connection status of an outbound channel changed: it connected to an address, lost its
    /// connection, gave up reconnecting or needs a new configuration.
    /// </summary>
    public sealed class ChannelFailoverEventArgs : EventArgs
    {
        private readonly UnicasterChannels _channel;
        private readonly ConnectionStatus _status;
        private readonly string _hostName;
        private readonly int _port;

        /// <summary>
        /// Immutable. Every value is stored exactly as given, without checks, so hostName may be
        /// null or empty if the caller passes one.
        /// </summary>
        public ChannelFailoverEventArgs(UnicasterChannels channel, ConnectionStatus status, string hostName, int port)
        {
            _channel = channel;
            _status = status;
            _hostName = hostName;
            _port = port;
        }

        public UnicasterChannels Channel
        {
            [DebuggerStepThrough]
            get { return _channel; }
        }

        public ConnectionStatus Status
        {
            [DebuggerStepThrough]
            get { return _status; }
        }

        /// <summary>
        /// The address the channel is (or was last) connected to.
        /// </summary>
        public string HostName
        {
            [DebuggerStepThrough]
            get { return _hostName; }
        }

        /// <summary>
        /// The port that belongs with HostName.
        /// </summary>
        public int Port
        {
            [DebuggerStepThrough]
            get { return _port; }
        }
    }
}
