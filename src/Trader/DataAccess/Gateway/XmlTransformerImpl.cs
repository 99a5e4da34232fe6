/*
 * Converts between gateway XML text and GatewayXmlRoot objects with one shared XmlSerializer, and
 * turns a decoded root into a typed response message. Decoding unwraps the server-to-client item
 * and parses its session id. It then hands the inner response to a factory chosen by the
 * response's runtime type, from a table filled once in the static constructor.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.Core.Logger;
using QUAREVIA.Trader.DataAccess.Gateway.Protocol;
using static QUAREVIA.Trader.DataAccess.Gateway.Protocol.GatewayResponseMessage;

namespace QUAREVIA.Trader.DataAccess.Gateway
{
    internal sealed class XmlTransformerImpl : IGatewayTransformer
    {
        private static readonly XmlSerializerNamespaces _xmlnsEmpty;
        private static readonly XmlSerializer _xmlSerializer;
        private static readonly IDictionary<Type, IGatewayResponseMessageFactory> _factories;

        static XmlTransformerImpl()
        {
            // An empty prefix mapping keeps XmlSerializer from adding its default xsi and xsd
            // namespace declarations to the output.
            _xmlnsEmpty = new XmlSerializerNamespaces(new[] {new XmlQualifiedName(string.Empty, string.Empty)});
            _xmlSerializer = new XmlSerializer(typeof (GatewayXmlRoot));
            _factories = new Dictionary<Type, IGatewayResponseMessageFactory>();

            // Each message type adds its factory here; a response type missing from this list
            // decodes to null.
            LogonAckMessage.RegisterFactory(_factories);
            S2CQueryResponse.RegisterFactory(_factories);
            OrderEventMessage.RegisterFactory(_factories);
            CMessageMessage.RegisterFactory(_factories);
            LogoffAckMessage.RegisterFactory(_factories);
            EnvironmentChangeMessage.RegisterFactory(_factories);
            ForcedLogoffMessage.RegisterFactory(_factories);
        }

        public string SerializeGatewayXmlRoot(GatewayXmlRoot message)
        {
            StringBuilder sb = new StringBuilder();
            using (XmlWriter writer = XmlWriter.Create(sb, new XmlWriterSettings { Indent = false }))
            {
                // Writes the version declaration and a DOCTYPE naming root O and system id
                // order5_0.dtd ahead of the serialized root, with no indentation.
                writer.WriteProcessingInstruction("xml", "version='1.0'");
                writer.WriteDocType("O", null, "order5_0.dtd", null);

                _xmlSerializer.Serialize(writer, message, _xmlnsEmpty);
            }

            return sb.ToString();
        }

        public GatewayXmlRoot DeserializeGatewayXmlRoot(Stream dataStream)
        {
            try
            {
                return _xmlSerializer.Deserialize(dataStream) as GatewayXmlRoot;
            }
            catch (InvalidOperationException e)
            {
                // XmlSerializer reports malformed input as InvalidOperationException; it is logged
                // and turned into null here, while other exception types propagate.
                ComponentHome<ILogger>.GetComponent().Error("Deserialization failed", e);
                return null;
            }
        }

        public GatewayResponseMessage DecodeGatewayXmlRoot(GatewayXmlRoot gatewayXmlRoot)
        {
            if (gatewayXmlRoot == null)
                return null;

            GatewayServerToClient server2Client = gatewayXmlRoot.Item as GatewayServerToClient;
            if (server2Client == null)
            {
                return null;
            }

            // int.Parse throws on a non-numeric session id.
            int sessionID = int.Parse(server2Client.SessionId);
            GatewayServerToClient.ResponseBase responseBase = server2Client.Item;

            IGatewayResponseMessageFactory factory;
            // Lookup uses the exact runtime type, so a subtype of a registered response type finds
            // no factory.
            if (!_factories.TryGetValue(responseBase.GetType(), out factory))
            {
                return null;
            }

            return factory.GetMessage(responseBase, sessionID);
        }

        public GatewayResponseMessage GetMessage(string messageString)
        {
            using (TextReader reader = new StringReader(messageString))
            {
                // Unlike DeserializeGatewayXmlRoot, this does not catch, so malformed text throws
                // to the caller; a result that is not a GatewayXmlRoot decodes to null.
                GatewayXmlRoot gatewayXmlRoot = _xmlSerializer.Deserialize(reader) as GatewayXmlRoot;

                return DecodeGatewayXmlRoot(gatewayXmlRoot);
            }
        }

        public XmlSerializer Serializer
        {
            [DebuggerStepThrough]
            get { return _xmlSerializer; }
        }
    }
}
