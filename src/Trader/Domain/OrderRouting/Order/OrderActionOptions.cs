/*
 * Carries per-call options for an order action; Default is one shared instance with ManualOrder
 * true and the other fields at their defaults.
 */
using QUAREVIA.Trader.DataAccess.Gateway.Protocol;

namespace QUAREVIA.Trader.Domain.OrderRouting.Order
{
    public class OrderActionOptions
    {
        public static OrderActionOptions Default = new OrderActionOptions();

        public bool ManualOrder = true;
        public AlgorithmId AlgorithmId;
        public MifidIIAlgorithmId MifidIIAlgorithmId;
        public bool ForceClientExecutionDecision = false;
    }
}
