/*
 * Central logging and error mapping for auth service calls. Every log line gets a fixed prefix.
 * Info and warning messages are formatted only when that level is enabled, while errors are always
 * written. CheckWebServiceExceptionAndRequestStatus turns a transport exception or a returned
 * RequestStatus into one AuthServiceException, or into null when the call succeeded, and can
 * report the result as an abnormal application state. The Handle methods report failures through
 * ExceptionProcessor.
 */
using System;
using System.Collections.Generic;
using System.Text;
using QUAREVIA.Trader.Core.Exceptions;
using QUAREVIA.Trader.Core.Logger;
using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.Core.Utility;
using QUAREVIA.Trader.DataAccess.AuthServiceWebReference;
using QUAREVIA.Trader.DataAccess.Resources;

namespace QUAREVIA.Trader.DataAccess.SessionManager.LoginServices.AuthService
{
    public static class AuthServiceErrorLoggingUtility
    {
        private static readonly string LOG_PREFIX = "ASLU: ";

        /// <summary>
        /// Status-to-error table in which a null value means the status is not an error. Statuses
        /// missing from the table are treated as unexpected.
        /// </summary>
        private static readonly IDictionary<RequestStatus, AuthServiceException> _messageByRequestStatus;

        static AuthServiceErrorLoggingUtility()
        {
            // Success, NotAuthenticated and AlreadyLoggedIn map to null, so nothing is raised for
            // them, while the three no-availability statuses and InternalSystemError map to shared
            // exception instances.
            _messageByRequestStatus = new SortedList<RequestStatus, AuthServiceException>(EnumHelper<RequestStatus>.Size)
                             {
                                 {RequestStatus.Success, null},
                                 {RequestStatus.NotAuthenticated, null},
                                 {RequestStatus.AlreadyLoggedIn, null},
                                 {RequestStatus.NoAvailableMetadataServers, AuthServiceException.NoMetadataServerAvailableError},
                                 {RequestStatus.NoAvailableDataServers, AuthServiceException.NoDataServerAvailableError},
                                 {RequestStatus.NoAvailableRomNumbers, AuthServiceException.NoROMNumberAvailableError},
                                 {RequestStatus.InternalSystemError, AuthServiceException.UnexpectedRequestStatusError},
                             };
        }

        /// <summary>
        /// Only logs the message. A null or empty message writes nothing, and nothing is reported
        /// either way.
        /// </summary>
        internal static void HandleNonCriticalError(string errorMessage, string url)
        {
            if (!String.IsNullOrEmpty(errorMessage))
            {
                LogError(errorMessage);
            }
        }

        /// <summary>
        /// Logs the message, then reports an InvalidOperationException whose text names the URL. An
        /// empty message is replaced by a generic one, and any given exception is kept as the inner
        /// exception.
        /// </summary>
        internal static void HandleCriticalError(string errorMessage, Exception ex, string url)
        {
            string wrappedErrorMessage;
            if (!String.IsNullOrEmpty(errorMessage))
            {
                LogError(errorMessage);
                wrappedErrorMessage = wrapWithErrorReportingTemplate(errorMessage, url);
            }
            else
            {
                wrappedErrorMessage = wrapWithErrorReportingTemplate("Unexpected auth service wrapper behavior!", url);
            }

            var originalException = ex == null 
                                    ? new InvalidOperationException(wrappedErrorMessage) 
                                    : new InvalidOperationException(wrappedErrorMessage, ex);

            ExceptionProcessor.Instance.ExceptionOccurred(originalException, String.Empty);
        }

        /// <summary>
        /// A null exception stands for a non-error status, so nothing is logged or reported.
        /// Otherwise the localized message and the URL-tagged full exception text go to
        /// AbnormalApplicationStateOccured.
        /// </summary>
        internal static void HandleAbnormalStateError(AuthServiceException ex, string url)
        {
            if (ex != null)
            {
                LogError(ex.ToString());
                ExceptionProcessor.Instance.AbnormalApplicationStateOccured(ex.LocalizedMessage, wrapWithErrorReportingTemplate(ex.ToString(), url));
            }
        }

        /// <summary>
        /// Writes one error line per failed attempt. The line names the command, its id, the
        /// attempt number counted from 1 and the URL.
        /// </summary>
        internal static void HandleCommandExecutionException<T>(Exception ex, string authServiceUrl, int attemptNumber, AuthServiceAsyncCommand<T> command)
        {
            if (ex != null)
            {
                LogError(String.Format("Execution of {0}:{1} (attempt: {2}) at {3} returned an error:\n{4}", command.CommandName, command.CommandId, attemptNumber, authServiceUrl, ex));
            }
        }

        private static string wrapWithErrorReportingTemplate(string msg, string url)
        {
            return string.Format("Unexpected error during interaction with auth service at {0}: {1}", url, msg);
        }

        private static string getFormattedLogMessage(string message)
        {
            return LOG_PREFIX + message;
        }

