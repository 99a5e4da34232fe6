/*
 * Runs the client side of a gateway password change. Initiate keeps read-only copies of both
 * passwords and sends an init message, and OnServerRequest then handles the server's replies. A
 * password request is answered by encrypting the old password, the new one or both. Each uses the
 * first encryptor the client can create from the server's encodings, taken in priority-rank order.
 * A change result goes straight to the completed callback. An ApplicationException or
 * BadImageFormatException raised while answering sends an abort message and reports an
 * unsupported-protocol result instead.
 */
using System;
using System.Linq;
using System.Security;

using QUAREVIA.e2ee;
using QUAREVIA.Trader.Core.Utility;
using QUAREVIA.Trader.DataAccess.Gateway.Protocol;

namespace QUAREVIA.Trader.DataAccess.Gateway
{
    internal class GatewayChangePasswordHelper
    {
        /// <summary>
        /// Responses already built for each password type. A non-null field marks that type as
        /// answered for this instance, and processSpecificRequest rejects a second request of the
        /// same type.
        /// </summary>
        private GatewayPasswordResponse _oldPasswordResponse;
        private GatewayPasswordResponse _newPasswordResponse;
        private GatewayPasswordResponse _oldAndNewPasswordResponse;

        /// <summary>
        /// Set by Initiate, which must run before any password request can be answered.
        /// </summary>
        private SecureString _oldPassword;
        private SecureString _newPassword;
        
        /// <summary>
        /// Stored by Initiate and only exposed through ExternalCallback. This class never invokes
        /// it.
        /// </summary>
        private Action<PasswordChangeResults> _externalCallback;

        private readonly Action<LogonMessage> _sendMessageCallback;
        private readonly Action<PasswordChangeResults> _completedCallback;

        /// <summary>
        /// The read-only copy of the new password, or null before Initiate.
        /// </summary>
        public SecureString Password
        {
            get { return _newPassword; }
        }

        public Action<PasswordChangeResults> ExternalCallback
        {
            get { return _externalCallback; }
        }

        /// <summary>
        /// sendMessageCallback carries every outgoing message. completedCallback receives the final
        /// result, whether it comes from the server or from onError.
        /// </summary>
        public GatewayChangePasswordHelper(Action<LogonMessage> sendMessageCallback, Action<PasswordChangeResults> completedCallback)
        {
            _sendMessageCallback = sendMessageCallback;
            _completedCallback = completedCallback;
        }

        public void Initiate(SecureString oldPassword, SecureString newPassword, Action<PasswordChangeResults> externalCallback)
        {
            // Copies are kept so that later changes to the caller's SecureString instances do not
            // affect what is encrypted here. MakeReadOnly blocks changes to the copies.
            _oldPassword = oldPassword.Copy();
            _oldPassword.MakeReadOnly();
            _newPassword = newPassword.Copy();
            _newPassword.MakeReadOnly();
            _externalCallback = externalCallback;
            LogonMessage initMessage = LogonMessage.CreatePasswordChangeInit();
            _sendMessageCallback(initMessage);
        }

        public void OnServerRequest(LogonAckMessage request)
        {
            // Any other message type is ignored.
            switch (request.MessageType)
            {
                case LogonServerTypes.PasswordRequest:
                    {
                        processPasswordRequested(request.PasswordRequest);
                        break;
                    }
                case LogonServerTypes.PasswordChangeResult:
                    {
                        _completedCallback(request.PasswordChangeResult);
                        break;
                    }
            }
        }

        private void processPasswordRequested(GatewayPasswordRequest[] requests)
        {
            // One or two requests are accepted, for example an Old and a New request in one
            // message. Null, empty or three requests abort the change before anything is
            // encrypted.
            if (requests.IsNullOrEmpty() || requests.Length > 2)
            {
                onError("unsupported number of password requests during password change");
                return;
            }

            try
            {
                // ToArray forces every request to be processed before sending. If the second
                // request throws, no response is sent at all and the catch blocks abort instead.
                GatewayPasswordResponse[] responses = requests.Select(createResponseForRequest).ToArray();
                LogonMessage response = LogonMessage.CreatePasswordResponse(responses);
                _sendMessageCallback(response);
            }
            catch (ApplicationException e)
            {
                onError(e.Message);
            }
            catch (BadImageFormatException e)
            {
                // BadImageFormatException is what .NET throws when a native library of the wrong
                // bitness is loaded.
                onError("Client installed incorrect lib version (x32/x64)" + e.Message);
            }
        }

