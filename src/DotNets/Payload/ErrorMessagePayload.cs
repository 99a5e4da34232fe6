using QUAREVIA.DotNets.Native;

namespace QUAREVIA.DotNets.Payload
{
    /// <summary>
    /// Wrapper for native object ERROR message data: the session failed or its peer closed it.
    /// </summary>
    public class ErrorMessagePayload
    {
        /// <summary>
        /// The constructor checks only the payload size, not the type, so call this first.
        /// </summary>
        public static bool IsValidMessage(NetsMessage msg) { return msg.MsgType == NetsMsgType.ERROR; }

        private readonly NETS_ErrorData _nativeData;

        public unsafe ErrorMessagePayload(NetsMessage msg)
        {
            NETS_ErrorData data;
            // Throws NetsException unless the payload is exactly 8 bytes.
            msg.UnsafeFillPayload(sizeof(NETS_ErrorData), &data);
            _nativeData = data;
        }

        /// <summary>
        /// The error of the session.
        /// </summary>
        public NetsError NetsError { get { return new NetsError((NetsErrorCode)_nativeData.nErrorCode, (NetsDisconnectCode)_nativeData.nDisconnectCode); } }
    }
}
