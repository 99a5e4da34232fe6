/*
 * Keeps one table of pending data server requests for all sessions of this kind, keyed by tokens
 * from a shared counter. SendRequest registers each request with a one-shot timer before sending
 * it. Then ProcessDataServerData ends it on a finalizing answer, CancelPendingRequest drops it
 * silently, or expire reports a timeout. Whichever removes the entry first wins, and the others
 * find nothing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using QUAREVIA.Trader.DataAccess.DataServer.Enums;
using QUAREVIA.Trader.DataAccess.DataServer.Protocol;
using QUAREVIA.Trader.DataAccess.SessionManager.Session;

namespace QUAREVIA.Trader.DataAccess.DataServer
{
    /// <summary>
    /// A session with a data server channel that sends requests bound to their answers by tokens. A request
    /// stays pending until its finalizing answer comes, it is cancelled, or its time is up: then the session
    /// reports a <see cref="TimeoutException"/> for it.
    /// </summary>
    internal abstract class BaseDataServerSubSession : BaseLogicalSession
    {
        private static readonly TimeSpan REQUEST_TIMEOUT = TimeSpan.FromSeconds(30);
        /// <summary>
        /// Static, so it is shared by every session; each entry records its session, and answers
        /// match only entries of the receiving session. Guarded by locking the dictionary itself.
        /// </summary>
        private static readonly Dictionary<uint, PendingRequest> _pendingRequests = new Dictionary<uint, PendingRequest>();
        /// <summary>
        /// Incremented atomically, so concurrent senders in any session get distinct tokens; the
        /// int result is cast to uint.
        /// </summary>
        private static int _lastToken;

        protected BaseDataServerSubSession(string systemNameResourceId)
            : base(systemNameResourceId)
        {
        }

        public event EventHandler<ClientResponseEventArgs<IDataServerData[]>> DataServerMessageReceived;

        /// <summary>
        /// Raises no event, so neither an answer nor a timeout is later tied to this request; an
        /// unknown or already ended token is ignored.
        /// </summary>
        public static void CancelPendingRequest(uint token)
        {
            PendingRequest pendingRequest;
            lock (_pendingRequests)
            {
                if (!_pendingRequests.TryGetValue(token, out pendingRequest))
                {
                    return;
                }
                _pendingRequests.Remove(token);
            }
            pendingRequest.Timer.Dispose();
        }

        internal uint SendRequest(ClientDataRequestType requestType, params uint[] parameters)
        {
            var request = new DataServerRequest((uint)Interlocked.Increment(ref _lastToken), requestType, parameters);
            lock (_pendingRequests)
            {
                // Registered before sending, so an answer that arrives at once finds its entry;
                // the 30-second timer starts when the entry is built.
                _pendingRequests.Add(request.Token, new PendingRequest(this, request));
            }
            using (var stream = new MemoryStream(request.StructureSize))
            {
                request.Serialize(stream);
                SendToChannel(PayloadTypes[0], stream.ToArray());
            }
            return request.Token;
        }

        /// <summary>
        /// Reports what the data server sent, with the pending request of the first message (none for messages
        /// the server sends on its own); finalizing messages end their requests.
        /// </summary>
        protected void ProcessDataServerData(IDataServerData[] data)
        {
            PendingRequest pendingRequest = null;
            lock (_pendingRequests)
            {
                foreach (IDataServerData item in data)
                {
                    PendingRequest itemRequest;
                    // Skips messages the server sends on its own, ended requests and requests of
                    // other sessions.
                    if (!_pendingRequests.TryGetValue(item.Token, out itemRequest) || itemRequest.Session != this)
                    {
                        continue;
                    }
                    // Only the first matched request is reported: items with pending tokens 5 and
                    // 6 report request 5, though both end if finalizing.
                    pendingRequest = pendingRequest ?? itemRequest;
                    // A partial answer leaves the timer running, so the request still expires 30
                    // seconds after sending unless a finalizing part comes first.
                    if (item.IsFinalizingResponse)
                    {
                        _pendingRequests.Remove(item.Token);
                        itemRequest.Timer.Dispose();
                    }
                }
            }
            // Raised outside the lock with all the data, matched or not; Request is null when
            // nothing matched.
            raiseDataServerMessageReceived(new ClientResponseEventArgs<IDataServerData[]>(pendingRequest == null ? null : pendingRequest.Request, data));
        }

        private void expire(PendingRequest pendingRequest)
        {
            lock (_pendingRequests)
            {
                // Runs on the timer's thread-pool thread; false means an answer or a cancellation
                // removed the entry first, so no timeout is reported.
                if (!_pendingRequests.Remove(pendingRequest.Request.Token))
                {
                    return;
                }
            }
            pendingRequest.Timer.Dispose();
            raiseDataServerMessageReceived(new ClientResponseEventArgs<IDataServerData[]>(pendingRequest.Request,
                new TimeoutException(string.Format("The data server did not answer request {0} ({1}) in {2}.", pendingRequest.Request.Token, pendingRequest.Request.RequestType, REQUEST_TIMEOUT))));
        }

        private void raiseDataServerMessageReceived(ClientResponseEventArgs<IDataServerData[]> args)
        {
            EventHandler<ClientResponseEventArgs<IDataServerData[]>> handler = DataServerMessageReceived;
            if (handler != null)
            {
                handler(this, args);
            }
        }

        private sealed class PendingRequest
        {
            public PendingRequest(BaseDataServerSubSession session, DataServerRequest request)
            {
                Session = session;
                Request = request;
                // The infinite period makes the timer fire only once.
                Timer = new Timer(_ => session.expire(this), null, REQUEST_TIMEOUT, Timeout.InfiniteTimeSpan);
            }

            public BaseDataServerSubSession Session { get; private set; }
            public DataServerRequest Request { get; private set; }
            public Timer Timer { get; private set; }
        }
    }
}
