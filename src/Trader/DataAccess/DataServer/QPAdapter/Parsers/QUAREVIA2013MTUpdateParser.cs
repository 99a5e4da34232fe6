/*
 * Turns market-data messages from the feed into ContractMTData and SessionMTData objects,
 * identifying each by the contract number that opens the message. Start registers one handler per
 * message type or subtype with the adapter, and each handler appends its result to the args'
 * ParsedObjectList. Each handler first resolves the instrument into _instrumentParseData and then
 * reads the remaining fields in the order the message lays them out. Prices are scaled with the
 * instrument's DisplayScale; invalid, missing or zero values become the MTUpdateBase "not set"
 * markers. Real-time handlers also OR in MtClearField flags for fields that arrived with an
 * invalid value, while the full messages set every flag.
 */
using System;
using QUAREVIA.Framework.Core.ComponentsContract;
using QUAREVIA.Market.Domain.Data;
using QUAREVIA.Trader.DataAccess.DataServer.Protocol.Price;
using QUAREVIA.Trader.DataAccess.DataServer.QPAdapter.Data;
using QUAREVIA.Trader.DataAccess.DataServer.QPAdapter.Messages;

namespace QUAREVIA.Trader.DataAccess.DataServer.QPAdapter.Parsers
{
    /// <summary>
    /// Registers its handlers on the adapter in Start and removes them in Stop, so a maintainer
    /// adding a message type must register it in Start.
    /// </summary>
    public sealed class QUAREVIA2013MTUpdateParser : IRunnableComponent
    {
        #region Private constants

        /// <summary>
        /// Only the low bit of the indicative-open status field is tested; for example raw 3 gives
        /// true and raw 2 gives false.
        /// </summary>
        private const int IO_STATUS_MASK = 0x01;
        /// <summary>
        /// Session byte bit that marks a composite session; session messages without it are
        /// dropped.
        /// </summary>
        private const byte MASK_COMPOSITE_SESSION_UPDATE = 0x80;
        /// <summary>
        /// The low three bits of the session byte select the day offset; only 0 (today) and 1
        /// (yesterday) are accepted.
        /// </summary>
        private const int MASK_DAYOFFSET_SESSION_UPDATE = 0x07;
        private const int TODAY_SESSION_UPDATE = 0;
        private const int YESTERDAY_SESSION_UPDATE = 1;

        #endregion

        #region Private fields

