/*
 * Declares the XML shapes of the logon exchange, which XmlSerializer reads and writes. The client
 * sends a GatewayLogonClient request holding the step it is at, and the server answers with a
 * GatewayLogonServer. That answer holds password requests, an agreement request, the logon result
 * or a password change result. Members left null are not written, so a message carries only the
 * parts that were set. Password requests and responses share a requestid attribute, and PARAM
 * name-value pairs appear under encodings on both sides. Logoff, its acknowledgement, forced
 * logoff and gateway client messages with their read status share the same request and response
 * bases.
 */
using System;
using System.Xml.Serialization;

namespace QUAREVIA.Trader.DataAccess.Gateway.Protocol
{
    // Logon, password and logoff messages.

    [Serializable]
    public class GatewayLogonClient : GatewayClientToServer.RequestBase
    {
        [XmlElement("LOGONINIT")]
        public GatewayLogonInit LogonInit;

        /// <summary>
        /// An array under XmlElement: one PASSWORDRESPONSE element is written per item, with no
        /// wrapping element, and null writes none.
        /// </summary>
        [XmlElement("PASSWORDRESPONSE")]
        public GatewayPasswordResponse[] PasswordResponse;

        [XmlElement("LOGONABORT")]
        public GatewayLogonAbort LogonAbort;

        /// <summary>
        /// The acceptance type has no members, so setting this field writes an empty
        /// TRADERAGREEMENTACCEPTANCE element whose presence is the whole content.
        /// </summary>
        [XmlElement("TRADERAGREEMENTACCEPTANCE")]
        public GatewayTraderAgreementAcceptance TraderAgreementAcceptance;

        [XmlElement("PASSWORDCHANGEINIT")]
        public GatewayPasswordChangeInit PasswordChangeInit;

        [XmlElement("PASSWORDCHANGEABORT")]
        public GatewayPasswordChangeAbort PasswordChangeAbort;
    }

    [Serializable]
    public class GatewayLogonInit
    {
        [XmlElement("SRC")]
        public SRCType Source;

        /// <summary>
        /// Repeated ENVSUBSCRIBE elements, one per item; a null array writes none.
        /// </summary>
        [XmlElement("ENVSUBSCRIBE")]
        public GatewayEnvSubscribeType[] GatewayEnvSubscribeTypes;

        /// <summary>
        /// String attributes in this class left null are omitted from the output, and an absent
        /// attribute reads back as null.
        /// </summary>
        [XmlAttribute("clienttype")]
        public string ClientType;

        [XmlAttribute("clientversion")]
        public string ClientVersion;

        [XmlAttribute("plname")]
        public string PrivateLabelName;

        [XmlAttribute("autosubscribe")]
        public GatewayBoolean AutoSubscribe;

        [XmlAttribute("dropconcurrent")]
        public GatewayBoolean DropConcurentSession;

        [XmlAttribute("fingerprint")]
        public string Fingerprint;

        [XmlAttribute("os")]
        public string OperatingSystem;

        [XmlAttribute("devicemodel")]
        public string DeviceModel;
    }

    /// <summary>
    /// Source of a logon or an order: the user and the client.
    /// </summary>
    [Serializable]
    public class SRCType
    {
        [XmlAttribute("username")]
        public string UserName;

        [XmlAttribute("cqgid")]
        public string QuareviaId;

        [XmlAttribute("clientid")]
        public string ClientId;
    }

    [Serializable]
    public class GatewayEnvSubscribeType
    {
        [XmlAttribute("type")]
        public string ChangeType;
    }

    [Serializable]
    public class GatewayLogonAbort
    {
        [XmlAttribute("comments")]
        public string Comments;
    }

    /// <summary>
    /// No members: an instance serializes to an empty element, and reading one gives a non-null
    /// object.
    /// </summary>
    [Serializable]
    public class GatewayTraderAgreementAcceptance
    {
    }

    /// <summary>
    /// Empty like the agreement acceptance; only the presence of PASSWORDCHANGEINIT is carried.
    /// </summary>
    [Serializable]
    public class GatewayPasswordChangeInit
    {
    }

    [Serializable]
    public class GatewayPasswordChangeAbort
    {
        [XmlAttribute("comments")]
        public string Comments;
    }

    /// <summary>
    /// The client's answer to one password request, tied to it by the same requestid attribute name
    /// that GatewayPasswordRequest uses.
    /// </summary>
    [Serializable]
    public class GatewayPasswordResponse
    {
        [XmlAttribute("requestid")]
        public string RequestId;

        [XmlAttribute("encoding")]
        public string EncodingType;

        [XmlAttribute("password")]
        public string Password;

        /// <summary>
        /// Reuses GatewayEncodingParameter, the same type the server side uses under ENCODING.
        /// </summary>
        [XmlElement("PARAM")]
        public GatewayEncodingParameter[] EncodingParameters;
    }

    /// <summary>
    /// One name-value pair, shared by ENCODING on the server side and PASSWORDRESPONSE on the
    /// client side.
    /// </summary>
    [Serializable]
    public class GatewayEncodingParameter
    {
        [XmlAttribute("name")]
        public string Name;

        [XmlAttribute("value")]
        public string Value;
    }

