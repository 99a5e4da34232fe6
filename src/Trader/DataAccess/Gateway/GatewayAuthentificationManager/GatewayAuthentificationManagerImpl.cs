/*
 * Routes authentication prompts to providers that are registered through RegisterProvider:
 * password change, text and one-time passwords, and trader agreement acceptance. Each request
 * logs, checks its callback and, when a provider is present, posts the provider call to
 * Synchronizer.Context, so the call runs there later and the request returns at once. Without a
 * provider the request settles immediately on the caller's thread: a password change is discarded,
 * text passwords are answered with an empty array, and the agreement is treated as accepted.
 * CancelAll reaches only the agreement and text password providers.
 */
using System;
using System.Linq;
using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.Core.Logger;
using QUAREVIA.Trader.Core.Utility;
using Unity;

namespace QUAREVIA.Trader.DataAccess.Gateway.GatewayAuthentificationManager
{
    internal sealed class GatewayAuthentificationManagerImpl : IGatewayAuthentificationManager
    {
        /// <summary>
        /// These fields are not readonly because RegisterProvider sets them after construction;
        /// each one stays null until its provider is registered.
        /// </summary>
        private IPasswordChangeProvider _passwordChangeProvider;
        private IAuthenticationPasswordProvider _authenticationPasswordProvider;
        private ITraderAgreementAcceptanceProvider _traderAgreementAcceptanceProvider;
        private readonly ILogger _logger;

        [InjectionConstructor]
        public GatewayAuthentificationManagerImpl([Dependency("Logger")] ILogger logger)
        {
            _logger = logger;
        }

        /// <summary>
        /// The request is logged before the null check, so even a null callback leaves a log line
        /// before it is rejected.
        /// </summary>
        public void RequestPasswordChange(IPasswordChangeCallback passwordChangeCallback)
        {
            _logger.Info("Password expiration request has been received. Request password change.");
            QUAREVIAUtils.VerifyArgumentNotNull(passwordChangeCallback, "passwordChangeCallback");

            if (_passwordChangeProvider == null)
            {
                _logger.Error("Password Change Provider was not registered");
                passwordChangeCallback.Discard();
                return;
            }

            // The lambda reads the field when it runs on the context, not when it is posted, so a
            // provider registered in between is the one that gets called.
            Synchronizer.Context.Post(_ => _passwordChangeProvider.RequestPasswordChange(passwordChangeCallback), null);
        }

        /// <summary>
        /// The logging depends on the mix of requests. A single OTP request logs only the OTP line;
        /// an OTP plus one other request logs both lines with count 2; three plain requests log
        /// only the text line with count 3.
        /// </summary>
        public void RequestTextPasswords(RequestPasswordInfo[] requests, Action<ResponsePasswordInfo[]> callback)
        {
            bool hasOTP = requests.Any(item => item.IsOneTimePasswordRequest);
            if (hasOTP)
            {
                _logger.Info("One time password request has been received.");
            }

            if (!hasOTP || requests.Length > 1)
            {
                _logger.Info("Text password request has been received. Request count(including OTP): " + requests.Length);
            }

            QUAREVIAUtils.VerifyArgumentNotNull(callback, "callback");

            if (_authenticationPasswordProvider == null)
            {
                _logger.Error("Text passwords provider was not registered");
                // With no provider, the caller is answered at once, on its own thread, with no
                // passwords.
                callback(new ResponsePasswordInfo[0]);
                return;
            }

            Synchronizer.Context.Post(_ => _authenticationPasswordProvider.RequestPasswords(requests, callback), null);
        }

        public void RequestTraderAgreementAcceptance(string url, Action<bool> callback)
        {
            _logger.Info("Trader Agreement Acceptance request has been received.");
            QUAREVIAUtils.VerifyArgumentNotNull(callback, "callback");

            if (_traderAgreementAcceptanceProvider == null)
            {
                _logger.Info("Trader Agreement Acceptance provider was not registered. In this case we consider user already signed agreement.");
                // With no provider, the callback runs synchronously and reports the agreement as
                // accepted.
                callback(true);
                return;
            }
            
            Synchronizer.Context.Post(_ => _traderAgreementAcceptanceProvider.RequestAcceptance(url, callback), null);
        }

        /// <summary>
        /// A null argument is ignored, so any earlier provider stays in place; a non-null one
        /// replaces it. The other two overloads follow the same rule.
        /// </summary>
        public void RegisterProvider(IPasswordChangeProvider passwordChangeProvider)
        {
            if (passwordChangeProvider != null)
            {
                _passwordChangeProvider = passwordChangeProvider;
            }
        }

        public void RegisterProvider(IAuthenticationPasswordProvider authenticationPasswordProvider)
        {
            if (authenticationPasswordProvider != null)
            {
                _authenticationPasswordProvider = authenticationPasswordProvider;
            }
        }

        public void RegisterProvider(ITraderAgreementAcceptanceProvider traderAgreementAcceptanceProvider)
        {
            if (traderAgreementAcceptanceProvider != null)
            {
                _traderAgreementAcceptanceProvider = traderAgreementAcceptanceProvider;
            }
        }

        /// <summary>
        /// A password change that is still pending is not cancelled here; only the agreement dialog
        /// and the text password request are.
        /// </summary>
        public void CancelAll()
        {
            if (_traderAgreementAcceptanceProvider != null)
            {
                _traderAgreementAcceptanceProvider.CancelAndCloseDialog();
            }
            if (_authenticationPasswordProvider != null)
            {
                _authenticationPasswordProvider.CancelRequest();
            }
        }
    }
}
