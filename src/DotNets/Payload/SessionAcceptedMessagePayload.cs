using System;
using System.Net;

using QUAREVIA.DotNets.Native;

namespace QUAREVIA.DotNets.Payload
{
    /// <summary>
    /// Wrapper for native object SESSION_ACCEPTED message data.
    /// Used to obtain connection request parameters.
    /// User must read out ConnectParams for each subsystem built message loop handler instance
    /// before ConnectParams will be set for next incoming connection event
    /// </summary>
    public class SessionAcceptedMessagePayload
    {
        /// <summary>
        /// The constructor does not check the message type, so callers test a message with this
        /// before building a payload from it.
        /// </summary>
        public static bool IsValidMessage(NetsMessage msg) { return msg.MsgType == NetsMsgType.SESSION_ACCEPTED; }

        /// <summary>
        /// Holds a copy of the native payload taken when the object is built, so the properties do
        /// not read the message again.
        /// </summary>
        NETS_ConnectedData _nativeData;

        public unsafe SessionAcceptedMessagePayload(NetsMessage msg)
        {
            NETS_ConnectedData data;
            // The payload is read into a stack local because its address can be taken directly,
            // whereas the address of a field of this class would need pinning. The size passed is
            // that of the native struct, so the copy fills exactly one NETS_ConnectedData.
            msg.UnsafeFillPayload(sizeof(NETS_ConnectedData), &data);
            // The whole struct is then copied into the field, so later changes to the message do
            // not show in this payload.
            _nativeData = data;
        }

        /// <summary>
        /// Is true if client is IPC, else false if client is TCPIP.
        /// </summary>
        public bool IsIPC { get { return _nativeData.bIsIPC != 0; } }
        
        /// <summary>
        /// Sub-system Id that connected client wants to connect.
        /// </summary>
        public Int32 RemoteSubsystemID { get { return _nativeData.nSubsID; } }
        
        /// <summary>
        /// Security ID of the requested NETS subsystem.
        /// </summary>
        public UInt32 RemoteSecurityID { get { return _nativeData.securityID; } }
        
        /// <summary>
        /// Required for client/server implementations,.
        /// Passed from Initiator side.
        /// Reset session cookie.
        /// </summary>
        public UInt32 Cookie { get { return _nativeData.dwExtra; } }
        
        /// <summary>
        /// Matches the Session ID as shown in Network Observer.
        /// </summary>
        public UInt32 SessionID { get { return _nativeData.sessionID; } }

        /// <summary>
        ///  Remote peer's host IP address as it is seen from the outside the firewall (if any).
        /// NAT IP number to be precise.
        /// </summary>
        public IPAddress PeerExternalIP { get { return new IPAddress(_nativeData.dwPeerExternalIP); } }
        
        /// <summary>
        /// Remote peer's host IP address.
        /// </summary>
        public IPAddress PeerInternalIP { get { return new IPAddress(_nativeData.dwPeerInternalIP); } }

        /// <summary>
        /// Remote peer's port number. May or may nor equal RemoteSubsystemID, depending
        /// protocol implementation on two parties.
        /// </summary>
        public UInt32 PeerPort { get { return _nativeData.nPeerPortNumber; } }
    }
}
