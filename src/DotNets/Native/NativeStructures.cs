using System;
using System.Runtime.InteropServices;

namespace QUAREVIA.DotNets.Native
{
    /// <summary>
    /// Data of the SESSION_ACCEPTED system message.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct NETS_ConnectedData
    {
        /// <summary>
        /// Field order and widths must match the native data, because UnsafeFillPayload copies the
        /// payload byte for byte into this struct and checks its size against sizeof.
        /// </summary>
        public Int32 bIsIPC;
        public Int32 nSubsID;
        public UInt32 securityID;
        public UInt32 dwExtra;
        public UInt32 sessionID;
        public UInt32 dwPeerExternalIP;
        public UInt32 dwPeerInternalIP;
        public UInt32 nPeerPortNumber;
    }

    /// <summary>
    /// Data of the ERROR system message.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct NETS_ErrorData
    {
        /// <summary>
        /// Two Int32 fields, so the ERROR payload must be exactly 8 bytes.
        /// </summary>
        public Int32 nErrorCode;
        public Int32 nDisconnectCode;
    }

    /// <summary>
    /// Data of the CONN_INFO system message: connection state and the UTC file times
    /// a message was last sent and received on the connection.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct NETS_ConnInfoData
    {
        /// <summary>
        /// Any trailing padding after bConnected is counted in sizeof, so the expected payload size
        /// is the padded size.
        /// </summary>
        public Int64 ftLastSent;
        public Int64 ftLastReceived;
        public Int32 bConnected;
    }
}
