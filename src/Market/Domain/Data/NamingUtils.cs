/*
 * Checks proposed names against existing ones without regard to case, and picks the next free
 * default name by scanning existing names for a numeric suffix. Both methods take the existing
 * names as a plain sequence and keep no state between calls.
 */
namespace QUAREVIA.Market.Domain.Data
{
    using System;
    using System.Collections.Generic;
    using System.Text.RegularExpressions;
    using QUAREVIA.Framework.Core.Utility;

    /// <summary>
    /// Provides naming utils.
    /// </summary>
    public static class NamingUtils
    {
        /// <summary>
        /// Name of the regular expression group holding the name's number.
        /// </summary>
        private const string NUMBER_EXPRESSION_GROUP = @"Number";

        /// <summary>
        /// Trims proposedName and writes the trimmed text back through ref, even when it returns
        /// false. It returns false for an empty result and true when the name matches validName
        /// ignoring case, so an item can keep its own name. Otherwise it returns true only when no
        /// existing name matches ignoring case; existing names are not trimmed.
        /// </summary>
        public static bool ValidateName(ref string proposedName, string validName,
            IEnumerable<string> existingNames)
        {
            proposedName = StringUtil.Trim(proposedName);
            if (string.IsNullOrEmpty(proposedName))
            {
                return false;
            }

            validName = StringUtil.Trim(validName);
            if (!string.IsNullOrEmpty(validName)
                && string.Compare(validName, proposedName, StringComparison.InvariantCultureIgnoreCase) == 0)
            {
                return true;
            }

            string nameToFind = proposedName; //to avoid accessing modified closure
            return !CollectionsUtil.Exists(existingNames,
                watchListName => string.Compare(watchListName, nameToFind,
                                                StringComparison.InvariantCultureIgnoreCase) == 0);
        }

        /// <summary>
        /// Records suffix 0 for an exact match of defaultName and the number after "defaultName "
        /// for each pattern match, then returns the lowest unused suffix counting up from 0. For
        /// "List" with existing "List", "List 1" and "List 3", the suffixes are 0, 1 and 3, so the
        /// result is "List 2". With only "List 1", the result is "List" itself.
        /// </summary>
        public static string GenerateNewName(string defaultName, IEnumerable<string> existingNames)
        {
            var regExp = new Regex(defaultName + @" (?<Number>\d+)",
                                   RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.CultureInvariant);

            var suffixes = new List<uint>();
            foreach (string name in existingNames)
            {
                if (name == defaultName)
                {
                    suffixes.Add(0);
                    continue;
                }
                Match m = regExp.Match(name);
                if (m.Success)
                {
                    uint suffix;
                    // Digit runs too large for uint fail TryParse and are ignored.
                    if (UInt32.TryParse(m.Groups[NUMBER_EXPRESSION_GROUP].Value, out suffix))
                    {
                        suffixes.Add(suffix);
                    }
                }
            }

            // No default-style names exist, so the plain default name is free.
            if (suffixes.Count == 0)
            {
                return defaultName;
            }

            for (uint i = 0; i <= UInt32.MaxValue; ++i)
            {
                if (!suffixes.Contains(i))
                {
                    return i != 0 ? string.Format("{0} {1}", defaultName, i) : defaultName;
                }
            }
            QUAREVIAUtils.Verify(false, "[NamingUtils.GenerateNewName] Could not generate new name.");
            return string.Empty;
        }
    }
}
