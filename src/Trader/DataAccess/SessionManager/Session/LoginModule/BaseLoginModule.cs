using System;
using System.Diagnostics;

namespace QUAREVIA.Trader.DataAccess.SessionManager.Session.LoginModule
{
    /// <summary>
    /// The logon and logoff protocol of a logical session with its server. The session calls Logon when its
    /// channel is connected (again) and Logoff when it disconnects; the module tells its owner when the
    /// logon completed or failed and when the logoff completed.
    /// </summary>
    internal abstract class BaseLoginModule
    {
        /// <summary>
        /// Each Notify method updates IsLoggedIn before calling the owner, so the owner already
        /// sees the new value.
        /// </summary>
        private readonly ILoginModuleOwner _owner;

        protected BaseLoginModule(ILoginModuleOwner owner)
        {
            _owner = owner;
        }

        /// <summary>
        /// True from the first completed logon until the logoff or a failed logon: a logon while it is true
        /// is a relogon after the connection dropped.
        /// </summary>
        public bool IsLoggedIn { get; private set; }

        /// <summary>
        /// True when a failed relogon may move the session to other servers instead of ending it.
        /// </summary>
        public virtual bool IsReconfigurationAllowedOnFailedLogin
        {
            [DebuggerStepThrough]
            get { return false; }
        }

        public abstract void Logon();

        /// <summary>
        /// Forgets a logon in progress (pending answers, session ids), e.g. when the connection dropped.
        /// </summary>
        public abstract void Reset();

        public virtual void Logoff()
        {
            // Cleared at once, before the server confirms the logoff. Overrides should call the
            // base method so that IsLoggedIn is cleared.
            IsLoggedIn = false;
        }

        protected void NotifyLogonCompleted()
        {
            // Set before notifying, so code run by the owner's state change sees the module as
            // logged in.
            IsLoggedIn = true;
            _owner.NotifySessionConnected();
        }

        protected virtual void NotifyLoginFailed(Exception exception)
        {
            // Overrides should call the base method, or the owner never learns of the failure.
            IsLoggedIn = false;
            _owner.NotifyConnectionFailed(exception);
        }

        protected void NotifyLogoffCompleted()
        {
            IsLoggedIn = false;
            _owner.NotifySessionClosed();
        }
    }
}
