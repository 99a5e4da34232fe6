/*
 * Immutable record that pairs a service name and the host it reached with the quality reported for
 * that connection; ConnectionStatusMonitorImpl keys these by service name and hands them out in
 * events and snapshots.
 */
using System.Diagnostics;

namespace QUAREVIA.Trader.DataAccess.SessionManager.ConnectionState
{
    /// <summary>
    /// The quality of the connection of a service (a logical session) to the host it is connected to.
    /// </summary>
    public sealed class ConnectionQualityInfo
    {
        private readonly string _serviceName;
        private readonly string _hostName;
        private readonly ConnectionQuality _quality;

        public ConnectionQualityInfo(string serviceName, string hostName, ConnectionQuality quality)
        {
            _serviceName = serviceName;
            _hostName = hostName;
            _quality = quality;
        }

        public string ServiceName
        {
            [DebuggerStepThrough]
            get { return _serviceName; }
        }

        public string HostName
        {
            [DebuggerStepThrough]
            get { return _hostName; }
        }

        public ConnectionQuality Quality
        {
            [DebuggerStepThrough]
            get { return _quality; }
        }

        public override string ToString()
        {
            // For service "Prices", host "h1" and quality Slow this gives "Prices (h1): Slow"; a
            // null name or host formats as empty text.
            return string.Format("{0} ({1}): {2}", _serviceName, _hostName, _quality);
        }
    }
}
