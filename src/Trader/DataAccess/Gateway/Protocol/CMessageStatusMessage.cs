/*
 * Request that reports a client message as read at a given time, by setting a
 * GatewayClientMessageStatus as the outgoing item.
 */
using System;

namespace QUAREVIA.Trader.DataAccess.Gateway.Protocol
{
    public sealed class CMessageStatusMessage : GatewayRequestMessage
    {
        /// <summary>Client message ID</summary>
        public readonly int Id;

        /// <summary>CMessageStatus message constructor</summary>
        /// <param name="id">Valid Gateway Message ID</param>
        /// <param name="readTime"></param>
        /// <exception cref="ArgumentException">id == 0</exception>
        public CMessageStatusMessage(int id, DateTime readTime)
        {
            // Zero is refused; ClientMessageData maps a missing message ID to 0, so such messages
            // cannot be acknowledged here.
            if (id == 0)
                throw new ArgumentException("Valid Gateway Message ID should be specified", "id");
            Id = id;
            var gwClientMessageStatus = new GatewayClientMessageStatus { Id = id.ToString(), Read = readTime.ToGatewayString() };

            ClientToServerItem = gwClientMessageStatus;
        }
    }
}
