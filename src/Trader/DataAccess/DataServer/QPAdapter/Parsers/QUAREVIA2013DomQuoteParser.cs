/*
 * Decodes an order-book message into a DomQuote of price levels. It first reads a length byte that
 * fixes where the message ends, then a 4-byte invariant id used to find the instrument, then a
 * sequence byte and the header flags. It then loops over rows until the reader reaches that end.
 * Each row carries flags and a price offset that is accumulated into an absolute price, plus
 * optional fields that are mostly read and dropped. Rows with a combined volume, or with no
 * optional field at all, become bid or ask levels.
 */
using QUAREVIA.Framework.Core.ComponentsContract;
using QUAREVIA.Market.Domain.Data.Basic;
using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.Core.Logger;
using QUAREVIA.Trader.DataAccess.DataServer.QPAdapter.Data;
using DomQuote = QUAREVIA.Trader.DataAccess.DataServer.QPAdapter.Data.DomQuote;
using IRunnableComponent = QUAREVIA.Framework.Core.ComponentsContract.IRunnableComponent;

namespace QUAREVIA.Trader.DataAccess.DataServer.QPAdapter.Parsers
{
    /// <summary>
    /// Holds no per-message state apart from the price converter's instrument, which each message
    /// replaces.
    /// </summary>
    internal sealed class QUAREVIA2013DomQuoteParser : IRunnableComponent
    {
        private const int INVARIANT_ID_LENGTH = 4;

        /// <summary>
        /// Per-row flag bits: the side, the presence of each optional field, and a marker that the
        /// implied volume is zero and therefore not sent.
        /// </summary>
        private const int IS_ASK_MASK = (1 << 0);
        private const int HAS_COMBINED_VOLUME_MASK = (1 << 1);
        private const int HAS_IMPLIED_VOLUME_MASK = (1 << 2);
        private const int HAS_NUMBER_OF_ENTRIES_MASK = (1 << 3);
        private const int HAS_NUMBER_OF_ORDERS_MASK = (1 << 4);
        private const int IMPLIED_VOLUME_IS_ZERO_MASK = (1 << 7);

        /// <summary>
        /// Message header flag bits, copied onto the DomQuote.
        /// </summary>
        private const int PRICE_BOOK_CHANGED_HEADER_FLAG = (1 << 7);
        private const int PARTIAL_HEADER_FLAG = (1 << 6);
        private const int SNAPSHOT_HEADER_FLAG = (1 << 5);

        private readonly InstrumentPriceConverter _priceConverter;
        private readonly IInstrumentParser _instrumentParser;
        private readonly IQPAdapter _adapter;

        public QUAREVIA2013DomQuoteParser(IInstrumentParser instrumentParser, IQPAdapter adapter)
        {
            _instrumentParser = instrumentParser;
            _adapter = adapter;
            _priceConverter = new InstrumentPriceConverter();
        }

        public void Start()
        {
            _adapter.RegisterParseMessage(QUAREVIA2005MsgType.OrderBook2013, parseOrderBook);
        }

        public void Stop()
        {
            _adapter.UnregisterParseMessage(this);
        }

