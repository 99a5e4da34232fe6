using System.Resources;
using QUAREVIA.Trader.DataAccess.SCWebService;

namespace QUAREVIA.Trader.DataAccess.SessionManager.LoginServices.SmartClientwebService
{
    /// <summary>
    /// This helper class provides access to localized messages used by SmartClient web services.
    /// </summary>
    /// <remarks>
    /// It uses Resources/Strings.resx as a resource source.
    /// </remarks>
    public static class WebServiceResourceUtility
    {
        /// <summary>
        /// ID prefix for web service error messages.
        /// </summary>
        /// <remarks>
        /// Web service error messages are identified using format WebServiceErrorID_ERRORID where ERRORID is an error id.
        /// <para> <b>Example: '</b><c>WebServiceErrorID_12</c><b>'</b>.</para>
        /// </remarks>
        public const string WEB_SERVICE_ERROR_ID_PREFIX = "WebServiceErrorID_";

        /// <summary>
        /// Created on first use by checkResourceManager, with no lock. Two first callers may each
        /// build one, and the last assignment is kept.
        /// </summary>
        private static ResourceManager _resources;

        /// <summary>
        /// Gets resource manager used to get localized messages from Resources/Strings.resx.
        /// </summary>
        public static ResourceManager ResourceManager
        {
            get
            {
                checkResourceManager();
                return _resources;
            }
        }
        /// <summary>
        /// Returns the value of the string resource localized for the current UI culture
        /// and specified by SmartClientWebServiceError Number.
        /// </summary>
        /// <remarks>
        /// If no error id is found in resources, returns error message.
        /// </remarks>
        /// <param name="error">Error details provided by SmartClientWebServiceError type</param>
        /// <returns>SmartClientWebServiceError Number property value.
        /// <para>Returns Message if corresponding name is not found in a resource set.</para>
        /// </returns>
        public static string GetLocalizedErrorString(SmartClientWebServiceError error)
        {
            checkResourceManager();
            string res = error.Message;
            if (_resources != null)
            {
                // Example: error Number 12 looks up "WebServiceErrorID_12". A missing name gives
                // null from GetString, so the server's own Message is kept.
                var localizedMessage = _resources.GetString(WEB_SERVICE_ERROR_ID_PREFIX + error.Number);
                if (localizedMessage != null)
                {
                    res = localizedMessage;
                }

            }
            return res;
        }


        /// <summary>
        /// Returns null when stringId is not in the resources. A null stringId makes
        /// ResourceManager throw ArgumentNullException.
        /// </summary>
        public static string GetString(string stringId)
        {
            checkResourceManager();
            return _resources.GetString(stringId);
        }

        private static void checkResourceManager()
        {
            if (_resources == null)
            {
                // The base name must match the embedded Strings resource of this assembly. The
                // constructor loads nothing, so a wrong name fails on the first lookup with
                // MissingManifestResourceException, not here.
                _resources = new ResourceManager("QUAREVIA.Trader.DataAccess.SessionManager.LoginServices.SmartClientwebService.Resources.Strings", typeof(WebServiceResourceUtility).Assembly);
            }
        }

    }
}
