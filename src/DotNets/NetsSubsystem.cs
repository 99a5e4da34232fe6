using System;
using System.Threading;
using System.Net;
using System.Collections.Generic;

using QUAREVIA.DotNets.Native;
using QUAREVIA.DotNets.Payload;

using Microsoft.Win32.SafeHandles;


namespace QUAREVIA.DotNets
{
    /// <summary>
    /// NETS subsystem object.
    /// </summary>
    public sealed class NetsSubsystem: IDisposable
    {
        private const uint NETS_SYSTEM_SESSION = 0;

        #region Fields

        private Int32 _disposed;
        private EventWaitHandle _messageAvailable;
        private readonly NetsGroup _group;
        private readonly UInt32 _subsystemId;
        private readonly String _subsystemName;
        private readonly NetsSubsystemHandle _handle;
        private readonly INetsSessionEventSink _eventSink;
        // kept for the native side's callback to stay alive as long as the subsystem
        private readonly Func<UInt32, NetsMessage, bool> _rawMessageCallback;
        
        #endregion

        #region Constructors
        /// <summary>
        /// create instance of NetsSubsystem
        /// </summary>
        /// <param name="netsGroup">NETS group of the subsystem</param>
        /// <param name="subsystemId">sub-system identifier, used to identify subsystem within a NETS group</param>
        /// <param name="subsystemName">subsystem name.</param>
        /// <param name="options">subsystem options as <see cref="NetsNotificationModel" /></param>
        /// <param name="eventSink">sink object which may be used to receive subsystem and its sessions events</param>
        internal NetsSubsystem(NetsGroup netsGroup, UInt32 subsystemId, String subsystemName, NetsNotificationModel options, INetsSessionEventSink eventSink)
        {
            _group = netsGroup;
            _subsystemId = subsystemId;
            _subsystemName = subsystemName;
            _eventSink = eventSink;
            _sessions.Add(GetSystemSessionId(), NetsSession.Attach(this, GetSystemSessionId(), null));

            NetsErrorCode errorCode;
            _rawMessageCallback = processRawMessage;
            _handle = UnsafeNativeMethods.NETSCS_StartSubsystem(netsGroup.Handle, subsystemId, subsystemName, options, _rawMessageCallback, out errorCode);
            if (errorCode != NetsErrorCode.NETS_SUCCESSFULL_COMPLETION)
                throw new NetsException(string.Format("Subsystem start failed. SubsystemId: {0}, SubsystemName: {1}, Options: {2}", 
                    subsystemId, subsystemName, options),
                    errorCode);

            this._group.OnSubsystemCreated(this);
        }
        #endregion

        #region Properties
        /// <summary>
        /// Get the subsystem id
        /// </summary>
        public UInt32 SubsystemId
        {
            get
            {
                return _subsystemId;
            }
        }

        /// <summary>
        /// Get the subsystem name
        /// </summary>
        public String SubsystemName
        {
            get
            {
                return _subsystemName;
            }
        }

        /// <summary>
        /// Get the group container
        /// </summary>
        public NetsGroup Group
        {
            get { return _group; }
        }

        #endregion

        #region Methods
        
        /// <summary>
        /// Close the net subsystem
        /// </summary>
        public void Close()
        {
            if (Interlocked.Exchange(ref _disposed, 1) == 0)
            {
                List<NetsSession> sessions = new List<NetsSession>();
                lock (_sessions)
                {
                    sessions.AddRange(_sessions.Values);
                }
                foreach (NetsSession session in sessions)
                {
                    session.Close();
                }
                this._group.OnSubsystemRemoved(this);
                if (_messageAvailable != null)
                {
                    _messageAvailable.Close();
                }
                _handle.Close();
            }
        }
        #endregion

        #region IDisposable Members

        void IDisposable.Dispose()
        {
            Close();
        }

        #endregion

        #region Fields / Properties

        internal Boolean IsDisposed
        {
            get
            {
                return _disposed != 0;
            }
        }
        
        internal INetsSessionEventSink EventSink
        {
            get { return _eventSink; }
        }

        internal NetsSubsystemHandle Handle
        {
            get { return _handle; }
        }

        #endregion Fields / Properties

        #region Private methods

        private readonly Dictionary<UInt32, NetsSession> _sessions = new Dictionary<uint, NetsSession>();


        internal void OnSessionClosed(NetsSession netsSession, NetsError? error)
        {
            lock (_sessions)
            {
                _sessions.Remove(netsSession.SessionId);
            }
            processSessionClosed(netsSession, error);
        }

