/*
 * Decodes four kinds of QUAREVIA2005 correction messages into QPCorrection objects and appends
 * each to the parsed-object list of the message being handled. Start registers one handler per
 * message type with the adapter, and Stop removes them all. Each handler stores the incoming
 * arguments in a shared field, reads a common header through one of two header readers, and then
 * reads its own fields strictly in wire order. It then hands the values to a chain of overloads
 * that ends in one builder of Trade or BestBidAsk data. The shared arguments field and the
 * converter's instrument data hold per-message state across these calls, so one message must be
 * fully parsed before the next handler runs.
 */
using System;
using QUAREVIA.Framework.Domain.Data;
using QUAREVIA.Framework.Core.ComponentsContract;
using QUAREVIA.Market.Domain.Data.Quote;
using QUAREVIA.Market.Domain.Data.Basic;
using QUAREVIA.Trader.Core.Logger;

namespace QUAREVIA.Trader.DataAccess.DataServer.QPAdapter.Parsers
{
    /// <summary>
    /// Parses QUAREVIA2005 correction messages
    /// </summary>
    public class QUAREVIA2005CorrectionParser : IRunnableComponent
    {
        #region constants
        /// <summary>
        /// Field widths in bits, consumed in order from the message reader by ReadBitField or
        /// SkipBits.
        /// </summary>
        private const int IS_FAST = 1;
        private const int CID = 8;
        private const int DAY_OFFSET = 3;
        private const int SESNUM_AND_COMPSESNUM_FIELDS_LEN = 5;
        private const int BAT = 2;
        private const int SALES_COND = 6;

        private const int FIXED_PRICE_DELTA_10 = 10;
        private const int FIXED_PRICE_18 = 18;
        private const int VARIABLE_PV_FIELD_SIZE = 5;

        private const int SECONDS_FIELD_LEN = 17;
        private const int DATE_FIELD_LEN = 16;

        private const int CORRECT_TYPE_FIELD_LEN = 3;
        #endregion constants

        #region fields

