using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace QUAREVIA.Framework.Core.Utility
{
    /// <summary>
    /// Macros decoder utility.
    /// Syntax: $(&lt;macro name&gt;(.&lt;nested macro name&gt;))
    /// </summary>
    public class MacroInterpreter
    {
        #region constants

        private const string MACRO_VALUE_NAME = "valueName";

        private const RegexOptions REGEX_OPTIONS = RegexOptions.IgnoreCase | RegexOptions.IgnorePatternWhitespace;
        /// <summary>
        /// The doubled braces survive this Format as {0}, which is filled later with a section
        /// name. With "Env", the pattern becomes ^Env\.(?&lt;valueName&gt;.+)$, and "Env.Path"
        /// yields "Path".
        /// </summary>
        private static readonly string _primitiveRegexPattern =
            string.Format(
                "^{{0}}\\.(?<{0}>.+)$",
                MACRO_VALUE_NAME);

        #endregion

        #region methods

        /// <summary>
        /// Adds a primitive interpreter to this composite.
        /// </summary>
        /// <param name="primitive">The primitive to be added.</param>
        public void Add(MacroInterpreterPrimitive primitive)
        {
            QUAREVIAUtils.VerifyArgumentNotNull(primitive, "primitive");
            _primitiveMacroInterpreters.Add(primitive);
        }

        /// <summary>
        /// Processes an input string containing macroses and replaces them with output strings by primitive delegates.
        /// </summary>
        /// <param name="input">The input string containing macroses.</param>
        /// <returns>Input string with macroses replaced.</returns>
        public string EvaluateString(string input)
        {
            // The lazy group stops at the first ')', so "$(a.b(c))" yields the macro "a.b(c"
            // followed by a literal ')'. Multiple values from one macro are joined with ';'.
            return Regex.Replace(input, @"\$\((?<macro>.+?)\)", stringEvaluateMatchMacro);
        }

        /// <summary>
        /// Decodes a single macro.
        /// </summary>
        /// <param name="m">String to be processed.</param>
        /// <returns>Result of macro evaluation.</returns>
        private string stringEvaluateMatchMacro(Match m)
        {
            string macro = m.Groups["macro"].Value;
            string[] macroValues = GetMacroValues(macro);
            return string.Join(";", macroValues);
        }

        /// <summary>
        /// Gets a macro values to enumerate.
        /// </summary>
        /// <param name="macro">The macro to interpret.</param>
        /// <returns>The interpretation of the macro.</returns>
        public string[] GetMacroValues(string macro)
        {
            // Matches from EvaluateString always hold at least one character. This check guards
            // direct callers.
            QUAREVIAUtils.VerifyArgumentNotNullOrEmpty(macro, "macro");

            foreach (MacroInterpreterPrimitive primitive in _primitiveMacroInterpreters)
            {
                // The section name is inserted into the pattern unescaped and matched
                // case-insensitively with pattern whitespace ignored. The first added primitive
                // that matches wins.
                Match m = Regex.Match(macro, string.Format(_primitiveRegexPattern, primitive.SectionName), REGEX_OPTIONS);
                if (m.Success)
                {
                    return primitive.GetMacroValues(m.Groups[MACRO_VALUE_NAME].Value);
                }
            }

            QUAREVIAUtils.Verify(false, "Unknown macro: '{0}'.", macro);
            return null;
        }


        #endregion

        #region fields

        private readonly List<MacroInterpreterPrimitive> _primitiveMacroInterpreters = new List<MacroInterpreterPrimitive>();
        #endregion
    }
}
