/*
 * Collects the server's password requests at logon, picks an encryption scheme for each, and later
 * turns the user's answers into encrypted password responses or a logon abort. AcceptRequests must
 * run first: it resets state, records at most one STATIC request in _staticPasswordResponse and
 * records ONETIME and TEXT requests in _textRequests. SetStaticPassword and
 * SetTextPasswordResponse then encrypt the answers into _responses and clear the matching pending
 * entries. GetResponses ends the exchange: it aborts if anything is still pending or encryption
 * failed, and otherwise wraps all responses in one message.
 */
using System.Collections.Generic;
using System.Linq;
using System.Security;
using QUAREVIA.e2ee;
using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.Core.Logger;
using QUAREVIA.Trader.Core.Utility;
using QUAREVIA.Trader.DataAccess.Gateway.Protocol;

namespace QUAREVIA.Trader.DataAccess.Gateway
{
    internal class GatewayAuthenticationHelper
    {
        /// <summary>
        ///     Provides password encoding and encryption information.
        /// </summary>
        private class PasswordEncodingRequest
        {
            /// <summary>
            ///     Password request from the server.
            /// </summary>
            public readonly GatewayPasswordRequest Request;

            /// <summary>
            ///     Corresponding pair to choose encryption based on client's capabilities.
            /// </summary>
            public readonly EncodingEncryptor SupportedEncodingEncryptor;

            public PasswordEncodingRequest(GatewayPasswordRequest request,
                                           EncodingEncryptor supportedEncodingEncryptor)
            {
                Request = request;
                SupportedEncodingEncryptor = supportedEncodingEncryptor;
            }
        }

        /// <summary>
        ///     Provides pairs (encoding password info, encryptor to encode this encoding). This class is used to find first
        ///     helper library that is supported in client code.
        /// </summary>
        private class EncodingEncryptor
        {
            public readonly GatewayEncoding Encoding;
            public readonly IPasswordEncryptor Encryptor;

            public EncodingEncryptor(GatewayEncoding encoding, IPasswordEncryptor encryptor)
            {
                Encoding = encoding;
                Encryptor = encryptor;
            }
        }

        /// <summary>
        /// Pending ONETIME and TEXT requests keyed by RequestId. Entries are removed as answers
        /// arrive, so anything left when GetResponses runs is an unanswered prompt. A repeated
        /// RequestId makes Dictionary.Add throw ArgumentException.
        /// </summary>
        private readonly Dictionary<string, PasswordEncodingRequest> _textRequests =
            new Dictionary<string, PasswordEncodingRequest>();

        /// <summary>
        /// Non-null means a STATIC password was requested but not yet given. It is set in
        /// acceptStaticPasswordRequest and nulled in SetStaticPassword once the response moves to
        /// _responses, and both StaticPasswordRequested and GetResponses read that state.
        /// </summary>
        private GatewayPasswordResponse _staticPasswordResponse;
        private IPasswordEncryptor _staticPasswordEncryptor;
        /// <summary>
        /// Created anew by AcceptRequests. Before that call the Set methods do nothing, because
        /// their guards on _staticPasswordResponse and _textRequests both fail.
        /// </summary>
        private List<GatewayPasswordResponse> _responses;
        /// <summary>
        /// Keeps the last encryptor failure. The encrypted value is still stored in a response, and
        /// the failure only surfaces when GetResponses turns it into an abort.
        /// </summary>
        private string _encryptionError;

