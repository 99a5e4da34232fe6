using System;
using QUAREVIA.Framework.Domain.Data;
using QUAREVIA.Market.Domain.Data.Quote;
using QUAREVIA.Trader.DataAccess.DataServer.DoM;
using QUAREVIA.Trader.DataAccess.DataServer.QPAdapter.Data;

namespace QUAREVIA.Trader.Domain.Instruments.Data
{
    /// <summary>
    /// Makes the depth-of-market quotes of an instrument: the empty book, and the initial book from the
    /// DOM book the data server sends (its raw data: the book as a serialized <see cref="DoM"/>).
    /// </summary>
    internal static class DoMFactory
    {
        public static DoM CreateEmptyDomSnapshot(int instrumentId)
        {
            // The empty book gets DateTime.MinValue as its time, and a new instance is returned on
            // every call.
            return new DoM(DateTime.MinValue, instrumentId) { IsSnapshot = true };
        }

        public static DomQuote CreateInitialDomSnapshot(IInstrument instrument, DoMBookRawData domBook)
        {
            var book = new DoM(0, new BitReader(domBook.RawData));
            // The instrument id comes from the instrument, not from the parsed book; only the
            // book's time and its bid and ask levels are copied.
            return new DomQuote(book.UtcDateTime, instrument.InstrumentID) { IsSnapshot = true, Bids = book.Bids, Asks = book.Asks };
        }

        /// <summary>
        /// The quotes parsed while the book was requested; the raw book carries none (null: nothing to apply).
        /// </summary>
        public static DomQuote CreateParsedMessagesQuote(IInstrument instrument, DoMBookRawData domBook)
        {
            // Always null, so the caller's null check means nothing is applied after the initial
            // book.
            return null;
        }
    }
}
