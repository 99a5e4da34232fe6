using System;
using System.Diagnostics;
using QUAREVIA.Trader.DataAccess.AuthServiceWebReference;

namespace QUAREVIA.Trader.DataAccess.SessionManager.Session
{
    /// <summary>
    /// A configurable session needs new server addresses of its service type from the AuthService.
    /// </summary>
    public sealed class BalancingRequiredEventArgs : EventArgs
    {
        private readonly ServiceTypes _serviceType;
        private readonly bool _changeLocation;

        /// <summary>
        /// Immutable: every handler sees the service type and location flag fixed when the session
        /// asked for new servers.
        /// </summary>
        public BalancingRequiredEventArgs(ServiceTypes serviceType, bool changeLocation)
        {
            _serviceType = serviceType;
            _changeLocation = changeLocation;
        }

        public ServiceTypes ServiceType
        {
            [DebuggerStepThrough]
            get { return _serviceType; }
        }

        /// <summary>
        /// True when the servers of the current location failed: the session asks for servers of another location.
        /// </summary>
        public bool ChangeLocation
        {
            [DebuggerStepThrough]
            get { return _changeLocation; }
        }
    }
}
