using System;
using QUAREVIA.Framework.Domain.Data.Communication;
using QUAREVIA.Framework.Domain.DataContract;

namespace QUAREVIA.Trader.DataAccess.SessionManager
{
    /// <summary>
    /// Requests to the servers that the AuthService balanced this client to.
    /// </summary>
    public static class SessionManagerExtensions
    {
        /// <summary>
        /// Wraps <paramref name="requestData"/> in a request of this client's login session: its ROM number
        /// and session token, as the AuthService gave them at logon.
        /// </summary>
        public static Request<TData> MakeRequestMessage<TData>(this ISessionManager sessionManager, TData requestData)
            where TData : ISerializable
        {
            var token = sessionManager.AuthResult.Token;
            var clientRom = (int)token.ClientRomNumber;
            // The client ROM number fills both of the first two arguments. The token comes from
            // the last successful authentication, so this needs a completed logon; before that
            // AuthResult is null.
            return new Request<TData>(clientRom, clientRom, new Guid(token.SessionInfo), requestData);
        }
    }
}
