/*
 * Exception carrying the NetsErrorCode of a failed NETS call; the two internal factories build the
 * InvalidParameter cases raised when a message's data is already released or does not hold the
 * expected payload.
 */
using System;

namespace QUAREVIA.DotNets
{
    /// <summary>
    /// Failure of a NETS call.
    /// </summary>
    public sealed class NetsException : Exception
    {
        private readonly NetsErrorCode _errorCode;

        /// <summary>
        /// The base message ends with " Error: " and the code's name, so "Send failed." with
        /// ConnectFailed reads "Send failed. Error: ConnectFailed".
        /// </summary>
        public NetsException(string message, NetsErrorCode errorCode)
            : base(message + " Error: " + errorCode)
        {
            _errorCode = errorCode;
        }

        public NetsErrorCode ErrorCode
        {
            get { return _errorCode; }
        }

        internal static NetsException CreateMessageProcessed()
        {
            return new NetsException("The message was already processed: its data is released.", NetsErrorCode.InvalidParameter);
        }

        internal static NetsException CreateWrongPayload(NetsMessage message)
        {
            // The message type is printed as four hex digits.
            return new NetsException(string.Format("Message {0:X4} of {1} bytes does not hold the expected payload.", message.MsgType, message.DataSize),
                NetsErrorCode.InvalidParameter);
        }
    }
}