        /// <summary>
        /// Resolves contract numbers read from messages into instrument data.
        /// </summary>
        private readonly IInstrumentParser _instrumentParser;
        private readonly IQPAdapter _qpAdapter;
        /// <summary>
        /// Instrument resolved by the handler currently running; the helpers and later reads in the
        /// same handler take its sign rule and DisplayScale from it, so it must be set before any
        /// price is read.
        /// </summary>
        private IInstrumentParseData _instrumentParseData;
        /// <summary>
        /// Epoch for the day count in the session LastDate field; a missing count adds 0 and yields
        /// this date itself.
        /// </summary>
        private DateTime _baseTradingDate = new DateTime(1900, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        #endregion

        #region Constructors

        /// <summary>
        /// Only stores the dependencies; no handler is active until Start is called.
        /// </summary>
        public QUAREVIA2013MTUpdateParser(IInstrumentParser instrumentParser, IQPAdapter qpAdapter)
        {
            _instrumentParser = instrumentParser;
            _qpAdapter = qpAdapter;
        }

        #endregion

        #region Implementation of IRunnableComponent interface

        public void Start()
        {
            // The eight contract subtypes here all share parseMTStaticMessage.
            registerMessageBySubType(QUAREVIA2005MsgSubType.MTContractBondMsg2013);
            registerMessageBySubType(QUAREVIA2005MsgSubType.MTContractCashMsg2013);
            registerMessageBySubType(QUAREVIA2005MsgSubType.MTContractEquityMsg2013);
            registerMessageBySubType(QUAREVIA2005MsgSubType.MTContractFutMsg2013);
            registerMessageBySubType(QUAREVIA2005MsgSubType.MTContractLdOptMsg2013);
            registerMessageBySubType(QUAREVIA2005MsgSubType.MTContractOptMsg2013);
            registerMessageBySubType(QUAREVIA2005MsgSubType.MTContractStudyMsg2013);
            registerMessageBySubType(QUAREVIA2005MsgSubType.MTContractVolCashMsg2013);
            // The dynamic and session subtypes of MTStaticMsg get dedicated handlers instead of
            // the shared static one.
            _qpAdapter.RegisterParseMessage(QUAREVIA2005MsgType.MTStaticMsg, QUAREVIA2005MsgSubType.MTContractDynamicMsg2013, parseMTDynamicMessage);
            _qpAdapter.RegisterParseMessage(QUAREVIA2005MsgType.MTStaticMsg, QUAREVIA2005MsgSubType.MTSessionMsg2013, parseMTContractSessionMessage);
            _qpAdapter.RegisterParseMessage(QUAREVIA2005MsgType.RealtimeTimestampedMTSessionUpdateMsg, parseRealTimeMTSessionUpdateMessage);
            _qpAdapter.RegisterParseMessage(QUAREVIA2005MsgType.RealtimeMTUpdateMsg, parseRealTimeMTUpdateMessage);
        }

        public void Stop()
        {
            // Passes this instance so the adapter can drop the handlers registered in Start.
            _qpAdapter.UnregisterParseMessage(this);
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Handles the shared static subtypes: reads only the contract number and emits a
        /// ContractMTData holding just the instrument id and packet timestamp; nothing is added for
        /// an unknown contract.
        /// </summary>
        private void parseMTStaticMessage(IParseMessageArgs parseMessageArgs)
        {
            var contractMTData = getContractMTData(parseMessageArgs);
            if (contractMTData != null)
            {
                parseMessageArgs.ParsedObjectList.Add(contractMTData);
            }
        }

        /// <summary>
        /// Reads a full snapshot of dynamic contract data; fields are read strictly in message
        /// order, including ones whose values are dropped.
        /// </summary>
        private void parseMTDynamicMessage(IParseMessageArgs parseMessageArgs)
        {
            var contractMTData = getContractMTData(parseMessageArgs);
            if (contractMTData != null)
            {
                var reader = parseMessageArgs.MessageReader;
                bool priceCanBeNegative = _instrumentParseData.PriceCanBeNegative;
                var displayScale = _instrumentParseData.DisplayScale;
                // All flags are set here, unlike the real-time handlers, which OR in only the
                // flags returned for fields that arrived with an invalid value.
                contractMTData.ExplicitUpdateFlags = MtClearField.All;
                // Reads BATe, bid, ask and last trade, which come before the sizes in the message.
                fillBATPrices(contractMTData, reader, priceCanBeNegative, displayScale);
                contractMTData.LastBidSize = reader.ReadMtField(MtFieldType.LastBidSize, false);
                contractMTData.LastAskSize = reader.ReadMtField(MtFieldType.LastAskSize, false);
                contractMTData.LastTradeSize = reader.ReadMtField(MtFieldType.LastTradeSize, false);
                // Read and dropped so the following reads continue in message order; the same
                // holds for OppositeTime below.
                reader.ReadMtField(MtFieldType.LastDate);
                contractMTData.BidAskTime = read32BitTime(reader, MtFieldType.BidAskTime);
                contractMTData.TradeTime = read32BitTime(reader, MtFieldType.TradeTime);
                // A missing tick count becomes TicksCountNotSet, cast through int to fit the
                // nullable read.
                contractMTData.UpTicks = (uint) (reader.ReadMtField(MtFieldType.UpTicks, false) ?? (int) MTUpdateBase.TicksCountNotSet);
                contractMTData.DownTicks = (uint) (reader.ReadMtField(MtFieldType.DownTicks, false) ?? (int) MTUpdateBase.TicksCountNotSet);
                read32BitTime(reader, MtFieldType.OppositeTime);
                // A missing status field gives null, and the comparison of a null result yields
                // false.
                contractMTData.IndicativeOpenStatus = (reader.ReadMtField(MtFieldType.IndicativeOpenStatus, false) & IO_STATUS_MASK) == IO_STATUS_MASK;
                contractMTData.IndicativeOpenPrice = read32BitPrice(reader, MtFieldType.IndicativePrice, priceCanBeNegative, displayScale);
                contractMTData.IndicativeOpenVolume = read32BitVolume(parseMessageArgs.MessageReader, MtFieldType.IndicativeOpenVolume);
                parseMessageArgs.ParsedObjectList.Add(contractMTData);
            }
        }

        /// <summary>
        /// Parses a full session snapshot; the byte after the contract number carries the composite
        /// bit and day offset, e.g. 0x81 gives a composite yesterday session, 0x80 today, while
        /// 0x01 or 0x82 emit nothing.
        /// </summary>
        private void parseMTContractSessionMessage(IParseMessageArgs parseMessageArgs)
        {
            // Unlike getContractMTData, this uses the lookup variant that also handles unexpected
            // quotes.
            _instrumentParseData = _instrumentParser.GetInstrumentByContractNumberWithProcessingUnexpectedQuote(parseMessageArgs.MessageReader.ReadDWordField());
            if (_instrumentParseData == null)
            {
                return;
            }
            var reader = parseMessageArgs.MessageReader;
            bool priceCanBeNegative = _instrumentParseData.PriceCanBeNegative;
            DisplayScale displayScale = _instrumentParseData.DisplayScale;
            int sessionNumber = parseMessageArgs.MessageReader.ReadByteField();
            if (!isCompositeSession(sessionNumber))
            {
                return;
            }
            DayOffsetType offset = getSessionDayOffset(sessionNumber);
            if (offset == DayOffsetType.Unknown)
            {
                return;
            }
            var contractSessionMTData = new SessionMTData(_instrumentParseData.InstrumentId, parseMessageArgs.PacketHeader.Timestamp);
            contractSessionMTData.DayOffset = offset;
            contractSessionMTData.ExplicitUpdateFlags = MtClearField.All;
            // LastDate is a day count from _baseTradingDate; for example a raw value of 3 gives
            // three days after that base.
            contractSessionMTData.TradingDate = _baseTradingDate.AddDays(reader.ReadMtField(MtFieldType.LastDate) ?? 0);
            contractSessionMTData.DailyVolume = read32BitVolume(reader, MtFieldType.TotalVolume);
            contractSessionMTData.TotalOpenInterest = read32BitVolume(reader, MtFieldType.TotalOpenInterest);
            // TickVolume, Last and the exchange-close, settlement-time and "or settlement" fields
            // below are read only to keep the position; their values are not stored.
            reader.ReadMtField(MtFieldType.TickVolume);
            contractSessionMTData.Open = read32BitPrice(reader, MtFieldType.Open, priceCanBeNegative, displayScale);
            contractSessionMTData.High = read32BitPrice(reader, MtFieldType.High, priceCanBeNegative, displayScale);
            contractSessionMTData.Low = read32BitPrice(reader, MtFieldType.Low, priceCanBeNegative, displayScale);
            reader.ReadMtField(MtFieldType.Last);
            contractSessionMTData.TimeOfHigh = read32BitTime(reader, MtFieldType.TimeOfHigh);
            contractSessionMTData.TimeOfLow = read32BitTime(reader, MtFieldType.TimeOfLow);
            contractSessionMTData.Settlement = read32BitPrice(reader, MtFieldType.Settlement, priceCanBeNegative, displayScale);
            contractSessionMTData.TimeOfSettlement = read32BitTime(reader, MtFieldType.TimeOfSettlement);
            reader.ReadMtField(MtFieldType.ExTimeOfSettlement, true);
            // These fields are read with the instrument's sign rule but never converted or
            // validated.
            reader.ReadMtField(MtFieldType.ExchangeClose, priceCanBeNegative);
            reader.ReadMtField(MtFieldType.ExTimeOfExchangeClose);
            reader.ReadMtField(MtFieldType.OpenOrSettlement, priceCanBeNegative);
            reader.ReadMtField(MtFieldType.HighOrSettlement, priceCanBeNegative);
            reader.ReadMtField(MtFieldType.LowOrSettlement, priceCanBeNegative);
            contractSessionMTData.Close = read32BitPrice(reader, MtFieldType.Close, priceCanBeNegative, displayScale);
            reader.ReadMtField(MtFieldType.TimeOfHighOrSettlement);
            reader.ReadMtField(MtFieldType.TimeOfLowOrSettlement);
            contractSessionMTData.OpenRangeLow = read32BitPrice(reader, MtFieldType.OpenRangeLow, priceCanBeNegative, displayScale);
            contractSessionMTData.OpenRangeHigh = read32BitPrice(reader, MtFieldType.OpenRangeHigh, priceCanBeNegative, displayScale);
            contractSessionMTData.CloseRangeLow = read32BitPrice(reader, MtFieldType.CloseRangeLow, priceCanBeNegative, displayScale);
            contractSessionMTData.CloseRangeHigh = read32BitPrice(reader, MtFieldType.CloseRangeHigh, priceCanBeNegative, displayScale);
            contractSessionMTData.MarkerPrice = read32BitPrice(reader, MtFieldType.MarkerPrice, priceCanBeNegative, displayScale);
            // Only reached for composite sessions with a known offset; every earlier return adds
            // nothing to the list.
            parseMessageArgs.ParsedObjectList.Add(contractSessionMTData);
        }

        /// <summary>
        /// Real-time counterpart of the session snapshot: same session byte handling, but no
        /// trading date or time fields, and each flagged field contributes its clear flag.
        /// </summary>
        private void parseRealTimeMTSessionUpdateMessage(IParseMessageArgs parseMessageArgs)
        {
            _instrumentParseData = _instrumentParser.GetInstrumentByContractNumberWithProcessingUnexpectedQuote(parseMessageArgs.MessageReader.ReadDWordField());
            if (_instrumentParseData != null)
            {
                IMessageReader reader = parseMessageArgs.MessageReader;
                bool priceCanBeNegative = _instrumentParseData.PriceCanBeNegative;
                DisplayScale displayScale = _instrumentParseData.DisplayScale;
                int sessionNumber = parseMessageArgs.MessageReader.ReadByteField();
                if (!isCompositeSession(sessionNumber))
                {
                    return;
                }
                DayOffsetType offset = getSessionDayOffset(sessionNumber);
                if (offset == DayOffsetType.Unknown)
                {
                    return;
                }
                var contractSessionMTData = new SessionMTData(_instrumentParseData.InstrumentId, parseMessageArgs.PacketHeader.Timestamp);
                contractSessionMTData.DayOffset = offset;
                uint intValue;
                // The flagging overloads return a clear flag only when the field is present but
                // invalid (zero volume here); an absent field returns None and leaves the value
                // "not set".
                contractSessionMTData.ExplicitUpdateFlags |= read32BitVolume(reader, MtFieldType.TotalVolume, MtClearField.TotalVolume, out intValue);
                contractSessionMTData.DailyVolume = intValue;
                contractSessionMTData.ExplicitUpdateFlags |= read32BitVolume(reader, MtFieldType.TotalOpenInterest, MtClearField.TotalOpenInterest, out intValue);
                contractSessionMTData.TotalOpenInterest = intValue;
                double doubleValue;
                contractSessionMTData.ExplicitUpdateFlags |= read32BitPrice(reader, MtFieldType.Open, priceCanBeNegative, displayScale, MtClearField.Open, out doubleValue);
                contractSessionMTData.Open = doubleValue;
                contractSessionMTData.ExplicitUpdateFlags |= read32BitPrice(reader, MtFieldType.High, priceCanBeNegative, displayScale, MtClearField.High, out doubleValue);
                contractSessionMTData.High = doubleValue;
                contractSessionMTData.ExplicitUpdateFlags |= read32BitPrice(reader, MtFieldType.Low, priceCanBeNegative, displayScale, MtClearField.Low, out doubleValue);
                contractSessionMTData.Low = doubleValue;
                contractSessionMTData.ExplicitUpdateFlags |= read32BitPrice(reader, MtFieldType.Settlement, priceCanBeNegative, displayScale, MtClearField.Settlement, out doubleValue);
                contractSessionMTData.Settlement = doubleValue;
                // Read and dropped in message order, as in the snapshot handler.
                reader.ReadMtField(MtFieldType.ExTimeOfSettlement, true);
                reader.ReadMtField(MtFieldType.ExchangeClose, priceCanBeNegative);
                reader.ReadMtField(MtFieldType.ExTimeOfExchangeClose);
                reader.ReadMtField(MtFieldType.OpenOrSettlement, priceCanBeNegative);
                reader.ReadMtField(MtFieldType.HighOrSettlement, priceCanBeNegative);
                reader.ReadMtField(MtFieldType.LowOrSettlement, priceCanBeNegative);
                contractSessionMTData.ExplicitUpdateFlags |= read32BitPrice(reader, MtFieldType.Close, priceCanBeNegative, displayScale, MtClearField.Close, out doubleValue);
                contractSessionMTData.Close = doubleValue;
                // Range and marker prices use the plain overload, so an invalid value here sets no
                // clear flag.
                contractSessionMTData.OpenRangeLow = read32BitPrice(reader, MtFieldType.OpenRangeLow, priceCanBeNegative, displayScale);
                contractSessionMTData.OpenRangeHigh = read32BitPrice(reader, MtFieldType.OpenRangeHigh, priceCanBeNegative, displayScale);
                contractSessionMTData.CloseRangeLow = read32BitPrice(reader, MtFieldType.CloseRangeLow, priceCanBeNegative, displayScale);
                contractSessionMTData.CloseRangeHigh = read32BitPrice(reader, MtFieldType.CloseRangeHigh, priceCanBeNegative, displayScale);
                contractSessionMTData.MarkerPrice = read32BitPrice(reader, MtFieldType.MarkerPrice, priceCanBeNegative, displayScale);
                parseMessageArgs.ParsedObjectList.Add(contractSessionMTData);
            }
        }

        /// <summary>
        /// Handles indicative open price and volume updates; an unknown contract adds nothing,
        /// though the reader is fetched first either way.
        /// </summary>
        private void parseRealTimeMTUpdateMessage(IParseMessageArgs parseMessageArgs)
        {
            var contractMTData = getContractMTData(parseMessageArgs);
            IMessageReader reader = parseMessageArgs.MessageReader;
            if (contractMTData != null)
            {
                double doubleValue;
                // The sign rule and scale come from _instrumentParseData, which getContractMTData
                // has just set for this message.
                contractMTData.ExplicitUpdateFlags |= read32BitPrice(reader, MtFieldType.IndicativePrice, _instrumentParseData.PriceCanBeNegative, _instrumentParseData.DisplayScale, MtClearField.IndicativeOpenPrice, out doubleValue);
                contractMTData.IndicativeOpenPrice = doubleValue;
                uint intValue;
                contractMTData.ExplicitUpdateFlags |= read32BitVolume(reader, MtFieldType.IndicativeOpenVolume, MtClearField.IndicativeOpenVolume, out intValue);
                contractMTData.IndicativeOpenVolume = intValue;
                parseMessageArgs.ParsedObjectList.Add(contractMTData);
            }
        }

        private void registerMessageBySubType(QUAREVIA2005MsgSubType subType)
        {
            _qpAdapter.RegisterParseMessage(QUAREVIA2005MsgType.MTStaticMsg, subType, parseMTStaticMessage);
        }

        /// <summary>
        /// Reads the contract number that opens every contract message and resolves it, storing the
        /// result in _instrumentParseData for the caller's later reads; returns null when the
        /// contract is unknown.
        /// </summary>
        private ContractMTData getContractMTData(IParseMessageArgs parseMessageArgs)
        {
            _instrumentParseData = _instrumentParser.GetInstrumentByContractNumber(parseMessageArgs.MessageReader.ReadDWordField());
            if (_instrumentParseData != null)
            {
                return new ContractMTData(_instrumentParseData.InstrumentId, parseMessageArgs.PacketHeader.Timestamp);
            }
            return null;
        }

        /// <summary>
        /// Must run first among the field reads in parseMTDynamicMessage because these four fields
        /// lead the message; a missing BATe becomes BateNotSet.
        /// </summary>
        private static void fillBATPrices(ContractMTData contractMTData, IMessageReader reader, bool priceCanBeNegative, DisplayScale displayScale)
        {
            contractMTData.BATe = (uint)(reader.ReadMtField(MtFieldType.Bate, false) ?? (int)MTUpdateBase.BateNotSet);
            contractMTData.LastBid = read32BitPrice(reader, MtFieldType.Bid, priceCanBeNegative, displayScale);
            contractMTData.LastAsk = read32BitPrice(reader, MtFieldType.Ask, priceCanBeNegative, displayScale);
            contractMTData.LastTrade = read32BitPrice(reader, MtFieldType.Last, priceCanBeNegative, displayScale);
        }

        /// <summary>
        /// Returns the scaled price, or PriceNotSet when the field is absent or fails priceIsValid.
        /// </summary>
        private static double read32BitPrice(IMessageReader reader, MtFieldType mtFieldType, bool priceCanBeNegative, DisplayScale displayScale)
        {
            int? intValue = reader.ReadMtField(mtFieldType, priceCanBeNegative);
            if (intValue.HasValue && priceIsValid(intValue.Value, priceCanBeNegative))
            {
                return RawToDecimalPriceScaleConversion.ConvertRawToDecimal(intValue.Value, displayScale);
            }
            return MTUpdateBase.PriceNotSet;
        }

        /// <summary>
        /// Three outcomes: a valid price is converted and returns None; a present but invalid price
        /// gives PriceNotSet and returns flag; an absent field gives PriceNotSet and returns None.
        /// </summary>
        private static MtClearField read32BitPrice(IMessageReader reader, MtFieldType mtFieldType, bool priceCanBeNegative, DisplayScale displayScale, MtClearField flag, out double value)
        {
            int? nullablePrice = reader.ReadMtField(mtFieldType, priceCanBeNegative);
            if (nullablePrice != null)
            {
                if (priceIsValid(nullablePrice.Value, priceCanBeNegative))
                {
                    value = RawToDecimalPriceScaleConversion.ConvertRawToDecimal(nullablePrice.Value, displayScale);
                    return MtClearField.None;
                }
                value = MTUpdateBase.PriceNotSet;
                return flag;
            }
            value = MTUpdateBase.PriceNotSet;
            return MtClearField.None;
        }

        /// <summary>
        /// Zero and missing volumes both map to VolumeNotSet; other values are cast to uint.
        /// </summary>
        private static uint read32BitVolume(IMessageReader reader, MtFieldType mtFieldType)
        {
            int? nullableIntValue = reader.ReadMtField(mtFieldType, false);
            if (nullableIntValue != null && nullableIntValue.Value != 0)
            {
                return (uint)nullableIntValue.Value;
            }
            return MTUpdateBase.VolumeNotSet;
        }

        /// <summary>
        /// Like the flagging price reader, but zero is the invalid value: zero returns flag,
        /// absence returns None, and both leave VolumeNotSet.
        /// </summary>
        private static MtClearField read32BitVolume(IMessageReader reader, MtFieldType mtFieldType, MtClearField flag, out uint value)
        {
            int? nullableIntValue = reader.ReadMtField(mtFieldType, false);
            if (nullableIntValue != null)
            {
                if (nullableIntValue.Value == 0)
                {
                    value = MTUpdateBase.VolumeNotSet;
                    return flag;
                }
                value = (uint)nullableIntValue.Value;
                return MtClearField.None;
            }
            value = MTUpdateBase.VolumeNotSet;
            return MtClearField.None;
        }

        /// <summary>
        /// Times are read as signed so that -1 can mark an empty time; -1 and a missing field both
        /// become TimeNotSet.
        /// </summary>
        private static int read32BitTime(IMessageReader reader, MtFieldType mtFieldType)
        {
            int? intValue = reader.ReadMtField(mtFieldType, true);
            if (intValue != null && intValue.Value != -1)
            {
                return intValue.Value;
            }
            return MTUpdateBase.TimeNotSet;
        }

        /// <summary>
        /// With negatives allowed only Int32.MinValue is rejected; otherwise the price must be
        /// above zero, so 0 and -5 are invalid while 1 is valid.
        /// </summary>
        private static bool priceIsValid(int price, bool priceCanBeNegative)
        {
            return priceCanBeNegative ? price != Int32.MinValue : price > 0;
        }

        /// <summary>
        /// For example 0x81 and 0x80 pass, 0x01 does not.
        /// </summary>
        private static bool isCompositeSession(int sessionNumber)
        {
            return (sessionNumber & MASK_COMPOSITE_SESSION_UPDATE) == MASK_COMPOSITE_SESSION_UPDATE;
        }

        /// <summary>
        /// Only the masked low three bits count; the composite bit is ignored here, so 0x81 gives
        /// Yesterday and 0x85 gives Unknown.
        /// </summary>
        private static DayOffsetType getSessionDayOffset(int sessionNumber)
        {
            switch (sessionNumber & MASK_DAYOFFSET_SESSION_UPDATE)
            {
                case TODAY_SESSION_UPDATE:
                        return DayOffsetType.Today;
                case YESTERDAY_SESSION_UPDATE:
                        return DayOffsetType.Yesterday;
                default:
                        return DayOffsetType.Unknown;
            }
        }
        #endregion
    }
}
