using System;

namespace QUAREVIA.Trader.DataAccess.Gateway.Protocol
{
    /// <summary>
    /// Client message data
    /// </summary>
    public struct ClientMessageData
    {
        /// <summary>
        /// Client message ID
        /// </summary>
        public int Id;
        /// <summary>
        /// Client message severity
        /// </summary>
        public MessageSeverity Severity;
        /// <summary>
        /// Client message Send Time
        /// </summary>
        public DateTime SendTime;
        /// <summary>
        /// Client message Expiration time
        /// </summary>
        public DateTime ExpirationTime;
        /// <summary>
        /// Client message source
        /// </summary>
        public string Source;
        /// <summary>
        /// Client message subject
        /// </summary>
        public string Subject;
        /// <summary>
        /// Client message body
        /// </summary>
        public string Body;
        /// <summary>
        /// Client message error code
        /// </summary>
        public int ErrorCode;

        /// <summary>
        /// Constructor for ClientMessageData structure
        /// </summary>
        /// <param name="id"></param>
        /// <param name="severity"></param>
        /// <param name="sendTime"></param>
        /// <param name="expirationTime"></param>
        /// <param name="source"></param>
        /// <param name="subject"></param>
        /// <param name="body"></param>
        /// <param name="errorCode"></param>
        public ClientMessageData(int id, MessageSeverity severity, DateTime sendTime, DateTime expirationTime, string source, string subject,  string body, int errorCode)
        {
            // Values are copied without any checks, so an Id of 0 or null text passes straight
            // through.
            Id = id;
            Severity = severity;
            SendTime = sendTime;
            ExpirationTime = expirationTime;
            Source = source;
            Subject = subject;
            Body = body;
            ErrorCode = errorCode;
        }

        /// <summary>
        /// Constructor for ClientMessageData structure
        /// </summary>
        /// <param name="xmlId"></param>
        /// <param name="xmlSeverity"></param>
        /// <param name="xmlWhen"></param>
        /// <param name="xmlExpiration"></param>
        /// <param name="xmlSource"></param>
        /// <param name="xmlSubject"></param>
        /// <param name="xmlText"></param>
        /// <param name="xmlErrorCode"></param>
        /// <exception cref="ArgumentException"></exception>
        public ClientMessageData(string xmlId, GatewayMessageSeverity xmlSeverity, string xmlWhen, string xmlExpiration,
            string xmlSource, string xmlSubject, string xmlText, string xmlErrorCode)
        {
            // int.MinValue is taken as "no ID" and folded to 0, so a message whose real ID is
            // int.MinValue also ends up with 0.
            Id = GatewayUtilities.ConvertIntFromGWFormatOptional(xmlId);
            if (Id == int.MinValue)
                Id = 0; // A message without ID. Should be delivered once.

            // Each gateway severity is mapped explicitly; any value not listed throws
            // ArgumentException rather than falling back to a default severity.
            switch (xmlSeverity)
            {
                case GatewayMessageSeverity.Error:
                    Severity = MessageSeverity.Error;
                    break;
                case GatewayMessageSeverity.Info:
                    Severity = MessageSeverity.Info;
                    break;
                case GatewayMessageSeverity.Log:
                    Severity = MessageSeverity.Log;
                    break;
                case GatewayMessageSeverity.Warning:
                    Severity = MessageSeverity.Warning;
                    break;
                default:
                    throw new ArgumentException("Unknown Client Message severity");
            }
            SendTime = GatewayUtilities.ConvertDateTimeFromGWFormat(xmlWhen);
            ExpirationTime = xmlExpiration.ToGatewayDateTime();
            // Source, Subject and Body are copied as raw text with no null or length check.
            Source = xmlSource;
            Subject = xmlSubject;
            Body = xmlText;

            // The same folding as Id: a missing error code reads as 0 and cannot be told apart
            // from an explicit 0.
            ErrorCode = GatewayUtilities.ConvertIntFromGWFormatOptional(xmlErrorCode);
            if (ErrorCode == int.MinValue)
                ErrorCode = 0;
        }

    }
}
