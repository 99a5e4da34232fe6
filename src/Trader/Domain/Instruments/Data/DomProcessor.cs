using System;
using QUAREVIA.Market.Domain.Data.Quote;
using QUAREVIA.Trader.DataAccess.DataServer.QPAdapter.Data;

namespace QUAREVIA.Trader.Domain.Instruments.Data
{
    /// <summary>
    /// Keeps the depth-of-market snapshot of one instrument: the initial book from the data server, then the
    /// DOM quotes applied to it level by level.
    /// </summary>
    internal sealed class DomProcessor
    {
        /// <summary>
        /// The same DoM instance is kept and changed in place, so whoever holds Snapshot sees every
        /// applied quote.
        /// </summary>
        private readonly DoM _snapshot;

        public DomProcessor(int instrumentId)
        {
            _snapshot = new DoM(DateTime.MinValue, instrumentId);
        }

        public DoM Snapshot
        {
            get { return _snapshot; }
        }

        /// <summary>
        /// Replaces the book with the initial snapshot, then applies the quotes parsed while it was requested.
        /// </summary>
        public void ApplyInitialDom(DomQuote dom, DomQuote parsedMessages)
        {
            // Forcing the snapshot flag makes Apply replace the book instead of merging into it.
            // This changes the caller's quote object.
            dom.IsSnapshot = true;
            _snapshot.Apply(dom);
            if (parsedMessages != null)
            {
                ApplyQuote(parsedMessages);
            }
        }

        /// <summary>
        /// Applies a DOM quote; returns false if it changes nothing (no levels and not a snapshot).
        /// </summary>
        public bool ApplyQuote(DomQuote dom)
        {
            // A change with no bid and no ask levels is skipped and reported as false, so no event
            // is raised for it.
            if (!dom.IsSnapshot && dom.Bids.Count == 0 && dom.Asks.Count == 0)
            {
                return false;
            }
            _snapshot.Apply(dom);
            return true;
        }
    }
}
