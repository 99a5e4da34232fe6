/*
 * Decodes bit-packed quote messages of several message types into Trade, BestBidAsk, Special,
 * IndicativeOpen and WorkUp objects. Start registers one handler per message type with the
 * adapter, which then calls the handler with the message args; Stop unregisters the instance. Each
 * handler stores the args in _parseMessageData, resolves the instrument from the contract number
 * into the shared price converter, and returns without output when the instrument is unknown. It
 * then reads fields strictly in wire order, since every read advances the reader. Sales-condition
 * messages funnel through the createQuoteBySalesCondition overloads, which build the object and
 * append it to ParsedObjectList.
 */
using System;
using System.Linq;
using QUAREVIA.Framework.Core.ComponentsContract;
using QUAREVIA.Market.Domain.Data.Basic;
using QUAREVIA.Market.Domain.Data.Quote;
using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.Core.Logger;
using QUAREVIA.Trader.DataAccess.DataServer.QPAdapter.Data;
using QUAREVIA.Trader.DataAccess.DataServer.QPAdapter.Messages;
using Trade = QUAREVIA.Market.Domain.Data.Quote.Trade;
using IRunnableComponent = QUAREVIA.Framework.Core.ComponentsContract.IRunnableComponent;

namespace QUAREVIA.Trader.DataAccess.DataServer.QPAdapter.Parsers
{
    public class QUAREVIA2005QuoteParser : IRunnableComponent
    {
        /// <summary>
        /// Kind of quote object a sales-condition code maps to. Trade is 0, so it is also what any
        /// table slot left unset yields.
        /// </summary>
        private enum SalesCondition : byte
        {
            Trade = 0,
            Bid = 1,
            Ask = 2,
            Settlement = 3,
            BidAsk = 4
        }

        /// <summary>
        /// Maps a raw sales-condition code to a SalesCondition. Its 64 slots let a 6-bit code
        /// (0..63) index it directly. Slots the static constructor leaves unset stay 0, which is
        /// Trade. A 2-bit code only reaches slots 0..3, which map to Trade, Bid, Ask and
        /// Settlement.
        /// </summary>
        private static readonly SalesCondition[] SALES_CONDITION_TABLE = new SalesCondition[1<<6];
        
        /// <summary>
        /// Bit widths for the sales-condition and day-offset fields, passed to ReadBitField or
        /// SkipBits.
        /// </summary>
        private const int BAT = 2;
        private const int SALES_COND = 6;
        private const int CUR_SES_NUM = 3;
        private const int DAY_OFFSET = 3;
        private const int DAY_OFFSET_SMALL = 1;

        /// <summary>
        /// Widths of the short contract number, the fast flag and the contributor id. IS_FAST is
        /// the flag value that means fast, not a width.
        /// </summary>
        private const int CNUM_SMALL = 14;
        private const int FLAT_FILTER = 1;
        private const int FLAT_FILTER_DOUBLE = 2;
        private const int IS_FAST = 1;
        private const int CID = 8;

        /// <summary>
        /// Bit widths of the fixed-size price, ask-delta and volume fields, used by the message
        /// types that carry no explicit lengths.
        /// </summary>
        private const int FIXED_PRICE_18 = 18;
        private const int FIXED_PRICE_17 = 17;
        private const int FIXED_PRICE_16 = 16;
        private const int FIXED_PRICE_14 = 14;
        private const int FIXED_PRICE_DELTA_10 = 10;
        private const int FIXED_VOLUME_11 = 11;
        private const int FIXED_VOLUME_19 = 19;
        private const int FIXED_VOLUME_10 = 10;
        private const int FIXED_VOLUME_9 = 9;

        /// <summary>
        /// Width of each length prefix that gives the bit size of a variable price or volume field,
        /// so such a field can span 0 to 31 bits.
        /// </summary>
        private const int VARIABLE_PV_FIELD_SIZE = 5;

        /// <summary>
        /// Masks over the workup flags byte: the low three bits hold the state, bit 3 the direction
        /// and bit 4 the ordered flag.
        /// </summary>
        private const int WORKUP_STATE_ORDERED = 1 << 4;
        private const int WORKUP_STATE = 7;
        private const int WORKUP_STATE_DIRECTION = 1 << 3;

        /// <summary>
        /// The byte count taken as consumed before the optional workup ids, and the bit width used
        /// to sign the workup price.
        /// </summary>
        private const int WORKUP_MSG_MIN_LENGTH = 7;
        private const int TRIP_FIELD_LENGTH = 24;
        
