/*
 * Wraps one native session id of a subsystem and routes its close to that subsystem. Attach wraps
 * an id without any native call, while CreateClient and CreateListening ask the native library for
 * a new id and throw NetsException on failure. The _closed flag, switched once in closeNative,
 * lets the three Close overloads share one close, so the native close and the OnSessionClosed
 * notice happen at most once. The system session id is never closed natively, and a public Close
 * of it raises no notice.
 */
using System;
using System.Threading;
using QUAREVIA.DotNets.Native;

namespace QUAREVIA.DotNets
{
    /// <summary>
    /// NETS session of a subsystem: a client connection, a listening port or a connection accepted on it.
    /// </summary>
    public sealed class NetsSession
    {
        private readonly NetsSubsystem _subsystem;
        private readonly UInt32 _sessionId;
        private readonly INetsSessionEventSink _eventSink;
        /// <summary>
        /// 0 while open, set to 1 by closeNative and never reset; IsValid reads it.
        /// </summary>
        private Int32 _closed;

        private NetsSession(NetsSubsystem subsystem, UInt32 sessionId, INetsSessionEventSink eventSink)
        {
            _subsystem = subsystem;
            _sessionId = sessionId;
            _eventSink = eventSink;
        }

        /// <summary>
        /// Get the session identifier.
        /// </summary>
        public UInt32 SessionId
        {
            get { return _sessionId; }
        }

        /// <summary>
        /// Get the subsystem of the session.
        /// </summary>
        public NetsSubsystem Subsystem
        {
            get { return _subsystem; }
        }

        /// <summary>
        /// True until the session is closed.
        /// </summary>
        public Boolean IsValid
        {
            // Also false once the subsystem is disposed, even if this session was never closed
            // itself.
            get { return _closed == 0 && !_subsystem.IsDisposed; }
        }

        internal INetsSessionEventSink EventSink
        {
            get { return _eventSink; }
        }

        /// <summary>
        /// The id is taken as given: nothing is checked or opened natively.
        /// </summary>
        internal static NetsSession Attach(NetsSubsystem subsystem, UInt32 sessionId, INetsSessionEventSink eventSink)
        {
            return new NetsSession(subsystem, sessionId, eventSink);
        }

        internal static NetsSession CreateClient(NetsSubsystem subsystem, String hostName, Int32 port, UInt32 targetSubsId, UInt32 cookie,
            NetsSessionProperties props, INetsSessionEventSink eventSink)
        {
            UInt32 sessionId;
            // Of the properties, only Flags reaches the native call.
            NetsErrorCode errorCode = UnsafeNativeMethods.NETSCS_CreateClientSession(subsystem.Handle, hostName, port, targetSubsId, cookie, props.Flags, out sessionId);
            if (errorCode != NetsErrorCode.Success)
                throw new NetsException(string.Format("Client session creation failed. Host: {0}, Port: {1}, TargetSubsystemId: {2}",
                    hostName, port, targetSubsId), errorCode);
            return new NetsSession(subsystem, sessionId, eventSink);
        }

        internal static NetsSession CreateListening(NetsSubsystem subsystem, Int32 port, NetsPortSecurity options, UInt32 serverInterface,
            NetsSessionProperties props, INetsSessionEventSink eventSink)
        {
            UInt32 sessionId;
            NetsErrorCode errorCode = UnsafeNativeMethods.NETSCS_CreateListeningSession(subsystem.Handle, port, options, serverInterface, props.Flags, out sessionId);
            if (errorCode != NetsErrorCode.Success)
                throw new NetsException(string.Format("Listening session creation failed. Port: {0}, Subsystem: {1}", port, subsystem.SubsystemName), errorCode);
            return new NetsSession(subsystem, sessionId, eventSink);
        }

        /// <summary>
        /// Send a message; returns the error instead of throwing it.
        /// </summary>
        public NetsErrorCode SendMessageNoThrow(NetsMessage message)
        {
            // Returns InvalidSession without calling the native library once the session or its
            // subsystem is gone.
            if (!IsValid)
                return NetsErrorCode.InvalidSession;
            return UnsafeNativeMethods.NETSCS_SendMsg(_subsystem.Handle, _sessionId, message);
        }

        /// <summary>
        /// Close the session normally.
        /// </summary>
        public void Close()
        {
            Close(NetsDisconnectCode.Normal);
        }

        /// <summary>
        /// Close the session, telling the peer why; the event sink gets OnClose.
        /// </summary>
        public void Close(NetsDisconnectCode disconnectCode)
        {
            // Closing the system session still marks it closed but sends no notice; any other
            // session reports a null error, meaning a local close.
            if (closeNative(disconnectCode) && _sessionId != NetsSubsystem.GetSystemSessionId())
                _subsystem.OnSessionClosed(this, null);
        }

        /// <summary>
        /// Always closes natively with the Normal code; the caller supplies the error to report and
        /// decides whether the subsystem is told.
        /// </summary>
        internal void Close(NetsError? error, bool raiseEvent)
        {
            if (closeNative(NetsDisconnectCode.Normal) && raiseEvent)
                _subsystem.OnSessionClosed(this, error);
        }

        private bool closeNative(NetsDisconnectCode disconnectCode)
        {
            // Exchange makes only the first caller, even among concurrent ones, go on; later calls
            // return false.
            if (Interlocked.Exchange(ref _closed, 1) != 0)
                return false;
            // Skipped for the system session or once the subsystem handle is closed; the session
            // is still marked closed and true returned.
            if (_sessionId != NetsSubsystem.GetSystemSessionId() && !_subsystem.Handle.IsClosed)
                UnsafeNativeMethods.NETSCS_CloseSession(_subsystem.Handle, _sessionId, disconnectCode);
            return true;
        }
    }
}