        private void parseOrderBook(IParseMessageArgs parseMessageData)
        {
            var messageReader = parseMessageData.MessageReader;
            int messageLength = messageReader.ReadByteField();
            // End position of the message, compared against the reader's InitialPacketOffset to
            // stop the row loop.
            int currentPosition = messageReader.InitialPacketOffset + messageLength;
            int invariantId = messageReader.ReadReverseBytes(INVARIANT_ID_LENGTH);
            
            // An unknown invariant id yields no DomQuote.
            IInstrumentParseData instrumentParseData = _instrumentParser.GetInstrumentByInvariantId(invariantId);
            if(instrumentParseData == null)
                return;

            _priceConverter.InstrumentParseData = instrumentParseData;

            var quote = new DomQuote(parseMessageData.PacketHeader.Timestamp, _priceConverter.InstrumentParseData.InstrumentId);
            quote.MessageSequence = messageReader.ReadByteField();
            int flags = messageReader.ReadByteField();
            quote.IsPartial = isFlagSet(flags, PARTIAL_HEADER_FLAG);
            quote.IsSnapshot = isFlagSet(flags, SNAPSHOT_HEADER_FLAG);
            quote.IsPriceBookChanged = isFlagSet(flags, PRICE_BOOK_CHANGED_HEADER_FLAG);

            bool isFirst = true;
            int absoluteOffset = 0;
            // Runs until the reader's offset reaches the end computed from the length byte; a
            // message with no rows yields an empty quote.
            while (currentPosition > messageReader.InitialPacketOffset)
            {
                int rowFlags = messageReader.ReadByteField();
                // The first offset is read with isFirst set, and later ones are added to the
                // running total. For example, offsets 100, 2 and 3 give price levels at raw 100,
                // 102 and 105.
                absoluteOffset += messageReader.ReadVariableLengthField(isFirst);
                isFirst = false;

                int? firstValue = null;
                bool hasCombinedVolume = isFlagSet(rowFlags, HAS_COMBINED_VOLUME_MASK);
                if (hasCombinedVolume)
                {
                    firstValue = messageReader.ReadVariableLengthField(false);
                }

                bool hasImpliedVolume = isFlagSet(rowFlags, HAS_IMPLIED_VOLUME_MASK);
                bool isImpliedVolumeZero = isFlagSet(rowFlags, IMPLIED_VOLUME_IS_ZERO_MASK);
                // Implied volume, order count and entry count are read only to advance the reader;
                // their values are discarded.
                if (hasImpliedVolume && !isImpliedVolumeZero)
                {
                    messageReader.ReadVariableLengthField(false);
                }

                bool hasNumberOfOrders = isFlagSet(rowFlags, HAS_NUMBER_OF_ORDERS_MASK);
                if (hasNumberOfOrders)
                {
                    messageReader.ReadVariableLengthField(false);
                }

                bool hasNumberOfEntries = isFlagSet(rowFlags, HAS_NUMBER_OF_ENTRIES_MASK);
                if (hasNumberOfEntries)
                {
                    messageReader.ReadVariableLengthField(false);
                }

                //We need to support removal of entries from lists; entry that contains only absoluteOffset value should be removed
                bool canBeRemoved = !(hasCombinedVolume | hasImpliedVolume | hasNumberOfEntries | hasNumberOfOrders);

                // Rows that carry only implied volume or counts are skipped. A row with no
                // optional fields becomes a zero-volume entry.
                if (hasCombinedVolume || canBeRemoved)
                {
                    ulong totalVolume = (ulong)(firstValue ?? 0);
                    if (isFlagSet(rowFlags, IS_ASK_MASK))
                    {
                        // Asks are appended in wire order and bids are prepended, so the bid list
                        // ends up in the reverse of wire order.
                        quote.Asks.AddLast(new PriceVolumePair(totalVolume == 0, _priceConverter.ScalePrice(absoluteOffset), totalVolume));
                    }
                    else
                    {
                        quote.Bids.AddFirst(new PriceVolumePair(totalVolume == 0, _priceConverter.ScalePrice(absoluteOffset), totalVolume));
                    }
                }
            }

            // Snapshot and partial messages are logged at verbose level through the globally
            // registered logger.
            if (quote.IsSnapshot || quote.IsPartial)
            {
                ComponentHome<ILogger>.GetComponent().Verbose(string.Format("DomQuote 2013: InvariantId={0}, SnapshotFlag={1}, PartialFlag={2}, MsgSequence={3}",
                    invariantId, quote.IsSnapshot, quote.IsPartial, quote.MessageSequence));
            }

            parseMessageData.ParsedObjectList.Add(quote);
        }

        /// <summary>
        /// Returns true only when every bit of mask is set in flag.
        /// </summary>
        private bool isFlagSet(int flag, int mask)
        {
            return (flag & mask) == mask;
        }
    }
}
