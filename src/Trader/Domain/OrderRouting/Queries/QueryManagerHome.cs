using QUAREVIA.Trader.Core.ComponentFramework;

namespace QUAREVIA.Trader.Domain.OrderRouting.Queries
{
    /// <summary>
    /// Represents container of OrderQueryManager.
    /// </summary>
    public sealed class QueryManagerHome : ComponentHome<IQueryManager>
    {
        /// <summary>
        /// Private so that no instance can be created outside this class.
        /// </summary>
        private QueryManagerHome()
        {
        }
    }
}
