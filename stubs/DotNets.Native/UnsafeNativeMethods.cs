// Stand-in for the native NETS client/server library (NETSCS) under the QUAREVIA.DotNets wrapper, which
// cannot be had. This managed replacement of its functions is compiled into the library. It carries the
// NetsMessages of client sessions and of the connections accepted by listening sessions over plain TCP on
// the loopback interface (no TLS: SSL_CAFile is not read; UseSOKeepAliveMode=1 sets SO_KEEPALIVE), and
// raises the system messages the wrapper reacts to: SESSION_ACCEPTED on a listening session for each
// connection it accepts, CONN_INFO to a session that asked for it with GET_CONN_INFO, and ERROR when a
// connection fails or the peer goes. A client names the subsystem it wants: a listening session of another
// subsystem refuses it. Session flags (compression) are not applied. Incoming messages wait in a queue per
// subsystem, signalled by its message event, until NETSCS_DispatchWaitingMsgs hands them to its callback.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Threading;
using Microsoft.Win32.SafeHandles;
using QUAREVIA.DotNets.Payload;

namespace QUAREVIA.DotNets.Native
{
    internal static class UnsafeNativeMethods
    {
        // Link frames besides the NETS messages, whose frame kind is their message type (0..0xFFFF).
        private const int FRAME_HELLO = -1;
        private const int FRAME_ACCEPT = -2;
        private const int FRAME_REFUSE = -3;
        private const int FRAME_CLOSE = -4;
        private const int FRAME_KEEPALIVE = -5;
        private const int MAX_FRAME_LENGTH = 64 << 20;
        private const int TICK_INTERVAL = 1000;
        private const string USE_SO_KEEP_ALIVE_MODE_PARAMETER = "UseSOKeepAliveMode";

        private static readonly Dictionary<long, object> _handles = new Dictionary<long, object>();
        private static long _lastHandle;
        private static int _lastSessionId;

        public static IntPtr NETSCS_InitGroup(string groupName, NetsGroupOptions options, uint securityId,
            IDictionary<string, string> parameters, Action<LogSeverity, string> log, out NetsErrorCode errorCode)
        {
            string keepAlive;
            errorCode = NetsErrorCode.Success;
            return allocHandle(new Group
            {
                SecurityId = securityId,
                Log = log,
                KeepAlive = parameters != null && parameters.TryGetValue(USE_SO_KEEP_ALIVE_MODE_PARAMETER, out keepAlive) && keepAlive == "1"
            });
        }

        public static void NETSCS_CloseGroup(IntPtr group)
        {
            freeHandle(group);
        }

        public static NetsSubsystemHandle NETSCS_StartSubsystem(IntPtr group, uint subsystemId, string subsystemName,
            NetsNotificationModel options, Func<uint, NetsMessage, bool> callback, out NetsErrorCode errorCode)
        {
            Group owner = getTarget(group) as Group;
            if (owner == null)
            {
                errorCode = NetsErrorCode.InvalidHandle;
                return new NetsSubsystemHandle(IntPtr.Zero);
            }
            lock (owner.Subsystems)
            {
                if (owner.Subsystems.Any(s => s.Id == subsystemId))
                {
                    errorCode = NetsErrorCode.SubsystemAlreadyExists;
                    return new NetsSubsystemHandle(IntPtr.Zero);
                }
                var subsystem = new Subsystem(owner, subsystemId, subsystemName, callback);
                owner.Subsystems.Add(subsystem);
                errorCode = NetsErrorCode.Success;
                return new NetsSubsystemHandle(allocHandle(subsystem));
            }
        }

        public static bool NETSCS_StopSubsystem(IntPtr subsystem)
        {
            var target = freeHandle(subsystem) as Subsystem;
            if (target != null)
            {
                target.Stop();
            }
            return true;
        }

        public static SafeWaitHandle NETSCS_GetMsgEventSafe(NetsSubsystemHandle subsystem)
        {
            Subsystem target = getSubsystem(subsystem);
            return target == null ? null : target.MessageAvailable.SafeWaitHandle;
        }