        /// <summary>
        /// Checks the level before formatting, so disabled info logging does no string work.
        /// </summary>
        internal static void LogInfo(string format, params object[] args)
        {
            if (ComponentHome<ILogger>.GetComponent().IsInfoEnabled)
            {
                ComponentHome<ILogger>.GetComponent().Info(getFormattedLogMessage(String.Format(format, args)));
            }
        }

        internal static void LogWarn(string format, params object[] args)
        {
            if (ComponentHome<ILogger>.GetComponent().IsWarnEnabled)
            {
                ComponentHome<ILogger>.GetComponent().Warn(getFormattedLogMessage(String.Format(format, args)));
            }
        }

        /// <summary>
        /// Unlike LogInfo and LogWarn, this has no level check.
        /// </summary>
        internal static void LogError(string errorMessage)
        {
            ComponentHome<ILogger>.GetComponent().Error(getFormattedLogMessage(errorMessage));
        }

        public static void LogWebMethodCall(string methodWithParams, string authServiceUrl)
        {
            LogInfo("{0} method calling at {1} auth service", methodWithParams, authServiceUrl);
        }


        /// <summary>
        /// A missing status is written as NULL so it stands apart from any real value.
        /// </summary>
        internal static void LogRequestStatus(string methodName, string authServiceUrl, RequestStatus? status)
        {
            LogInfo("{0} method at {1} returned request status: {2}", methodName, authServiceUrl, !status.HasValue ? "NULL" : status.ToString());
        }

        /// <summary>
        /// A null Servers array logs a no-server marker, while an empty array logs an empty list.
        /// Each server adds its type and external address.
        /// </summary>
        internal static void LogBalancingResult(string methodName, string authServiceUrl, BalancingResult balancingResult)
        {
            var sb = new StringBuilder();
            if (balancingResult.Servers != null)
            {
                foreach (ServerInfo serverInfo in balancingResult.Servers)
                {
                    sb.AppendFormat("<ServerType: {0}, Address: {1}>;", serverInfo.ServiceType, serverInfo.ExternalAddress);
                }
            }
            else
            {
                sb.Append("<No server>");
            }
            LogInfo("{0} method at {1} replied: {2}", methodName, authServiceUrl, sb);
        }

        /// <summary>
        /// Token must be non-null, since its ROM number is read first. A missing SessionInfo is
        /// reported through HandleCriticalError rather than thrown here.
        /// </summary>
        internal static void CheckAndLogAuthenticationResult(string methodName, string authServiceUrl, AuthenticationResult authResult)
        {
            LogInfo("{0} method at {1} replied with ROM {2}", methodName, authServiceUrl, authResult.Token.ClientRomNumber);

            if (authResult.Token.SessionInfo == null)
            {
                HandleCriticalError("AuthenticateResult.Token.SessionInfo should not be null!", null, authServiceUrl);
            }
        }

        /// <summary>
        /// The checks run in this order: an exception, then a missing status, then the status
        /// table. Network and SOAP exceptions are wrapped by kind. An AuthServiceException given
        /// directly or as the inner exception is reused, and anything else becomes an invocation
        /// error; the raw exception is also logged. When suppressRaising is false, a non-null
        /// result is reported as an abnormal state. Example: no exception with status
        /// NoAvailableDataServers returns the shared NoDataServerAvailableError instance.
        /// </summary>
        internal static AuthServiceException CheckWebServiceExceptionAndRequestStatus(Exception ex,
                                                                                      RequestStatus? nullableRequestStatus,
                                                                                      bool suppressRaising,
                                                                                      string url)
        {
            AuthServiceException mappedException;
            if (ex != null)
            {
                if (ex is System.Net.WebException)
                {
                    mappedException = AuthServiceException.CreateAuthServiceUnavailableException((System.Net.WebException)ex);
                }
                else if (ex is System.Web.Services.Protocols.SoapException)
                {
                    mappedException = AuthServiceException.CreateAuthServiceInternalException((System.Web.Services.Protocols.SoapException)ex);
                }
                else if (ex is AuthServiceException)
                {
                    mappedException = (AuthServiceException) ex;
                }
                else if (ex.InnerException is AuthServiceException)
                {
                    mappedException = (AuthServiceException) ex.InnerException;
                }
                else
                {
                    mappedException = AuthServiceException.CreateAuthServiceInvocationException(ex);
                }

                if (ComponentHome<ILogger>.GetComponent().IsErrorEnabled)
                {
                    ComponentHome<ILogger>.GetComponent().Error(ex);
                }
            }
            else if (!nullableRequestStatus.HasValue)
            {
                mappedException = AuthServiceException.NoRequestStatusError;
            }
            else if (!_messageByRequestStatus.TryGetValue(nullableRequestStatus.Value, out mappedException))
            {
                // Reached only when the status is absent from the table. A present key with a null
                // value leaves mappedException null, which means no error.
                mappedException = AuthServiceException.UnexpectedRequestStatusError;
            }

            if (!suppressRaising)
            {
                HandleAbnormalStateError(mappedException, url);
            }

            return mappedException;
        }
    }
}