        /// <summary>
        /// Shared across handlers. Each message replaces its InstrumentParseData, so ScalePrice
        /// always uses the instrument of the message being parsed.
        /// </summary>
        private readonly InstrumentPriceConverter _priceConverter;
        private readonly IInstrumentParser _instrumentParser;
        private readonly IQPAdapter _adapter;
        private readonly ILogger _logger;

        /// <summary>
        /// Args of the message in progress. The createQuoteBySalesCondition overloads and
        /// readSalesCondition read the reader, timestamp and output list from here, so each handler
        /// must set it before calling them.
        /// </summary>
        private IParseMessageArgs _parseMessageData;

        public QUAREVIA2005QuoteParser(IInstrumentParser instrumentParser, IQPAdapter adapter, ILogger logger)
        {
            _instrumentParser = instrumentParser;
            _adapter = adapter;
            _logger = logger;
            _priceConverter = new InstrumentPriceConverter();
        }

        /// <summary>
        /// Maps each message type to its handler. Several types share a handler that branches on
        /// MessageType for the fields that differ.
        /// </summary>
        public void Start()
        {
            _adapter.RegisterParseMessage(QUAREVIA2005MsgType.CustTrade, parseCustomTrade);
            _adapter.RegisterParseMessage(QUAREVIA2005MsgType.CustTradeVol, parseCustomTrade);
            _adapter.RegisterParseMessage(QUAREVIA2005MsgType.CustBA, parseCustomBidAsk);
            _adapter.RegisterParseMessage(QUAREVIA2005MsgType.CustBAVol, parseCustomBidAsk);
            _adapter.RegisterParseMessage(QUAREVIA2005MsgType.CustBACID, parseCustomBidAsk);
            _adapter.RegisterParseMessage(QUAREVIA2005MsgType.CustQuote, parseCustomQuote);
            _adapter.RegisterParseMessage(QUAREVIA2005MsgType.CustQuoteCID, parseCustomQuote);
            _adapter.RegisterParseMessage(QUAREVIA2005MsgType.CustQuoteVol, parseCustomQuoteTVol);
            _adapter.RegisterParseMessage(QUAREVIA2005MsgType.IndOpen, parseIndicativeOpen);
            _adapter.RegisterParseMessage(QUAREVIA2005MsgType.FullQuote2005, parseFullQuote);
            _adapter.RegisterParseMessage(QUAREVIA2005MsgType.FullBA2005, parseFullQuote);
            _adapter.RegisterParseMessage(QUAREVIA2005MsgType.Workup, parseWorkup);
        }

        /// <summary>
        /// Passes the instance to the adapter so that the handlers registered in Start can be
        /// removed.
        /// </summary>
        public void Stop()
        {
            _adapter.UnregisterParseMessage(this);
        }

        /// <summary>
        /// Fills the non-Trade slots of SALES_CONDITION_TABLE. Codes 3, 4 and 60 all map to
        /// Settlement. For example, code 14 maps to Bid, while code 10 stays Trade.
        /// </summary>
        static QUAREVIA2005QuoteParser()
        {
            SALES_CONDITION_TABLE [1] = SalesCondition.Bid;
            SALES_CONDITION_TABLE [2] = SalesCondition.Ask;
            SALES_CONDITION_TABLE [3] = SalesCondition.Settlement;
            SALES_CONDITION_TABLE [4] = SalesCondition.Settlement;
            SALES_CONDITION_TABLE [5] = SalesCondition.BidAsk;
            SALES_CONDITION_TABLE [14] = SalesCondition.Bid;
            SALES_CONDITION_TABLE [15] = SalesCondition.Ask;
            SALES_CONDITION_TABLE [60] = SalesCondition.Settlement;
            SALES_CONDITION_TABLE [61] = SalesCondition.BidAsk;
            SALES_CONDITION_TABLE [62] = SalesCondition.Bid;
            SALES_CONDITION_TABLE [63] = SalesCondition.Ask;
        }
        
        /// <summary>
        /// Sets the contributor id and fast flag only when the quote is a TradeBase; any other
        /// quote type is left unchanged.
        /// </summary>
        private static void setTradeBaseFields(QuoteBase quote, bool isFast, int cid)
        {
            var baseQuote = quote as TradeBase;

            if (baseQuote != null)
            {
                baseQuote.ContributorId = cid;
                baseQuote.IsFast = isFast;
            }
        }

