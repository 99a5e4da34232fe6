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
            // There is no setter, so nothing can turn the counters on.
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
            // This is the only setter; DataFeedVersion stays 0 until it is called.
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
        /// Keeps the AuthService addresses that the "AuthServiceWrapper" component was configured with,
        /// instead of the login servers that the SmartClient login information gives.
        /// </summary>
        public static bool AuthServiceOverride { get; set; }

        /// <summary>
        /// Keeps the Gateway channel of the Unicaster configuration, instead of the gateway servers
        /// that the SmartClient login information gives.
        /// </summary>
        public static bool GatewayOverride { get; set; }

        /// <summary>
        /// Keeps the InstrumentMetadataServer channel of the Unicaster configuration: the AuthService
        /// does not balance the IMS session.
        /// </summary>
        public static bool IMSOverride { get; set; }

        /// <summary>
        /// Keeps the data server channel of the Unicaster configuration: the AuthService does not balance
        /// the data server session.
        /// </summary>
        public static bool DataServerOverride { get; set; }

        /// <summary>
        /// Logs on even when the login information says that an update of the application is required.
        /// </summary>
        public static bool SkipAutoUpgrade { get; set; }

        /// <summary>
        /// Number of authorized accounts from which the account list counts as too long to show in full.
        /// </summary>
        public static int AccountQuantityLimit
        {
            get { return 1000; }
        }

        /// <summary>
        /// Seconds the account manager waits, after the balances, before it asks the positions and fills of the accounts.
        /// </summary>
        public static int PositionRequestDelay
        {
            get { return 1; }
        }

        /// <summary>
        /// Order actions the session may send in <see cref="OrderActionsLimitInterval"/>; 0 for no limit.
        /// </summary>
        public static int OrderActionsLimitPerSession { get; set; }

        /// <summary>
        /// Order actions an account may send in <see cref="OrderActionsLimitInterval"/>; 0 for no limit.
        /// </summary>
        public static int OrderActionsLimitPerAccount { get; set; }

        /// <summary>
        /// Milliseconds over which the order actions are counted against their limits.
        /// </summary>
        public static int OrderActionsLimitInterval
        {
            // With both limits at 0, nothing is limited. A session limit of 5 allows at most 5
            // order actions per 1000 ms.
            get { return 1000; }
        }

        /// <summary>
        /// Time the data server has to answer a request (a subscription expires after twice that).
        /// </summary>
        public static TimeSpan DataServerRequestsTimeout
        {
            // With 30 s here, a subscription expires after 60 s.
            get { return TimeSpan.FromSeconds(30); }
        }

        /// <summary>
        /// Raises the alerts of the legs of synthetic orders too.
        /// </summary>
        public static bool DisplayLegOfExceptionOrders { get; set; }

        /// <summary>
        /// Seconds a collateral inquiry waits for its report before it is sent again.
        /// </summary>
        public static double CollateralInquiryRequestTimeout { get; set; } = 10.0;

        /// <summary>
        /// Longest wait, in seconds, between the repetitions of a collateral inquiry.
        /// </summary>
        public static int CollateralInquiryMaxRequestTimeout
        {
            // With the defaults, an inquiry is first sent again after 10 s, and it never waits
            // more than 60 s between repetitions.
            get { return 60; }
        }

        /// <summary>
        /// Collateral inquiries sent at once.
        /// </summary>
        public static int CollateralInquiryParallelRequestCount
        {
            get { return 10; }
        }

        /// <summary>
        /// Seconds the units file watcher waits after a change before it looks at the file again.
        /// </summary>
        public static int ChangingFileThrottlingValue
        {
            get { return 1; }
        }

        /// <summary>
        /// Folder that holds the library assembly and the files shipped beside it
        /// (where it was loaded from, also when the host shadow-copies it).
        /// </summary>
        public static string GetAssemblyPath()
        {
            // CodeBase is the location the assembly was loaded from, given as a URI, and LocalPath
            // turns that file URI into a local path. Location would give the shadow-copy folder
            // instead.
            return Path.GetDirectoryName(new Uri(typeof(Configuration).Assembly.CodeBase).LocalPath);
        }
    }
}
