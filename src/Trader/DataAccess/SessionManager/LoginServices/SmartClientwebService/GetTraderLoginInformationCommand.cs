/*
 * Runs one login-information request against a sequence of web service URLs and moves to the next
 * URL whenever a call fails with a WebException. Execute advances the URL enumerator and starts
 * the asynchronous call. The proxy's completion event is posted to the synchronization context,
 * then classified into Result or Error. Completed is then raised with success or failure. The
 * Callback is only stored here for the owner to invoke after Completed. Dispose detaches this
 * object from the proxy's completion event.
 */
using System;
using System.Collections.Generic;
using System.Net;
using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.Core.Logger;
using QUAREVIA.Trader.Core.Utility;
using QUAREVIA.Trader.DataAccess.SCWebService;
using SoapException = System.Web.Services.Protocols.SoapException;

namespace QUAREVIA.Trader.DataAccess.SessionManager.LoginServices.SmartClientwebService
{
    internal sealed class GetTraderLoginInformationCommand : IDisposable
    {
        public GetTraderLoginInformationCommand(SmartClientServices service, IEnumerator<string> urls, string username, string version, string labelName, ILogger logger, Action<TraderLoginInfo2, Exception> callback, Action<IWebProxy> httpProxyAuthenticationFailed)
        {
            QUAREVIAUtils.VerifyArgumentNotNull(urls, "urls");
            QUAREVIAUtils.VerifyArgumentNotNull(username, "username");
            QUAREVIAUtils.VerifyArgumentNotNull(version, "version");
            QUAREVIAUtils.VerifyArgumentNotNull(callback, "callback");

            _urls = urls;
            _username = username;
            _version = version;
            _labelName = labelName;
            _logger = logger;
            Callback = callback;
            _httpProxyAuthenticationFailed = httpProxyAuthenticationFailed;

            _service = service;
            // This subscription stays on the proxy until Dispose removes it.
            _service.GetTraderLoginInformation_2Completed += onCompletedAsync;
        }

        public event EventHandler<CommandCompletedEventArg> Completed;

        public TraderLoginInfo2 Result { get; set; }
        public Exception Error { get; set; }
        public Action<TraderLoginInfo2, Exception> Callback { get; private set; }

        public bool Execute()
        {
            // Each call consumes one URL. With URLs a and b, a network failure on both ends on the
            // third call, which sets the unavailable error and raises Completed(false).
            if (_urls.MoveNext())
            {
                _service.Url = _urls.Current;

                // The proxy check runs against the newly selected URL before the request is sent.
                checkConnectionThroughProxy();

                _logger.Info(string.Format("Getting trader login information for user {0}, running {1} on private label {2} at web service url {3}", _username, _version, _labelName, _service.Url));
                // The command itself is passed as the user state, so the owner can cancel this
                // call with CancelAsync(command).
                _service.GetTraderLoginInformation_2Async(_username, _version, _labelName, this);
                return true;
            }
            else
            {
                Error = QUAREVIAWebServiceException.WebServiceUnavailableError;
                onCompleted(false);
                return false;
            }
        }

        private void logException(Exception ex)
        {
            if (_logger.IsWarnEnabled)
            {
                _logger.Warn("Web service '" + _service.Url + "' return exception " + ex.Message);
            }
        }

        private void onCompleted(bool result)
        {
            var ev = Completed;
            if (ev != null)
            {
                ev(this, new CommandCompletedEventArg(result));
            }
        }

        private void onCompletedAsync(object sender, GetTraderLoginInformation_2CompletedEventArgs e)
        {
            // Completions are ignored once the framework lifecycle reports it is no longer
            // working. Otherwise handling is posted to the synchronizer context, so Result, Error
            // and Completed are set and raised on that context.
            if (ComponentHome<IFrameworkLifecycle>.GetComponent().IsWorking)
            {
                Synchronizer.Context.Post(obj => onCompleted(e), null);
            }
        }

        private void onCompleted(GetTraderLoginInformation_2CompletedEventArgs e)
        {
            // A cancelled call raises no Completed event, leaving cleanup to whoever cancelled it.
            if (e.Cancelled)
            {
                return;
            }

            if (e.Error != null)
            {
                // A WebException leads to the next URL. When none remain, Execute itself sets the
                // unavailable error and raises Completed(false).
                if (e.Error is WebException)
                {
                    Execute();
                }
                else if (e.Error is SoapException)
                {
                    // A SOAP fault means the server answered, so there is no retry. The fault is
                    // logged and replaced by the shared internal-error instance.
                    logException(e.Error);
                    Error = QUAREVIAWebServiceException.WebServiceInternalError;
                    onCompleted(false);
                }
                else
                {
                    Error = e.Error;
                    onCompleted(false);
                }
            }
            else
            {
                // The reflection dumps are built only when info logging is enabled.
                if (_logger.IsInfoEnabled)
                {
                    _logger.Info("Received results from web service:" + DumpToStringUtil.DumpWebServiceResults(e.Result));
                    _logger.Info("Servers and services: " + DumpToStringUtil.ServicesInformationToString(e.Result));
                }

                // A null result becomes a new localizable exception with the unavailable message
                // key.
                if (e.Result == null)
                {
                    Error = new Core.Exceptions.QUAREVIALocalizableException("WebServiceUnavailableError", WebServiceResourceUtility.ResourceManager);
                    onCompleted(false);
                }
                else if (e.Result.ErrorCode != null && e.Result.ErrorCode.Number != PASSWORD_EXPIRED_ERROR_CODE && e.Result.ErrorCode.Number != SUCCESS_ERROR_CODE)
                {
                    // Error codes 0 and 17 both count as success, so a result carrying code 17 is
                    // still stored in Result. Any other code becomes an exception, flagged as
                    // username- or password-related only for code 1.
                    Error = new SmartClientServiceException(e.Result.ErrorCode.Message, WebServiceResourceUtility.GetLocalizedErrorString(e.Result.ErrorCode), e.Result.ErrorCode.Number == PASSWORD_ERROR_CODE);
                    onCompleted(false);
                }
                else
                {
                    Result = e.Result;
                    onCompleted(true);
                }
            }
        }
        private void checkConnectionThroughProxy()
        {
            //Connect to one of web services URL to initialize proxy.
            if (_httpProxyAuthenticationFailed != null)
            {
                // Without a default proxy the connection attempt is skipped and only a warning is
                // logged.
                if (WebRequest.DefaultWebProxy == null)
                {
                    QUAREVIA.Trader.Core.ComponentFramework.ComponentHome<QUAREVIA.Trader.Core.Logger.ILogger>.GetComponent().Warn("Automatic proxy detection disable. WebRequest.DefaultWebProxy is null.");
                }
                else
                {
                    _service.TryToEstablishConnectionToCurrentUrl(_httpProxyAuthenticationFailed);
                }
            }
        }

        public void Dispose()
        {
            // A second Dispose returns at once, so the handler is removed only once.
            if (_disposed)
            {
                return;
            }
            _disposed = true;
            _service.GetTraderLoginInformation_2Completed -= onCompletedAsync;
        }

        private readonly string _username;
        private readonly string _version;
        private readonly string _labelName;
        private readonly IEnumerator<string> _urls;
        private readonly SmartClientServices _service;
        private readonly Action<IWebProxy> _httpProxyAuthenticationFailed;
        private const int PASSWORD_EXPIRED_ERROR_CODE = 17;
        private const int SUCCESS_ERROR_CODE = 0;
        private const int PASSWORD_ERROR_CODE = 1;
        private readonly ILogger _logger;
        private bool _disposed;
    }
}