        /// <summary>
        /// Handles CustTrade and CustTradeVol, which both start with a 14-bit contract number.
        /// CustTrade then skips 4 bits and reads a 14-bit price with no volume. CustTradeVol skips
        /// one day-offset bit and reads a 16-bit price and a 9-bit volume.
        /// </summary>
        private void parseCustomTrade(IParseMessageArgs parseMessageArgs)
        {
            _parseMessageData = parseMessageArgs;

            _priceConverter.InstrumentParseData = _instrumentParser.GetInstrumentByContractNumberWithProcessingUnexpectedQuote((uint)_parseMessageData.MessageReader.ReadBitField(CNUM_SMALL));
            if (_priceConverter.InstrumentParseData == null)
            {
                return;
            }

            // Stays VolumeNotSet for CustTrade, which carries no volume.
            ulong volume = QuoteBase.VolumeNotSet;
            double priceDouble;
            if (_parseMessageData.MessageType == QUAREVIA2005MsgType.CustTrade)
            {
                _parseMessageData.MessageReader.SkipBits(4);
                // The converter signs the raw field using its 14-bit width, then scales it to a
                // double price for the resolved instrument.
                priceDouble = _priceConverter.ScalePrice(_priceConverter.SignInstrumentPrice(_parseMessageData.MessageReader.ReadBitField(FIXED_PRICE_14), FIXED_PRICE_14));
            }
            else
            {
                _parseMessageData.MessageReader.SkipBits(DAY_OFFSET_SMALL);
                priceDouble = _priceConverter.ScalePrice(_priceConverter.SignInstrumentPrice(_parseMessageData.MessageReader.ReadBitField(FIXED_PRICE_16), FIXED_PRICE_16));
                volume = (ulong)_parseMessageData.MessageReader.ReadBitField(FIXED_VOLUME_9);
            }

            var parsedTrade = new Trade(_parseMessageData.PacketHeader.Timestamp, _priceConverter.InstrumentParseData.InstrumentId, priceDouble, volume);
            _parseMessageData.ParsedObjectList.Add(parsedTrade);
        }

        /// <summary>
        /// Handles CustBA, CustBAVol and CustBACID. The contract number and its padding are read
        /// before the instrument lookup, so the reader is past them even when the instrument is
        /// unknown.
        /// </summary>
        private void parseCustomBidAsk(IParseMessageArgs parseMessageArgs)
        {
            _parseMessageData = parseMessageArgs;

            uint contractNumber;
            // CustBA and CustBACID carry a word-sized contract number followed by 4 padding bits.
            // CustBAVol carries a 14-bit contract number followed by 2 bits.
            if (_parseMessageData.MessageType != QUAREVIA2005MsgType.CustBAVol)
            {
                contractNumber = (uint)_parseMessageData.MessageReader.ReadWordField();
                _parseMessageData.MessageReader.SkipBits(4);
            }
            else
            {
                contractNumber = (uint)_parseMessageData.MessageReader.ReadBitField(CNUM_SMALL);
                _parseMessageData.MessageReader.SkipBits(2);
            }

            _priceConverter.InstrumentParseData = _instrumentParser.GetInstrumentByContractNumberWithProcessingUnexpectedQuote(contractNumber);
            if (_priceConverter.InstrumentParseData == null)
            {
                return;
            }
            // The ask arrives as a raw 10-bit distance above the bid and is not signed. A raw bid
            // of 1000 with a delta of 5 gives a raw ask of 1005, and each is then scaled
            // separately.
            long bidPrice = _priceConverter.SignInstrumentPrice(_parseMessageData.MessageReader.ReadBitField(FIXED_PRICE_18), FIXED_PRICE_18);
            int askPriceDelta = _parseMessageData.MessageReader.ReadBitField(FIXED_PRICE_DELTA_10);
            ulong bidVolume = QuoteBase.VolumeNotSet;
            ulong askVolume = QuoteBase.VolumeNotSet;
            // Only CustBAVol carries volumes: two 10-bit fields, bid first, then ask. Other types
            // leave both as VolumeNotSet.
            if (_parseMessageData.MessageType == QUAREVIA2005MsgType.CustBAVol)
            {
                bidVolume = (ulong)_parseMessageData.MessageReader.ReadBitField(FIXED_VOLUME_10);
                askVolume = (ulong)_parseMessageData.MessageReader.ReadBitField(FIXED_VOLUME_10);
            }

            var bidPVPair = new PriceVolumePair(_priceConverter.ScalePrice(bidPrice), bidVolume);
            var askPVPair = new PriceVolumePair(_priceConverter.ScalePrice(bidPrice + askPriceDelta), askVolume);
            var parsedBestBidAsk = new BestBidAsk(_parseMessageData.PacketHeader.Timestamp, _priceConverter.InstrumentParseData.InstrumentId, bidPVPair, askPVPair) { 
                SalesProperty = SalesProperty.Combined};
            // The contributor byte follows the prices on the wire, so it is read last and set
            // after construction.
            if (_parseMessageData.MessageType == QUAREVIA2005MsgType.CustBACID)
            {
                parsedBestBidAsk.ContributorId = _parseMessageData.MessageReader.ReadByteField();
            }
            _parseMessageData.ParsedObjectList.Add(parsedBestBidAsk);
        }

