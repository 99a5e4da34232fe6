namespace QUAREVIA.Framework.Domain.Data.Communication
{
    /// <summary>
    /// Defines how many bits buy types are serialized.
    /// </summary>
    public static class CommunicationWidths
    {
        /// <summary>
        /// Defines how many bits the ORIGINATOR_SYSTEM_ID data type is serialized/deserialized.
        /// </summary>
        public static readonly int ORIGINATOR_SYSTEM_ID = 32;

        /// <summary>
        /// Defines how many bits the ORIGINATOR_MESSAGE_ID data type is serialized/deserialized.
        /// </summary>
        public static readonly int ORIGINATOR_MESSAGE_ID = 32;

        /// <summary>
        /// Defines how many bits the EXCHANGE_ID data type is serialized/deserialized.
        /// </summary>
        public static readonly int EXCHANGE_ID = 32;

        /// <summary>
        /// Defines how many bits the INSTRUMENT_ID data type is serialized/deserialized.
        /// </summary>
        public static readonly int INSTRUMENT_ID = 32;

        /// <summary>
        /// Defines how many bits the LOGIN_SESSION_KEY data type is serialized/deserialized.
        /// </summary>
        public static readonly int LOGIN_SESSION_KEY = 32;

        /// <summary>
        /// Defines how many bits the RTS_SYSTEM_KEY data type is serialized/deserialized.
        /// </summary>
        public static readonly int RTS_SYSTEM_KEY = 32;

        /// <summary>
        /// Defines how many bits the TIMESTAMP data type is serialized/deserialized.
        /// </summary>
        public static readonly int TIMESTAMP = 64;

        /// <summary>
        /// Defines how many bits the AUDIT_RECORD_ID data type is serialized/deserialized.
        /// </summary>
        public static readonly int AUDIT_RECORD_ID = 32;
    }
}
