/*
 * Bundles an order with the reject code and message it was rejected with; int.MinValue as the code
 * means no code was supplied, which IsRejectCodeSpecified reports as false.
 */
using System.Diagnostics;
using QUAREVIA.Trader.DataAccess.Gateway;

namespace QUAREVIA.Trader.Domain.OrderRouting.Order
{
    public sealed class OrderRejectInfo
    {
        public IOrder Order { get; private set; }
        public int RejectCode { get; private set; }
        public string Message { get; private set; }

        internal OrderRejectInfo(IOrder order, int rejectCode, string message)
        {
            Order = order;
            RejectCode = rejectCode;
            Message = message;
        }

        private static int UNDEFINED_REJECT_CODE = int.MinValue;

        public bool IsRejectCodeSpecified
        {
            [DebuggerStepThrough]
            get { return RejectCode != UNDEFINED_REJECT_CODE;}
        }
    }
}
