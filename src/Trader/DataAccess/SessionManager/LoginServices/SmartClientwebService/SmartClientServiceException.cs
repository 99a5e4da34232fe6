using System;
using QUAREVIA.Trader.Core.Exceptions;

namespace QUAREVIA.Trader.DataAccess.SessionManager.LoginServices.SmartClientwebService
{
    /// <summary>
    /// Smart client web service error
    /// </summary>
    [Serializable]
    public sealed class SmartClientServiceException : QUAREVIALocalizableException
    {
        /// <summary>
        /// Creates smart client error from type of error message, error message and localized error message
        /// </summary>
        public SmartClientServiceException(string message, string localizedMessage, bool isUserRelated)
            : base(message, localizedMessage)
        {
            // This is set only here. The login command passes true only for error code 1, which
            // lets callers tell credential failures apart from other service errors.
            IsUsernameOrPasswordRelated = isUserRelated;
        }

        /// <summary>
        /// Shows that error was related to username or password
        /// </summary>
        public bool IsUsernameOrPasswordRelated
        {
            get;
            private set;
        }
    }
}
