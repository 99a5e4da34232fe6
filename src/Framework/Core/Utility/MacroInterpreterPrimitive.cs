namespace QUAREVIA.Framework.Core.Utility
{
    /// <summary>
    /// Interprets the macros of one section, $(&lt;section name&gt;.&lt;value name&gt;), by a delegate
    /// that gives the values of a value name.
    /// </summary>
    public class MacroInterpreterPrimitive
    {
        #region fields

        /// <summary>
        /// Macros of this primitive take the form $(&lt;section name&gt;.&lt;value name&gt;).
        /// </summary>
        private readonly string _sectionName;
        private readonly MethodUtil.Func<string, string[]> _getMacroValues;

        #endregion

        /// <param name="sectionName">The section name the macros of this primitive start with.</param>
        /// <param name="getMacroValues">Gives the values of a value name.</param>
        public MacroInterpreterPrimitive(string sectionName, MethodUtil.Func<string, string[]> getMacroValues)
        {
            // The section name must be non-empty and the delegate non-null.
            QUAREVIAUtils.VerifyArgumentNotNullOrEmpty(sectionName, "sectionName");
            QUAREVIAUtils.VerifyArgumentNotNull(getMacroValues, "getMacroValues");

            _sectionName = sectionName;
            _getMacroValues = getMacroValues;
        }

        public string SectionName
        {
            get { return _sectionName; }
        }

        /// <summary>
        /// Gets the values of a macro of this section.
        /// </summary>
        /// <param name="valueName">The macro without its section name.</param>
        public string[] GetMacroValues(string valueName)
        {
            // The delegate's result is returned as is, including null.
            return _getMacroValues(valueName);
        }
    }
}
