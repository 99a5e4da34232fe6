/*
 * Server side of one accepted connection. The constructor attaches the accepted session to the
 * subsystem with this channel as sink. With auto-close on, it subscribes to connection info, so a
 * later disconnected report closes the session with Exit. Session closure is surfaced through
 * ChannelClosed.
 */
using System;
using System.Diagnostics;
using QUAREVIA.DotNets;
using QUAREVIA.DotNets.Payload;

namespace QUAREVIA.Trader.DataAccess.Network.Unicaster
{
    internal sealed class InboundChannelImpl : ClientChannelBase, IInboundChannel
    {
        private readonly SessionAcceptedMessagePayload _sessionAcceptedMessage;

        public InboundChannelImpl(SessionAcceptedMessagePayload sessionAcceptedMessage, NetsSubsystem netsSubsystem, bool autoCloseInboundChannel)
        {
            _sessionAcceptedMessage = sessionAcceptedMessage;
            // The session must be set before the Send below, which uses it with no null or skip
            // check.
            SetSession(netsSubsystem.AttachSession(sessionAcceptedMessage.SessionID, this));

            if (autoCloseInboundChannel)
            {
                Send(NetsMessageCreator.CreateGetConnInfoMessage(NetsMessageCreator.ConnInfoMode.Subscribe));
            }
        }

        public bool IsIpcChannel
        {
            [DebuggerStepThrough]
            get { return _sessionAcceptedMessage.IsIPC; }
        }

        public uint ChannelId
        {
            [DebuggerStepThrough]
            get { return _sessionAcceptedMessage.SessionID; }
        }

        public event Action<IInboundChannel> ChannelClosed;

        protected override void OnNetsSessionClosed(NetsError? netsError)
        {
            // The handler is copied to a local so the null check and the call see the same
            // delegate.
            Action<IInboundChannel> handler = ChannelClosed;
            if (handler != null)
            {
                handler(this);
            }
        }

        protected override void OnConnectionInformationReceived(ConnInfoMessagePayload connInfoMessagePayload)
        {
            // Only a disconnected report acts; connected reports are ignored.
            if (connInfoMessagePayload.IsConnected)
            {
                return;
            }

            CloseSession(NetsDisconnectCode.Exit);
        }

        public void Close(NetsDisconnectCode code)
        {
            CloseSession(code);
        }
    }
}
