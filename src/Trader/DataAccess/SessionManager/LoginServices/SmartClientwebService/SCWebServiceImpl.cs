/*
 * Wraps the generated SOAP proxy to issue login-information, feature enablement, demo login, batch
 * order parsing and error report calls. Start creates the proxy and sets the security protocol;
 * Stop cancels, unsubscribes and disposes it. Login information is delegated to a command object
 * that walks a URL list. Demo login, batch parsing and error reports keep a re-runnable action and
 * a URL enumerator, and their completion handlers retry on the next URL after a failed call.
 * Feature enablement uses the proxy's current URL without retry. Each callback-based operation
 * keeps one pending callback and cancels the previous call when a new one starts.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net;
using QUAREVIA.Trader.Brand;
using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.Core.Exceptions;
using QUAREVIA.Trader.Core.Logger;
using QUAREVIA.Trader.Core.Utility;
using QUAREVIA.Trader.DataAccess.SCWebService;
using QUAREVIA.Trader.DataAccess.SessionManager.FeatureEnablement;
using QUAREVIA.Trader.DataAccess.SessionManager.LoginServices.AuthService;

namespace QUAREVIA.Trader.DataAccess.SessionManager.LoginServices.SmartClientwebService
{
    /// <summary>
    /// Main implementation of smart client web service
    /// </summary>
    /// <remarks>
    /// This is the implementation class for smart client web service.
    /// <para>
    /// Used to query QUAREVIA Authentication Servers using QUAREVIA SCWebServices loginTrader
    /// </para>
    /// </remarks>
    internal sealed class SCWebServiceImpl : ISCWebService, IRunnableComponent
    {
        /// <summary>
        /// Normal and demo URL lists. Configure replaces both, and selectUrlList picks one by the
        /// session's demo mode.
        /// </summary>
        private List<string> _urlsList;
        private List<string> _urlsListDemo;
        private SmartClientServices _service;
        /// <summary>
        /// The login-information command in flight, if any. Each new request cancels and replaces
        /// it.
        /// </summary>
        private GetTraderLoginInformationCommand _executingCommand;
        /// <summary>
        /// Pending callbacks, where non-null means a call is outstanding. The same delegate is
        /// passed as the call's user state, so CancelAsync can target that call.
        /// </summary>
        private Action<TraderFeatureEnablement[], Exception> _featureEnablementHandler;
        private Action<SmartClientWebServiceError, Exception> _featureDemoLoginHandler;
        private Action<ParsedOrdersExtDS, Exception> _featureParseBatchOrdersHandler;

        /// <summary>
        /// Re-runnable call plus its URL enumerator. On failure the completion handler runs the
        /// action again against the next URL.
        /// </summary>
        private Action _demoLoginAction;
        private IEnumerator<string> _demoLoginUrlList;

        private Action _parseBatchOrdersAction;
        private IEnumerator<string> _parseBatchOrdersUrlList;

        private Action _errorReportAction;
        private IEnumerator<string> _errorReportUrlList;
        private readonly ILogger _logger;

        public event Action<IWebProxy> HttpProxyAuthenticationFailed;

        private const SecurityProtocolType TLS_12 = SecurityProtocolType.Tls12;

        public SCWebServiceImpl(string[] urlList, string[] urlDemoList)
        {
            _logger = ComponentHome<ILogger>.GetComponent();
            Configure(urlList, urlDemoList);
        }

        /// <summary>
        /// Gets web service Url queue based on DemoMode flag
        /// </summary>
        private IEnumerable<string> selectUrlList()
        {
            // Demo mode is read when each request starts, so a change affects only later requests.
            return ComponentHome<ISessionManager>.GetComponent().DemoMode ? _urlsListDemo : _urlsList;
        }

        /// <summary>
        /// Process execution results for send error report by user action
        /// </summary>
        private void processSendErrorReportCompleted(object sender, AsyncCompletedEventArgs e)
        {
            if (e.Cancelled)
            {
                // A cancelled report is not retried; the handler simply detaches.
                _service.ReportQUAREVIATraderErrorCompleted -= processSendErrorReportCompleted;
                return;
            }

            if (e.Error != null)
            {
                logException(e.Error);
                // After a failure the report is resent to the next URL and the subscription stays.
                // The handler detaches only on success or after the last URL fails.
                if (smartClientServicesExecuter(_errorReportAction, _errorReportUrlList))
                    return;
            }

            _service.ReportQUAREVIATraderErrorCompleted -= processSendErrorReportCompleted;
        }

        /// <summary>
        /// Process execution results for parseBatchOrders command
        /// </summary>
        private void processParseBatchOrdersCompleted(object sender, ParseOrdersExt_4_9CompletedEventArgs e)
        {
            if (e.Cancelled)
            {
                // If a callback is still registered, the subscription is kept so that the
                // registered request's completion is still handled. It is removed only when no
                // callback is pending.
                if (_featureParseBatchOrdersHandler == null)
                {
                    _service.ParseOrdersExt_4_9Completed -= processParseBatchOrdersCompleted;
                }
                return;
            }

            Exception err = null;
            // A failed call hands the callback an empty dataset rather than null.
            var res = new ParsedOrdersExtDS();

            if (e.Error != null || e.Result == null)
            {
                logException(e.Error);
                err = QUAREVIAWebServiceException.WebServiceUnavailableError;

                // If another URL is available, the call is retried and this returns, leaving the
                // callback and subscription in place. Only after the last URL fails does the
                // unavailable error reach the callback.
                if (smartClientServicesExecuter(_parseBatchOrdersAction, _parseBatchOrdersUrlList))
                    return;
            }
            else
            {
                // A service-level error in the response is passed to the callback as a localized
                // exception, with no retry on another URL.
                var smartClientWebServiceError = e.Result.Error;
                if (smartClientWebServiceError != null)
                {
                    err = new QUAREVIALocalizableException(smartClientWebServiceError.Message, WebServiceResourceUtility.GetLocalizedErrorString(smartClientWebServiceError));
                }
                else
                {
                    res = e.Result.Result;
                }
            }

            _service.ParseOrdersExt_4_9Completed -= processParseBatchOrdersCompleted;
            if (_featureParseBatchOrdersHandler != null)
            {
                _featureParseBatchOrdersHandler(res, err);
                // Clearing the field marks that no parse call is pending, which the next request
                // and the cancellation check rely on.
                _featureParseBatchOrdersHandler = null;
            }
        }

        /// <summary>
        /// Process execution results for RequestDemoLogin command
        /// </summary>
        private void processRequestDemoLoginCompleted(object sender, RequestDemoLogin_4_1CompletedEventArgs e)
        {
            if (e.Cancelled)
            {
                if (_featureDemoLoginHandler == null)
                {
                    _service.RequestDemoLogin_4_1Completed -= processRequestDemoLoginCompleted;
                }
                return;
            }

            Exception err = null;
            // The callback receives this empty error object when the call failed on every URL.
            var res = new SmartClientWebServiceError();

            if (e.Error != null || e.Result == null)
            {
                logException(e.Error);
                err = QUAREVIAWebServiceException.WebServiceUnavailableError;

                if (smartClientServicesExecuter(_demoLoginAction, _demoLoginUrlList))
                    return;
            }
            else
            {
                res = e.Result;
                // Number 0 means the request was accepted. Any other number becomes a localized
                // exception, while the error object is still passed as the result.
                if (res.Number != 0)
                {
                    err = new QUAREVIALocalizableException(res.Message, WebServiceResourceUtility.GetLocalizedErrorString(res));
                }
            }

            _service.RequestDemoLogin_4_1Completed -= processRequestDemoLoginCompleted;
            if (_featureDemoLoginHandler != null)
            {
                _featureDemoLoginHandler(res, err);
                _featureDemoLoginHandler = null;
            }
        }

        /// <summary>
        /// Process execution results for GetTraderLoginInformation command
        /// </summary>
        private void processGetTraderLoginInformationCompleted(object sender, CommandCompletedEventArg e)
        {
            // The using block disposes the command after its callback, which detaches it from the
            // proxy's completion event.
            using (var cmd = (GetTraderLoginInformationCommand)sender)
            {
                _executingCommand.Completed -= processGetTraderLoginInformationCompleted;
                // The field is cleared only while it still refers to this command.
                if (_executingCommand.Equals(cmd))
                {
                    _executingCommand = null;
                }
                // The owner's callback receives the command's Result and Error.
                cmd.Callback(cmd.Result, cmd.Error);
            }
        }

        /// <summary>
        /// Process completion for feature enablements
        /// </summary>
        private void processFeatureEnablementCompleted(object sender, GetFeatureEnablements_2CompletedEventArgs arg)
        {
            _logger.Info("Received Feature Enablements results.");
            // The handler is removed unless the call was cancelled while a callback is registered,
            // in which case the registered request still needs it.
            if (!arg.Cancelled || _featureEnablementHandler == null)
            {
                _service.GetFeatureEnablements_2Completed -= processFeatureEnablementCompleted;
            }

            if (arg.Cancelled)
            {
                return;
            }

            Exception err = null;
            TraderFeatureEnablement[] featureEnablements = null;

            if (arg.Error != null || arg.Result == null)
            {
                logException(arg.Error);
                err = QUAREVIAWebServiceException.WebServiceUnavailableError;
            }
            else if (arg.Result.Error != null)
            {
                _logger.Warn(string.Format("GetFeatureEnablements returns error. Message: {0}, Code: {1}", arg.Result.Error.Message, arg.Result.Error.Number));
                err = new SmartClientServiceException(arg.Result.Error.Message, WebServiceResourceUtility.GetLocalizedErrorString(arg.Result.Error), false);
            }
            else
            {
                // Each service entry is copied into a TraderFeatureEnablement field by field.
                featureEnablements = arg.Result.FeatureEnablements.Select(enablement => new TraderFeatureEnablement(enablement.ID, enablement.GroupID, enablement.Name, enablement.InfoBit, enablement.InfoGroup)).ToArray();
            }

            if (_featureEnablementHandler != null)
            {
                _featureEnablementHandler(featureEnablements, err);
                _featureEnablementHandler = null;
            }
        }

        private void logException(Exception ex)
        {
            if (ex != null && _logger.IsWarnEnabled)
            {
                _logger.Warn("Web service '" + _service.Url + "' return exception " + ex.Message);
            }
        }

        #region ISmartClientWebService Members

        /// <summary>
        /// Sends a query to QUAREVIA's Authentication Server to retrieve a TraderLoginInfo2
        /// object corresponding to the trader identified by a username and version
        /// parameters.
        /// </summary>
        /// <remarks>
        /// The PrivateLabelName in QUAREVIA.Trader.Brand.BrandInfo.PrivateLabelName is used
        /// as the next parameter to the Authentication Server to determine which Label
        /// the Trader is operating under.
        /// <para>
        /// If the trader is in a valid state, TraderLoginInfo2 will return data about
        /// the trader, and the session similar to an instance of
        /// QUAREVIA.Trader.DataAccess.Gateway.Protocol.LogonResult.
        /// </para>
        /// <para>
        /// If the trader has expired the data will be marked as PASSWORD_EXPIRED and
        /// the gateway list will be the same as for a good login attempt.
        /// </para>
        /// </remarks>
        /// <param name="username">Username of the trader to query for</param>
        /// <param name="version">Version of the SmartClient being used by trader in V_M.R.P.B form</param>
        /// <param name="processTraderLoginInfo">Method to process SCWebService results</param>
        public void GetTraderLoginInformation(string username,
                                              string version,
                                              Action<TraderLoginInfo2, Exception> processTraderLoginInfo)
        {
            // Both URL lists must be non-empty even though only one is used; otherwise the
            // empty-list error is thrown before anything is sent.
            if (!_urlsList.Any() || !_urlsListDemo.Any())
            {
                throw QUAREVIAWebServiceException.WebServiceListIsEmptyError;
            }

            // Only one login-information request runs at a time, so any previous command is
            // cancelled and disposed first.
            CancelCurrentOperation();
            _executingCommand = new GetTraderLoginInformationCommand(_service,
                                                                     selectUrlList().GetEnumerator(),
                                                                     username,
                                                                     version,
                                                                     BrandInfo.PrivateLabelName,
                                                                     _logger,
                                                                     processTraderLoginInfo,
                                                                     HttpProxyAuthenticationFailed);
            _executingCommand.Completed += processGetTraderLoginInformationCompleted;
            // Certificate validators are refreshed before each network call in this class.
            CertificateValidatorsWrapper.UpdateCertificateValidators();
            // Execute starts the first asynchronous call and returns; the outcome arrives through
            // the Completed subscription above.
            _executingCommand.Execute();
        }

        public void GetFeatureEnablementsAsync(string sessionId,
                                               string sessionToken,
                                               int locationId,
                                               Action<TraderFeatureEnablement[], Exception> processFeatureEnablement)
        {
            _logger.Info("Requesting Feature Enablements for session: " + sessionId);

            if (_featureEnablementHandler != null)
            {
                // The previous callback was that call's user state, so it identifies the call to
                // cancel.
                _service.CancelAsync(_featureEnablementHandler);
            }

            _featureEnablementHandler = processFeatureEnablement;
            // Removing before adding keeps exactly one subscription, however many times this
            // method is called.
            _service.GetFeatureEnablements_2Completed -= processFeatureEnablementCompleted;
            _service.GetFeatureEnablements_2Completed += processFeatureEnablementCompleted;
            CertificateValidatorsWrapper.UpdateCertificateValidators();
            _service.GetFeatureEnablements_2Async(sessionId,
                                                  sessionToken,
                                                  locationId,
                                                  _featureEnablementHandler);
        }

        public void CancelCurrentOperation()
        {
            if (_executingCommand != null)
            {
                _logger.Warn("Previous GetTraderLoginInformation operation is not finished and now cancelled.");
                _executingCommand.Completed -= processGetTraderLoginInformationCompleted;
                // The command was the call's user state, so this cancels its pending request.
                // Dispose then detaches the command from the proxy, so a late completion of the
                // cancelled call is not processed.
                _service.CancelAsync(_executingCommand);
                _executingCommand.Dispose();
                _executingCommand = null;
            }
        }

        public void Configure(IEnumerable<string> url, IEnumerable<string> demoUrl)
        {
            QUAREVIAUtils.VerifyArgumentNotNull(url, "url");
            QUAREVIAUtils.VerifyArgumentNotNull(demoUrl, "demoUrl");
            // ToList copies the sequences, so later changes to the caller's collections have no
            // effect.
            _urlsList = url.ToList();
            _urlsListDemo = demoUrl.ToList();
        }

        public void SendErrorReport(string errorReport)
        {
            _service.ReportQUAREVIATraderErrorCompleted -= processSendErrorReportCompleted;
            _service.ReportQUAREVIATraderErrorCompleted += processSendErrorReportCompleted;

            // The closure captures the report text, so each retry resends the same content.
            _errorReportAction = () => _service.ReportQUAREVIATraderErrorAsync(errorReport);
            _errorReportUrlList = selectUrlList().GetEnumerator();

            smartClientServicesExecuter(_errorReportAction, _errorReportUrlList);
        }

        /// <summary>
        /// Request to QUAREVIA authentication server to start demo login
        /// </summary>
        public void RequestDemoLogin(string firstName, string lastName, string email, Action<SmartClientWebServiceError, Exception> processRequestDemoLogin)
        {
            if (_featureDemoLoginHandler != null)
            {
                _service.CancelAsync(_featureDemoLoginHandler);
            }
            _service.RequestDemoLogin_4_1Completed -= processRequestDemoLoginCompleted;
            _service.RequestDemoLogin_4_1Completed += processRequestDemoLoginCompleted;

            // Demo login always walks the demo URLs, whatever the current demo mode.
            _demoLoginUrlList = _urlsListDemo.GetEnumerator();
            _demoLoginAction = () => _service.RequestDemoLogin_4_1Async(firstName,
                                                             lastName,
                                                             email,
                                                             BrandInfo.PrivateLabelName,
                                                             processRequestDemoLogin
                                                             );

            _featureDemoLoginHandler = processRequestDemoLogin;

            smartClientServicesExecuter(_demoLoginAction, _demoLoginUrlList);
        }

        public void ParseBatchOrders(string sessionId, string sessionToken, int locationId, string[] orders, Action<ParsedOrdersExtDS, Exception> processParseBatchOrders)
        {
            if (_featureParseBatchOrdersHandler != null)
            {
                _service.CancelAsync(_featureParseBatchOrdersHandler);
            }
            _service.ParseOrdersExt_4_9Completed -= processParseBatchOrdersCompleted;
            _service.ParseOrdersExt_4_9Completed += processParseBatchOrdersCompleted;

            // Batch parsing walks the list for the current demo mode, starting from its first URL.
            _parseBatchOrdersUrlList = selectUrlList().GetEnumerator();
            _parseBatchOrdersAction = () => _service.ParseOrdersExt_4_9Async(sessionId,
                                                                 sessionToken,
                                                                 locationId,
                                                                 orders,
                                                                 processParseBatchOrders);

            _featureParseBatchOrdersHandler = processParseBatchOrders;

            smartClientServicesExecuter(_parseBatchOrdersAction, _parseBatchOrdersUrlList);
        }

        #endregion

        /// <summary>
        /// Move by list of URLs
        /// </summary>
        private bool smartClientServicesExecuter(Action action, IEnumerator<string> urlList)
        {
            // Points the proxy at the next URL and starts the call, or returns false when the list
            // is exhausted, which tells completion handlers to report failure. Example: with URLs
            // a and b, the first call uses a, a failure retries on b, and a second failure gets
            // false.
            if (urlList.MoveNext())
            {
                _service.Url = urlList.Current;
                CertificateValidatorsWrapper.UpdateCertificateValidators();
                action();
                return true;
            }
            return false;
        }

        private void unsubscribeFromEvent()
        {
            if (_service != null)
            {
                _service.ParseOrdersExt_4_9Completed -= processParseBatchOrdersCompleted;
                _service.RequestDemoLogin_4_1Completed -= processRequestDemoLoginCompleted;
                _service.GetFeatureEnablements_2Completed -= processFeatureEnablementCompleted;
                _service.ReportQUAREVIATraderErrorCompleted -= processSendErrorReportCompleted;
            }
        }

        private void setHandlerToDefaultState()
        {
            _featureEnablementHandler = null;
            _featureDemoLoginHandler = null;
            _featureParseBatchOrdersHandler = null;
        }

        #region IRunnableComponent Members

        public void Start()
        {
            try
            {
                // This sets TLS 1.2 for outgoing connections in the whole process. A failure is
                // logged and startup continues.
                ServicePointManager.SecurityProtocol = TLS_12;
            }
            catch (Exception ex)
            {
                _logger.Error("Unable to set TLS 1.2 as default encryption protocol. Please ensure that latest Windows updates are installed.", ex);
            }

            // Requests in this class go through this proxy, so Start must run before any of them.
            _service = new SmartClientServices();
        }

        public void Stop()
        {
            // The login command is cancelled while the proxy still exists. Handlers and callbacks
            // are then cleared so aborted calls reach nothing, and only then is the proxy aborted
            // and disposed.
            CancelCurrentOperation();
            unsubscribeFromEvent();
            setHandlerToDefaultState();
            if (_service != null)
            {
                _service.Abort();
                _service.Dispose();
                _service = null;
            }
        }
        #endregion
    }
}
