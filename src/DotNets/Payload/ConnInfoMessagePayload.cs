using System;
using QUAREVIA.DotNets.Native;

namespace QUAREVIA.DotNets.Payload
{
    /// <summary>
    /// Wrapper for native object CONN_INFO message data, the answer to GET_CONN_INFO.
    /// </summary>
    public class ConnInfoMessagePayload
    {
        /// <summary>
        /// The constructor checks only the payload size, not the type, so call this first.
        /// </summary>
        public static bool IsValidMessage(NetsMessage msg) { return msg.MsgType == NetsMsgType.CONN_INFO; }

        private readonly NETS_ConnInfoData _nativeData;

        public unsafe ConnInfoMessagePayload(NetsMessage msg)
        {
            NETS_ConnInfoData data;
            // Throws NetsException unless the payload is exactly sizeof(NETS_ConnInfoData) bytes.
            msg.UnsafeFillPayload(sizeof(NETS_ConnInfoData), &data);
            _nativeData = data;
        }

        /// <summary>
        /// True while the connection of the session is up.
        /// </summary>
        public bool IsConnected { get { return _nativeData.bConnected != 0; } }

        /// <summary>
        /// When a message was last received on the connection (UTC).
        /// </summary>
        public DateTime LastReceivedTime { get { return DateTime.FromFileTimeUtc(_nativeData.ftLastReceived); } }
    }
}
