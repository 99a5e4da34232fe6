namespace QUAREVIA.Trader.DataAccess.Utility
{
    using System;
    using System.Diagnostics;
    using System.Reflection;
    using Core.ComponentFramework;
    using Configuration;

    /// <summary>
    /// A configuration settings provider class.
    /// </summary>
    public static class ConfigurationSettings
    {
        private static readonly string _clientVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString(3);

        /// <summary>
        /// Gets the client version.
        /// </summary>
        public static string ClientVersion
        {
            [DebuggerStepThrough]
            get
            {
                return _clientVersion;
            }
        }

        /// <summary>
        /// Gets the value from the Personal Local Configuration.
        /// </summary>
        /// <param name="valueName">A value name.</param>
        /// <returns>A value.</returns>
        [DebuggerStepThrough]
        public static TValue GetPersonalLocalValue<TValue>(string valueName)
        {
            // With no stored value the result is default(TValue): null for reference types, 0 for
            // numbers.
            return GetPersonalLocalValue(valueName, default(TValue));
        }

        /// <summary>
        /// Gets the value from the Personal Local Configuration.
        /// </summary>
        /// <param name="valueName">A value name.</param>
        /// <param name="defaultValue">A default value.</param>
        /// <returns>A value.</returns>
        public static TValue GetPersonalLocalValue<TValue>(string valueName, TValue defaultValue)
        {
            // Any failure returns the default instead of throwing, including a missing component,
            // a load error or a stored value of another type. A null stored value also returns the
            // default.
            try
            {
                object loadValue = ComponentHome<ILocalConfigurator>.GetComponent().Load(StorageType.PersonalLocal, valueName);
                return loadValue == null ? defaultValue : (TValue)loadValue;
            }
            catch (Exception)
            {
                return defaultValue;
            }
        }
    }
}