        /// <summary>
        /// Hands up to count waiting messages (all when count is negative) to the subsystem's callback;
        /// returns the number still waiting.
        /// </summary>
        public static int NETSCS_DispatchWaitingMsgs(NetsSubsystemHandle subsystem, int count)
        {
            Subsystem target = getSubsystem(subsystem);
            return target == null ? 0 : target.Dispatch(count);
        }

        public static NetsErrorCode NETSCS_CreateClientSession(NetsSubsystemHandle subsystem, string hostName, int port,
            uint targetSubsId, uint cookie, NetsSessionFlags flags, out uint sessionId)
        {
            sessionId = 0;
            Subsystem owner = getSubsystem(subsystem);
            if (owner == null)
            {
                return NetsErrorCode.InvalidHandle;
            }
            if (string.IsNullOrEmpty(hostName) || port <= 0 || port > 65535)
            {
                return NetsErrorCode.InvalidParameter;
            }

            var connection = new Connection(owner, newSessionId(), null);
            owner.Add(connection);
            connection.Connect(hostName, port, targetSubsId, cookie);
            sessionId = connection.Id;
            return NetsErrorCode.Success;
        }

        public static NetsErrorCode NETSCS_CreateListeningSession(NetsSubsystemHandle subsystem, int port, NetsPortSecurity security,
            uint itf2bind, NetsSessionFlags flags, out uint sessionId)
        {
            sessionId = 0;
            Subsystem owner = getSubsystem(subsystem);
            if (owner == null)
            {
                return NetsErrorCode.InvalidHandle;
            }

            // loopback only: a listening session on any interface listens on 127.0.0.1
            var listener = new TcpListener(itf2bind == 0 ? IPAddress.Loopback : new IPAddress(itf2bind), port);
            try
            {
                listener.Start();
            }
            catch (SocketException ex)
            {
                owner.Log(LogSeverity.Error, string.Format("Unable to listen on port {0}: {1}", port, ex.Message));
                return NetsErrorCode.AddressInUse;
            }

            var session = new Listener(owner, newSessionId(), listener);
            owner.Add(session);
            startThread("NETS listener " + port, session.AcceptConnections);
            sessionId = session.Id;
            return NetsErrorCode.Success;
        }

        public static NetsErrorCode NETSCS_SendMsg(NetsSubsystemHandle subsystem, uint sessionId, NetsMessage message)
        {
            Subsystem owner = getSubsystem(subsystem);
            if (owner == null)
            {
                return NetsErrorCode.InvalidHandle;
            }
            var connection = owner.Find(sessionId) as Connection;
            if (connection == null)
            {
                return NetsErrorCode.InvalidSession;
            }

            byte[] data = message.Data;
            if (message.MsgType == NetsMsgType.GET_CONN_INFO && data.Length == sizeof(int))
            {
                connection.SubscribeConnInfo(BitConverter.ToInt32(data, 0) == (int)NetsMessageCreator.ConnInfoMode.Subscribe);
                return NetsErrorCode.Success;
            }
            if (NetsMsgType.IsSystemMessage(message.MsgType))
            {
                return NetsErrorCode.InvalidParameter;
            }
            return connection.Send(message.MsgType, data);
        }

        public static NetsErrorCode NETSCS_CloseSession(NetsSubsystemHandle subsystem, uint sessionId, NetsDisconnectCode disconnectCode)
        {
            Subsystem owner = getSubsystem(subsystem);
            if (owner == null)
            {
                return NetsErrorCode.InvalidHandle;
            }
            Session session = owner.Remove(sessionId);
            if (session == null)
            {
                return NetsErrorCode.InvalidSession;
            }
            session.Close(disconnectCode);
            return NetsErrorCode.Success;
        }

        #region handles and helpers

        private static IntPtr allocHandle(object target)
        {
            lock (_handles)
            {
                _handles.Add(++_lastHandle, target);
                return new IntPtr(_lastHandle);
            }
        }

        private static object getTarget(IntPtr handle)
        {
            lock (_handles)
            {
                object target;
                _handles.TryGetValue(handle.ToInt64(), out target);
                return target;
            }
        }

