using System;
using System.Diagnostics;

namespace QUAREVIA.Trader.DataAccess.SessionManager.Session
{
    /// <summary>
    /// A logical session could not log on (or log on again): the exception tells why.
    /// </summary>
    public sealed class ConnectionFailedEventArgs : EventArgs
    {
        private readonly Exception _exception;

        /// <summary>
        /// Not checked for null. When a channel is force-closed during logon, the session passes a
        /// SystemUnavailableException.
        /// </summary>
        public ConnectionFailedEventArgs(Exception exception)
        {
            _exception = exception;
        }

        public Exception Exception
        {
            [DebuggerStepThrough]
            get { return _exception; }
        }
    }
}
