using System;
using System.IO;

namespace QUAREVIA.Trader.Core.Config
{
    /// <summary>
    /// Static settings of the library.
    /// </summary>
    public static class Configuration
    {
        /// <summary>
        /// Name of the framework configuration file that ships beside the library assembly.
        /// </summary>
        public const string XmlConfigurationFileName = "QUAREVIA.Trader.Api.config";

        /// <summary>
        /// Performance counters need the Windows counter category; they stay off.
        /// </summary>
        public static bool EnablePerformanceCounters
        {
            get { return false; }
        }

        /// <summary>
        /// Writes every quote to the debug log.
        /// </summary>
        public static bool LogQuotes { get; set; }

        /// <summary>
        /// Writes IMS messages to the debug log.
        /// </summary>
        public static bool ImsLoggingEnabled { get; set; }

        /// <summary>
        /// Version of the data feed that the client uses, as the login information from SmartClient gives it.
        /// </summary>
        public static int DataFeedVersion { get; private set; }

        public static void SetDataFeedVersionProvidedByGateway(int dataFeedVersion)
        {
            DataFeedVersion = dataFeedVersion;
        }

        /// <summary>
        /// Times the failover strategy of a Unicaster channel waits for a connection to the current
        /// address before it moves the channel to the next one.
        /// </summary>
        public static int FailoverToCurrentChannelAttempts
        {
            get { return 3; }
        }

        /// <summary>
        /// Folder that holds the library assembly and the files shipped beside it
        /// (where it was loaded from, also when the host shadow-copies it).
        /// </summary>
        public static string GetAssemblyPath()
        {
            return Path.GetDirectoryName(new Uri(typeof(Configuration).Assembly.CodeBase).LocalPath);
        }
    }
}
