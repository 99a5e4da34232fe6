namespace QUAREVIA.Trader.DataAccess.IMS.Protocol
{
    using QUAREVIA.Framework.Domain.DataContract;

    /// <summary>
    /// Message types (MessageType codes) of the IMS protocol by function.
    /// </summary>
    internal enum FunctionGroup : byte
    {
        /// <summary>
        /// Messages of the login session itself.
        /// </summary>
        Core = (byte)MessageType.Session,
    }
}
