namespace QUAREVIA.Framework.Domain.Data.Communication
{
    /// <summary>
    /// Subtypes of the MessageType.Session messages of a login session.
    /// </summary>
    public enum ConnectivityMessageTypeProtocol : byte
    {
        /// <summary>
        /// The enum is backed by a byte, so subtype values must stay within 0 to 255.
        /// </summary>
        LogoutMessage = 1,
    }
}