        /// <summary>
        /// Day zero for the 16-bit day count in full corrections; its Utc kind is stripped before
        /// the line-time conversion.
        /// </summary>
        private DateTime _baseDate = new DateTime(1900, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        /// <summary>
        /// Holds the instrument looked up for the current message, so scaling and the instrument id
        /// in the builder depend on the header reader having run first.
        /// </summary>
        private InstrumentPriceConverter _priceConverter;
        private IInstrumentParser _instrumentParser;
        private IQPAdapter _QPAdapter;
        private readonly ILogger _logger;
        /// <summary>
        /// Arguments of the message now being parsed, replaced at the top of each handler and read
        /// by every helper.
        /// </summary>
        private IParseMessageArgs _parseMessageData;

        #endregion fields

        #region constructors

        public QUAREVIA2005CorrectionParser(IInstrumentParser instrumentParser, IQPAdapter QPAdapter, ILogger logger)
        {
            _instrumentParser = instrumentParser;
            _QPAdapter = QPAdapter;
            _logger = logger;
            _priceConverter = new InstrumentPriceConverter();
        }
        #endregion constructors

        #region interface IRunnableComponent

        public void Start()
        {
            // The message-type value is cast through Byte to convert between the two enum types
            // the adapter uses.
            _QPAdapter.RegisterParseMessage((QUAREVIA2005MsgType)(Byte)QUAREVIA2005MessageType.FullVolumeCorrection, parseFullCorrection);
            _QPAdapter.RegisterParseMessage((QUAREVIA2005MsgType)(Byte)QUAREVIA2005MessageType.FullBidAskCorrection, parseFullBidAskCorrection);
            _QPAdapter.RegisterParseMessage((QUAREVIA2005MsgType)(Byte)QUAREVIA2005MessageType.SinglePriceCorrection, parseSinglePriceCorrection);
            _QPAdapter.RegisterParseMessage((QUAREVIA2005MsgType)(Byte)QUAREVIA2005MessageType.BidAskCustomizedCorrection, parseBidAskCustomizedCorrection);
        }

        public void Stop()
        {
            _QPAdapter.UnregisterParseMessage(this); //unregister all parsers that was registered by this instance
        }

        #endregion interface IRunnableComponent

        #region methods

        #region parse QUAREVIA2005 correction message
        private void parseFullCorrection(IParseMessageArgs parseMessageArgs)
        {
            _parseMessageData = parseMessageArgs;

            var correction = getFullCorrection();
            if (correction != null)
            {
                //adding correction from packet to correction list
                var isFast = _parseMessageData.MessageReader.ReadBitField(IS_FAST) == 1;
                var contributorId = _parseMessageData.MessageReader.ReadBitField(CID);
                var salesCondition = _parseMessageData.MessageReader.ReadBitField(SALES_COND);
                // Sales conditions 0 to 3 map directly to Trade, Bid, Ask or Settlement, and any
                // higher code becomes Trade; for example, 2 gives Ask and 5 gives Trade, so BidAsk
                // never comes from this path.
                var bate = (Bate)(Byte)(salesCondition <= (int)Bate.Settlement ? salesCondition : (int)Bate.Trade);
                // Each 5-bit size gives the width of a later variable field, so widths range from
                // 0 to 31 bits and must be read before the values they describe.
                var priceSize = _parseMessageData.MessageReader.ReadBitField(VARIABLE_PV_FIELD_SIZE);
                var volumeSize = _parseMessageData.MessageReader.ReadBitField(VARIABLE_PV_FIELD_SIZE);
                var cumulativeSize = _parseMessageData.MessageReader.ReadBitField(VARIABLE_PV_FIELD_SIZE);
                // The raw field of priceSize bits goes to the converter together with its width to
                // produce the signed price.
                var price = _priceConverter.SignInstrumentPrice(_parseMessageData.MessageReader.ReadBitField(priceSize), priceSize);
                var volume = _parseMessageData.MessageReader.ReadULongBitField(volumeSize);
                var cumulativeVolume = _parseMessageData.MessageReader.ReadULongBitField(cumulativeSize);

                // With these argument types this call resolves to the seven-parameter overload,
                // which carries the cumulative volume.
                createCorrectionQuoteByBate(correction, bate, price, volume, cumulativeVolume, isFast, contributorId);
            }
        }

        private void parseFullBidAskCorrection(IParseMessageArgs parseMessageArgs)
        {
            _parseMessageData = parseMessageArgs;
            var correction = getFullCorrection();
            if (correction != null)
            {
                var isFast = _parseMessageData.MessageReader.ReadBitField(IS_FAST) == 1;
                var contributorId = _parseMessageData.MessageReader.ReadBitField(CID);
                // The sales condition is read and discarded only to advance the reader past it;
                // bid/ask full corrections are always built as BidAsk.
                _parseMessageData.MessageReader.ReadBitField(SALES_COND);
                var priceSize = _parseMessageData.MessageReader.ReadBitField(VARIABLE_PV_FIELD_SIZE);
                var askPriceDeltaSize = _parseMessageData.MessageReader.ReadBitField(VARIABLE_PV_FIELD_SIZE);
                var volumeSize = _parseMessageData.MessageReader.ReadBitField(VARIABLE_PV_FIELD_SIZE);
                var price = _priceConverter.SignInstrumentPrice(_parseMessageData.MessageReader.ReadBitField(priceSize), priceSize);
                var priceDelta = _priceConverter.SignInstrumentPrice(_parseMessageData.MessageReader.ReadBitField(askPriceDeltaSize), askPriceDeltaSize);
                var volume = _parseMessageData.MessageReader.ReadULongBitField(volumeSize);
                // The ask volume reuses the bid volume's width, since the message carries only one
                // volume size.
                var askVolume = _parseMessageData.MessageReader.ReadULongBitField(volumeSize);

                // This resolves to the eight-parameter overload; the ask price is later rebuilt as
                // price plus delta.
                createCorrectionQuoteByBate(correction, Bate.BidAsk, price, volume, priceDelta, askVolume, isFast, contributorId);
            }
        }

        private void parseSinglePriceCorrection(IParseMessageArgs parseMessageArgs)
        {
            _parseMessageData = parseMessageArgs;

            var correction = getCustomizedCorrection();
            if (correction != null)
            {
                // The 2-bit code can only be 0 to 3, that is Trade, Bid, Ask or Settlement.
                var bate = (Bate)(Byte)_parseMessageData.MessageReader.ReadBitField(BAT);
                var quoteSeconds = _parseMessageData.MessageReader.ReadBitField(SECONDS_FIELD_LEN);
                var now = TimeConverter.ConvertUtcToLineTime(_parseMessageData.PacketHeader.Timestamp);
                // The 17-bit seconds are a time of day applied to the packet's date in line time;
                // for example, 3600 gives 01:00 line time on that date, which is then converted
                // back to UTC.
                correction.CorrectedQuoteTime = TimeConverter.ConvertLineTimeToUtc(now.Date.AddSeconds(quoteSeconds));

                var price = _priceConverter.SignInstrumentPrice(_parseMessageData.MessageReader.ReadBitField(FIXED_PRICE_18), FIXED_PRICE_18);
                // Single-price corrections carry no volumes, fast flag or contributor, so
                // VolumeNotSet, false and 0 are filled in.
                createCorrectionQuoteByBate(correction, bate, price, QuoteBase.VolumeNotSet, QuoteBase.VolumeNotSet, false, 0);
            }
        }

        private void parseBidAskCustomizedCorrection(IParseMessageArgs parseMessageArgs)
        {
            _parseMessageData = parseMessageArgs;
            var correction = getCustomizedCorrection();
            if (correction != null)
            {
                var quoteSeconds = _parseMessageData.MessageReader.ReadBitField(SECONDS_FIELD_LEN);
                var now = TimeConverter.ConvertUtcToLineTime(_parseMessageData.PacketHeader.Timestamp);
                correction.CorrectedQuoteTime = TimeConverter.ConvertLineTimeToUtc(now.Date.AddSeconds(quoteSeconds));

                var price = _priceConverter.SignInstrumentPrice(_parseMessageData.MessageReader.ReadBitField(FIXED_PRICE_18), FIXED_PRICE_18);
                // The delta is an unsigned 10-bit raw value with no sign conversion, so it is 0 to
                // 1023 raw units and the ask is never below the bid.
                long priceDelta = _parseMessageData.MessageReader.ReadBitField(FIXED_PRICE_DELTA_10);
                // Here the contributor id follows the prices, unlike in full corrections, where it
                // comes first.
                var contributorId = _parseMessageData.MessageReader.ReadBitField(CID);

                createCorrectionQuoteByBate(correction, Bate.BidAsk, price, QuoteBase.VolumeNotSet, priceDelta, QuoteBase.VolumeNotSet, false, contributorId);
            }
        }

        /// <summary>
        /// Reads the full-correction header: contract number, correction type, skipped session
        /// fields, seconds, then day count. When the instrument is unknown it returns null after
        /// reading only the contract number, and the caller stops parsing.
        /// </summary>
        private QPCorrection getFullCorrection()
        {
            QPCorrection correction = null;
            var instrumentContractNumber = (uint)_parseMessageData.MessageReader.ReadTripField();
            _priceConverter.InstrumentParseData = _instrumentParser.GetInstrumentByContractNumberWithProcessingUnexpectedQuote(instrumentContractNumber);
            if (_priceConverter.InstrumentParseData != null)
            {
                correction = new QPCorrection(_parseMessageData.PacketHeader.Timestamp);
                correction.CorrectionOperationType = (CorrectionOperationType)_parseMessageData.MessageReader.ReadBitField(CORRECT_TYPE_FIELD_LEN);
                _parseMessageData.MessageReader.SkipBits(SESNUM_AND_COMPSESNUM_FIELDS_LEN);
                var seconds = _parseMessageData.MessageReader.ReadBitField(SECONDS_FIELD_LEN);
                // The day count is added to the base date, so 0 is the base day and 1 the day
                // after, up to 65535 days. The kind is set to Unspecified because the value is in
                // line time, not UTC.
                var date = DateTime.SpecifyKind(_baseDate.AddDays(_parseMessageData.MessageReader.ReadBitField(DATE_FIELD_LEN)), DateTimeKind.Unspecified);
                correction.CorrectedQuoteTime = TimeConverter.ConvertLineTimeToUtc(date.AddSeconds(seconds));
            }
            return correction;
        }

        /// <summary>
        /// Reads the shorter header of customized corrections: a word-sized contract number, the
        /// correction type and 8 skipped bits. It returns null with the rest unread when the
        /// instrument lookup fails.
        /// </summary>
        private QPCorrection getCustomizedCorrection()
        {
            QPCorrection correction = null;
            uint instrumentContractNumber = (uint)_parseMessageData.MessageReader.ReadWordField();
            _priceConverter.InstrumentParseData = _instrumentParser.GetInstrumentByContractNumberWithProcessingUnexpectedQuote(instrumentContractNumber);
            if (_priceConverter.InstrumentParseData != null)
            {
                correction = new QPCorrection(_parseMessageData.PacketHeader.Timestamp);
                correction.CorrectionOperationType = (CorrectionOperationType)_parseMessageData.MessageReader.ReadBitField(CORRECT_TYPE_FIELD_LEN);
                // These 8 bits are skipped uninterpreted so that the handler's next read starts on
                // its own fields.
                _parseMessageData.MessageReader.SkipBits(8);
            }
            return correction;
        }

        /// <summary>
        /// Single-sided overload: sets the ask delta to 0 and the ask volume to VolumeNotSet, and
        /// passes the cumulative volume through.
        /// </summary>
        private void createCorrectionQuoteByBate(QPCorrection correction, Bate bate, long price, ulong volume, ulong cumulativeVolume, bool isFast, int cid)
        {
            createCorrectionQuoteByBate(correction, bate, price, 0, volume, QuoteBase.VolumeNotSet, cumulativeVolume, isFast, cid);
        }
        /// <summary>
        /// Two-sided overload: sets the cumulative volume to VolumeNotSet and reorders the
        /// arguments to match the full builder, putting the delta before the volumes.
        /// </summary>
        private void createCorrectionQuoteByBate(QPCorrection correction, Bate bate, long bidPrice, ulong bidVolume, long askPriceDelta, ulong askVolume, bool isFast, int cid)
        {
            createCorrectionQuoteByBate(correction, bate, bidPrice, askPriceDelta, bidVolume, askVolume, QuoteBase.VolumeNotSet, isFast, cid);
        }

        /// <summary>
        /// Builds the correction payload by bate, stamps the contributor and fast flag, and adds
        /// the correction to the parsed list. For Settlement it returns early, so nothing is added.
        /// </summary>
        private void createCorrectionQuoteByBate(QPCorrection correction, Bate bate, long price, long askPriceDelta, ulong volume, ulong askVolume, ulong cumulativeVolume, bool isFast, int cid)
        {
            // For BidAsk the delta is added in raw units before scaling; for example, raw price
            // 12345 with delta 5 gives an ask scaled from 12350.
            double convertedPrice = _priceConverter.ScalePrice(price);

            switch (bate)
            {
                case Bate.Trade:
                    correction.CorrectionQuoteType = CorrectionQuoteType.Trade;
                    correction.CorrectionData = new Trade(_parseMessageData.PacketHeader.Timestamp, _priceConverter.InstrumentParseData.InstrumentId, convertedPrice, volume);
                    ((Trade)correction.CorrectionData).CumulativeVolumeOfDay = cumulativeVolume;
                    break;
                case Bate.Bid:
                    correction.CorrectionQuoteType = CorrectionQuoteType.Bba;
                    correction.CorrectionData = new BestBidAsk(_parseMessageData.PacketHeader.Timestamp, _priceConverter.InstrumentParseData.InstrumentId, new PriceVolumePair(convertedPrice, volume), null);
                    correction.CorrectionData.SalesProperty = SalesProperty.Combined;
                    break;
                case Bate.Ask:
                    correction.CorrectionQuoteType = CorrectionQuoteType.Bba;
                    correction.CorrectionData = new BestBidAsk(_parseMessageData.PacketHeader.Timestamp, _priceConverter.InstrumentParseData.InstrumentId, null, new PriceVolumePair(convertedPrice, volume));
                    correction.CorrectionData.SalesProperty = SalesProperty.Combined;
                    break;
                case Bate.BidAsk:
                    correction.CorrectionQuoteType = CorrectionQuoteType.Bba;
                    correction.CorrectionData = new BestBidAsk(_parseMessageData.PacketHeader.Timestamp, _priceConverter.InstrumentParseData.InstrumentId, new PriceVolumePair(convertedPrice, volume), new PriceVolumePair(_priceConverter.ScalePrice(price + askPriceDelta), askVolume));
                    correction.CorrectionData.SalesProperty = SalesProperty.Combined;
                    break;
                case Bate.Settlement:
                    // Settlement corrections are logged and dropped, so the correction object is
                    // discarded.
                    _logger.Verbose("QPAdapter do not parse corrections for Settlement.");
                    return;
                default:
                    throw new ArgumentException(string.Format("Unknown bate: {0}", bate));
            }
            correction.CorrectionData.ContributorId = cid;
            correction.CorrectionData.IsFast = isFast;
            _parseMessageData.ParsedObjectList.Add(correction);
        }

        /// <summary>
        /// Values 0 to 3 match the wire codes read as sales condition or BAT; BidAsk is assigned
        /// only in code by the bid/ask handlers.
        /// </summary>
        private enum Bate : Byte
        {
            Trade = 0,
            Bid = 1,
            Ask = 2,
            Settlement = 3, //QPAdapter do not parse corrections for Settlement
            BidAsk = 4
        }

        #endregion parse QUAREVIA2005 correction message

        #endregion methods

    }
}
