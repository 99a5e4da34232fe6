using System;

namespace QUAREVIA.DotNets
{
    /// <summary>
    /// Result codes of the NETS library calls and of the ERROR system message.
    /// </summary>
    public enum NetsErrorCode
    {
        /// <summary>
        /// Values must match the codes of the native library. The alias shares 0, so ToString of 0
        /// may give either name.
        /// </summary>
        Success = 0,
        NETS_SUCCESSFULL_COMPLETION = Success,
        /// <summary>
        /// Members after Success take 1, 2, 3 in order, so inserting a member shifts every later
        /// code.
        /// </summary>
        InvalidParameter,
        InvalidHandle,
        InvalidSession,
        SubsystemAlreadyExists,
        SubsystemNotFound,
        AddressInUse,
        ConnectFailed,
        ConnectionLost,
        SessionClosedByPeer,
    }

    /// <summary>
    /// Reason of a session close, passed to the peer.
    /// </summary>
    public enum NetsDisconnectCode
    {
        /// <summary>
        /// Sent to the peer when a session closes.
        /// </summary>
        Normal = 0,
        Exit = 1,
    }

    /// <summary>
    /// NETS group initialization options.
    /// </summary>
    [Flags]
    public enum NetsGroupOptions
    {
        /// <summary>
        /// Powers of two, so options combine: InitLocal | InitCoreRun is 5.
        /// </summary>
        InitLocal = 1,
        InitShared = 2,
        InitCoreRun = 4,
    }

    /// <summary>
    /// How a subsystem announces incoming messages: <see cref="Event"/> signals
    /// <see cref="NetsSubsystem.MessageAvailableHandle"/> and the owner calls <see cref="NetsSubsystem.ProcessIncoming()"/>.
    /// </summary>
    public enum NetsNotificationModel
    {
        Event = 0,
    }

    /// <summary>
    /// Security checks of a listening port.
    /// </summary>
    public enum NetsPortSecurity
    {
        NoSecurityChecks = 0,
    }

    /// <summary>
    /// TCP behavior of a session.
    /// </summary>
    [Flags]
    public enum NetsSessionFlags
    {
        None = 0,
        /// <summary>
        /// Combinable: Compressed | Secure is 3.
        /// </summary>
        Compressed = 1,
        Secure = 2,
    }

    /// <summary>
    /// Message priority: the low three bits of the message flags.
    /// </summary>
    public enum NetsPriority : byte
    {
        /// <summary>
        /// Only the ends are named; casts of 1 to 6 are also accepted by the priority setter.
        /// </summary>
        Normal = 0,
        Highest = 7,
    }

    /// <summary>
    /// Message flags: priority bits and the compressed and urgent bits.
    /// </summary>
    [Flags]
    public enum NetsMessageFlags
    {
        None = 0,
        /// <summary>
        /// These bits match the URGENT and COMPRESSED masks in NetsMessage. A priority 0 to 7 can
        /// be ORed into the low bits.
        /// </summary>
        Compressed = 1 << 14,
        Urgent = 1 << 15,
    }

    /// <summary>
    /// Severity of a NETS log line.
    /// </summary>
    public enum LogSeverity
    {
        Info,
        Warning,
        Error,
    }

    /// <summary>
    /// Properties of a session to create.
    /// </summary>
    public struct NetsSessionProperties
    {
        /// <summary>
        /// Defaults to None.
        /// </summary>
        public NetsSessionFlags Flags { get; set; }
    }

    /// <summary>
    /// Error reported by the ERROR system message of a session.
    /// </summary>
    public struct NetsError
    {
        private readonly NetsErrorCode _errorCode;
        private readonly NetsDisconnectCode _disconnectCode;

        /// <summary>
        /// The disconnect code is shown only for SessionClosedByPeer, as "SessionClosedByPeer
        /// (Exit)".
        /// </summary>
        public NetsError(NetsErrorCode errorCode, NetsDisconnectCode disconnectCode)
        {
            _errorCode = errorCode;
            _disconnectCode = disconnectCode;
        }

        public NetsErrorCode ErrorCode
        {
            get { return _errorCode; }
        }

        public override string ToString()
        {
            return _errorCode == NetsErrorCode.SessionClosedByPeer ? _errorCode + " (" + _disconnectCode + ")" : _errorCode.ToString();
        }
    }
}
