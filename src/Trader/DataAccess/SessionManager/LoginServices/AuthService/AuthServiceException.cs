/*
 * Auth service failure exception whose message is built from resource strings twice: once in the
 * invariant culture and once through the default resource lookup. Both messages are passed to the
 * base class. Fixed failures are exposed as shared static instances. Network, service-side and
 * other call failures come from factory methods that keep the original exception as the inner one.
 * The constructors are private, so only these instances and factories can produce the exception.
 */
using System;
using QUAREVIA.Trader.Brand;
using QUAREVIA.Trader.Core.Exceptions;
using QUAREVIA.Trader.DataAccess.Resources;
using System.Globalization;
using System.Web.Services.Protocols;
using System.Net;

namespace QUAREVIA.Trader.DataAccess.SessionManager.LoginServices.AuthService
{
    public sealed class AuthServiceException : QUAREVIALocalizableException
    {
        /// <summary>
        /// These template, prefix and suffix fields must stay declared above the shared instances.
        /// Static initializers run in text order, and the instances' constructors read these fields
        /// to build their messages.
        /// </summary>
        private static readonly string _commonErrorTemplate = getInvariantString("AuthService.CommonErrorTemplate");
        private static readonly string _commonErrorPrefix = getInvariantString("AuthService.CommonErrorPrefix");
        private static readonly string _commonErrorSuffix = getInvariantString("AuthService.CommonErrorSuffix");

        private static readonly string _commonErrorTemplateLocalized =
            getLocalizedString("AuthService.CommonErrorTemplate");
        private static readonly string _commonErrorPrefixLocalized = getLocalizedString("AuthService.CommonErrorPrefix");
        private static readonly string _commonErrorSuffixLocalized = getLocalizedString("AuthService.CommonErrorSuffix");

        /// <summary>
        /// Shared instances: the same object is handed out every time, for example by the status
        /// table in AuthServiceErrorLoggingUtility.
        /// </summary>
        public static readonly AuthServiceException NoMetadataServerAvailableError =
            new AuthServiceException("AuthService.NoMetadataServerAvailableError");

        public static readonly AuthServiceException NoDataServerAvailableError =
            new AuthServiceException("AuthService.NoDataServerAvailableError");

        public static readonly AuthServiceException NoROMNumberAvailableError =
            new AuthServiceException("AuthService.NoROMNumberAvailableError");

        public static readonly AuthServiceException NoRequestStatusError =
            new AuthServiceException("AuthService.NoRequestStatusError");

        public static readonly AuthServiceException UnexpectedRequestStatusError =
            new AuthServiceException("AuthService.UnexpectedRequestStatusError");

        public static readonly AuthServiceException EmptyAuthServiceList =
            new AuthServiceException("AuthService.EmptyAuthServiceList");

        public static readonly AuthServiceException IncorrectAuthServiceList =
            new AuthServiceException("AuthService.IncorrectAuthServiceList");

        private AuthServiceException(string messageId) : base(getInvariantErrorMessage(messageId), getLocalizedErrorMessage(messageId)) {}

        private AuthServiceException(string messageId, Exception innerException) : base(
            getInvariantErrorMessage(messageId), getLocalizedErrorMessage(messageId), innerException) {}

        /// <summary>
        /// Each call creates a new instance around the given exception, unlike the shared instances
        /// above.
        /// </summary>
        public static AuthServiceException CreateAuthServiceUnavailableException(WebException innerException)
        {
            return new AuthServiceException("AuthService.NetworkError", innerException);
        }

        public static AuthServiceException CreateAuthServiceInternalException(SoapException innerException)
        {
            return new AuthServiceException("AuthService.InternalError", innerException);
        }

        public static AuthServiceException CreateAuthServiceInvocationException(Exception innerException)
        {
            return new AuthServiceException("AuthService.InvocationError", innerException);
        }

        private static string getLocalizedErrorMessage(string messageId)
        {
            string errorText = getLocalizedString(messageId);
            return getAuthServiceErrorMessage(_commonErrorTemplateLocalized, _commonErrorPrefixLocalized,
                                              errorText, _commonErrorSuffixLocalized);
        }

        private static string getInvariantErrorMessage(string messageId)
        {
            string errorText = getInvariantString(messageId);
            return getAuthServiceErrorMessage(_commonErrorTemplate, _commonErrorPrefix,
                                              errorText, _commonErrorSuffix);
        }
        /// <summary>
        /// The template receives a line break as {0}, the prefix as {1}, the specific text as {2}
        /// and the suffix as {3}. The suffix is first formatted itself, with BrandInfo.PartnerPhone
        /// as its {0}.
        /// </summary>
        private static string getAuthServiceErrorMessage(string errorTemplate, string errorPrefix,
                                                         string errorText, string errorSuffix)
        {
            return string.Format(errorTemplate, Environment.NewLine, errorPrefix, errorText,
                                 string.Format(errorSuffix, BrandInfo.PartnerPhone));
        }

        /// <summary>
        /// No culture is passed here, so ResourceUtility chooses it; the invariant variant below
        /// fixes the culture.
        /// </summary>
        private static string getLocalizedString(string resourceId)
        {
            return ResourceUtility.GetString(resourceId);
        }

        private static string getInvariantString(string resourceId)
        {
            return ResourceUtility.GetString(resourceId, CultureInfo.InvariantCulture);
        }
    }
}
