/*
 * Server-to-client message carrying one client notice as a ClientMessageData. A private factory
 * converts the protocol's GatewayClientMessage into this type, and RegisterFactory adds it to the
 * factory table that response decoding consults.
 */
using static QUAREVIA.Trader.DataAccess.Gateway.Protocol.GatewayResponseMessage;
using System;
using System.Collections.Generic;

namespace QUAREVIA.Trader.DataAccess.Gateway.Protocol
{
    public sealed class CMessageMessage : GatewayResponseMessage
    {
        private readonly ClientMessageData _data;

        internal static void RegisterFactory(IDictionary<Type, IGatewayResponseMessageFactory> factories)
        {
            new MessageFactory().Register(factories);
        }

        private CMessageMessage(GatewayClientMessage data)
        {
            // Used only by MessageFactory below, when a server response is decoded into this type.
            _data = new ClientMessageData(data.Id, data.Message.Severity, data.When, data.Expiration, data.From, data.Subject, (string)data.Message, data.ErrorCode);
        }

        /// <summary>
        /// Builds from already parsed data and sets the session id directly.
        /// </summary>
        internal CMessageMessage(int sessionID, ClientMessageData messageData)
        {
            _data = messageData;
            SessionId = sessionID;
        }

        ///<summary>
        /// Client Message Data object for this message
        ///</summary>
        public ClientMessageData MessageData
        {
            get { return _data; }
        }

        private class MessageFactory : GatewayResponseMessageFactoryBase<GatewayClientMessage>
        {
            protected override GatewayResponseMessage GetMessage(GatewayClientMessage data)
            {
                return new CMessageMessage(data);
            }
        }
    }
}
