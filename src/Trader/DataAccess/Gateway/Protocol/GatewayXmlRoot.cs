using System;
using System.Globalization;
using System.Xml.Serialization;

namespace QUAREVIA.Trader.DataAccess.Gateway.Protocol
{
    /// <summary>
    /// Root element (O, order5_0.dtd) of every gateway XML message: a client-to-server or a server-to-client part.
    /// </summary>
    [Serializable]
    [XmlRoot("O")]
    public class GatewayXmlRoot
    {
        /// <summary>
        /// The element name O/C2S or O/S2C follows from the runtime type of Item.
        /// </summary>
        [XmlElement("C2S", typeof(GatewayClientToServer))]
        [XmlElement("S2C", typeof(GatewayServerToClient))]
        public object Item;

        public GatewayXmlRoot()
        {
        }

        /// <summary>
        /// item must be a GatewayClientToServer or a GatewayServerToClient, or serialization fails.
        /// </summary>
        public GatewayXmlRoot(object item)
        {
            Item = item;
        }
    }

    /// <summary>
    /// A request sent to the gateway.
    /// </summary>
    public interface IGatewayRequest
    {
    }

    /// <summary>
    /// A response of the gateway; it tells whether it answers a given request and passes itself to the request's handler.
    /// </summary>
    public interface IGatewayResponse
    {
        /// <returns>true when the response answers the query and the query is complete.</returns>
        bool Match(GatewayQuery request, Action<GatewayQueryResponse> handler);

        /// <returns>true when the response answers the inquiry.</returns>
        bool Match(GatewayCollateralInquiry request, Action<GatewayCollateralReport> handler);
    }

    [Serializable]
    public class GatewayClientToServer
    {
        public abstract class RequestBase : IGatewayRequest
        {
        }

        [XmlAttribute("sessionid")]
        public string SessionId;

        [XmlElement("LOGONCLIENT", typeof(GatewayLogonClient))]
        [XmlElement("LOGOFF", typeof(GatewayLogOff))]
        [XmlElement("ORDERACTION", typeof(GatewayOrderAction))]
        [XmlElement("C2SQUERY", typeof(GatewayQuery))]
        [XmlElement("CMESSAGESTATUS", typeof(GatewayClientMessageStatus))]
        [XmlElement("COLLATERALINQUIRY", typeof(GatewayCollateralInquiry))]
        public RequestBase Item;

        public GatewayClientToServer()
        {
        }

        public GatewayClientToServer(int sessionId, IGatewayRequest request)
        {
            // Invariant culture keeps the session id text independent of the machine's culture.
            SessionId = sessionId.ToString(CultureInfo.InvariantCulture);
            // Throws InvalidCastException for a request that does not derive from RequestBase.
            Item = (RequestBase)request;
        }
    }

    [Serializable]
    public class GatewayServerToClient
    {
        public abstract class ResponseBase : IGatewayResponse
        {
            /// <summary>
            /// Response types that do not override Match never claim a request.
            /// </summary>
            public virtual bool Match(GatewayQuery request, Action<GatewayQueryResponse> handler)
            {
                return false;
            }

            public virtual bool Match(GatewayCollateralInquiry request, Action<GatewayCollateralReport> handler)
            {
                return false;
            }
        }

        [XmlAttribute("sessionid")]
        public string SessionId;

        [XmlElement("LOGONSERVER", typeof(GatewayLogonServer))]
        [XmlElement("LOGOFFACK", typeof(GatewayLogOffAck))]
        [XmlElement("FORCEDLOGOFF", typeof(GatewayForcedLogOff))]
        [XmlElement("ORDEREVENT", typeof(GatewayOrderEvent))]
        [XmlElement("S2CQUERYRESPONSE", typeof(GatewayQueryResponse))]
        [XmlElement("CMESSAGE", typeof(GatewayClientMessage))]
        [XmlElement("ENVCHANGE", typeof(GatewayEnvironmentChange))]
        [XmlElement("COLLATERALREPORT", typeof(GatewayCollateralReport))]
        public ResponseBase Item;
    }

    /// <summary>
    /// Text of a gateway message element (MSG) with its severity.
    /// </summary>
    [Serializable]
    public class GatewayMessageText
    {
        [XmlAttribute("severity")]
        public GatewayMessageSeverity Severity;

        [XmlText]
        public string Text;

        public static implicit operator string(GatewayMessageText message)
        {
            // A missing MSG element converts to null, not to an empty string.
            return message == null ? null : message.Text;
        }
    }

    /// <summary>
    /// Gateway account id element (ACCTID).
    /// </summary>
    [Serializable]
    public class GatewayAccountId
    {
        [XmlAttribute("gwacctid")]
        public string Value;
    }

    /// <summary>
    /// Codes the gateway gives in its messages.
    /// </summary>
    public static class GatewayEnums
    {
        public static class RejectCode
        {
            /// <summary>The order action was not rejected.</summary>
            public const int NoRejects = 0;
        }
    }

    /// <summary>
    /// Conversions between the gateway's text forms of booleans and dates and the .NET ones.
    /// </summary>
    public static class GatewayFormatExtensions
    {
        /// <summary>
        /// Dates are written with exactly three fractional digits and no time-zone offset. Parsing
        /// accepts up to seven optional fractional digits, or a date alone in either layout.
        /// </summary>
        private const string DATE_TIME_FORMAT = "yyyy-MM-ddTHH:mm:ss.fff";
        private static readonly string[] _parsedFormats = { "yyyy-MM-ddTHH:mm:ss.FFFFFFF", "yyyy-MM-dd", "yyyyMMdd" };

        public static bool ToBoolean(this GatewayBoolean value)
        {
            // Any value other than Item1 counts as false.
            return value == GatewayBoolean.Item1;
        }

        public static GatewayBoolean ToGatewayBoolean(this bool value)
        {
            return value ? GatewayBoolean.Item1 : GatewayBoolean.Item0;
        }

        public static string ToGatewayString(this DateTime value)
        {
            return value.ToString(DATE_TIME_FORMAT, CultureInfo.InvariantCulture);
        }

        /// <returns>The date and time, or DateTime.MinValue when the text is empty or not a gateway date.</returns>
        public static DateTime ToGatewayDateTime(this string value)
        {
            DateTime result;
            // Callers cannot tell an absent date from an unparsable one, because both give
            // DateTime.MinValue. A parsed value has DateTimeKind.Unspecified.
            if (string.IsNullOrEmpty(value) ||
                !DateTime.TryParseExact(value, _parsedFormats, CultureInfo.InvariantCulture, DateTimeStyles.None, out result))
            {
                return DateTime.MinValue;
            }
            return result;
        }
    }
}