        /// <summary>
        /// Handles CustQuote and CustQuoteCID. The fields are a word contract number, 4 skipped
        /// bits, a 2-bit sales condition, a 1-bit fast flag, a 17-bit price, and an 8-bit
        /// contributor id only for CustQuoteCID. No volumes are carried, so both volume arguments
        /// are VolumeNotSet and no daily-volume Special is emitted.
        /// </summary>
        private void parseCustomQuote(IParseMessageArgs parseMessageArgs)
        {
            _parseMessageData = parseMessageArgs;

            _priceConverter.InstrumentParseData = _instrumentParser.GetInstrumentByContractNumberWithProcessingUnexpectedQuote((uint)_parseMessageData.MessageReader.ReadWordField());
            if (_priceConverter.InstrumentParseData == null)
            {
                return;
            }
            _parseMessageData.MessageReader.SkipBits(4);
            // A 2-bit code can only yield Trade, Bid, Ask or Settlement, never BidAsk.
            SalesCondition salesCondition = readSalesCondition(BAT);

            bool isFast = _parseMessageData.MessageReader.ReadBitField(FLAT_FILTER) == IS_FAST;

            long price = _priceConverter.SignInstrumentPrice(_parseMessageData.MessageReader.ReadBitField(FIXED_PRICE_17), FIXED_PRICE_17);
            int cid = 0;
            if (_parseMessageData.MessageType == QUAREVIA2005MsgType.CustQuoteCID)
            {
                cid = _parseMessageData.MessageReader.ReadBitField(CID);
            }
            createQuoteBySalesCondition
                (salesCondition, price, QuoteBase.VolumeNotSet, QuoteBase.VolumeNotSet, isFast, cid);
        }

        /// <summary>
        /// Handles CustQuoteVol. The fields are a 14-bit contract number, one skipped day-offset
        /// bit, a 2-bit sales condition, a 17-bit price, an 11-bit volume and a 19-bit volume.
        /// </summary>
        private void parseCustomQuoteTVol(IParseMessageArgs parseMessageArgs)
        {
            _parseMessageData = parseMessageArgs;

            uint contractNumber = (uint)_parseMessageData.MessageReader.ReadBitField(CNUM_SMALL);
            _priceConverter.InstrumentParseData = _instrumentParser.GetInstrumentByContractNumberWithProcessingUnexpectedQuote(contractNumber);
            if (_priceConverter.InstrumentParseData == null)
            {
                return;
            }
            _parseMessageData.MessageReader.SkipBits(DAY_OFFSET_SMALL);
            SalesCondition salesCondition = readSalesCondition(BAT);

            long price = _priceConverter.SignInstrumentPrice(_parseMessageData.MessageReader.ReadBitField(FIXED_PRICE_17), FIXED_PRICE_17);
            var volume = (ulong)_parseMessageData.MessageReader.ReadBitField(FIXED_VOLUME_11);
            var askVolume = (ulong)_parseMessageData.MessageReader.ReadBitField(FIXED_VOLUME_19);
            // The six-argument overload receives the 19-bit value as cumulativeVolume. A Trade
            // stores it as CumulativeVolumeOfDay, and any other condition gets an extra Special
            // with it as DailyVolume. The fast flag and contributor id are fixed at false and 0
            // because this message does not read them.
            createQuoteBySalesCondition(salesCondition, price, volume, askVolume , false, 0);
        }

