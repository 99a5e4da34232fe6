/*
 * Carries the logical session state that a session moved to. The value is set once at construction
 * and cannot change afterwards.
 */
using System;
using System.Diagnostics;

namespace QUAREVIA.Trader.DataAccess.SessionManager.Session
{
    /// <summary>
    /// A logical session moved to a new state.
    /// </summary>
    public sealed class StateChangedEventArgs : EventArgs
    {
        private readonly LogicalSessionStates _state;

        public StateChangedEventArgs(LogicalSessionStates state)
        {
            _state = state;
        }

        public LogicalSessionStates State
        {
            // The debugger steps over this getter.
            [DebuggerStepThrough]
            get { return _state; }
        }
    }
}