        private static object freeHandle(IntPtr handle)
        {
            lock (_handles)
            {
                object target = getTarget(handle);
                _handles.Remove(handle.ToInt64());
                return target;
            }
        }

        private static Subsystem getSubsystem(NetsSubsystemHandle handle)
        {
            return handle.IsClosed || handle.IsInvalid ? null : getTarget(handle.DangerousGetHandle()) as Subsystem;
        }

        private static uint newSessionId()
        {
            return (uint)Interlocked.Increment(ref _lastSessionId);
        }

        private static void startThread(string name, ThreadStart body)
        {
            new Thread(body) { IsBackground = true, Name = name }.Start();
        }

        private static unsafe byte[] toBytes<T>(T value) where T : unmanaged
        {
            var bytes = new byte[sizeof(T)];
            fixed (byte* p = bytes)
            {
                *(T*)p = value;
            }
            return bytes;
        }

        private static bool isConnectionError(Exception ex)
        {
            return ex is IOException || ex is SocketException || ex is ObjectDisposedException || ex is InvalidOperationException;
        }

        private static uint toNativeAddress(IPAddress address)
        {
            return BitConverter.ToUInt32(address.GetAddressBytes(), 0);
        }

        #endregion

        private sealed class Group
        {
            public readonly List<Subsystem> Subsystems = new List<Subsystem>();
            public uint SecurityId;
            public bool KeepAlive;
            public Action<LogSeverity, string> Log;
        }

        private struct Incoming
        {
            public uint SessionId;
            public int MsgType;
            public byte[] Data;
        }

        private sealed class Subsystem
        {
            private readonly Queue<Incoming> _incoming = new Queue<Incoming>();
            private readonly Dictionary<uint, Session> _sessions = new Dictionary<uint, Session>();
            private readonly object _dispatchLock = new object();
            private readonly Func<uint, NetsMessage, bool> _callback;
            private readonly Timer _ticker;
            private bool _stopped;

            public Subsystem(Group group, uint id, string name, Func<uint, NetsMessage, bool> callback)
            {
                Group = group;
                Id = id;
                Name = name;
                _callback = callback;
                MessageAvailable = new EventWaitHandle(false, EventResetMode.AutoReset);
                _ticker = new Timer(tick, null, TICK_INTERVAL, TICK_INTERVAL);
            }

            public Group Group { get; private set; }

            public uint Id { get; private set; }

            public string Name { get; private set; }

            public EventWaitHandle MessageAvailable { get; private set; }

            public void Log(LogSeverity severity, string message)
            {
                Action<LogSeverity, string> log = Group.Log;
                if (log != null)
                {
                    log(severity, Name + ": " + message);
                }
            }

            public void Post(uint sessionId, int msgType, byte[] data)
            {
                lock (_incoming)
                {
                    if (_stopped)
                    {
                        return;
                    }
                    _incoming.Enqueue(new Incoming { SessionId = sessionId, MsgType = msgType, Data = data });
                }
                try
                {
                    MessageAvailable.Set();
                }
                catch (ObjectDisposedException)
                {
                    // the wrapper closed the event with the subsystem
                }
            }

            public int Dispatch(int count)
            {
                lock (_dispatchLock)
                {
                    for (int done = 0; count < 0 || done < count; done++)
                    {
                        Incoming incoming;
                        lock (_incoming)
                        {
                            if (_stopped || _incoming.Count == 0)
                            {
                                break;
                            }
                            incoming = _incoming.Dequeue();
                        }
                        // messages of a session closed meanwhile are dropped
                        if (incoming.SessionId != NetsSubsystem.GetSystemSessionId() && Find(incoming.SessionId) == null)
                        {
                            continue;
                        }
                        if (!deliver(incoming))
                        {
                            break;
                        }
                    }
                    lock (_incoming)
                    {
                        return _incoming.Count;
                    }
                }
            }

            public bool Add(Session session)
            {
                lock (_sessions)
                {
                    if (_stopped)
                    {
                        return false;
                    }
                    _sessions.Add(session.Id, session);
                    return true;
                }
            }

            public Session Find(uint sessionId)
            {
                lock (_sessions)
                {
                    Session session;
                    _sessions.TryGetValue(sessionId, out session);
                    return session;
                }
            }