        /// <summary>
        /// Validates the requests in order and returns false with a logon abort at the first
        /// problem. Entries recorded from earlier requests in the same call stay in place until the
        /// next call resets them. A request whose type is none of STATIC, ONETIME or TEXT is
        /// skipped without error.
        /// </summary>
        public bool AcceptRequests(GatewayPasswordRequest[] requests, out LogonMessage abortMessage)
        {
            _responses = new List<GatewayPasswordResponse>();
            _staticPasswordResponse = null;
            _staticPasswordEncryptor = null;
            _encryptionError = null;
            _textRequests.Clear();

            // A null or empty list aborts at once, as does a list of four or more requests, before
            // any per-type check runs.
            if (requests.IsNullOrEmpty() || requests.Length > 3)
            {
                abortMessage = LogonMessage.CreateLogonAbort("unsupported number of password requests");
                return false;
            }

            //Check for unsupported password types in the list
            foreach (GatewayPasswordRequest request in requests)
            {
                if (request.PasswordType == GatewayPasswordType.Static &&
                    !acceptStaticPasswordRequest(request, out abortMessage))
                {
                    return false;
                }

                if ((request.PasswordType == GatewayPasswordType.OneTime ||
                     request.PasswordType == GatewayPasswordType.Text) &&
                    !acceptOnetimeAndTextPasswordRequest(request, out abortMessage))
                {
                    return false;
                }
            }

            abortMessage = null;
            return true;
        }

        private bool acceptStaticPasswordRequest(GatewayPasswordRequest request, out LogonMessage abortMessage)
        {
            // A second STATIC request in the same list aborts, because the first one already
            // filled _staticPasswordResponse.
            if (_staticPasswordResponse != null)
            {
                abortMessage =
                    LogonMessage.CreateLogonAbort(
                        string.Format("Only single STATIC password can be requested at logon. {0}",
                                      logRequestId(request)));
                return false;
            }

            EncodingEncryptor chosenEncoding = chooseSupportedEncodingEncryptor(request.GatewayEncodings);
            if (chosenEncoding == null)
            {
                abortMessage =
                    LogonMessage.CreateLogonAbort("Client doesn't support any of encodings required for STATIC password. " +
                    //message must contain requestid and helper library version
                                                  string.Format("{0} {1}", logRequestId(request), logE2EELibVersion()));
                return false;
            }

            // The encryptor is kept apart from the response because the password only arrives
            // later, in SetStaticPassword. The response copies the chosen encoding type and
            // parameters so that the server sees which scheme was used.
            _staticPasswordEncryptor = chosenEncoding.Encryptor;
            _staticPasswordResponse = new GatewayPasswordResponse();
            _staticPasswordResponse.RequestId = request.RequestId;
            _staticPasswordResponse.EncodingType = chosenEncoding.Encoding.EncodingType;
            _staticPasswordResponse.EncodingParameters = chosenEncoding.Encoding.GatewayEncodingParameters;

            abortMessage = null;
            return true;
        }

        private bool acceptOnetimeAndTextPasswordRequest(GatewayPasswordRequest request, out LogonMessage abortMessage)
        {
            bool isOnetimeRequest = isOneTimePasswordRequest(request);
            //Only one onetime entry can be processed
            if (isOnetimeRequest && _textRequests.Any(item => isOneTimePasswordRequest(item.Value.Request)))
            {
                abortMessage = LogonMessage.CreateLogonAbort("Only one ONETIME password can be requested at logon.");
                return false;
            }

            EncodingEncryptor chosenEncoding = chooseSupportedEncodingEncryptor(request.GatewayEncodings);
            if (chosenEncoding == null)
            {
                abortMessage =
                    LogonMessage.CreateLogonAbort(
                        string.Format("Client doesn't support any of encodings required for {0} password. ",
                                      isOnetimeRequest ? "ONETIME" : "TEXT") +
                        //message must contain requestid and helper library version
                        string.Format("{0} {1}", logRequestId(request), logE2EELibVersion()));
                return false;
            }

            _textRequests.Add(request.RequestId, new PasswordEncodingRequest(request, chosenEncoding));
            abortMessage = null;
            return true;
        }

