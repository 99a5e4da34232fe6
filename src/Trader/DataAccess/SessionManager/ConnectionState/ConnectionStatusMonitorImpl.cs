using System;
using System.Collections.Generic;
using System.Linq;

namespace QUAREVIA.Trader.DataAccess.SessionManager.ConnectionState
{
    /// <summary>
    /// Collects the connection quality that the logical sessions report for their services and tells of each change.
    /// </summary>
    internal sealed class ConnectionStatusMonitorImpl : IConnectionStatusMonitor
    {
        /// <summary>
        /// Keyed by service name, so each service has one entry. Every read and write locks this
        /// dictionary.
        /// </summary>
        private readonly Dictionary<string, ConnectionQualityInfo> _infos = new Dictionary<string, ConnectionQualityInfo>();

        public event EventHandler<ConnectionStatusEventArgs> ConnectionStatusChanged;

        /// <summary>
        /// Set when a server reports that it cannot serve requests although the connection to it is fine.
        /// </summary>
        public bool HasApplicationLevelCommunicationErrors { get; set; }

        public ConnectionQualityInfo[] ConnectionsQualityInfo
        {
            get
            {
                lock (_infos)
                {
                    // Copies under the lock so that callers can enumerate the result without
                    // holding it.
                    return _infos.Values.ToArray();
                }
            }
        }

        /// <summary>
        /// Unavailable, then Slow, then Normal; None when no service reported.
        /// </summary>
        public ConnectionQuality WorstQuality
        {
            get
            {
                lock (_infos)
                {
                    // Max relies on the enum order None < Normal < Slow < Unavailable.
                    // DefaultIfEmpty is needed because Max throws on an empty sequence.
                    return _infos.Values.Select(info => info.Quality).DefaultIfEmpty(ConnectionQuality.None).Max();
                }
            }
        }

        public void ReportStatus(string serviceName, string hostName, ConnectionQuality quality)
        {
            var info = new ConnectionQualityInfo(serviceName, hostName, quality);
            lock (_infos)
            {
                ConnectionQualityInfo previous;
                // A repeat of the same host and quality raises nothing. A change of host alone is
                // raised.
                if (_infos.TryGetValue(serviceName, out previous) && previous.Quality == quality && previous.HostName == hostName)
                {
                    return;
                }
                _infos[serviceName] = info;
            }

            // Raised outside the lock so that handlers can call back into the monitor.
            // WorstQuality takes the lock again.
            EventHandler<ConnectionStatusEventArgs> handler = ConnectionStatusChanged;
            if (handler != null)
            {
                handler(this, new ConnectionStatusEventArgs(info, WorstQuality));
            }
        }

        public ConnectionQualityInfo GetConnectionQualityForService(string serviceName)
        {
            lock (_infos)
            {
                ConnectionQualityInfo info;
                return _infos.TryGetValue(serviceName, out info) ? info : null;
            }
        }
    }
}
