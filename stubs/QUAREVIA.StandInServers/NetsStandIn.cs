// Stand-in: the NETS server side of the trading platform's servers (gateway, IMS): a listening session of the server's
// subsystem on 127.0.0.1 that accepts the clients' sessions and passes their payloads, by payload type, to the server.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net;
using System.Threading;
using QUAREVIA.DotNets;
using QUAREVIA.DotNets.Payload;

namespace QUAREVIA.StandInServers
{
    public abstract class NetsStandIn : IDisposable, INetsSessionEventSink
    {
        private readonly object _sync = new object();
        private readonly int _subsystemId;
        private NetsGroup _group;
        private NetsSubsystem _subsystem;
        private ManualResetEvent _stopped;

        protected NetsStandIn(int port, int subsystemId)
        {
            Port = port;
            _subsystemId = subsystemId;
        }

        public int Port { get; private set; }

        /// <summary>
        /// Listens on the port (again after <see cref="Stop"/>); a port 0 is a free port, another one if it is taken before it is bound.
        /// </summary>
        public void Start()
        {
            lock (_sync)
            {
                if (_subsystem != null)
                {
                    return;
                }
                bool freePort = Port == 0;
                while (true)
                {
                    if (freePort)
                    {
                        Port = StandInHost.FreePort();
                    }
                    try
                    {
                        listen();
                        return;
                    }
                    catch (NetsException ex) when (freePort && ex.ErrorCode == NetsErrorCode.AddressInUse)
                    {
                    }
                }
            }
        }

        private void listen()
        {
            string name = GetType().Name + " " + Port.ToString(CultureInfo.InvariantCulture);
            _group = new NetsGroup(name + " " + Guid.NewGuid(), NetsGroupOptions.InitLocal, 0, new Dictionary<string, string>());
            _group.Log += (severity, text) =>
            {
                if (severity == LogSeverity.Error)
                {
                    Console.Error.WriteLine(name + ": " + text);
                }
            };
            try
            {
                _subsystem = _group.CreateSubsystem((uint)_subsystemId, name, NetsNotificationModel.Event, this);
                _subsystem.CreateListeningSession(Port, NetsPortSecurity.NoSecurityChecks, IPAddress.Loopback, new NetsSessionProperties(), this);
            }
            catch (NetsException)
            {
                _group.Close();
                _group = null;
                _subsystem = null;
                throw;
            }
            _stopped = new ManualResetEvent(false);
            NetsSubsystem subsystem = _subsystem;
            ManualResetEvent stopped = _stopped;
            new Thread(() => dispatch(subsystem, stopped)) { IsBackground = true, Name = name }.Start();
        }

        /// <summary>
        /// Stops listening and drops the clients' sessions, as a server that goes down.
        /// </summary>
        public void Stop()
        {
            lock (_sync)
            {
                if (_subsystem == null)
                {
                    return;
                }
                _stopped.Set();
                _subsystem.Close();
                _group.Close();
                _subsystem = null;
                _group = null;
            }
            OnStopped();
        }

        public void Dispose()
        {
            Stop();
        }

        /// <summary>
        /// Sends a payload to a client's session; false when the session is gone.
        /// </summary>
        protected static bool Send(NetsSession session, short payloadType, byte[] data)
        {
            return session.SendMessageNoThrow(new NetsMessage((ushort)payloadType, data)) == NetsErrorCode.Success;
        }

        /// <summary>A payload of a client's session (on the dispatching thread of the stand-in).</summary>
        protected abstract void OnPayload(NetsSession session, short payloadType, byte[] data);

        /// <summary>A client's session ended.</summary>
        protected abstract void OnSessionClosed(NetsSession session);

        /// <summary>The stand-in stopped: all its sessions are gone.</summary>
        protected abstract void OnStopped();

        bool INetsSessionEventSink.OnMessage(NetsSession session, NetsMessage message)
        {
            if (SessionAcceptedMessagePayload.IsValidMessage(message))
            {
                session.Subsystem.AttachSession(new SessionAcceptedMessagePayload(message).SessionID, this);
            }
            else if (message.MsgType < NetsMsgType.NETS_RESERVED)
            {
                OnPayload(session, (short)message.MsgType, message.Data);
            }
            return true;
        }

        void INetsSessionEventSink.OnClose(NetsSession session, NetsError? error)
        {
            OnSessionClosed(session);
        }

        private static void dispatch(NetsSubsystem subsystem, ManualResetEvent stopped)
        {
            try
            {
                WaitHandle[] handles = { subsystem.MessageAvailableHandle, stopped };
                while (WaitHandle.WaitAny(handles) == 0)
                {
                    subsystem.ProcessIncoming();
                }
            }
            catch (ObjectDisposedException)
            {
                // stopped while dispatching
            }
        }
    }
}
