/*
 * Receives a session's connected, closed and failed notifications and supplies a resource id for
 * its system name.
 */
using System;

namespace QUAREVIA.Trader.DataAccess.SessionManager.Session
{
    internal interface ILoginModuleOwner
    {
        string SystemNameResourceId { get; }

        void NotifySessionConnected();
        void NotifySessionClosed();
        void NotifyConnectionFailed(Exception exception);
    }
}
