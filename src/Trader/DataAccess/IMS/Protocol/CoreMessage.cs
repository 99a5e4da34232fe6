namespace QUAREVIA.Trader.DataAccess.IMS.Protocol
{
    using QUAREVIA.Framework.Domain.Data.Communication;

    /// <summary>
    /// Subtypes of the FunctionGroup.Core messages of the IMS protocol.
    /// </summary>
    internal enum CoreMessage : byte
    {
        /// <summary>
        /// Same byte value as the shared logout message type, and registered to LogoutMessage.
        /// </summary>
        Logout = (byte)ConnectivityMessageTypeProtocol.LogoutMessage,
    }
}