            public Session Remove(uint sessionId)
            {
                lock (_sessions)
                {
                    Session session = Find(sessionId);
                    _sessions.Remove(sessionId);
                    return session;
                }
            }

            public void Stop()
            {
                Session[] sessions;
                lock (_incoming)
                {
                    _stopped = true;
                    _incoming.Clear();
                }
                lock (_sessions)
                {
                    sessions = _sessions.Values.ToArray();
                    _sessions.Clear();
                }
                _ticker.Dispose();
                foreach (Session session in sessions)
                {
                    session.Close(NetsDisconnectCode.Normal);
                }
                lock (Group.Subsystems)
                {
                    Group.Subsystems.Remove(this);
                }
            }

            // The message data lives in unmanaged memory while the callback runs, as the native library gives it.
            private bool deliver(Incoming incoming)
            {
                IntPtr data = incoming.Data.Length == 0 ? IntPtr.Zero : Marshal.AllocHGlobal(incoming.Data.Length);
                var message = new NetsMessage(incoming.MsgType, data, incoming.Data.Length);
                try
                {
                    if (data != IntPtr.Zero)
                    {
                        Marshal.Copy(incoming.Data, 0, data, incoming.Data.Length);
                    }
                    return _callback(incoming.SessionId, message);
                }
                finally
                {
                    message.ResetNativeData();
                    if (data != IntPtr.Zero)
                    {
                        Marshal.FreeHGlobal(data);
                    }
                }
            }

            private void tick(object state)
            {
                Session[] sessions;
                lock (_sessions)
                {
                    sessions = _sessions.Values.ToArray();
                }
                foreach (Connection connection in sessions.OfType<Connection>())
                {
                    connection.Tick();
                }
            }
        }

        private abstract class Session
        {
            protected Session(Subsystem owner, uint id)
            {
                Owner = owner;
                Id = id;
            }

            public Subsystem Owner { get; private set; }

            public uint Id { get; private set; }

            public abstract void Close(NetsDisconnectCode disconnectCode);
        }

        private sealed class Listener : Session
        {
            private readonly TcpListener _listener;

            public Listener(Subsystem owner, uint id, TcpListener listener)
                : base(owner, id)
            {
                _listener = listener;
            }

            public void AcceptConnections()
            {
                try
                {
                    while (true)
                    {
                        TcpClient client = _listener.AcceptTcpClient();
                        var connection = new Connection(Owner, newSessionId(), client);
                        startThread("NETS session " + connection.Id, () => connection.Run(() => connection.Accept(this)));
                    }
                }
                catch (SocketException)
                {
                    // the listener was stopped
                }
                catch (ObjectDisposedException)
                {
                }
            }

            public override void Close(NetsDisconnectCode disconnectCode)
            {
                _listener.Stop();
            }
        }

        private sealed class Connection : Session
        {
            private readonly object _sync = new object();
            private readonly List<byte[]> _pending = new List<byte[]>();
            private TcpClient _client;
            private bool _connected;
            private bool _closed;
            private bool _connInfoSubscribed;
            private long _lastSent;
            private long _lastReceived;

            public Connection(Subsystem owner, uint id, TcpClient accepted)
                : base(owner, id)
            {
                _client = accepted;
            }

            public void Connect(string hostName, int port, uint targetSubsId, uint cookie)
            {
                startThread("NETS session " + Id, () => Run(() =>
                {
                    var client = new TcpClient(AddressFamily.InterNetwork);
                    lock (_sync)
                    {
                        if (_closed)
                        {
                            client.Close();
                            return false;
                        }
                        _client = client;
                    }
                    client.Connect(hostName, port);
                    var hello = new byte[12];
                    BitConverter.GetBytes(targetSubsId).CopyTo(hello, 0);
                    BitConverter.GetBytes(cookie).CopyTo(hello, 4);
                    BitConverter.GetBytes(Owner.Group.SecurityId).CopyTo(hello, 8);
                    write(FRAME_HELLO, hello);

                    byte[] answer;
                    int kind = read(out answer);
                    if (kind == FRAME_REFUSE)
                    {
                        lose((NetsErrorCode)BitConverter.ToInt32(answer, 0), NetsDisconnectCode.Normal, hostName + ":" + port + " refused the session");
                        return false;
                    }
                    if (kind != FRAME_ACCEPT)
                    {
                        throw new IOException("Unexpected answer to the session request.");
                    }
                    Owner.Log(LogSeverity.Info, string.Format("Session {0} connected to {1}:{2}.", Id, hostName, port));
                    return true;
                }));
            }

