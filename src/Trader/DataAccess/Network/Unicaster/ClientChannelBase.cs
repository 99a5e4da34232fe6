/*
 * Base for client channels on a NETS session: it sends typed payloads, keeps subscriber delegates
 * per payload type, and serves as the session's event sink. A subclass binds a session with
 * SetSession. Incoming messages then pass through OnMessage, which drops stale and heartbeat
 * messages, routes connection-info messages to a virtual hook and hands the rest to that type's
 * subscribers. A single lock, the delegate dictionary exposed as SyncRoot, guards sending,
 * subscription changes and session replacement or closing.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using QUAREVIA.DotNets;
using QUAREVIA.DotNets.Payload;
using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.Core.Utility;

namespace QUAREVIA.Trader.DataAccess.Network.Unicaster
{
    internal abstract class ClientChannelBase : IClientChannel, IDisposable, INetsSessionEventSink
    {
        /// <summary>
        /// Messages of this type are swallowed in OnMessage before any payload parsing.
        /// </summary>
        private const int HEART_BEAT = 61438;

        /// <summary>
        /// Maps each payload type to a multicast delegate, ordered by KeysComparer and presized
        /// with EnumHelper&lt;PayloadDataType&gt;.Size; a key may hold null once its last
        /// subscriber leaves.
        /// </summary>
        private readonly IDictionary<PayloadDataType, Action<PayloadBase>> _delegates =
            new SortedList<PayloadDataType, Action<PayloadBase>>(EnumHelper<PayloadDataType>.Size, new KeysComparer());

        private NetsSession _netsSession;

        /// <summary>
        /// Returns true without sending when canSkipNetsMessage holds, so true does not prove
        /// delivery; otherwise the type is narrowed to ushort for the message.
        /// </summary>
        public bool Send(PayloadDataType payloadType, byte[] payloadData)
        {
            if (canSkipNetsMessage(_netsSession))
            {
                return true;
            }

            lock (SyncRoot)
            {
                return Send(new NetsMessage((ushort)payloadType, payloadData));
            }
        }

        /// <summary>
        /// Takes no lock and makes no skip check, and needs a session already set; it returns true
        /// only when SendMessageNoThrow reports Success.
        /// </summary>
        protected bool Send(NetsMessage netsMessage)
        {
            return _netsSession.SendMessageNoThrow(netsMessage) == NetsErrorCode.Success;
        }

        [DebuggerStepThrough]
        public void Subscribe(PayloadDataType payloadDataType, Action<PayloadBase> subscriber)
        {
            lock (SyncRoot)
            {
                Action<PayloadBase> existing;
                _delegates.TryGetValue(payloadDataType, out existing);
                // Removing every copy before combining keeps a subscriber listed once, at the end,
                // however often it subscribes; a missing key yields null, and Combine(null, s) is
                // just s.
                Action<PayloadBase> withoutSubscriber = (Action<PayloadBase>)Delegate.RemoveAll(existing, subscriber);
                _delegates[payloadDataType] = (Action<PayloadBase>)Delegate.Combine(withoutSubscriber, subscriber);
            }
        }

        [DebuggerStepThrough]
        public void Unsubscribe(PayloadDataType payloadDataType, Action<PayloadBase> subscriber)
        {
            lock (SyncRoot)
            {
                Action<PayloadBase> existing;
                _delegates.TryGetValue(payloadDataType, out existing);
                // Delegate.Remove drops only the last occurrence; when none remain, the key stays
                // with a null value, which tryGetHandler treats as no handler.
                _delegates[payloadDataType] = (Action<PayloadBase>)Delegate.Remove(existing, subscriber);
            }
        }

        public bool HasValidSession
        {
            [DebuggerStepThrough]
            get { return _netsSession != null && _netsSession.IsValid; }
        }

        public object SyncRoot
        {
            [DebuggerStepThrough]
            get { return _delegates; }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected void CloseSession()
        {
            CloseSession(NetsDisconnectCode.Normal);
        }

        protected void CloseSession(NetsDisconnectCode disconnectCode)
        {
            lock (SyncRoot)
            {
                if (HasValidSession)
                {
                    _netsSession.Close(disconnectCode);
                }
            }
        }

        protected void SetSession(NetsSession netsSession)
        {
            lock (SyncRoot)
            {
                _netsSession = netsSession;
            }
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                CloseSession();
            }
        }

        bool INetsSessionEventSink.OnMessage(NetsSession session, NetsMessage message)
        {
            if (canSkipNetsMessage(session))
            {
                return true;
            }

            // Heartbeats are consumed here and never reach subscribers.
            if (message.MsgType == HEART_BEAT)
            {
                return true;
            }

            if (ConnInfoMessagePayload.IsValidMessage(message))
            {
                OnConnectionInformationReceived(new ConnInfoMessagePayload(message));
                return true;
            }

            // The type goes through short to match the short-based key ordering; a type with no
            // handler is dropped, and the handler is read under the lock but invoked after it is
            // released.
            PayloadDataType payloadDataType = (PayloadDataType)(short)message.MsgType;
            Action<PayloadBase> handler;
            if (tryGetHandler(payloadDataType, out handler))
            {
                handler(new PayloadBase(payloadDataType, message.Data));
            }

            return true;
        }

        void INetsSessionEventSink.OnClose(NetsSession session, NetsError? error)
        {
            if (canSkipNetsMessage(session))
            {
                return;
            }

            OnNetsSessionClosed(error);
        }

        protected virtual void OnNetsSessionClosed(NetsError? netsError)
        {
        }

        protected virtual void OnConnectionInformationReceived(ConnInfoMessagePayload connInfoMessagePayload)
        {
        }

        /// <summary>
        /// When Send calls this, session is the current one, so only the lifecycle and null checks
        /// matter; for callbacks, a message from a replaced session fails the ReferenceEquals test.
        /// </summary>
        private bool canSkipNetsMessage(NetsSession session)
        {
            return !ComponentHome<IFrameworkLifecycle>.GetComponent().IsWorking
                || !ReferenceEquals(_netsSession, session)
                || _netsSession == null;
        }

        private bool tryGetHandler(PayloadDataType payloadDataType, out Action<PayloadBase> handler)
        {
            lock (SyncRoot)
            {
                return _delegates.TryGetValue(payloadDataType, out handler) && handler != null;
            }
        }

        private class KeysComparer : IComparer<PayloadDataType>
        {
            public int Compare(PayloadDataType x, PayloadDataType y)
            {
                if (x == y)
                {
                    return 0;
                }

                // x == y was handled above, so <= acts as < here; for example, 5 against 7 gives
                // -1.
                return (short)x <= (short)y ? -1 : 1;
            }
        }
    }
}