        /// <summary>
        /// Handles IndOpen: a trip-field contract number, then two 5-bit lengths that size the
        /// price and volume fields that follow.
        /// </summary>
        private void parseIndicativeOpen(IParseMessageArgs parseMessageArgs)
        {
            _parseMessageData = parseMessageArgs;

            var contractNumber = (uint)_parseMessageData.MessageReader.ReadTripField();
            _priceConverter.InstrumentParseData = _instrumentParser.GetInstrumentByContractNumberWithProcessingUnexpectedQuote(contractNumber);
            if (_priceConverter.InstrumentParseData == null)
            {
                return;
            }
            // For example, lengths 12 and 20 mean a 12-bit price followed by a 20-bit volume. The
            // price length is also the width used to sign the price.
            int priceLength = _parseMessageData.MessageReader.ReadBitField(VARIABLE_PV_FIELD_SIZE);
            int volumeLength = _parseMessageData.MessageReader.ReadBitField(VARIABLE_PV_FIELD_SIZE);

            long price = _priceConverter.SignInstrumentPrice(_parseMessageData.MessageReader.ReadBitField(priceLength), priceLength);
            ulong volume = _parseMessageData.MessageReader.ReadULongBitField(volumeLength);
            var indicativeOpen = new IndicativeOpen(_priceConverter.InstrumentParseData.InstrumentId, _parseMessageData.PacketHeader.Timestamp, _priceConverter.ScalePrice(price), volume, true);
            _parseMessageData.ParsedObjectList.Add(indicativeOpen);
        }

        /// <summary>
        /// Handles FullQuote2005 and FullBA2005. After the contract number it skips one bit, one
        /// more day-offset bit for FullBA2005 only, and then six bits. It then reads the fast flag,
        /// the 8-bit contributor id, the 6-bit sales condition and three 5-bit lengths.
        /// </summary>
        private void parseFullQuote(IParseMessageArgs parseMessageArgs)
        {
            _parseMessageData = parseMessageArgs;

            var contractNumber = (uint)_parseMessageData.MessageReader.ReadTripField();
            _priceConverter.InstrumentParseData = _instrumentParser.GetInstrumentByContractNumberWithProcessingUnexpectedQuote(contractNumber);
            if (_priceConverter.InstrumentParseData == null)
            {
                return;
            }
            _parseMessageData.MessageReader.SkipBits(1);
            if (_parseMessageData.MessageType == QUAREVIA2005MsgType.FullBA2005)
            {
                _parseMessageData.MessageReader.SkipBits(DAY_OFFSET_SMALL);
            }
            _parseMessageData.MessageReader.SkipBits(SALES_COND);

            bool isFast = _parseMessageData.MessageReader.ReadBitField(FLAT_FILTER) == IS_FAST;
            int cid = _parseMessageData.MessageReader.ReadBitField(CID);
            // Read for both types to keep the reader aligned, but FullBA2005 builds a BidAsk
            // whatever the value.
            SalesCondition salesCondition = readSalesCondition(SALES_COND);

            int priceLength = _parseMessageData.MessageReader.ReadBitField(VARIABLE_PV_FIELD_SIZE);
            // The meaning of the second and third lengths depends on the type. For FullQuote2005
            // they size the volume and cumulative volume. For FullBA2005 the second sizes the ask
            // delta and the third sizes both volumes.
            int volumeFullLength = _parseMessageData.MessageReader.ReadBitField(VARIABLE_PV_FIELD_SIZE);
            int volumeSmallLength = _parseMessageData.MessageReader.ReadBitField(VARIABLE_PV_FIELD_SIZE);

            long price = _priceConverter.SignInstrumentPrice(_parseMessageData.MessageReader.ReadBitField(priceLength), priceLength);

            if (_parseMessageData.MessageType == QUAREVIA2005MsgType.FullQuote2005)
            {
                ulong volume = _parseMessageData.MessageReader.ReadULongBitField(volumeFullLength);
                ulong cumulativeVolume = _parseMessageData.MessageReader.ReadULongBitField(volumeSmallLength);
                createQuoteBySalesCondition(salesCondition, price, volume, cumulativeVolume, isFast, cid);
            }
            else
            {
                // This delta goes through SignPrice with its own width, whereas the CustBA delta
                // is added raw.
                long askPriceDelta = InstrumentPriceConverter.SignPrice(_parseMessageData.MessageReader.ReadBitField(volumeFullLength), volumeFullLength);
                ulong volume = _parseMessageData.MessageReader.ReadULongBitField(volumeSmallLength);
                // Bid and ask volumes share the same width, so this reads the same number of bits
                // twice.
                ulong askVolume = _parseMessageData.MessageReader.ReadULongBitField(volumeSmallLength);
                createQuoteBySalesCondition(SalesCondition.BidAsk, price, volume, askPriceDelta, askVolume, isFast, cid);
            }
        }
        