        private GatewayPasswordResponse createResponseForRequest(GatewayPasswordRequest request)
        {
            switch (request.PasswordType)
            {
                case GatewayPasswordType.Old:
                    // The lambda runs only after an encoding is chosen, and receives the chosen
                    // encryptor and that encoding's parameters.
                    processSpecificRequest(request,
                        (e, p) => e.EncryptPassword(_oldPassword.ToUnsecure(), p),
                        ref _oldPasswordResponse);
                    return _oldPasswordResponse;


                case GatewayPasswordType.New:
                    processSpecificRequest(request,
                         (e, p) => e.EncryptPassword(_newPassword.ToUnsecure(), p),
                         ref _newPasswordResponse);
                    return _newPasswordResponse;

                case GatewayPasswordType.OldAndNew:
                    // One response carries both passwords, encrypted together by a single call.
                    processSpecificRequest(request,
                        (e, p) => e.EncryptPasswords(_oldPassword.ToUnsecure(), _newPassword.ToUnsecure(), p),
                        ref _oldAndNewPasswordResponse);
                    return _oldAndNewPasswordResponse;

                default:
                    // Caught in processPasswordRequested, which turns it into an abort.
                    throw new ApplicationException("Unsupported PasswordType: " + request.PasswordType +
                                                   " in " + logRequestId(request));
            }
        }

        private void processSpecificRequest(GatewayPasswordRequest request, 
            Func<IPasswordEncryptor, System.Collections.Generic.Dictionary<string, string>, EncryptionResult> encryptFunction,
            ref GatewayPasswordResponse response)
        {
            // The ref argument is one of the per-type fields, so a non-null value means this type
            // was already answered.
            if (response != null)
            {
                throw new ApplicationException(string.Format(
                    "Request with password type {0} must appear only once during password change sequence. {1}",
                    request.PasswordType, logRequestId(request)));
            }

            GatewayEncoding chosenEncodingRequest;
            IPasswordEncryptor chosenEncryptor;
            chooseSupportedForStaticEncoding(request.GatewayEncodings, out chosenEncodingRequest, out chosenEncryptor);

            // Both are null when the server listed no encodings or when the factory could not
            // create an encryptor for any of them.
            if (chosenEncodingRequest == null || chosenEncryptor == null)
            {
                throw new ApplicationException("Client do not support any of encodings requested. " + logRequestId(request) + " " + logE2EELibVersion());
            }

            // The field is assigned before encryption, so a request whose encryption then fails
            // still counts as answered.
            response = new GatewayPasswordResponse
            {
                RequestId = request.RequestId,
                EncodingType = chosenEncodingRequest.EncodingType,
                EncodingParameters = chosenEncodingRequest.GatewayEncodingParameters
            };

            // A null parameter list yields an empty dictionary, so the encryptor always receives a
            // non-null map.
            var parameters = response.EncodingParameters != null
                ? response.EncodingParameters.ToDictionary(param => param.Name, param => param.Value)
                : new System.Collections.Generic.Dictionary<string, string>();

            EncryptionResult encryptionResult = encryptFunction(chosenEncryptor, parameters);
            // The encryptor reports failure through a non-empty FailureDetails rather than by
            // throwing.
            if (!string.IsNullOrEmpty(encryptionResult.FailureDetails))
            {
                throw new ApplicationException("Encryptor failed to process the password. " + encryptionResult.FailureDetails + logE2EELibVersion());
            }

            response.Password = encryptionResult.EncryptedPassword;
        }

        private static void chooseSupportedForStaticEncoding(GatewayEncoding[] gatewayEncodings,
            out GatewayEncoding encoding, out IPasswordEncryptor encryptor)
        {
            encoding = null;
            encryptor = null;

            if (gatewayEncodings.IsNullOrEmpty())
            {
                return;
            }

            // Ranks are parsed as integers and sorted ascending, so ranks "2" and "1" make the
            // rank-1 encoding the first one tried.
            var gatewayEncodingsSorted = gatewayEncodings.OrderBy(e => int.Parse(e.PriorityRank)).ToList();
            foreach (GatewayEncoding encodingVariant in gatewayEncodingsSorted)
            {
                IPasswordEncryptor encryptorVariant = PasswordEncryptorFactory.Create(encodingVariant.EncodingType);
                // A null result means the factory has no encryptor for that encoding type, so the
                // next-ranked variant is tried.
                if (encryptorVariant != null)
                {
                    encryptor = encryptorVariant;
                    encoding = encodingVariant;
                    break;
                }
            }
        }

        private void onError(string abortMessage)
        {
            // The server is told to abort first, then the caller gets an unsupported-protocol
            // result regardless of the error text.
            _sendMessageCallback(LogonMessage.CreatePasswordChangeAbort(abortMessage));
            _completedCallback(PasswordChangeResults.CreateForPasswordChangeUnsupportedProtocol());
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
