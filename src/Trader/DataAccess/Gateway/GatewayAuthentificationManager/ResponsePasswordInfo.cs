/*
 * Immutable, serializable password answer that carries the RequestId of the prompt it replies to.
 */
using System;

namespace QUAREVIA.Trader.DataAccess.Gateway.GatewayAuthentificationManager
{
    [Serializable]
    public class ResponsePasswordInfo
    {
        public readonly string RequestId;
        public readonly string Password;
        public ResponsePasswordInfo(string requestId, string password)
        {
            RequestId = requestId;
            Password = password;
        }
    }
}
