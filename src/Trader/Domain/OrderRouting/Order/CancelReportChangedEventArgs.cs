/*
 * Carries a cancel report and an open-position flag as event data; both are fixed in the
 * constructor and exposed through read-only properties.
 */
using System;

namespace QUAREVIA.Trader.Domain.OrderRouting.Order
{
    public sealed class CancelReportChangedEventArgs : EventArgs
    {
        private readonly CancelOrdersReport _report;
        private readonly bool _isOpenPosition;

        public CancelReportChangedEventArgs(CancelOrdersReport report, bool isOpenPosition)
        {
            _report = report;
            _isOpenPosition = isOpenPosition;
        }

        public CancelOrdersReport CancelReport
        {
            get { return _report; }
        }

        public bool IsOpenPosition
        {
            get { return _isOpenPosition; }
        }
    }
}