    [Serializable]
    public class GatewayLogOff : GatewayClientToServer.RequestBase
    {
    }

    [Serializable]
    public class GatewayLogonServer : GatewayServerToClient.ResponseBase
    {
        /// <summary>
        /// Several PASSWORDREQUEST elements can arrive in one server message; each becomes one
        /// array item.
        /// </summary>
        [XmlElement("PASSWORDREQUEST")]
        public GatewayPasswordRequest[] PasswordRequest;

        [XmlElement("TRADERAGREEMENTREQUEST")]
        public GatewayTraderAgreementRequest TraderAgreementRequest;

        [XmlElement("LOGONRESULT")]
        public GatewayLogonResult LogonResult;

        [XmlElement("PASSWORDCHANGERESULT")]
        public GatewayPasswordChangeResult PasswordChangeResult;
    }

    [Serializable]
    public class GatewayPasswordRequest
    {
        [XmlAttribute("requestid")]
        public string RequestId;

        [XmlAttribute("type")]
        public GatewayPasswordType PasswordType;

        [XmlAttribute("prompttype")]
        public string UserPromptType;

        [XmlAttribute("prompttypealt")]
        public string UserPromptTypeAlt;

        [XmlAttribute("prompt")]
        public string UserPrompt;

        /// <summary>
        /// The encodings offered for this request, each with its own type, rank and parameters.
        /// </summary>
        [XmlElement("ENCODING")]
        public GatewayEncoding[] GatewayEncodings;
    }

    [Serializable]
    public class GatewayEncoding
    {
        [XmlAttribute("type")]
        public string EncodingType;

        /// <summary>
        /// Rank stays the raw attribute text; nothing in this type parses or sorts it.
        /// </summary>
        [XmlAttribute("rank")]
        public string PriorityRank;

        [XmlElement("PARAM")]
        public GatewayEncodingParameter[] GatewayEncodingParameters;
    }

    [Serializable]
    public class GatewayTraderAgreementRequest
    {
        [XmlAttribute("url")]
        public string Url;
    }

    [Serializable]
    public class GatewayLogonResult
    {
        /// <summary>
        /// Enum and int attributes here are value types with no Specified flag, so they are always
        /// written and keep their zero value when absent on read.
        /// </summary>
        [XmlAttribute("status")]
        public GatewayLogonStatus Status;

        [XmlAttribute("traderid")]
        public string TraderId;

        [XmlAttribute("gwversion")]
        public string GatewayVersion;

        [XmlAttribute("sessiontoken")]
        public string SessionToken;

        [XmlAttribute("locationid")]
        public int LocationId;

        [XmlAttribute("inactivitytimeout")]
        public int InactivityTimeout;

        /// <summary>
        /// Marks whether this result is the last chunk of the logon result.
        /// </summary>
        [XmlAttribute("lastchunk")]
        public GatewayBoolean IsLastChunk;

        [XmlAttribute("msg")]
        public string Message;

        /// <summary>
        /// Repeated FCM elements, one array item each.
        /// </summary>
        [XmlElement("FCM")]
        public GatewayFCM[] FCMs;
    }

    [Serializable]
    public class GatewayPasswordChangeResult
    {
        [XmlAttribute("success")]
        public GatewayBoolean Success;

        [XmlAttribute("msg")]
        public string Message;
    }

    [Serializable]
    public class GatewayLogOffAck : GatewayServerToClient.ResponseBase
    {
        [XmlAttribute("success")]
        public GatewayBoolean Success;

        /// <summary>
        /// The newfqdn attribute text as sent, not parsed.
        /// </summary>
        [XmlAttribute("newfqdn")]
        public string NewFullyQualifiedDomainName;

        [XmlAttribute("msg")]
        public string Message;
    }

    [Serializable]
    public class GatewayForcedLogOff : GatewayServerToClient.ResponseBase
    {
        [XmlAttribute("msg")]
        public string Message;
    }

    /// <summary>
    /// A message of the gateway to the trader (CMESSAGE).
    /// </summary>
    [Serializable]
    public class GatewayClientMessage : GatewayServerToClient.ResponseBase
    {
        [XmlAttribute("id")]
        public string Id;

        /// <summary>
        /// When and Expiration are kept as raw attribute text; no time parsing happens in this
        /// type.
        /// </summary>
        [XmlAttribute("when")]
        public string When;

        [XmlAttribute("expiration")]
        public string Expiration;

        [XmlAttribute("from")]
        public string From;

        [XmlAttribute("subject")]
        public string Subject;

        [XmlAttribute("errorcode")]
        public string ErrorCode;

        /// <summary>
        /// The message body comes as a nested MSG element, not an attribute.
        /// </summary>
        [XmlElement("MSG")]
        public GatewayMessageText Message;
    }

    /// <summary>
    /// Tells the gateway that the trader read a client message.
    /// </summary>
    [Serializable]
    public class GatewayClientMessageStatus : GatewayClientToServer.RequestBase
    {
        [XmlAttribute("id")]
        public string Id;

        /// <summary>
        /// Read is the raw attribute text, unlike the GatewayBoolean fields used elsewhere in this
        /// file.
        /// </summary>
        [XmlAttribute("read")]
        public string Read;
    }
}
