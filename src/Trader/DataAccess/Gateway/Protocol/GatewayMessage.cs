/*
 * Base types for both directions of the gateway protocol. A request puts its payload into
 * ClientToServerItem, and CreateDoc wraps it with the session id in an XML root. A response is
 * produced by a per-payload-type factory, looked up in a table keyed by the payload's type.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace QUAREVIA.Trader.DataAccess.Gateway.Protocol
{
    public abstract class GatewayRequestMessage
    {
        public int SessionId;
        protected GatewayClientToServer.RequestBase ClientToServerItem;

        /// <summary>
        /// Subclasses must assign ClientToServerItem before calling this. The session id is written
        /// as an invariant-culture decimal string, so 42 becomes "42".
        /// </summary>
        protected virtual GatewayXmlRoot CreateDoc()
        {
            var clientToServer = new GatewayClientToServer();

            clientToServer.SessionId = SessionId.ToString(CultureInfo.InvariantCulture);
            clientToServer.Item = ClientToServerItem;

            return new GatewayXmlRoot{ Item = clientToServer as object };
        }

        /// <summary>
        /// Builds a new document on each call, so changes made to the message between calls are
        /// included.
        /// </summary>
        public GatewayXmlRoot GetXmlRoot()
        {   
            return CreateDoc();
        }
    }

    public abstract class GatewayResponseMessage
    {
        public int SessionId;

        public byte[] RawData { get; set; }

        public interface IGatewayResponseMessageFactory
        {
            void Register(IDictionary<Type, IGatewayResponseMessageFactory> factoryList);

            GatewayResponseMessage GetMessage(object payload, int sessionId);
        }
        protected abstract class GatewayResponseMessageFactoryBase<T> : IGatewayResponseMessageFactory
            where T : class
        {
            abstract protected GatewayResponseMessage GetMessage( T data );

            public void Register( IDictionary<Type, IGatewayResponseMessageFactory> factoryList )
            {
                factoryList.Add( typeof( T ), this );
            }

            /// <summary>
            /// A payload of another type gives null rather than an exception; a built message is
            /// stamped with the caller's session id.
            /// </summary>
            GatewayResponseMessage IGatewayResponseMessageFactory.GetMessage(object payload, int sessionId)
            {
                T data = payload as T;
                if( data == null )
                    return null;

                
                GatewayResponseMessage msg = GetMessage( data );
                if( msg != null )
                    msg.SessionId = sessionId;

                return msg;
            }
        }
    }
}
