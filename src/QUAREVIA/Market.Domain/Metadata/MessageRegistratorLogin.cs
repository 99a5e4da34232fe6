// Temporary copy of the Login/Logout part of MessageRegistrator.cs (beside it), which registers the instrument
// metadata messages too and needs the metadata classes that are not in the build yet: the IMS login registers its
// messages through this one until then. It leaves the build when MessageRegistrator.cs comes in.
using QUAREVIA.Framework.Domain.Data.Communication;
using QUAREVIA.Framework.Domain.DataContract;
using QUAREVIA.Market.Domain.Metadata.Protocol;

namespace QUAREVIA.Market.Domain.Metadata
{
    public static class MessageRegistrator
    {
        /// <summary>
        /// Register messages to SerializationFactory
        /// </summary>
        public static void RegisterMessages()
        {
            #region Login/Logout

            Framework.Domain.Data.SerializationFactory.RegisterMessage(MessageType.Session,
                                                                     (byte)ConnectivityMessageTypeProtocol.LogoutMessage,
                                                                     typeof(LogoutMessage));
            Framework.Domain.Data.SerializationFactory.RegisterMessage(MessageType.EntityMetadata, (byte)MessageTypeProtocol.LogonRequest,
                                                                       typeof(Request<LoginRequest>));
            Framework.Domain.Data.SerializationFactory.RegisterMessage(MessageType.EntityMetadata, (byte)MessageTypeProtocol.LogonResponse,
                                                                       typeof(Response<LoginResponse>));

            #endregion
        }
    }
}
