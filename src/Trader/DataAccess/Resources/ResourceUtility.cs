/*
 * Static holder for three resource managers over this assembly's Strings, OrderFormatter and
 * ClientMessage resources, all created once at type initialization. GetString reads only the
 * Strings resources, using the current UI culture or, in the overload, the culture passed in. The
 * OrderFormatter and ClientMessage managers are only exposed through properties, so callers query
 * them directly.
 */
namespace QUAREVIA.Trader.DataAccess.Resources
{
    using System;
    using System.Diagnostics;
    using System.Globalization;
    using System.Resources;

    /// <summary>
    /// Contains static methods to work with application string resources.
    /// </summary>
    internal static class ResourceUtility
    {
        private static readonly ResourceManager _resourceManager = new ResourceManager(
            "QUAREVIA.Trader.DataAccess.Resources.Strings",
            typeof(ResourceUtility).Assembly);
        private static readonly ResourceManager _orderFormatterResourceManager = new ResourceManager(
            "QUAREVIA.Trader.DataAccess.Resources.OrderFormatter",
            typeof(ResourceUtility).Assembly);
        private static readonly ResourceManager _clientMessageResourceManager = new ResourceManager(
            "QUAREVIA.Trader.DataAccess.Resources.ClientMessage",
            typeof(ResourceUtility).Assembly);

        /// <summary>
        /// Gets the string stored in application resources.
        /// </summary>
        /// <param name="stringId"> The string id.</param>
        /// <returns> String.</returns>
        public static string GetString(string stringId)
        {
            // ResourceManager.GetString returns null when the id is not present in any fallback
            // culture, so callers must handle null.
            return _resourceManager.GetString(stringId);
        }

        public static string GetString(string name, CultureInfo culture)
        {
            return _resourceManager.GetString(name, culture);
        }

        /// <summary>
        /// Exposes the same Strings manager that GetString uses, for callers that need resource
        /// sets or other lookups.
        /// </summary>
        public static ResourceManager ResourceManager
        {
            [DebuggerStepThrough]
            get
            {
                return _resourceManager;
            }
        }

        public static ResourceManager OrderFormatterResourceManager
        {
            [DebuggerStepThrough]
            get
            {
                return _orderFormatterResourceManager;
            }
        }

        public static ResourceManager ClientMessageResourceManager
        {
            [DebuggerStepThrough]
            get
            {
                return _clientMessageResourceManager;
            }
        }
    }
}
