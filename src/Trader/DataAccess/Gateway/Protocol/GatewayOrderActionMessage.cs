/*
 * Common base for order requests. Subclasses fill OrderActionItem and AccountId, and CreateDoc
 * wraps that item in an order-action envelope carrying time-to-live, algorithm ids and flags. The
 * base class then adds the session id. Defaults set in the constructor act as unset markers.
 */
using System;
using System.Diagnostics.CodeAnalysis;

using QUAREVIA.Trader.DataAccess.Gateway.Protocol;

namespace QUAREVIA.Trader.DataAccess.Gateway.Protocol
{
    public abstract class GatewayOrderActionMessage : GatewayRequestMessage
    {
        protected object OrderActionItem;
        private bool _isManual = true;

        [SuppressMessage("Microsoft.Performance", "CA1805:DoNotInitializeUnnecessarily", Justification = "This is not unnecessarily.")]
        public TimeSpan TimeToLive = TimeSpan.MaxValue;

        /// <summary>
        /// An empty order guid and an int.MinValue account id mark values not yet set; each
        /// instance gets a fresh ActionGuid.
        /// </summary>
        protected GatewayOrderActionMessage()
        {
            OrderGuid = Guid.Empty;
            AccountId = int.MinValue;

            TimeToLive = TimeSpan.MaxValue;

            ActionGuid = Guid.NewGuid();
        }

        public AlgorithmId AlgorithmId { get; set; }
        public MifidIIAlgorithmId MifidIIAlgorithmId { get; set; }
        public Guid ActionGuid { get; set; }
        public Guid OrderGuid { get; set; }

        public virtual bool ManualOrder
        {
            get { return _isManual; }
            set { _isManual = value; }
        }

        public bool ForceClientExecutionDecision { get; set; }
        public int AccountId { get; protected set; }

        protected override GatewayXmlRoot CreateDoc()
        {
            var orderAction = new GatewayOrderAction();
            // MaxValue means no limit, and the element is left out. Otherwise TimeSpan's default
            // text is sent, so 30 seconds becomes "00:00:30".
            if (TimeToLive != TimeSpan.MaxValue)
            {
                orderAction.TimeToLive = TimeToLive.ToString();
            }

            // An empty algorithm id is skipped. A generated id flagged as a description goes into
            // AlgorithmDescription, and every other id goes into AlgorithmId. The id type is Item2
            // for generated ids and Item1 otherwise.
            if (AlgorithmId != null && !AlgorithmId.IsEmpty)
            {
                orderAction.AlgorithmIdType = AlgorithmId.IsQuareviaGeneratedId ? GatewayAlgorithmIdType.Item2 : GatewayAlgorithmIdType.Item1;
                if (AlgorithmId.IsQuareviaGeneratedId && AlgorithmId.IsDescription)
                {
                    orderAction.AlgorithmDescription = AlgorithmId.Id;
                }
                else
                {
                    orderAction.AlgorithmId = AlgorithmId.Id;
                }
            }

            // Unlike AlgorithmId, any non-null value here is sent, with no emptiness check.
            if (MifidIIAlgorithmId != null)
            {
                orderAction.MifidAlgorithmIdType = MifidIIAlgorithmId.IsQuareviaGeneratedId ? GatewayMifidAlgorithmIdType.Item2 : GatewayMifidAlgorithmIdType.Item1;
                orderAction.MifidAlgorithmId = MifidIIAlgorithmId.Id;
            }

            orderAction.ManualOrder = ManualOrder.ToGatewayBoolean();
            orderAction.ForceClientExecutionDecision = ForceClientExecutionDecision.ToGatewayBoolean();
            
            orderAction.Item = OrderActionItem;

            ClientToServerItem = orderAction;
            
            return base.CreateDoc();
        }
    }
}
