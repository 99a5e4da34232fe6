/*
 * Translates transaction log messages into the user's UI culture. A positive reject code selects
 * the resource RejectCode_<code> directly. Otherwise the invariant resources are searched for text
 * equal to the message or for a template with $GROUP$name$ENDGROUP$ markers that matches it. The
 * template becomes a regex whose named groups capture values from the message, and those values
 * replace the same markers in the localized text. Messages that fail to localize are cached and
 * returned unchanged on later calls, without searching again.
 */
namespace QUAREVIA.Trader.DataAccess.Resources
{
    using System;
    using System.Collections;
    using System.Collections.Specialized;
    using System.Globalization;
    using System.Resources;
    using System.Text;
    using System.Text.RegularExpressions;

    /// <summary>
    /// Manages resource strings defined in Transactions.
    /// </summary>
    public static class TransactionMessagesResourceUtility
    {
        private static readonly ResourceManager _transactionResourceManager = new ResourceManager(
            "QUAREVIA.Trader.DataAccess.Resources.TransactionStrings",
            typeof(TransactionMessagesResourceUtility).Assembly);

        /// <summary>
        /// Entries are only ever added, so a message that misses once is returned as-is for the
        /// rest of the process.
        /// </summary>
        private static readonly StringCollection _notLocalizedMessages = new StringCollection();

        private const string GROUP_START = "$GROUP$";
        private const string GROUP_END = "$ENDGROUP$";
        private const string FREE_TEXT_REJECT_CODE = "RejectCode_1";
        private const string REJECT_CODE_PREFIX = "RejectCode_";
        private const int CUSTOM_RISK_MANAGEMENT_FAILURE_FIELDS_VIOLATED = 15;

        /// <summary>
        /// Looks up and gets localized message by Transaction Log Message.
        /// </summary>
        /// <param name="message"> The message resource String</param>
        /// <param name="rejectCode"> The rejectCode - reject reason code</param>
        /// <param name="localizedMessage"> The resource Message for the culture of current user</param>
        /// <returns>true if message is localized</returns>]
        public static bool LocalizeTransactionMessage(string message, int rejectCode, out string localizedMessage)
        {
            // Null or empty input counts as localized and yields an empty string.
            if (string.IsNullOrEmpty(message))
            {
                localizedMessage = string.Empty;
                return true;
            }

            if (_notLocalizedMessages.Contains(message))
            { 
                localizedMessage = message;
                return false;
            }

            // For example, rejectCode 15 gives the id "RejectCode_15". A zero or negative code
            // falls back to the text search, which can return null.
            string id = rejectCode > 0
                ? REJECT_CODE_PREFIX + rejectCode.ToString(CultureInfo.InvariantCulture)
                : findResourceIdByInvariantMessage(message);

            if (id != null)
            {
                string invariant = _transactionResourceManager.GetString(id, CultureInfo.InvariantCulture);
                string local = _transactionResourceManager.GetString(id);
                // The lookup needs both the invariant template and the localized text. If either
                // is missing, the method falls through and caches the message as unlocalized.
                if (invariant != null && local != null)
                {
                    if (rejectCode == CUSTOM_RISK_MANAGEMENT_FAILURE_FIELDS_VIOLATED)
                    {
                        // For this code, " \n" separators are turned into "; " before matching.
                        // For example, "a \nb" becomes "a; b", and that rewritten text is also
                        // what the free-text fallback would return.
                        message = message.Replace(" \n", "; ");
                    }
                    localizedMessage = replaceNamedGroups(message, invariant, local);
                    // RejectCode_1 is free text. If its template does not match, the original
                    // message is used instead of null.
                    if (localizedMessage == null && id == FREE_TEXT_REJECT_CODE)
                    {
                        localizedMessage = message;
                    }

                    if (localizedMessage != null)
                    {
                        // A successful RejectCode_1 result still returns false, but it is not
                        // added to the cache, so it is looked up again next time.
                        return id != FREE_TEXT_REJECT_CODE;
                    }
                }
            }

            _notLocalizedMessages.Add(message);
            localizedMessage = message;
            return false;
        }

        private static string findResourceIdByInvariantMessage(string transactionMessage)
        {
            foreach (DictionaryEntry resource in _transactionResourceManager.GetResourceSet(CultureInfo.InvariantCulture, true, false))
            {
                string invariant = resource.Value.ToString().Trim();
                string resourceId = resource.Key.ToString();

                // An exact ordinal match of both trimmed texts is checked before template
                // matching. Resources are scanned in resource-set order and the first hit wins.
                if (string.CompareOrdinal(invariant, transactionMessage.Trim()) == 0)
                    return resourceId;

                if (invariant.IndexOf(GROUP_START) >= 0)
                {
                    // Regex.IsMatch is unanchored, so a template that matches any part of the
                    // message selects this id.
                    if(Regex.IsMatch(transactionMessage, createPatternFromInvariantMessage(invariant)))
                        return resourceId;
                }
            }

            return null;
        }

        private static string replaceNamedGroups(string message, string invariantPattern, string localizedPattern)
        {
            // Compare strings without correctly synchronized positions 
            // - usefull to display constant localized messages without parameters
            if (message == invariantPattern)
                return localizedPattern;

            var regex = new Regex(createPatternFromInvariantMessage(invariantPattern));
            var match = regex.Match(message);
            if (match.Success)
            {
                var sb = new StringBuilder(localizedPattern);
                // Group 0 is the whole match, so named groups start at 1. For example, the
                // template "Order $GROUP$id$ENDGROUP$ rejected" becomes "Order (?<id>.*)
                // rejected". The message "Order 42 rejected" captures id = "42", which replaces
                // the marker in the localized text.
                for (int i = 1; i < match.Groups.Count; i++)
                {
                    var groupName = regex.GroupNameFromNumber(i);
                    sb.Replace(GROUP_START + groupName + GROUP_END, match.Groups[groupName].Value);
                }
                return sb.ToString();
            }

            // Null tells the caller the template did not match.
            return null;
        }

        private static string createPatternFromInvariantMessage(string invariantPattern)
        {
            // Brackets are escaped before the markers are converted, so the "(" introduced for
            // each named group is not escaped. Only parentheses and square brackets are escaped,
            // so other regex metacharacters in a template keep their regex meaning.
            return invariantPattern.Replace("(", "\\(").Replace(")", "\\)").Replace("[", "\\[").Replace("]", "\\]")
                .Replace(GROUP_START, "(?<").Replace(GROUP_END, ">.*)");
        }
    }
}