        internal void LogString(LogSeverity severity, string message)
        {
            _group.LogString(severity, message);
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Callback function for the raw message
        /// </summary>
        /// <param name="sessionID">The session id</param>
        /// <param name="message">The raw message</param>
        /// <returns></returns>
        private bool processRawMessage(UInt32 sessionID, NetsMessage message)
        {
            var session = GetSessionById(sessionID);
            if (session != null)
            {
                try
                {
                    return processMessage(session, message);
                }
                catch (Exception ex)
                {
                    processException(session, ex);
                }
            }
            else
                LogString(LogSeverity.Error, 
                    String.Format("Failed to process message: session is unknown. SessionId:{0}, Subsystem:{1}", sessionID, _subsystemName));

            return true;
        }

        /// <summary>
        /// Process the parsed net session message
        /// </summary>
        /// <param name="session">The net session</param>
        /// <param name="message">The net session message object</param>
        private bool processMessage(NetsSession session, NetsMessage message)
        {
            //NETS puts error message if session is disconnected. TCP/IP does not support such notification.
            
            if (ErrorMessagePayload.IsValidMessage(message))
            {
                ErrorMessagePayload errorMessage = new ErrorMessagePayload(message);
                session.Close(errorMessage.NetsError, raiseEvent: true);
                return true;
            }
            return (session.EventSink ?? this.EventSink).OnMessage(session, message);
        }

        private void processException(NetsSession session, Exception ex)
        {
            this._group.OnException(session, ex);
        }

        private void processSessionClosed(NetsSession session, NetsError? error)
        {
            (session.EventSink ?? this.EventSink).OnClose(session, error);
        }
        #endregion Private methods

        #region NetsSubsystem members

        /// <summary>
        /// Get message available event. Signalled when there is new data to process.
        /// </summary>
        public WaitHandle MessageAvailableHandle
        {
            get
            {
                if (_messageAvailable == null && !IsDisposed)
                {
                    SafeWaitHandle handle = UnsafeNativeMethods.NETSCS_GetMsgEventSafe(Handle);
                    if (handle != null)
                    {
                        _messageAvailable = new EventWaitHandle(false, EventResetMode.AutoReset) { SafeWaitHandle = handle };
                    }
                }
                return _messageAvailable;
            }
        }

        /// <summary>
        /// Returns number of incoming messages available
        /// </summary>
        /// <returns>Number of uprocessed messages</returns>
        public int ProcessIncoming(int count)
        {
            if (IsDisposed)
            {
                throw new ObjectDisposedException("NetsSession");
            }
            return UnsafeNativeMethods.NETSCS_DispatchWaitingMsgs(Handle, count);
        }

        /// <summary>
        /// Returns number of incoming messages available
        /// </summary>
        /// <returns>Number of uprocessed messages</returns>
        public int ProcessIncoming()
        {
            return ProcessIncoming(-1);
        }

        /// <summary>
        /// Create client net session
        /// </summary>
        /// <param name="hostName">remote host to connect, can be IP address or hostname which will be resolved automatically</param>
        /// <param name="port">remote port number to connect</param>
        /// <param name="targetSubsId">target sub-system id. if this value is -1, then connecting to default 0 sub-sytem id</param>
        /// <param name="cookie">use to specify reconnect cookie. <see cref="SessionAcceptedMessagePayload.Cookie"/></param>
        /// <param name="props">flags which control TCP behavior</param>
        /// <param name="eventSink">Session event sink.</param>
        /// <returns>new client net session instance</returns>
        public NetsSession CreateClientSession(String hostName, Int32 port, uint targetSubsId, uint cookie,
            NetsSessionProperties props, INetsSessionEventSink eventSink)
        {
            lock (_sessions)
            {
                if (IsDisposed)
                {
                    throw new ObjectDisposedException("NetsSubsystem");
                }

                if (EventSink == null && eventSink == null)
                    throw new ArgumentException("EventSink should be defined at least on the subsystem level");

                NetsSession session = NetsSession.CreateClient(this, hostName, port, targetSubsId, cookie, props, eventSink);
                this._sessions[session.SessionId] = session;
                return session;
            }
        }

        /// <summary>
        /// Attach net session with the given identifier
        /// </summary>
        /// <param name="sessionId">identifier of the session to attach</param>
        /// <param name="eventSink">Session event sink.</param>
        /// <returns>new attached net session instance</returns>
        public NetsSession AttachSession(uint sessionId, INetsSessionEventSink eventSink)
        {
            lock (_sessions)
            {
                if (IsDisposed)
                {
                    throw new ObjectDisposedException("NetsSubsystem");
                }

                if (_sessions.ContainsKey(sessionId))
                {
                    throw new ArgumentException(String.Format("NetsSession with SesssionId {0} already created", sessionId), "sessionId");
                }

                if (EventSink == null && eventSink == null)
                    throw new ArgumentException("EventSink should be defined at least on the subsystem level");

                NetsSession session = NetsSession.Attach(this, sessionId, eventSink);
                this._sessions[session.SessionId] = session;
                return session;
            }
        }

        /// <summary>
        /// Create listening net session.
        /// </summary>
        /// <param name="port">port number to listen</param>
        /// <param name="options">NETS port security level options</param>
        /// <param name="itf2bind">interface to bind to listen. if specified only IPv4 addresses are used</param>
        /// <param name="props">flags which control TCP behavior</param>
        /// <param name="eventSink">Session event sink.</param>
        /// <returns>new listening net session instance</returns>
        public NetsSession CreateListeningSession(Int32 port, NetsPortSecurity options, IPAddress itf2bind,
            NetsSessionProperties props, INetsSessionEventSink eventSink)
        {
            lock (_sessions)
            {
                if (IsDisposed)
                {
                    throw new ObjectDisposedException("NetsSubsystem");
                }

                if (EventSink == null && eventSink == null)
                    throw new ArgumentException("EventSink should be defined at least on the subsystem level");

                if (itf2bind!=null && itf2bind.AddressFamily != System.Net.Sockets.AddressFamily.InterNetwork)
                {
                    throw new ArgumentException("Only ipv4 addresses allowed", "itf2bind");
                }

                UInt32 serverInterface = itf2bind != null ? BitConverter.ToUInt32(itf2bind.GetAddressBytes(), 0) : 0;

                NetsSession session = NetsSession.CreateListening(this, port, options, serverInterface, props, eventSink);
                this._sessions[session.SessionId] = session;
                return session;
            }
        }
        #endregion

        #region Systems Sessions handling

        /// <summary>
        /// Get system session identifier.
        /// </summary>
        public static uint GetSystemSessionId()
        {
            return NETS_SYSTEM_SESSION;
        }

        /// <summary>
        /// Get network session by session Id
        /// </summary>
        public NetsSession GetSessionById(uint sessionId)
        {
            lock (_sessions)
            {
                NetsSession session;
                _sessions.TryGetValue(sessionId, out session);
                return session;
            }
        }

        #endregion
    }
}