        /// <summary>
        /// Used by single-price messages: the ask delta is 0, the ask volume is VolumeNotSet, and
        /// volume and cumulative volume pass through unchanged.
        /// </summary>
        private void createQuoteBySalesCondition(SalesCondition salesCondition, long price, ulong volume, ulong cumulativeVolume, bool isFast, int cid)
        {
            createQuoteBySalesCondition(salesCondition, price, 0, volume, QuoteBase.VolumeNotSet, cumulativeVolume,
                isFast, cid);
        }

        /// <summary>
        /// Used by bid/ask messages: it reorders the arguments for the full overload and leaves
        /// cumulative volume unset, so no daily-volume Special is added.
        /// </summary>
        private void createQuoteBySalesCondition(SalesCondition salesCondition, long bidPrice, ulong bidVolume, long askPriceDelta,
        ulong askVolume, bool isFast, int cid)
        {
            createQuoteBySalesCondition(salesCondition, bidPrice, askPriceDelta, bidVolume, askVolume,
                QuoteBase.VolumeNotSet, isFast, cid);
        }

        /// <summary>
        /// Builds one quote object from the scaled price according to the sales condition, applies
        /// the fast flag and contributor id, and appends it to ParsedObjectList. The
        /// InstrumentParseData set by the calling handler supplies the instrument id and the
        /// scaling.
        /// </summary>
        private void createQuoteBySalesCondition(SalesCondition salesCondition, long price, long askPriceDelta, ulong volume,
            ulong askVolume, ulong cumulativeVolume, bool isFast, int cid)
        {
            double convertedPrice = _priceConverter.ScalePrice(price);
            QuoteBase createdItem;
            switch (salesCondition)
            {
                case SalesCondition.Trade:
                    createdItem = new Trade(_parseMessageData.PacketHeader.Timestamp, _priceConverter.InstrumentParseData.InstrumentId,
                        convertedPrice, volume) { CumulativeVolumeOfDay = cumulativeVolume };
                    break;

                // Bid and Ask each produce a one-sided BestBidAsk with the other side null.
                case SalesCondition.Bid:
                    createdItem = new BestBidAsk(_parseMessageData.PacketHeader.Timestamp, _priceConverter.InstrumentParseData.InstrumentId,
                        new PriceVolumePair(convertedPrice, volume),
                        null)
                                  { SalesProperty = SalesProperty.Combined };
                    break;

                case SalesCondition.Ask:
                    createdItem = new BestBidAsk(_parseMessageData.PacketHeader.Timestamp, _priceConverter.InstrumentParseData.InstrumentId,
                        null,
                        new PriceVolumePair(convertedPrice, volume))
                                  { SalesProperty = SalesProperty.Combined };
                    break;

                case SalesCondition.BidAsk:
                    // The ask price is computed in raw units before scaling: a raw price of 2000
                    // with a delta of 4 gives ScalePrice(2004).
                    createdItem = new BestBidAsk(_parseMessageData.PacketHeader.Timestamp, _priceConverter.InstrumentParseData.InstrumentId,
                        new PriceVolumePair(convertedPrice, volume),
                        new PriceVolumePair(_priceConverter.ScalePrice(price + askPriceDelta), askVolume))
                                  { SalesProperty = SalesProperty.Combined };
                    break;

                case SalesCondition.Settlement:
                    // Only the price is recorded on this object; the volume arguments are not
                    // stored in it.
                    createdItem = new Special(_parseMessageData.PacketHeader.Timestamp, _priceConverter.InstrumentParseData.InstrumentId) { Settlement = convertedPrice };
                    break;
                default :
                    throw new ArgumentException(string.Format("Unknown salesCondition: {0}", salesCondition));
            }
            setTradeBaseFields(createdItem, isFast, cid);
            _parseMessageData.ParsedObjectList.Add(createdItem);
            // A cumulative volume that is set on a non-Trade quote is emitted as a second object,
            // a Special with DailyVolume, right after the quote. A Trade already holds it in
            // CumulativeVolumeOfDay.
            if (cumulativeVolume != QuoteBase.VolumeNotSet && salesCondition != SalesCondition.Trade)
            {
                var special = new Special(_parseMessageData.PacketHeader.Timestamp, _priceConverter.InstrumentParseData.InstrumentId);
                special.DailyVolume = cumulativeVolume;
                _parseMessageData.ParsedObjectList.Add(special);
            }
        }

