/*
 * Extension check on OrderMetrics that matches the raw metric string against two fixed prefixes.
 */
namespace QUAREVIA.Trader.DataAccess.Gateway
{
    public static class OrderMetricsHelper
    {
        private const string RESPONSIVE_FAST_CLICK_CODE = "_27";
        private const string DYNAMIC_FAST_CLICK_CODE = "_57";
        
        public static bool PlacedWithFastClick(this OrderMetrics orderMetrics)
        {
            // IsEmpty is tested first, so the Empty instance, whose Metric stays null, never
            // reaches StartsWith.
            return !orderMetrics.IsEmpty &&
                (orderMetrics.Metric.StartsWith(RESPONSIVE_FAST_CLICK_CODE) || 
                orderMetrics.Metric.StartsWith(DYNAMIC_FAST_CLICK_CODE));
        }
    }
}
