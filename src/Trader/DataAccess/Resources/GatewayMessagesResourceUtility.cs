namespace QUAREVIA.Trader.DataAccess.Resources
{
    using System;
    using System.Collections;
    using System.Globalization;
    using System.Resources;
    using System.Text.RegularExpressions;
    using Brand;

    /// <summary>
    /// Manages resource strings defined in Gateway module.
    /// </summary>
    public static class GatewayMessagesResourceUtility
    {
        private static readonly ResourceManager _forcedLogoffResourceManager = new ResourceManager(
            "QUAREVIA.Trader.DataAccess.Resources.ForcedLogoffStrings",
            typeof(GatewayMessagesResourceUtility).Assembly);
        private static readonly ResourceManager _passwordChangeResourceManager = new ResourceManager(
            "QUAREVIA.Trader.DataAccess.Resources.PasswordChangeAckStrings",
            typeof(GatewayMessagesResourceUtility).Assembly);
        private static readonly ResourceManager _logonAckResourceManager = new ResourceManager(
            "QUAREVIA.Trader.DataAccess.Resources.LogonAckStrings",
            typeof(GatewayMessagesResourceUtility).Assembly);

        /// <summary>
        /// Read once when the type is initialized, so later changes to the brand culture are not
        /// picked up.
        /// </summary>
        private static CultureInfo _uiCulture = new CultureInfo(BrandInfo.UICulture);

        private const string GROUP_START = "(?<";
        private const string GROUP_END = ">.*)";
        private const string FORCED_LOGOFF_MESSAGE = "ForcedLogoff.Message";

        /// <summary>
        /// Looks up and gets localized message by PasswordChangeAck failure message.
        /// </summary>
        /// <param name="invariantMessage">PasswordChangeAck failure message in invariant culture.</param>
        /// <returns>Localized message if localization is found, the <paramref name="invariantMessage"/> otherwise.</returns>]
        public static string GetLocalizedMessageForPasswordChangeAckFailureMessage(string invariantMessage)
        {
            return getLocalizedMessage(invariantMessage, _passwordChangeResourceManager);
        }

        /// <summary>
        /// Looks up and gets localized message by LogonAck failure message.
        /// </summary>
        /// <param name="invariantMessage">LogonAck failure message in invariant culture.</param>
        /// <param name="isPasswordRelatedError">Returns true if localization is ended with password related error</param>
        /// <returns>Localized message if localization is found, the <paramref name="invariantMessage"/> otherwise.</returns>]
        public static string GetLocalizedMessageForLogonAckFailureMessage(string invariantMessage, out bool isPasswordRelatedError)
        {
            string id;
            var message = getLocalizedMessage(invariantMessage, _logonAckResourceManager, out id);
            // Only ids ID01, ID02 and ID10 count as password errors. With no match the id is null,
            // giving false.
            isPasswordRelatedError = id == "ID01" || id == "ID02" || id == "ID10";
            return message;
        }

        /// <summary>
        /// Looks up and gets localized message by ForcedLogoff Message.
        /// </summary>
        /// <param name="invariantMessage">ForcedLogoff message in invariant culture.</param>
        /// <returns>Localized message if localization is found, the <paramref name="invariantMessage"/> otherwise.</returns>]
        public static string GetLocalizedMessageForForcedLogoffMessage(string invariantMessage)
        {
            // The invariant resource is a regex. Only its first group is carried over: for
            // example, "Logged off by (?<who>.*)" matched against "Logged off by admin" captures
            // "admin". That value then replaces the literal "(?<who>.*)" text in the localized
            // string.
            var invariantMessagePattern = _forcedLogoffResourceManager.GetString(FORCED_LOGOFF_MESSAGE, CultureInfo.InvariantCulture);

            if (!string.IsNullOrEmpty(invariantMessagePattern))
            {
                var regex = new Regex(invariantMessagePattern);
                var match = regex.Match(invariantMessage);

                if (match.Success)
                {
                    var localizedPattern = _forcedLogoffResourceManager.GetString(FORCED_LOGOFF_MESSAGE, _uiCulture);
                    if (!string.IsNullOrEmpty(localizedPattern))
                    {
                        var groupName = regex.GroupNameFromNumber(1);
                        return localizedPattern.Replace(GROUP_START + groupName + GROUP_END, match.Groups[groupName].Value);
                    }
                }
            }
            // This is the fallback when there is no pattern, no match or no localized pattern. It
            // uses a plain text lookup.
            return getLocalizedMessage(invariantMessage, _forcedLogoffResourceManager);
        }

        private static string getLocalizedMessage(string invariantMessage, ResourceManager rm)
        {
            string id;
            return getLocalizedMessage(invariantMessage, rm, out id);
        }

        private static string getLocalizedMessage(string invariantMessage, ResourceManager rm, out string id)
        {
            // A null message returns an empty string with a null id, and the resources are not
            // scanned.
            if (invariantMessage == null)
                invariantMessage = string.Empty;
            else
            {
                invariantMessage = invariantMessage.Trim();

                // Both sides are trimmed and compared ordinally. The first entry in enumeration
                // order wins, and the text is returned in the UI culture.
                foreach (DictionaryEntry resource in rm.GetResourceSet(CultureInfo.InvariantCulture, true, true))
                {
                    if (string.CompareOrdinal(invariantMessage, resource.Value.ToString().Trim()) == 0)
                    {
                        id = resource.Key.ToString();
                        return rm.GetString(resource.Key.ToString(), _uiCulture);
                    }
                }
            }

            id = null;
            return invariantMessage;
        }
    }
}