        /// <summary>
        /// Reads a len-bit code and maps it through SALES_CONDITION_TABLE. len must be at most 6,
        /// or the code could exceed the table's 64 slots. Codes above 3 are logged at verbose level
        /// before mapping.
        /// </summary>
        private SalesCondition readSalesCondition(int len)
        {
            var salesCondition = _parseMessageData.MessageReader.ReadBitField(len);
            if (salesCondition > (int)SalesCondition.Settlement && _logger.IsVerboseEnabled)
            {
                _logger.Verbose(string.Format("A sales condition was from file {0}", salesCondition));
            }
            return SALES_CONDITION_TABLE[salesCondition];
        }

        /// <summary>
        /// Handles Workup. The fields are a trip-field contract number, a 24-bit signed price, a
        /// flags byte, and then up to three optional byte arrays for the workup, aggressive and
        /// passive ids.
        /// </summary>
        private void parseWorkup(IParseMessageArgs parseMessageArgs)
        {
            _parseMessageData = parseMessageArgs;

            var contractNumber = (uint)_parseMessageData.MessageReader.ReadTripField();
            _priceConverter.InstrumentParseData = _instrumentParser.GetInstrumentByContractNumberWithProcessingUnexpectedQuote(contractNumber);
            if (_priceConverter.InstrumentParseData == null)
            {
                return;
            }

            var parsedWorkUp = new WorkUp(_parseMessageData.PacketHeader.Timestamp, _priceConverter.InstrumentParseData.InstrumentId);

            parsedWorkUp.WorkupPrice = _priceConverter.ScalePrice(_priceConverter.SignInstrumentPrice(_parseMessageData.MessageReader.ReadTripField(), TRIP_FIELD_LENGTH));

            int flags = _parseMessageData.MessageReader.ReadByteField();
            // The state is the low three bits plus one. For example, flags 0x1A gives state 2 + 1
            // = 3, and its set bits 4 and 3 mark the workup as ordered and Take.
            parsedWorkUp.WorkupState = (WorkupState)((flags & WORKUP_STATE) + 1);
            parsedWorkUp.IsOrdered = (flags & WORKUP_STATE_ORDERED) != 0;
            parsedWorkUp.WorkupDirection = ((flags & WORKUP_STATE_DIRECTION) == 0) ? WorkupDirection.Hit : WorkupDirection.Take;

            // Tracks the bytes consumed against MessageLength to decide whether each optional id
            // is present. With a 4-byte WorkupId the count becomes 7 + 2 + 4 = 13. If
            // MessageLength is 15, the AggressiveId is read; a 1-byte AggressiveId brings the
            // count to 15, so no PassiveId is read.
            int workupMsgLength = WORKUP_MSG_MIN_LENGTH;
            if (workupMsgLength < _parseMessageData.MessageLength)
            {
                parsedWorkUp.WorkupId = _parseMessageData.MessageReader.ReadByteArray();
                workupMsgLength += 2;
                // A null array adds only the fixed overhead to the count.
                if (parsedWorkUp.WorkupId != null)
                {
                    workupMsgLength += parsedWorkUp.WorkupId.Length;
                }
            }
            if (workupMsgLength < _parseMessageData.MessageLength)
            {
                parsedWorkUp.AggressiveId = _parseMessageData.MessageReader.ReadByteArray();
                workupMsgLength += 1;
                if (parsedWorkUp.AggressiveId != null)
                {
                    workupMsgLength += parsedWorkUp.AggressiveId.Length;
                }
            }
            if (workupMsgLength < _parseMessageData.MessageLength)
            {
                // The last id is not counted, since nothing is checked after it.
                parsedWorkUp.PassiveId = _parseMessageData.MessageReader.ReadByteArray();
            }
            _parseMessageData.ParsedObjectList.Add(parsedWorkUp);
        }
    }
}
