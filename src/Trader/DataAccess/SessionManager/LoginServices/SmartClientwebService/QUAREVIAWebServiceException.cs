/*
 * Provides fixed, shared exception objects for web-service failures. Each carries a localized
 * message key resolved through the web-service resource manager, plus
 * WebExceptionStatus.UnknownError. The constructor is private, so only these three static
 * instances exist, and callers assign or throw them as they are.
 */
using System.Net;
using System.Resources;
using QUAREVIA.Trader.Core.Exceptions;

namespace QUAREVIA.Trader.DataAccess.SessionManager.LoginServices.SmartClientwebService
{
    /// <summary>
    ///Exception get from web service.
    /// </summary>
    public sealed class QUAREVIAWebServiceException : QUAREVIALocalizableException
    {
        private QUAREVIAWebServiceException(WebExceptionStatus status, string messageId, ResourceManager rm) : base(messageId, rm)
        {
            Status = status;
        }

        /// <summary>
        /// Each of the three static instances sets this to UnknownError.
        /// </summary>
        public readonly WebExceptionStatus Status;

        public static readonly QUAREVIAWebServiceException WebServiceUnavailableError = new QUAREVIAWebServiceException(WebExceptionStatus.UnknownError, "WebServiceUnavailableError", WebServiceResourceUtility.ResourceManager);
        public static QUAREVIAWebServiceException WebServiceInternalError = new QUAREVIAWebServiceException(WebExceptionStatus.UnknownError, "WebServiceInternalError", WebServiceResourceUtility.ResourceManager);
        public static QUAREVIAWebServiceException WebServiceListIsEmptyError = new QUAREVIAWebServiceException(WebExceptionStatus.UnknownError, "WebServiceListIsEmpty", WebServiceResourceUtility.ResourceManager);
    }
}