        /// <summary>
        /// Tries the server's encodings from the lowest PriorityRank to the highest, with the rank
        /// parsed as an integer, and returns the first one for which PasswordEncryptorFactory
        /// yields an encryptor. For example, ranks "2" and "1" try the rank-1 encoding first.
        /// OrderBy is stable, so equal ranks keep the server's order, and a non-numeric rank makes
        /// int.Parse throw.
        /// </summary>
        private EncodingEncryptor chooseSupportedEncodingEncryptor(GatewayEncoding[] gatewayEncodings)
        {
            if (gatewayEncodings.IsNullOrEmpty())
            {
                return null;
            }

            foreach (GatewayEncoding encoding in gatewayEncodings.OrderBy(e => int.Parse(e.PriorityRank)).ToList())
            {
                //use first supported
                IPasswordEncryptor encryptor = PasswordEncryptorFactory.Create(encoding.EncodingType);
                if (encryptor != null)
                {
                    return new EncodingEncryptor(encoding, encryptor);
                }
            }
            return null;
        }

        /// <summary>
        /// True - server sent static password request
        /// </summary>
        public bool StaticPasswordRequested
        {
            get { return _staticPasswordResponse != null; }
        }

        /// <summary>
        /// True - server sent text or one-time password requests
        /// </summary>
        public bool TextPasswordsRequested
        {
            get { return _textRequests.Count > 0; }
        }

        /// <summary>
        /// Returns prompt info only for requests still pending, with a flag marking the one-time
        /// ones; answered requests have already been removed from _textRequests.
        /// </summary>
        public GatewayAuthentificationManager.RequestPasswordInfo[] GetTextRequests()
        {
            return
                _textRequests.Select(
                    request =>
                    new GatewayAuthentificationManager.RequestPasswordInfo(request.Value.Request.RequestId,
                                                                           request.Value.Request.UserPromptType,
                                                                           request.Value.Request.UserPromptTypeAlt,
                                                                           request.Value.Request.UserPrompt,
                                                                           isOneTimePasswordRequest(request.Value.Request)))
                        .ToArray();
        }

        /// <summary>
        /// Ignored unless a STATIC request is pending. The SecureString is converted to plain text
        /// for the encryptor, and clearing the pending slot afterwards makes a second call do
        /// nothing.
        /// </summary>
        public void SetStaticPassword(SecureString password)
        {
            if (_staticPasswordResponse != null)
            {
                ComponentHome<ILogger>.GetComponent().Info("GatewayAuthenticationHelper: static password provided.");
                _staticPasswordResponse.Password = encryptPassword(password.ToUnsecure(), _staticPasswordEncryptor,
                                                                   _staticPasswordResponse.EncodingParameters);
                _responses.Add(_staticPasswordResponse);
                _staticPasswordResponse = null;
            }
        }

        public void SetTextPasswordResponse(GatewayAuthentificationManager.ResponsePasswordInfo[] responsePasswordInfos)
        {
            if (!_textRequests.Any())
            {
                return;
            }

            ILogger log = ComponentHome<ILogger>.GetComponent();

            // An answer whose RequestId is unknown or already answered is skipped. Each matched
            // answer is encrypted with the encoding chosen in AcceptRequests and then removed from
            // the pending set.
            foreach (GatewayAuthentificationManager.ResponsePasswordInfo response in responsePasswordInfos)
            {
                PasswordEncodingRequest request;
                if (_textRequests.TryGetValue(response.RequestId, out request))
                {
                    log.Info(isOneTimePasswordRequest(request.Request) ?
                        "GatewayAuthenticationHelper: one-time password provided." : "GatewayAuthenticationHelper: text password provided.");
                    EncodingEncryptor supportedEncoding = request.SupportedEncodingEncryptor;
                    var textResponse = new GatewayPasswordResponse();
                    textResponse.RequestId = request.Request.RequestId;
                    textResponse.EncodingType = supportedEncoding.Encoding.EncodingType;
                    textResponse.EncodingParameters = supportedEncoding.Encoding.GatewayEncodingParameters;
                    textResponse.Password = encryptPassword(response.Password, supportedEncoding.Encryptor, supportedEncoding.Encoding.GatewayEncodingParameters);
                    _responses.Add(textResponse);
                    _textRequests.Remove(response.RequestId);
                }
            }
        }