            // Server side of the handshake: the peer names the subsystem it wants.
            public bool Accept(Listener listener)
            {
                byte[] hello;
                if (read(out hello) != FRAME_HELLO || hello.Length != 12)
                {
                    throw new IOException("Unexpected session request.");
                }
                uint targetSubsId = BitConverter.ToUInt32(hello, 0);
                if (targetSubsId != Owner.Id)
                {
                    write(FRAME_REFUSE, BitConverter.GetBytes((int)NetsErrorCode.SubsystemNotFound));
                    return false;
                }

                var peer = (IPEndPoint)_client.Client.RemoteEndPoint;
                if (!Owner.Add(this))
                {
                    return false;
                }
                write(FRAME_ACCEPT, new byte[0]);
                Owner.Post(listener.Id, NetsMsgType.SESSION_ACCEPTED, toBytes(new NETS_ConnectedData
                {
                    nSubsID = (int)targetSubsId,
                    dwExtra = BitConverter.ToUInt32(hello, 4),
                    securityID = BitConverter.ToUInt32(hello, 8),
                    sessionID = Id,
                    dwPeerExternalIP = toNativeAddress(peer.Address),
                    dwPeerInternalIP = toNativeAddress(peer.Address),
                    nPeerPortNumber = (uint)peer.Port
                }));
                return true;
            }

            // Runs the handshake, then receives until the connection ends.
            public void Run(Func<bool> handshake)
            {
                bool connected = false;
                try
                {
                    if (!handshake())
                    {
                        closeSocket();
                        return;
                    }
                    onConnected();
                    connected = true;
                    while (true)
                    {
                        byte[] data;
                        int kind = read(out data);
                        Interlocked.Exchange(ref _lastReceived, DateTime.UtcNow.ToFileTimeUtc());
                        if (kind >= NetsMsgType.MIN && kind <= NetsMsgType.MAX)
                        {
                            Owner.Post(Id, kind, data);
                        }
                        else if (kind == FRAME_CLOSE)
                        {
                            lose(NetsErrorCode.SessionClosedByPeer, (NetsDisconnectCode)BitConverter.ToInt32(data, 0), "the peer closed the session");
                            return;
                        }
                        else if (kind != FRAME_KEEPALIVE)
                        {
                            throw new IOException("Unexpected frame " + kind + ".");
                        }
                    }
                }
                catch (Exception ex) when (isConnectionError(ex))
                {
                    lose(connected ? NetsErrorCode.ConnectionLost : NetsErrorCode.ConnectFailed, NetsDisconnectCode.Normal, ex.Message);
                }
            }

            public NetsErrorCode Send(int msgType, byte[] data)
            {
                lock (_sync)
                {
                    if (_closed)
                    {
                        return NetsErrorCode.ConnectionLost;
                    }
                    if (!_connected)
                    {
                        _pending.Add(frame(msgType, data));
                        return NetsErrorCode.Success;
                    }
                    try
                    {
                        writeFrame(frame(msgType, data));
                        return NetsErrorCode.Success;
                    }
                    catch (Exception ex) when (isConnectionError(ex))
                    {
                        return NetsErrorCode.ConnectionLost;
                    }
                }
            }

            public void SubscribeConnInfo(bool subscribe)
            {
                _connInfoSubscribed = subscribe;
                postConnInfo();
            }

            public void Tick()
            {
                lock (_sync)
                {
                    if (_connected && !_closed && DateTime.UtcNow.ToFileTimeUtc() - Interlocked.Read(ref _lastSent) >= TimeSpan.TicksPerMillisecond * TICK_INTERVAL)
                    {
                        tryWrite(FRAME_KEEPALIVE, new byte[0]);
                    }
                }
                if (_connInfoSubscribed)
                {
                    postConnInfo();
                }
            }

