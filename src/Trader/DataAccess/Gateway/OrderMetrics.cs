namespace QUAREVIA.Trader.DataAccess.Gateway
{
    /// <summary>
    /// There are metrics for every order uniquely identified the system. These metrics are described in documentation for MetricsQuery
    /// At the moment each metric consists of two boolean values. There are just two possible values for this property:
    /// 1) Empty - no merics were passed in the order
    /// 2) Filled - two boolean values correspond to all possible metrics available to the client
    /// </summary>
    public sealed class OrderMetrics
    {
        /// <summary>
        /// Is an empty order metrics object
        /// </summary>
        public static readonly OrderMetrics Empty = new OrderMetrics();

        /// <summary>
        /// Only reachable through Empty, so every empty instance is that one shared object, and its
        /// Metric stays null.
        /// </summary>
        private OrderMetrics()
        {
            IsEmpty = true;
        }

        ///<summary>
        /// This constructor creates order metrics with actual values. ONLY histprical order queries contain metric data.
        ///</summary>
        public OrderMetrics(string orderMetric)
        {
            IsEmpty = false;
            // Nothing checks orderMetric, so IsEmpty is false even when a null or empty string is
            // passed.
            Metric = orderMetric;
        }

        /// <summary>
        /// Raw data holder for placement metric
        /// </summary>
        public string Metric { get; private set; }

        /// <summary>
        /// true if this ordersMetrics object was created with Empty constructor and does not contain any data. false otherwise.
        /// </summary>
        public bool IsEmpty { get; private set; }
    }


}