        /// <summary>
        /// Checks run in a fixed order: an unanswered ONETIME request is reported first, then the
        /// remaining TEXT requests listed together, then a missing STATIC password, then an
        /// encryption error. Only when all checks pass are the collected responses sent. For
        /// example, an answered STATIC request plus one unanswered TEXT request yields the TEXT
        /// abort.
        /// </summary>
        public bool GetResponses(out LogonMessage message)
        {
            if (_textRequests.Any())
            {
                //We cannot respond with regular passwords to onetimes because type was already determined in acceptRequests.
                KeyValuePair<string, PasswordEncodingRequest> defaultItem = _textRequests.FirstOrDefault(item => isOneTimePasswordRequest(item.Value.Request));

                // When no pair matches, FirstOrDefault on the dictionary returns a default
                // KeyValuePair whose Value is null, so Value is what tests for a match.
                if (defaultItem.Value != null)
                {
                    message = LogonMessage.CreateLogonAbort(
                        "Client did not provide ONETIME password. requestid:" + defaultItem.Value.Request.RequestId);
                    return false;
                }

                message = LogonMessage.CreateLogonAbort("Client did not provide all TEXT passwords. requestids:" +
                                        string.Join(", ", _textRequests.Select(item => item.Value.Request.RequestId).ToArray()));

                return false;
            }

            if (_staticPasswordResponse != null)
            {
                message = LogonMessage.CreateLogonAbort("Client did not provide STATIC password. requestid:" +
                                        _staticPasswordResponse.RequestId);
                return false;
            }

            if (_encryptionError != null)
            {
                message = LogonMessage.CreateLogonAbort(_encryptionError);
                return false;
            }

            message = LogonMessage.CreatePasswordResponse(_responses.ToArray());
            return true;
        }

        private bool isOneTimePasswordRequest(GatewayPasswordRequest gatewayPasswordRequest)
        {
            return gatewayPasswordRequest.PasswordType == GatewayPasswordType.OneTime;
        }

        /// <summary>
        /// With no encryptor the plain text is returned unchanged. On failure the error is recorded
        /// and logged, but EncryptedPassword is still returned, so the caller stores a response and
        /// the abort only happens in GetResponses.
        /// </summary>
        private string encryptPassword(string password, IPasswordEncryptor passwordEncryptor,
                                       GatewayEncodingParameter[] encodingParameter)
        {
            if (passwordEncryptor == null)
            {
                return password;
            }

            Dictionary<string, string> encodingParams = toDictionary(encodingParameter);
            EncryptionResult result = passwordEncryptor.EncryptPassword(password, encodingParams);
            if (!string.IsNullOrEmpty(result.FailureDetails))
            {
                _encryptionError = "Encryptor failed to process the password. " + result.FailureDetails +
                                   logE2EELibVersion();
                ComponentHome<ILogger>.GetComponent().Error(_encryptionError);
            }
            return result.EncryptedPassword;
        }

        /// <summary>
        /// Turns the parameters into a name-to-value map for the encryptor. A null input gives an
        /// empty map, and duplicate names make ToDictionary throw.
        /// </summary>
        private static Dictionary<string, string> toDictionary(IEnumerable<GatewayEncodingParameter> encodingParameters)
        {
            return encodingParameters != null
                       ? encodingParameters.ToDictionary(param => param.Name, param => param.Value)
                       : new Dictionary<string, string>();
        }

        private static string logE2EELibVersion()
        {
            return "e2ee Password Encoder Factory Version: " + PasswordEncryptorFactory.FactoryVersion;
        }

        private static string logRequestId(GatewayPasswordRequest request)
        {
            return "requestid=" + request.RequestId;
        }
    }
}
