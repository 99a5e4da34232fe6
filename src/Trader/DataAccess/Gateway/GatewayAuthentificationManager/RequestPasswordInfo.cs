/*
 * Immutable, serializable description of a password prompt that the gateway sends, keyed by a
 * request id so the answer can be matched to it later.
 */
using System;

namespace QUAREVIA.Trader.DataAccess.Gateway.GatewayAuthentificationManager
{

    [Serializable]
    public class RequestPasswordInfo
    {
        public readonly bool IsOneTimePasswordRequest;
        public readonly string RequestId;
        public readonly string PromptType;
        public readonly string PromptTextInvariant;
        public readonly string PromptParameter;
        public readonly string LocalizedText;

        public RequestPasswordInfo(string requestId,
                                   string promptType, string promptTextInvariant,
                                   string promptParameter, bool isOneTimePassword)
        {
            RequestId = requestId;
            PromptType = promptType;
            PromptTextInvariant = promptTextInvariant;
            PromptParameter = promptParameter;
            // Built from the two fields set just above, with no separator between them; for
            // example "Code: " and "42" give "Code: 42". C# concatenation treats a null part as
            // empty.
            LocalizedText = PromptTextInvariant + PromptParameter;
            IsOneTimePasswordRequest = isOneTimePassword;
        }
    }
}
