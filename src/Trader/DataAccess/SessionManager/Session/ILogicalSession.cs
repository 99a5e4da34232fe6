using System;
using QUAREVIA.Trader.DataAccess.SessionManager.ConnectionState;

namespace QUAREVIA.Trader.DataAccess.SessionManager.Session
{
    /// <summary>
    /// isChanged lets handlers tell a real change in quality from a notification that changed
    /// nothing.
    /// </summary>
    public delegate void ConnectionQualityHandler(bool isChanged);

    /// <summary>
    /// Defines the different possible states of a logicalSession object
    /// </summary>
    public enum LogicalSessionStates : byte
    {
        /// <summary>
        /// Session is successfully connected to a data center server
        /// </summary>
        Connected = 0,
        /// <summary>
        /// Session is attempting to connect to a data center server
        /// </summary>
        Connecting,
        /// <summary>
        /// Session was disconnected, but is still operating (probably, for the statusWatcherConnectionTimeOut time) and attempting to reconnect.
        /// </summary>
        Reconnecting,
        /// <summary>
        /// If a Session received a LoginResponse2.LogoffNotification in its StatusWatcherMessage, changes its state to LoggingOff.
        /// </summary>
        LoggingOff,
        /// <summary>
        /// Session is disconnected from a data center server
        /// </summary>
        NotConnected,
        /// <summary>
        /// The State of a session object is closed. A session object is no longer usable
        /// </summary>
        Closed,
    }

    /// <summary>
    /// A connection to a data center server, with its lifecycle given by LogicalSessionStates.
    /// </summary>
    public interface ILogicalSession
    {
        event EventHandler<StateChangedEventArgs> StateChanged;
        event EventHandler<ConnectionFailedEventArgs> ConnectionFailed;
        LogicalSessionStates State { get; }
        bool IsConnected { get; }
        bool ConnectionAvailable { get; }
        /// <summary>
        /// Once Closed, the object can no longer be used, so do not call Connect on it again.
        /// </summary>
        bool IsClosed { get; }

        /// <summary>
        /// DebuggerStepThrough makes the debugger step over this getter instead of into it.
        /// </summary>
        string HostName { [System.Diagnostics.DebuggerStepThrough] get; }

        ConnectionQuality ConnectionQuality { [System.Diagnostics.DebuggerStepThrough] get; }

        void Connect();
        void Disconnect();

        string SystemName { get; }         
    }
}