            public override void Close(NetsDisconnectCode disconnectCode)
            {
                lock (_sync)
                {
                    if (_closed)
                    {
                        return;
                    }
                    _closed = true;
                    if (_connected)
                    {
                        _connected = false;
                        tryWrite(FRAME_CLOSE, BitConverter.GetBytes((int)disconnectCode));
                    }
                }
                closeSocket();
            }

            private void onConnected()
            {
                lock (_sync)
                {
                    if (_closed)
                    {
                        return;
                    }
                    long now = DateTime.UtcNow.ToFileTimeUtc();
                    Interlocked.Exchange(ref _lastReceived, now);
                    Interlocked.Exchange(ref _lastSent, now);
                    _client.NoDelay = true;
                    _client.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.KeepAlive, Owner.Group.KeepAlive);
                    _connected = true;
                    foreach (byte[] pending in _pending)
                    {
                        writeFrame(pending);
                    }
                    _pending.Clear();
                }
                if (_connInfoSubscribed)
                {
                    postConnInfo();
                }
            }

            // The connection failed or the peer went: the session gets ERROR and keeps no connection.
            private void lose(NetsErrorCode errorCode, NetsDisconnectCode disconnectCode, string reason)
            {
                lock (_sync)
                {
                    if (_closed)
                    {
                        return;
                    }
                    _closed = true;
                    _connected = false;
                }
                closeSocket();
                Owner.Log(LogSeverity.Warning, string.Format("Session {0}: {1} ({2}).", Id, errorCode, reason));
                Owner.Post(Id, NetsMsgType.ERROR, toBytes(new NETS_ErrorData { nErrorCode = (int)errorCode, nDisconnectCode = (int)disconnectCode }));
            }

            private void postConnInfo()
            {
                bool connected;
                lock (_sync)
                {
                    connected = _connected && !_closed;
                }
                Owner.Post(Id, NetsMsgType.CONN_INFO, toBytes(new NETS_ConnInfoData
                {
                    bConnected = connected ? 1 : 0,
                    ftLastSent = Interlocked.Read(ref _lastSent),
                    ftLastReceived = Interlocked.Read(ref _lastReceived)
                }));
            }

            private void closeSocket()
            {
                TcpClient client;
                lock (_sync)
                {
                    client = _client;
                }
                if (client != null)
                {
                    client.Close();
                }
            }

            private static byte[] frame(int kind, byte[] data)
            {
                var frame = new byte[8 + data.Length];
                BitConverter.GetBytes(kind).CopyTo(frame, 0);
                BitConverter.GetBytes(data.Length).CopyTo(frame, 4);
                data.CopyTo(frame, 8);
                return frame;
            }

            private void write(int kind, byte[] data)
            {
                writeFrame(frame(kind, data));
            }

            private void tryWrite(int kind, byte[] data)
            {
                try
                {
                    write(kind, data);
                }
                catch (Exception ex) when (isConnectionError(ex))
                {
                    // the receiving thread reports the connection lost
                }
            }

            private void writeFrame(byte[] frame)
            {
                _client.GetStream().Write(frame, 0, frame.Length);
                Interlocked.Exchange(ref _lastSent, DateTime.UtcNow.ToFileTimeUtc());
            }

            private int read(out byte[] data)
            {
                Stream stream = _client.GetStream();
                byte[] header = readExactly(stream, 8);
                int length = BitConverter.ToInt32(header, 4);
                if (length < 0 || length > MAX_FRAME_LENGTH)
                {
                    throw new IOException("Frame length " + length + " is out of range.");
                }
                data = readExactly(stream, length);
                return BitConverter.ToInt32(header, 0);
            }

            private static byte[] readExactly(Stream stream, int count)
            {
                var bytes = new byte[count];
                for (int offset = 0; offset < count; )
                {
                    int read = stream.Read(bytes, offset, count - offset);
                    if (read == 0)
                    {
                        throw new EndOfStreamException("The peer closed the connection.");
                    }
                    offset += read;
                }
                return bytes;
            }
        }
    }
}
