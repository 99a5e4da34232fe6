/*
 * Decodes price-feed master-table messages into quote update objects: session prices and volumes,
 * per-contract last trade, bid, ask and ticks, clear requests, settlement, indicative open,
 * contract-number moves and invariant IDs. Start registers one private handler per message type or
 * custom subtype with the adapter, and Stop removes them all. Each handler reads fields in wire
 * order from the message reader, resolves the contract number to an instrument, and appends its
 * result to ParsedObjectList. Handlers share two pieces of per-message state, _parseMessageData
 * and the price converter's InstrumentParseData. The helpers read only these, so every handler
 * that calls a helper assigns both first.
 */
namespace QUAREVIA.Trader.DataAccess.DataServer.QPAdapter.Parsers {
    using System;
    using System.Collections.Generic;

    using QUAREVIA.Trader.Core.Logger;
    using Data;
    using QUAREVIA.Market.Domain.Data.Basic;
    using QUAREVIA.Market.Domain.Data.Quote;
    using QUAREVIA.Framework.Core.ComponentsContract;
    using Protocol.MasterTable;

    /// <summary>
    /// Parses messages going over QUAREVIA2005 Protocol's 
    /// MasterTable interface 
    /// </summary>
    public class QUAREVIA2005MTUpdateParser : IRunnableComponent {
        #region Data members

        /// <summary>
        /// The top bit (128) of the session byte marks a composite session update.
        /// parseMTUpdateSession and parseMTUpdateSettlement drop any message whose session byte
        /// lacks this bit, and they log nothing when they do.
        /// </summary>
        private const byte MASK_COMPOSITE_SESSION_UPDATE = 128;

        /// <summary>
        /// getDayOffset masks the session byte with MASK_DAYOFFSET_SESSION_UPDATE (7) and compares
        /// the low three bits with these codes: 0 is Today, 1 is Yesterday, and 2 to 7 are Unknown.
        /// For example, 0x81 gives composite plus Yesterday.
        /// </summary>
        private const int TODAY_SESSION_UPDATE = 0;
        private const int YESTERDAY_SESSION_UPDATE = 1;

        private const int MASK_DAYOFFSET_SESSION_UPDATE = 7;

        /// <summary>
        /// The clear-contract byte uses different codes from session updates. Its low two bits
        /// (mask 3) give 1 for Today and 2 for Yesterday, while 0 and 3 come back as Unknown and
        /// make parseMTClrMsg2005 return without output.
        /// </summary>
        private const int CLEAR_YESTERDAY_COMPOSITE_SESSION = 2;
        private const int CLEAR_TODAY_COMPOSITE_SESSION = 1;
        private const int MASK_CLEAR_DAYOFFSET = 3;

        /// <summary>
        /// 192 is bits 64 and 128 together. parseClearField sends the message to a best bid/ask
        /// clear when either bit is set, and parseMTClrMsg2005 keeps only these two bits of its
        /// composite byte.
        /// </summary>
        private const int MASK_CLEAR_BESTBIDASK = 64 + 128;

        private const int MASK_CLEAR_BESTASK = 64;
        private const int MASK_CLEAR_BESTBID = 128;

        /// <summary>
        /// MASK_CLEAR_DATA is the same bit as MASK_CLEAR_BESTASK. 71 is 64 + 7, so when bit 64 is
        /// present parseMTClrMsg2005 also turns on the three lowest flag bits.
        /// </summary>
        private const int MASK_CLEAR_DATA = 64;
        private const int MASK_CLEAR_DATA_VIO = 64 + 128;
        private const int MASK_CLEAR_DATA_PRICES = 71;
        /// <summary>
        /// Single-field updates keep the low four bits of the type byte (0 to 15) and pair updates
        /// keep the low two (0 to 3). 0xF8 drops the low three bits of the clear byte before
        /// parseClearField tests and shifts it.
        /// </summary>
        private const int MASK_UPDATETYPE_MTFIELDUPDATE = 0xF;
        private const int MASK_UPDATETYPE_MTFIELDPAIRUPDATE = 0x3;
        private const byte MASK_CLEAR_FIELD = 0xF8;

        /// <summary>
        /// Codes 0 to 7 are session prices, and the field-update handlers pick them with one "&lt;=
        /// UPDATE_TYPE_CLOSE" test, so renumbering them would reroute fields. From 8 up, results go
        /// to ContractMTData, except MARKER_PRICE in the 32-bit handler and VOLUME when the
        /// instrument counts volume for today.
        /// </summary>
        private const int UPDATE_TYPE_OPEN_RANGE_HIGH = 0;
        private const int UPDATE_TYPE_OPEN_RANGE_LOW = 1;
        private const int UPDATE_TYPE_CLOSE_RANGE_HIGH = 2;
        private const int UPDATE_TYPE_CLOSE_RANGE_LOW = 3;
        private const int UPDATE_TYPE_HIGH = 4;
        private const int UPDATE_TYPE_LOW = 5;
        private const int UPDATE_TYPE_OPEN = 6;
        private const int UPDATE_TYPE_CLOSE = 7;
        private const int UPDATE_TYPE_LAST_TRADE = 8;
        private const int UPDATE_TYPE_LAST_BID = 9;
        private const int UPDATE_TYPE_LAST_ASK = 10;
        private const int UPDATE_TYPE_VOLUME = 11;
        private const int UPDATE_TYPE_YESTERDAY_OI = 12;
        private const int UPDATE_TYPE_MARKER_PRICE = 13;
        private const int UPDATE_TYPE_TODAY_OI = 14;

        /// <summary>
        /// Pair codes 0 to 2 fill a SessionMTData and are chosen with "&lt;= PAIR_TYPE_LOW_HIGH".
        /// Code 3 carries a volume and an open interest for a ContractMTData.
        /// </summary>
        private const int PAIR_TYPE_OPEN_RANGE = 0;
        private const int PAIR_TYPE_CLOSE_RANGE = 1;
        private const int PAIR_TYPE_LOW_HIGH = 2;
        private const int PAIR_TYPE_VOLUME_OI = 3;

        /// <summary>
        /// These are bit widths for the 32-bit variants. The single update has a 4-bit type and one
        /// 5-bit size, and the pair update has a 2-bit type and two 5-bit sizes. A 5-bit size can
        /// say 0 to 31 bits for the value that follows.
        /// </summary>
        private const int SIZEOF_MTFIELDUPDATE32_UPDATE_TYPE = 4;
        private const int SIZEOF_MTFIELDUPDATE32_VALUE_SIZE = 5;

        private const int SIZEOF_MTFIELDPAIRUPDATE32_UPDATE_TYPE = 2;
        private const int SIZEOF_MTFIELDPAIRUPDATE32_VALUE_SIZE = 5;

        /// <summary>
        /// These are the message lengths at which parseMTUpdateSession reads each optional trailing
        /// group. The reads are nested, so each threshold must stay above the one before it. For
        /// example, a 35-byte message gets volume, ranges and the volume high byte, but no high/low
        /// times.
        /// </summary>
        private const int SIZEOF_MTUPDATESESSION_WITH_VOLUME = 22;
        private const int SIZEOF_MTUPDATESESSION_WITH_RANGE = 34;
        private const int SIZEOF_MTUPDATESESSION_WITH_VOLUMEMSB = 35;
        private const int SIZEOF_MTUPDATESESSION_WITH_TIME_HIGH_LOW = 39;
        private const int SIZEOF_MTUPDATESESSION_WITH_MARKER_PRICE = 42;

        /// <summary>
        /// parseMTClrMsg2005 reads the trading date only when MessageLength equals this value
        /// exactly, not when the message is longer.
        /// </summary>
        private const int SIZEOF_CLEARSESSION_WITH_TRADINGDATE = 8;

        /// <summary>
        /// These are field widths in bytes, used to build the skip counts below. The option handler
        /// passes SIZEOF_TRIP to CanReadField before its optional ReadTripField, and fillBATVolumes
        /// passes SIZEOF_DWORD before each ReadDWordField.
        /// </summary>
        private const int SIZEOF_CMDTY = 2;
        private const int SIZEOF_SYMBOLSUFFIX = 4;
        private const int SIZEOF_EXPIRATIONDATE = 2;
        private const int SIZEOF_NEXTCONTRACT = 3;
        private const int SIZEOF_LDOPTINDX = 2;
        private const int SIZEOF_STRIKE = 2;
        private const int SIZEOF_TICKS = 2;
        private const int SIZEOF_COUPON = 4;
        private const int SIZEOF_MATURITY = 2;
        private const int SIZEOF_NEXTCPN = 2;
        private const int SIZEOF_CALLDATE = 2;
        private const int SIZEOF_SESSIONNUMBER = 1;
        private const int SIZEOF_UE_CTRLFLAG = 1;
        private const int SIZEOF_ACTION_POINTER = 3;
        private const int SIZEOF_MIN_PRICE_CHANGE = 1;
        private const int SIZEOF_CENTS_INCR = 2;
        private const int SIZEOF_DAY_VOL_MSB = 1;
        private const int SIZEOF_TRIP = 3;
        private const int SIZEOF_DWORD = 4;

        /// <summary>
        /// The future handler skips 12 bytes after the contract number, then another 6 bytes after
        /// yesterday's open interest.
        /// </summary>
        private const int SKIPBYTES_FUTURE_1 = 12;
        private const int SKIPBYTES_FUTURE_2 = 6;
        /// <summary>
        /// This sums to 3 + 1 + 3 + 3 = 10 bytes, skipped by both the cash-equities and the study
        /// handlers.
        /// </summary>
        private const int SKIPBYTES_CASH_EQUITIES_STUDY = SIZEOF_NEXTCONTRACT + SIZEOF_DAY_VOL_MSB + SIZEOF_TRIP + SIZEOF_TRIP;
        private const int SKIPBYTES_OPTION = 5;
        /// <summary>
        /// This sums to 2 + 4 + 2 + 2 + 2 + 3 + 1 = 16 bytes, skipped before the bond's BATe,
        /// prices and ticks.
        /// </summary>
        private const int SKIPBYTES_BOND = SIZEOF_CMDTY + SIZEOF_COUPON + SIZEOF_MATURITY + SIZEOF_NEXTCPN + SIZEOF_CALLDATE + 
                                           SIZEOF_NEXTCONTRACT + SIZEOF_DAY_VOL_MSB;
        private const int SKIPBYTES_CLEARCONTRACT = 1;

        /// <summary>
        /// 0x800000 is bit 23, the top bit of a 24-bit field. For instruments whose price can be
        /// negative, setPrice treats that exact value as "no price" and the bit itself as the sign.
        /// For other instruments, 0 means "no price".
        /// </summary>
        private const int SIGNED_ZERO = 0x800000;
        private const int UNSIGNED_ZERO = 0x0;
        /// <summary>
        /// As an int this constant is negative, so OR-ing it into a long sets every bit from 24 up.
        /// That sign-extends a 24-bit value to a full 64-bit negative number.
        /// </summary>
        private const int PRICE_INVERT_VALUE = unchecked((int)0xFF000000);
        /// <summary>
        /// Bit 0 of the indicative-open flag byte; when it is set, the indicative open is reported
        /// as not active.
        /// </summary>
        private const int INDICATIVE_OPEN_NOT_ACTIVE_MASK = 1;

        /// <summary>
        /// One converter is reused for every message. Its InstrumentParseData is replaced at the
        /// start of each handler, and setPrice, setVolume, setOpenInterest and the log in
        /// swapSessionHighAndLow all read it.
        /// </summary>
        private readonly InstrumentPriceConverter _priceConverter;
        private readonly IInstrumentParser _instrumentParser;
        private readonly IQPAdapter _QPAdapter;
        private readonly ILogger _logger;
        /// <summary>
        /// This holds the message being parsed, so that the helpers can reach the reader, header
        /// and output list without parameters. parseNWayMove and parseMTInvariant use their
        /// argument directly and do not set it.
        /// </summary>
        private IParseMessageArgs _parseMessageData;
        /// <summary>
        /// Trading dates arrive as a day count from this UTC base. A word value of 2 becomes
        /// 1900-01-03.
        /// </summary>
        private readonly DateTime _baseDate = new DateTime(1900, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        #endregion

        /// <summary>
        /// The adapter is only stored here; handlers are registered with it when Start is called.
        /// </summary>
        public QUAREVIA2005MTUpdateParser(IInstrumentParser instrumentParser, IQPAdapter qpAdapter, ILogger logger) {
            _instrumentParser = instrumentParser;
            _QPAdapter = qpAdapter;
            _logger = logger;
            _priceConverter = new InstrumentPriceConverter();
        }

        #region IRunnableComponent implementation

        /// <summary>
        /// Several subtypes share one handler. All six session subtypes go to parseMTUpdateSession,
        /// six settlement and clear-session subtypes go to parseMTUpdateSettlement, and three
        /// equity or composite subtypes go to parseMTUpdateCashEquities. Each of these handlers
        /// reads one common layout for all the subtypes mapped to it.
        /// </summary>
        public void Start() {
            _QPAdapter.RegisterParseMessage(QUAREVIA2005MsgType.MTFieldUpdate, parseMTFieldUpdate);
            _QPAdapter.RegisterParseMessage(QUAREVIA2005MsgType.MTFieldUpdateWithSessionNumber, parseMTFieldUpdate);
            _QPAdapter.RegisterParseMessage(QUAREVIA2005MsgType.MTClearField, parseClearField);
            _QPAdapter.RegisterParseMessage(QUAREVIA2005MsgType.MTFieldPairUpdate, parseMTFieldPairUpdate);
            _QPAdapter.RegisterParseMessage(QUAREVIA2005MsgType.MTFieldUpdate32, parseMTFieldUpdate32);
            _QPAdapter.RegisterParseMessage(QUAREVIA2005MsgType.MTFieldPairUpdate32, parseMTFieldPairUpdate32);

            _QPAdapter.RegisterParseMessage(QUAREVIA2005MsgType.MTCustom, QUAREVIA2005MsgSubType.MTUpdateFirstSessionWithVolume,
                                            parseMTUpdateSession);
            _QPAdapter.RegisterParseMessage(QUAREVIA2005MsgType.MTCustom, QUAREVIA2005MsgSubType.MTUpdateFirstSessionWithoutVolume,
                                            parseMTUpdateSession);
            _QPAdapter.RegisterParseMessage(QUAREVIA2005MsgType.MTCustom, QUAREVIA2005MsgSubType.MTUpdateSecondSessionWithVolume,
                                            parseMTUpdateSession);
            _QPAdapter.RegisterParseMessage(QUAREVIA2005MsgType.MTCustom, QUAREVIA2005MsgSubType.MTUpdateSecondSessionWithoutVolume,
                                            parseMTUpdateSession);
            _QPAdapter.RegisterParseMessage(QUAREVIA2005MsgType.MTCustom, QUAREVIA2005MsgSubType.MTUpdateSessionHighLow,
                                            parseMTUpdateSession);
            _QPAdapter.RegisterParseMessage(QUAREVIA2005MsgType.MTCustom, QUAREVIA2005MsgSubType.MTUpdateSessionMarkerPrice,
                                            parseMTUpdateSession);

            _QPAdapter.RegisterParseMessage(QUAREVIA2005MsgType.MTCustom, QUAREVIA2005MsgSubType.MTUpdateFuture,
                                            parseMTUpdateFuture);
            _QPAdapter.RegisterParseMessage(QUAREVIA2005MsgType.MTCustom, QUAREVIA2005MsgSubType.MTUpdateCashEquities,
                                            parseMTUpdateCashEquities);
            _QPAdapter.RegisterParseMessage(QUAREVIA2005MsgType.MTCustom, QUAREVIA2005MsgSubType.MTUpdateCompositeCashEquities,
                                            parseMTUpdateCashEquities);
            _QPAdapter.RegisterParseMessage(QUAREVIA2005MsgType.MTCustom, QUAREVIA2005MsgSubType.MTUpdateComposite,
                                            parseMTUpdateCashEquities);
            _QPAdapter.RegisterParseMessage(QUAREVIA2005MsgType.MTCustom, QUAREVIA2005MsgSubType.MTUpdateStudy,
                                            parseMTUpdateStudy);
            _QPAdapter.RegisterParseMessage(QUAREVIA2005MsgType.MTCustom, QUAREVIA2005MsgSubType.MTUpdateOption,
                                            parseMTUpdateOption);
            _QPAdapter.RegisterParseMessage(QUAREVIA2005MsgType.MTCustom, QUAREVIA2005MsgSubType.MTUpdateBond,
                                            parseMTUpdateBond);

            _QPAdapter.RegisterParseMessage(QUAREVIA2005MsgType.MTCustom, QUAREVIA2005MsgSubType.MTClearContract,
                                            parseMTClrMsg2005);

            _QPAdapter.RegisterParseMessage(QUAREVIA2005MsgType.MTCustom, QUAREVIA2005MsgSubType.MTUpdateSettlement,
                                            parseMTUpdateSettlement);
            _QPAdapter.RegisterParseMessage(QUAREVIA2005MsgType.MTCustom, QUAREVIA2005MsgSubType.MTUpdateSettlementInverse,
                                            parseMTUpdateSettlement);
            _QPAdapter.RegisterParseMessage(QUAREVIA2005MsgType.MTCustom, QUAREVIA2005MsgSubType.MTClearSession,
                                            parseMTUpdateSettlement);
            _QPAdapter.RegisterParseMessage(QUAREVIA2005MsgType.MTCustom, QUAREVIA2005MsgSubType.MTClearSessionPrices,
                                            parseMTUpdateSettlement);
            _QPAdapter.RegisterParseMessage(QUAREVIA2005MsgType.MTCustom, QUAREVIA2005MsgSubType.MTClearSessionInverse,
                                            parseMTUpdateSettlement);
            _QPAdapter.RegisterParseMessage(QUAREVIA2005MsgType.MTCustom, QUAREVIA2005MsgSubType.MTClearSessionContract,
                                            parseMTUpdateSettlement);
            _QPAdapter.RegisterParseMessage(QUAREVIA2005MsgType.MTCustom, QUAREVIA2005MsgSubType.MTIndicativeOpen,
                                            parseMTIndicativeOpen);
            _QPAdapter.RegisterParseMessage(QUAREVIA2005MsgType.MTCustom, QUAREVIA2005MsgSubType.NwayContractNumberMove,
                                            parseNWayMove);

            _QPAdapter.RegisterParseMessage(QUAREVIA2005MsgType.MTCustom, QUAREVIA2005MsgSubType.MTInvariant,
                                            parseMTInvariant);
        }

        /// <summary>
        /// This removes every handler this instance registered in one call, by passing the instance
        /// itself rather than each message type.
        /// </summary>
        public void Stop() {
            _QPAdapter.UnregisterParseMessage(this);
        }

        #endregion

        /// <summary>
        /// Reads a contract number and a session byte. For a composite Today or Yesterday session
        /// it then reads high, low, open, close and trading date, followed by whatever optional
        /// groups the message length allows. It emits a single SessionMTData. An unknown
        /// instrument, or a session byte without the composite bit, produces no output.
        /// </summary>
        private void parseMTUpdateSession(IParseMessageArgs parseMessageArgs) {
            _parseMessageData = parseMessageArgs;
            _priceConverter.InstrumentParseData =
                _instrumentParser.GetInstrumentByContractNumberWithProcessingUnexpectedQuote(
                    (uint) (_parseMessageData.MessageReader.ReadTripField()));
            if (_priceConverter.InstrumentParseData != null) {
                // This byte carries both the composite flag (bit 128) and the day offset (low
                // three bits).
                var sessionNumber = _parseMessageData.MessageReader.ReadByteField();
                if ((MASK_COMPOSITE_SESSION_UPDATE & sessionNumber) == MASK_COMPOSITE_SESSION_UPDATE) {
                    var dayOffset = getDayOffset(
                        sessionNumber, MASK_DAYOFFSET_SESSION_UPDATE,
                        TODAY_SESSION_UPDATE, YESTERDAY_SESSION_UPDATE);
                    if (dayOffset != DayOffsetType.Unknown) {
                        var session = new SessionMTData(_priceConverter.InstrumentParseData.InstrumentId,
                                                        _parseMessageData.PacketHeader.Timestamp) { DayOffset = dayOffset };
                        session.High = setPrice(_parseMessageData.MessageReader.ReadTripField());
                        session.Low = setPrice(_parseMessageData.MessageReader.ReadTripField());
                        // This runs right after High and Low are read. It only rearranges values
                        // already in the session and does not touch the reader, so the reads that
                        // follow stay aligned.
                        swapSessionHighAndLow(session);
                        session.Open = setPrice(_parseMessageData.MessageReader.ReadTripField());
                        session.Close = setPrice(_parseMessageData.MessageReader.ReadTripField());
                        // The word is a day count added to 1900-01-01. For example, 3 gives
                        // 1900-01-04.
                        session.TradingDate = _baseDate.AddDays(_parseMessageData.MessageReader.ReadWordField());
                        // Each deeper group is read only if the message reaches its length
                        // threshold. Groups that are not reached keep their constructed values,
                        // and the session is still added.
                        if (_parseMessageData.MessageLength >= SIZEOF_MTUPDATESESSION_WITH_VOLUME) {
                            session.DailyVolume = (ulong)_parseMessageData.MessageReader.ReadTripField();
                            if (_parseMessageData.MessageLength >= SIZEOF_MTUPDATESESSION_WITH_RANGE) {
                                session.OpenRangeLow = setPrice(_parseMessageData.MessageReader.ReadTripField());
                                session.OpenRangeHigh = setPrice(_parseMessageData.MessageReader.ReadTripField());
                                session.CloseRangeLow = setPrice(_parseMessageData.MessageReader.ReadTripField());
                                session.CloseRangeHigh = setPrice(_parseMessageData.MessageReader.ReadTripField());
                                if (_parseMessageData.MessageLength >= SIZEOF_MTUPDATESESSION_WITH_VOLUMEMSB) {
                                    // The trip field supplies the low 24 bits of the daily volume
                                    // and this byte supplies bits 24 to 31. For example, a trip of
                                    // 0x000010 with a high byte of 2 gives 0x2000010, which is
                                    // 33554448.
                                    var volumeMSB = (ulong)_parseMessageData.MessageReader.ReadByteField();
                                    session.DailyVolume |= volumeMSB << 24;
                                    if (_parseMessageData.MessageLength >= SIZEOF_MTUPDATESESSION_WITH_TIME_HIGH_LOW) {
                                        session.TimeOfHigh = _parseMessageData.MessageReader.ReadWordField();
                                        session.TimeOfLow = _parseMessageData.MessageReader.ReadWordField();
                                        if (_parseMessageData.MessageLength >= SIZEOF_MTUPDATESESSION_WITH_MARKER_PRICE) {
                                            session.MarkerPrice = setPrice(_parseMessageData.MessageReader.ReadTripField());
                                        }
                                    }
                                }
                            }
                        }
                        _parseMessageData.ParsedObjectList.Add(session);
                    } else {
                        _logger.Debug("QPAdapter: Undefined day offset , ignoring message ");
                    }
                }
            }
        }

        /// <summary>
        /// Layout after the contract number: 12 skipped bytes; BATe, last trade, bid and ask; up
        /// and down ticks; yesterday's open interest; 6 skipped bytes; then up to three optional
        /// size dwords. getContractMTData returns null for an unknown contract, and nothing is
        /// emitted in that case.
        /// </summary>
        private void parseMTUpdateFuture(IParseMessageArgs parseMessageArgs) {
            _parseMessageData = parseMessageArgs;
            var contractMTData = getContractMTData();
            if (contractMTData != null) {
                _parseMessageData.MessageReader.SkipBytes(SKIPBYTES_FUTURE_1);
                fillBATPrices_Ticks(contractMTData);
                contractMTData.YesterdayOpenInterest = (ulong)_parseMessageData.MessageReader.ReadTripField();
                _parseMessageData.MessageReader.SkipBytes(SKIPBYTES_FUTURE_2);
                fillBATVolumes(contractMTData);
                _parseMessageData.ParsedObjectList.Add(contractMTData);
            }
        }

        /// <summary>
        /// Also registered for the composite cash-equities and composite subtypes. After skipping
        /// 10 bytes it reads only BATe, the three prices and the tick counts.
        /// </summary>
        private void parseMTUpdateCashEquities(IParseMessageArgs parseMessageArgs) {
            _parseMessageData = parseMessageArgs;
            var contractMTData = getContractMTData();
            if (contractMTData != null) {
                _parseMessageData.MessageReader.SkipBytes(SKIPBYTES_CASH_EQUITIES_STUDY);
                fillBATPrices_Ticks(contractMTData);                
                _parseMessageData.ParsedObjectList.Add(contractMTData);
            }
        }

        /// <summary>
        /// Skips the same 10 bytes as the cash-equities handler, then reads only a last-trade
        /// price. Bid, ask and ticks are left as constructed.
        /// </summary>
        private void parseMTUpdateStudy(IParseMessageArgs parseMessageArgs) {
            _parseMessageData = parseMessageArgs;
            var contractMTData = getContractMTData();
            if (contractMTData != null) {
                _parseMessageData.MessageReader.SkipBytes(SKIPBYTES_CASH_EQUITIES_STUDY);
                contractMTData.LastTrade = setPrice(_parseMessageData.MessageReader.ReadTripField());
                _parseMessageData.ParsedObjectList.Add(contractMTData);
            }
        }

        /// <summary>
        /// Layout: 5 skipped bytes; BATe and the three prices; three BAT time bytes; a 2-byte skip;
        /// yesterday's open interest; yesterday's daily volume. Today's volume and the sizes are
        /// optional at the end.
        /// </summary>
        private void parseMTUpdateOption(IParseMessageArgs parseMessageArgs) {
            _parseMessageData = parseMessageArgs;
            var messageReader = _parseMessageData.MessageReader;
            var contractMTData = getContractMTData();
            if (contractMTData != null) {
                messageReader.SkipBytes(SKIPBYTES_OPTION);
                fillBATPrices(contractMTData);
                fillBATTime(contractMTData);

                messageReader.SkipBytes(SIZEOF_CMDTY);
                contractMTData.YesterdayOpenInterest = (uint)(messageReader.ReadTripField());
                contractMTData.YesterdayDailyVolume = (uint)(messageReader.ReadTripField());
                // Today's volume is present only if at least 3 bytes remain. The one-byte skip and
                // fillBATVolumes follow it only in that case, so a shorter message still emits
                // with these fields unset.
                if (messageReader.CanReadField(SIZEOF_TRIP)) {
                    contractMTData.DailyVolume = (uint)(messageReader.ReadTripField());
                    messageReader.SkipBytes(SIZEOF_DAY_VOL_MSB);
                    fillBATVolumes(contractMTData);
                }
                _parseMessageData.ParsedObjectList.Add(contractMTData);
            }
        }

        /// <summary>
        /// Skips 16 bytes of bond fields after the contract number, then reads BATe, the three
        /// prices and the tick counts, the same tail the cash-equities handler reads.
        /// </summary>
        private void parseMTUpdateBond(IParseMessageArgs parseMessageArgs) {
            _parseMessageData = parseMessageArgs;
            var contractMTData = getContractMTData();
            if (contractMTData != null) {
                _parseMessageData.MessageReader.SkipBytes(SKIPBYTES_BOND);
                fillBATPrices_Ticks(contractMTData);           
                _parseMessageData.ParsedObjectList.Add(contractMTData);
            }
        }

        /// <summary>
        /// Handles a contract clear. It reads the contract number and a composite byte whose low
        /// two bits give the day, then builds a ClearData with flags derived from the byte's top
        /// two bits. It skips one byte and adds a trading date only for messages of exactly 8
        /// bytes.
        /// </summary>
        private void parseMTClrMsg2005(IParseMessageArgs parseMessageArgs) {
            _parseMessageData = parseMessageArgs;
            _priceConverter.InstrumentParseData =
                _instrumentParser.GetInstrumentByContractNumberWithProcessingUnexpectedQuote(
                    (uint)(_parseMessageData.MessageReader.ReadTripField()));
            if (_priceConverter.InstrumentParseData != null) {
                var composite = _parseMessageData.MessageReader.ReadByteField();
                var maskComposite = getDayOffset(
                    composite, MASK_CLEAR_DAYOFFSET,
                    CLEAR_TODAY_COMPOSITE_SESSION, CLEAR_YESTERDAY_COMPOSITE_SESSION);
                if (maskComposite == DayOffsetType.Unknown)
                    return;
                var clearData = new ClearData(_priceConverter.InstrumentParseData.InstrumentId,
                                              _parseMessageData.PacketHeader.Timestamp);
                clearData.DayOffset = maskComposite;

                // Example: a composite byte of 0xC1 gives day 1, which is Today. Its top bits are
                // 192, and because bit 64 is set, 71 is OR-ed in, so the flags become 199. A byte
                // of 0x82 gives Yesterday with flags 128.
                var clear = (byte)(composite & MASK_CLEAR_BESTBIDASK);
                if ((clear & MASK_CLEAR_DATA) == MASK_CLEAR_DATA)
                    clear |= MASK_CLEAR_DATA_PRICES;
                clearData.SetClearFlags(clear);

                _parseMessageData.MessageReader.SkipBytes(SKIPBYTES_CLEARCONTRACT);
                if (_parseMessageData.MessageLength == SIZEOF_CLEARSESSION_WITH_TRADINGDATE)
                    clearData.TradingDate = _baseDate.AddDays(_parseMessageData.MessageReader.ReadWordField());
                _parseMessageData.ParsedObjectList.Add(clearData);
            }
        }

        /// <summary>
        /// Shared by both settlement subtypes and four clear-session subtypes, so it reads a single
        /// layout for all of them: contract number, session byte, a settlement price and a
        /// settlement time. The result is one SessionMTData.
        /// </summary>
        private void parseMTUpdateSettlement(IParseMessageArgs parseMessageArgs) {
            _parseMessageData = parseMessageArgs;
            var contractNumber = (uint)_parseMessageData.MessageReader.ReadTripField();
            _priceConverter.InstrumentParseData = _instrumentParser.GetInstrumentByContractNumberWithProcessingUnexpectedQuote(contractNumber);
            if (_priceConverter.InstrumentParseData == null)
                return;
            var session = _parseMessageData.MessageReader.ReadByteField();
            if ((MASK_COMPOSITE_SESSION_UPDATE & session) != MASK_COMPOSITE_SESSION_UPDATE) {
                return;
            }
            var dayOffset = getDayOffset(session, MASK_DAYOFFSET_SESSION_UPDATE, TODAY_SESSION_UPDATE, YESTERDAY_SESSION_UPDATE);
            // getDayOffset can only return Today, Yesterday or Unknown, so in practice this test
            // rejects Unknown, meaning any low three bits other than 0 or 1.
            if (dayOffset != DayOffsetType.Today && dayOffset != DayOffsetType.Yesterday) {
                _logger.Debug("QPAdapter: Undefined or wrong day offset, only Today and Yesterday are valid. Ignoring message.");
                return;
            }
            var sessionMtData = new SessionMTData(_priceConverter.InstrumentParseData.InstrumentId,
                                                  _parseMessageData.PacketHeader.Timestamp) { DayOffset = dayOffset };
            sessionMtData.Settlement = setPrice(_parseMessageData.MessageReader.ReadTripField());
            var timeOfSettlement = (ushort)_parseMessageData.MessageReader.ReadWordField();
            // 0xFFFF in the time word is mapped to the model's TimeNotSet. Any other value is
            // passed through as read.
            sessionMtData.TimeOfSettlement = timeOfSettlement == ushort.MaxValue ? MTUpdateBase.TimeNotSet : timeOfSettlement;
            _parseMessageData.ParsedObjectList.Add(sessionMtData);
        }

        /// <summary>
        /// Reads a one-byte count (0 to 255) followed by that many contract numbers, then has the
        /// instrument parser apply the move before the data is added to the output list. A count of
        /// 0 still creates, processes and emits an empty move.
        /// </summary>
        private void parseNWayMove(IParseMessageArgs parseMessageArgs) {
            var n = parseMessageArgs.MessageReader.ReadByteField();
            var oldContractNumberList = new List<uint>(n);
            for (var i = 0; i < n; i++) {
                oldContractNumberList.Add((uint) parseMessageArgs.MessageReader.ReadTripField());
            }
            var nWayMoveData = new NWayMoveData(oldContractNumberList);
            _instrumentParser.ProcessContractNumberMove(nWayMoveData);
            parseMessageArgs.ParsedObjectList.Add(nWayMoveData);
        }

        /// <summary>
        /// Reads a 3-byte contract number and a 4-byte invariant ID. The instrument parser is
        /// updated before the data is emitted, and no instrument lookup is done here.
        /// </summary>
        private void parseMTInvariant(IParseMessageArgs parseMessageArgs) {
            var contractNumber = (uint)parseMessageArgs.MessageReader.ReadTripField();
            var invariantId = (int)parseMessageArgs.MessageReader.ReadQuadField();
            var data = new InvariantIdUpdateData(contractNumber, invariantId);
            _instrumentParser.ProcessInvariantIdUpdate(data);
            parseMessageArgs.ParsedObjectList.Add(data);
        }

        /// <summary>
        /// Reads a flag byte, a dword price and a dword matched volume. The price goes through
        /// setPrice, so the instrument's zero and sign rules apply to it as well.
        /// </summary>
        private void parseMTIndicativeOpen(IParseMessageArgs parseMessageArgs) {
            _parseMessageData = parseMessageArgs;
            var contractNumber = (uint)_parseMessageData.MessageReader.ReadTripField();
            _priceConverter.InstrumentParseData = _instrumentParser.GetInstrumentByContractNumberWithProcessingUnexpectedQuote(contractNumber);
            if (_priceConverter.InstrumentParseData != null) {
                // Only bit 0 matters here: a flag byte of 0x01 gives isActive false, and 0x00 or
                // 0x02 give true.
                var isActive = ((_parseMessageData.MessageReader.ReadByteField() & INDICATIVE_OPEN_NOT_ACTIVE_MASK) != INDICATIVE_OPEN_NOT_ACTIVE_MASK);
                var indicativePrice = setPrice(_parseMessageData.MessageReader.ReadDWordField());
                ulong indicativeVolumeMatch = _parseMessageData.MessageReader.ReadDWordField();
                var response = new IndicativeOpen(_priceConverter.InstrumentParseData.InstrumentId,
                    _parseMessageData.PacketHeader.Timestamp, indicativePrice, indicativeVolumeMatch, isActive);
                _parseMessageData.ParsedObjectList.Add(response);
            }
        }

        #region Update and ClearField parsers

        /// <summary>
        /// MTFieldUpdate can be updated by Session and by ContractMTData
        /// </summary>
        private void parseMTFieldUpdate(IParseMessageArgs parseMessageArgs) {
            // Routes each single-field update by its type code. Codes 0 to 7 fill one
            // SessionMTData field. VOLUME goes to the session's DailyVolume when the instrument
            // counts volume for today. Codes 8 to 12 fill one ContractMTData field. Any other code
            // logs a warning and emits nothing.
            _parseMessageData = parseMessageArgs;
            _priceConverter.InstrumentParseData =
                _instrumentParser.GetInstrumentByContractNumberWithProcessingUnexpectedQuote(
                        (uint)(_parseMessageData.MessageReader.ReadTripField()));
            if (_priceConverter.InstrumentParseData != null) {
                // Only the low four bits are the type. For example, a byte of 0x24 gives type 4,
                // which sets session High.
                var updateType = (_parseMessageData.MessageReader.ReadByteField()) & MASK_UPDATETYPE_MTFIELDUPDATE;
                // The price is read once, before the switch, because every code in 0 to 7 carries
                // a 3-byte price.
                if (updateType <= UPDATE_TYPE_CLOSE) {
                    var sessionData = new SessionMTData(_priceConverter.InstrumentParseData.InstrumentId,
                        _parseMessageData.PacketHeader.Timestamp);
                    var price = setPrice(_parseMessageData.MessageReader.ReadTripField());
                    switch (updateType) {
                        case UPDATE_TYPE_OPEN_RANGE_HIGH:
                            sessionData.OpenRangeHigh = price;
                            break;
                        case UPDATE_TYPE_OPEN_RANGE_LOW:
                            sessionData.OpenRangeLow = price;
                            break;
                        case UPDATE_TYPE_CLOSE_RANGE_HIGH:
                            sessionData.CloseRangeHigh = price;
                            break;
                        case UPDATE_TYPE_CLOSE_RANGE_LOW:
                            sessionData.CloseRangeLow = price;
                            break;
                        case UPDATE_TYPE_HIGH:
                            sessionData.High = price;
                            break;
                        case UPDATE_TYPE_LOW:
                            sessionData.Low = price;
                            break;
                        case UPDATE_TYPE_OPEN:
                            sessionData.Open = price;
                            break;
                        case UPDATE_TYPE_CLOSE:
                            sessionData.Close = price;
                            break;
                    }
                    _parseMessageData.ParsedObjectList.Add(sessionData);
                }
                else {
                    // When the instrument counts volume for today, a volume update becomes today's
                    // session volume. Otherwise the same field lands in
                    // ContractMTData.YesterdayDailyVolume in the switch below.
                    if (updateType == UPDATE_TYPE_VOLUME && _priceConverter.InstrumentParseData.ContractVolumeForToday) {
                        var sessionData = new SessionMTData(_priceConverter.InstrumentParseData.InstrumentId,
                            _parseMessageData.PacketHeader.Timestamp);
                        sessionData.DailyVolume = (ulong)_parseMessageData.MessageReader.ReadTripField();
                        _parseMessageData.ParsedObjectList.Add(sessionData);
                    }
                    else {
                        var contractMTData = new ContractMTData(_priceConverter.InstrumentParseData.InstrumentId,
                            _parseMessageData.PacketHeader.Timestamp);
                        switch (updateType) {
                            case UPDATE_TYPE_LAST_TRADE:
                                contractMTData.LastTrade = setPrice(_parseMessageData.MessageReader.ReadTripField());
                                break;
                            case UPDATE_TYPE_LAST_BID:
                                contractMTData.LastBid = setPrice(_parseMessageData.MessageReader.ReadTripField());
                                break;
                            case UPDATE_TYPE_LAST_ASK:
                                contractMTData.LastAsk = setPrice(_parseMessageData.MessageReader.ReadTripField());
                                break;
                            case UPDATE_TYPE_VOLUME:
                                contractMTData.YesterdayDailyVolume =
                                    (uint)_parseMessageData.MessageReader.ReadTripField();
                                break;
                            case UPDATE_TYPE_YESTERDAY_OI:
                                contractMTData.YesterdayOpenInterest =
                                    (ulong)_parseMessageData.MessageReader.ReadTripField();
                                break;
                            // For unsupported codes such as 13 to 15, the value field is not read
                            // and no object is added.
                            default:
                                _logger.Warn(
                                    string.Format("QPAdapter: Unsupported field updateType {0}", updateType));
                                return;
                        }
                        _parseMessageData.ParsedObjectList.Add(contractMTData);
                    }
                }
            }
        }

        /// <summary>
        /// MTFieldPairUpdate can be updated by Session and by ContractMTData
        /// </summary>
        private void parseMTFieldPairUpdate(IParseMessageArgs parseMessageArgs) {
            // Pair updates carry two 3-byte values. Types 0 to 2 fill a SessionMTData pair, and
            // type 3 fills volume and yesterday's open interest on a ContractMTData.
            _parseMessageData = parseMessageArgs;
            _priceConverter.InstrumentParseData =
                _instrumentParser.GetInstrumentByContractNumberWithProcessingUnexpectedQuote(
                    (uint)(_parseMessageData.MessageReader.ReadTripField()));
            if (_priceConverter.InstrumentParseData != null) {
                // Masking with 3 keeps only the low two bits, so the type is always between 0 and
                // 3.
                var updateType = (_parseMessageData.MessageReader.ReadByteField()) & MASK_UPDATETYPE_MTFIELDPAIRUPDATE;
                if (updateType <= PAIR_TYPE_LOW_HIGH) {
                    var sessionData = new SessionMTData(_priceConverter.InstrumentParseData.InstrumentId,
                        _parseMessageData.PacketHeader.Timestamp);
                    switch (updateType) {
                        case PAIR_TYPE_OPEN_RANGE:
                            // Range pairs arrive high first, then low.
                            sessionData.OpenRangeHigh = setPrice(_parseMessageData.MessageReader.ReadTripField());
                            sessionData.OpenRangeLow = setPrice(_parseMessageData.MessageReader.ReadTripField());
                            break;
                        case PAIR_TYPE_CLOSE_RANGE:
                            sessionData.CloseRangeHigh = setPrice(_parseMessageData.MessageReader.ReadTripField());
                            sessionData.CloseRangeLow = setPrice(_parseMessageData.MessageReader.ReadTripField());
                            break;
                        case PAIR_TYPE_LOW_HIGH:
                            // The low/high pair arrives low first, the reverse of the range pairs,
                            // and is swapped afterwards if High is below Low.
                            sessionData.Low = setPrice(_parseMessageData.MessageReader.ReadTripField());
                            sessionData.High = setPrice(_parseMessageData.MessageReader.ReadTripField());
                            swapSessionHighAndLow(sessionData);
                            break;
                    }
                    _parseMessageData.ParsedObjectList.Add(sessionData);
                }
                else if (updateType == PAIR_TYPE_VOLUME_OI) {
                    var contractMTData = new ContractMTData(_priceConverter.InstrumentParseData.InstrumentId,
                        _parseMessageData.PacketHeader.Timestamp);
                    // The volume goes to DailyVolume or YesterdayDailyVolume depending on the
                    // instrument. The open interest that follows is always stored as yesterday's
                    // here.
                    setVolume(contractMTData,
                        (uint)(_parseMessageData.MessageReader.ReadTripField()));
                    contractMTData.YesterdayOpenInterest = (ulong)_parseMessageData.MessageReader.ReadTripField();
                    _parseMessageData.ParsedObjectList.Add(contractMTData);
                }
                else {
                    _logger.Warn(string.Format("QPAdapter: Message CustMTFieldPair2005 with unsupported PAIR_TYPE {0}",
                                               updateType));
                }
            }
        }

        /// <summary>
        /// A variable-width form of the single-field update. It reads a 4-bit type and a 5-bit bit
        /// count, then a value of that many bits. The value becomes a session price, a session or
        /// contract volume, or a contract price or open interest, following the same routing as
        /// parseMTFieldUpdate, and adds MarkerPrice (13) and today's open interest (14).
        /// </summary>
        private void parseMTFieldUpdate32(IParseMessageArgs parseMessageArgs) {
            _parseMessageData = parseMessageArgs;
            var contractNumber = (uint)_parseMessageData.MessageReader.ReadTripField();
            var updateType = _parseMessageData.MessageReader.ReadBitField(SIZEOF_MTFIELDUPDATE32_UPDATE_TYPE);
            var bitSize = _parseMessageData.MessageReader.ReadBitField(SIZEOF_MTFIELDUPDATE32_VALUE_SIZE);
            var value = _parseMessageData.MessageReader.ReadULongBitField(bitSize);
            _priceConverter.InstrumentParseData =
                _instrumentParser.GetInstrumentByContractNumberWithProcessingUnexpectedQuote(contractNumber);
            // All fields are read before the lookup, so the reader has already passed the whole
            // value even when the instrument is unknown and the message is dropped.
            if (_priceConverter.InstrumentParseData == null) {
                return;
            }
            // The value is sign-interpreted at its own bit width and then scaled. This path does
            // not use setPrice, so setPrice's zero and 0x800000 "no price" rules are not applied
            // here. The price is computed for every type, but volume and open-interest cases store
            // the raw value instead.
            var price = _priceConverter.ScalePrice(_priceConverter.SignInstrumentPrice((long)value, bitSize));
            if (updateType <= UPDATE_TYPE_CLOSE || updateType == UPDATE_TYPE_MARKER_PRICE) {
                var session = new SessionMTData(_priceConverter.InstrumentParseData.InstrumentId,
                    _parseMessageData.PacketHeader.Timestamp);
                switch (updateType) {
                    case UPDATE_TYPE_OPEN_RANGE_HIGH:
                        session.OpenRangeHigh = price;
                        break;
                    case UPDATE_TYPE_OPEN_RANGE_LOW:
                        session.OpenRangeLow = price;
                        break;
                    case UPDATE_TYPE_CLOSE_RANGE_HIGH:
                        session.CloseRangeHigh = price;
                        break;
                    case UPDATE_TYPE_CLOSE_RANGE_LOW:
                        session.CloseRangeLow = price;
                        break;
                    case UPDATE_TYPE_HIGH:
                        session.High = price;
                        break;
                    case UPDATE_TYPE_LOW:
                        session.Low = price;
                        break;
                    case UPDATE_TYPE_OPEN:
                        session.Open = price;
                        break;
                    case UPDATE_TYPE_CLOSE:
                        session.Close = price;
                        break;
                    case UPDATE_TYPE_MARKER_PRICE:
                        session.MarkerPrice = price;
                        break;
                }
                _parseMessageData.ParsedObjectList.Add(session);
                return;
            }
            // Today's volume keeps the full ulong value. In the contract branch below,
            // YesterdayDailyVolume is cast to uint, which drops any bits above 32.
            if (updateType == UPDATE_TYPE_VOLUME && _priceConverter.InstrumentParseData.ContractVolumeForToday) {
                var sessionData = new SessionMTData(_priceConverter.InstrumentParseData.InstrumentId,
                    _parseMessageData.PacketHeader.Timestamp) {DailyVolume = value};
                _parseMessageData.ParsedObjectList.Add(sessionData);
                return;
            }
            var contractMTData = new ContractMTData(_priceConverter.InstrumentParseData.InstrumentId,
                _parseMessageData.PacketHeader.Timestamp);
            switch (updateType) {
                case UPDATE_TYPE_LAST_TRADE:
                    contractMTData.LastTrade = price;
                    break;
                case UPDATE_TYPE_LAST_BID:
                    contractMTData.LastBid = price;
                    break;
                case UPDATE_TYPE_LAST_ASK:
                    contractMTData.LastAsk = price;
                    break;
                case UPDATE_TYPE_VOLUME:
                    contractMTData.YesterdayDailyVolume = (uint)value;
                    break;
                case UPDATE_TYPE_YESTERDAY_OI:
                    contractMTData.YesterdayOpenInterest = value;
                    break;
                case UPDATE_TYPE_TODAY_OI:
                    contractMTData.OpenInterest = value;
                    break;
                default:
                    _logger.Warn(string.Format("QPAdapter: Unsupported field update type {0}.", updateType));
                    return;
            }
            _parseMessageData.ParsedObjectList.Add(contractMTData);
        }

        /// <summary>
        /// The pair form reads a 2-bit type, two 5-bit widths, and then both values in order before
        /// the instrument lookup. Each value is signed at its own width when a price is needed.
        /// </summary>
        private void parseMTFieldPairUpdate32(IParseMessageArgs parseMessageArgs) {
            _parseMessageData = parseMessageArgs;
            var contractNumber = (uint)_parseMessageData.MessageReader.ReadTripField();
            var updateType = _parseMessageData.MessageReader.ReadBitField(SIZEOF_MTFIELDPAIRUPDATE32_UPDATE_TYPE);
            var bitSize1 = _parseMessageData.MessageReader.ReadBitField(SIZEOF_MTFIELDPAIRUPDATE32_VALUE_SIZE);
            var bitSize2 = _parseMessageData.MessageReader.ReadBitField(SIZEOF_MTFIELDPAIRUPDATE32_VALUE_SIZE);
            var value1 = _parseMessageData.MessageReader.ReadULongBitField(bitSize1);
            var value2 = _parseMessageData.MessageReader.ReadULongBitField(bitSize2);
            _priceConverter.InstrumentParseData = _instrumentParser.GetInstrumentByContractNumberWithProcessingUnexpectedQuote(contractNumber);
            if (_priceConverter.InstrumentParseData == null) {
                return;
            }
            // Prices are derived only for the session types. For VOLUME_OI the raw values are
            // used: the first as volume and the second as open interest.
            if (updateType <= PAIR_TYPE_LOW_HIGH) {
                var price1 = _priceConverter.ScalePrice(_priceConverter.SignInstrumentPrice((long)value1, bitSize1));
                var price2 = _priceConverter.ScalePrice(_priceConverter.SignInstrumentPrice((long)value2, bitSize2));
                var sessionData = new SessionMTData(_priceConverter.InstrumentParseData.InstrumentId,
                    _parseMessageData.PacketHeader.Timestamp);
                switch (updateType) {
                    case PAIR_TYPE_OPEN_RANGE:
                        sessionData.OpenRangeHigh = price1;
                        sessionData.OpenRangeLow = price2;
                        break;
                    case PAIR_TYPE_CLOSE_RANGE:
                        sessionData.CloseRangeHigh = price1;
                        sessionData.CloseRangeLow = price2;
                        break;
                    case PAIR_TYPE_LOW_HIGH:
                        sessionData.Low = price1;
                        sessionData.High = price2;
                        swapSessionHighAndLow(sessionData);
                        break;
                }
                _parseMessageData.ParsedObjectList.Add(sessionData);
            }
            else if (updateType == PAIR_TYPE_VOLUME_OI) {
                var contractMTData = new ContractMTData(_priceConverter.InstrumentParseData.InstrumentId,
                    _parseMessageData.PacketHeader.Timestamp);
                setVolume(contractMTData, (uint)value1);
                // Unlike the 24-bit pair handler, open interest here also follows
                // ContractVolumeForToday, going to today's or yesterday's field.
                setOpenInterest(contractMTData, value2);
                _parseMessageData.ParsedObjectList.Add(contractMTData);
            }
            else {
                _logger.Warn(string.Format("QPAdapter: Unsupported field update type: {0}.", updateType));
            }
        }

        /// <summary>
        /// Turns a clear byte into either a BestBidAsk clear or a ClearData. If either of bits 64
        /// and 128 is set, only the BestBidAsk is emitted, and any other flag bits in the byte are
        /// not passed on.
        /// </summary>
        private void parseClearField(IParseMessageArgs parseMessageArgs) {
            _parseMessageData = parseMessageArgs;
            _priceConverter.InstrumentParseData =
                    _instrumentParser.GetInstrumentByContractNumberWithProcessingUnexpectedQuote(
                                                            (uint)(_parseMessageData.MessageReader.ReadTripField()));
            if (_priceConverter.InstrumentParseData != null) {
                // Example: a byte of 0x87 masks to 0x80, so only the best bid is cleared. A byte
                // of 0x28 masks to 40, which goes to ClearData with flags 40 >> 3 = 5.
                var clear = (byte)((_parseMessageData.MessageReader.ReadByteField()) & MASK_CLEAR_FIELD);
                if ((clear & MASK_CLEAR_BESTBIDASK) != 0) {
                    var bestBbo = new BestBidAsk(_parseMessageData.PacketHeader.Timestamp,
                        _priceConverter.InstrumentParseData.InstrumentId, null, null);
                    bestBbo.SalesProperty = SalesProperty.Combined;
                    if ((clear & MASK_CLEAR_BESTBID) == MASK_CLEAR_BESTBID) {
                        bestBbo.BestBid = new PriceVolumePair(true, QuoteBase.PriceNotSet,
                            QuoteBase.VolumeNotSet);
                    }
                    if ((clear & MASK_CLEAR_BESTASK) == MASK_CLEAR_BESTASK) {
                        bestBbo.BestAsk = new PriceVolumePair(true, QuoteBase.PriceNotSet,
                            QuoteBase.VolumeNotSet);
                    }
                    _parseMessageData.ParsedObjectList.Add(bestBbo);
                }
                else {
                    var clearData = new ClearData(_priceConverter.InstrumentParseData.InstrumentId,
                        _parseMessageData.PacketHeader.Timestamp);
                    // With bits 64 and 128 known to be clear, shifting by 3 moves the remaining
                    // bits 8, 16 and 32 down to flag values 1, 2 and 4.
                    clearData.SetClearFlags((byte)(clear >> 3));
                    _parseMessageData.ParsedObjectList.Add(clearData);
                }
            }
        }

        #endregion

        /// <summary>
        /// Maps a raw 24-bit price to a scaled double, or to PriceNotSet. Example for an instrument
        /// whose price can be negative: 0x800000 means no price, while 0xFFFFFE has bit 23 set, is
        /// OR-ed with the invert constant, and becomes -2 before scaling. For other instruments
        /// only 0 means no price, and every other value is scaled as it is.
        /// </summary>
        private double setPrice(long price) {
            if (_priceConverter.InstrumentParseData.PriceCanBeNegative) {
                if (price == SIGNED_ZERO)
                    return MTUpdateBase.PriceNotSet;
                if ((price & SIGNED_ZERO) == SIGNED_ZERO) {
                    price |= PRICE_INVERT_VALUE;
                }
            }
            else if (price == UNSIGNED_ZERO)
                return MTUpdateBase.PriceNotSet;
            return _priceConverter.ScalePrice(price);
        }

        /// <summary>
        /// Sends a volume to today's or yesterday's field according to the current instrument's
        /// ContractVolumeForToday. The instrument's data must already be set on the converter.
        /// </summary>
        private void setVolume(ContractMTData contractMTData, uint volume) {
            if (_priceConverter.InstrumentParseData.ContractVolumeForToday) {
                contractMTData.DailyVolume = volume;
                return;
            }
            contractMTData.YesterdayDailyVolume = volume;
        }

        /// <summary>
        /// Uses the same today-or-yesterday choice as setVolume, but for open interest.
        /// </summary>
        private void setOpenInterest(ContractMTData contractMTData, ulong openInterest) {
            if (_priceConverter.InstrumentParseData.ContractVolumeForToday) {
                contractMTData.OpenInterest = openInterest;
                return;
            }
            contractMTData.YesterdayOpenInterest = openInterest;
        }

        /// <summary>
        /// Reads the contract number from the current message and looks it up with
        /// GetInstrumentByContractNumber, which differs from the lookup the other handlers call.
        /// Returns null when the instrument is unknown, and the caller then stops reading the
        /// message.
        /// </summary>
        private ContractMTData getContractMTData() {
            ContractMTData contractMTData = null;
            _priceConverter.InstrumentParseData =
                _instrumentParser.GetInstrumentByContractNumber((uint)(_parseMessageData.MessageReader.ReadTripField()));
            if (_priceConverter.InstrumentParseData != null) {
                contractMTData = new ContractMTData(_priceConverter.InstrumentParseData.InstrumentId,
                    _parseMessageData.PacketHeader.Timestamp);
            }
            return contractMTData;
        }

        /// <summary>
        /// Masks the byte and matches the result against the two given codes; anything else is
        /// Unknown. Example: 0x81 with mask 7 and codes 0 and 1 gives Yesterday, while 0x03 with
        /// mask 3 and codes 1 and 2 gives Unknown.
        /// </summary>
        private static DayOffsetType getDayOffset(int sessionNumber, int maskDayOffset,
                                                  int todaySession, int yesterdaySession) {
            var dayOffset = sessionNumber & maskDayOffset;
            if (dayOffset == todaySession) {
                return DayOffsetType.Today;
            }
            
            if (dayOffset == yesterdaySession) {
                return DayOffsetType.Yesterday;
            }
            return DayOffsetType.Unknown;
        }

        /// <summary>
        /// This order matches the wire layout: the BAT prices come first, then the up and down
        /// ticks.
        /// </summary>
        private void fillBATPrices_Ticks(ContractMTData contractMTData) {
            fillBATPrices(contractMTData);
            fillUpDownTicks(contractMTData);
        }

        /// <summary>
        /// Reads 10 bytes in all: a one-byte BATe, then 3-byte last trade, bid and ask prices, each
        /// converted through setPrice.
        /// </summary>
        private void fillBATPrices(ContractMTData contractMTData) {
            contractMTData.BATe = (uint) (_parseMessageData.MessageReader.ReadByteField());
            contractMTData.LastTrade = setPrice(_parseMessageData.MessageReader.ReadTripField());
            contractMTData.LastBid = setPrice(_parseMessageData.MessageReader.ReadTripField());
            contractMTData.LastAsk = setPrice(_parseMessageData.MessageReader.ReadTripField());
        }

        /// <summary>
        /// Each 4-byte size is read only while 4 bytes remain. For example, 8 remaining bytes set
        /// the bid and ask sizes and leave the trade size as constructed.
        /// </summary>
        private void fillBATVolumes(ContractMTData contractMTData) {
            var messageReader = _parseMessageData.MessageReader;
            if (messageReader.CanReadField(SIZEOF_DWORD)) {
                contractMTData.LastBidSize = (int?)messageReader.ReadDWordField();
            }
            if (messageReader.CanReadField(SIZEOF_DWORD)) {
                contractMTData.LastAskSize = (int?)messageReader.ReadDWordField();
            }
            if (messageReader.CanReadField(SIZEOF_DWORD)) {
                contractMTData.LastTradeSize = (int?)messageReader.ReadDWordField();
            }
        }

        /// <summary>
        /// Packs three bytes into a BatTime, then derives the bid/ask time and the trade time from
        /// it. The two trailing zero arguments are constants passed on every call.
        /// </summary>
        private void fillBATTime(ContractMTData contractMTData) {
            var batTime = new Protocol.MasterTable.OptionBatTime(
                new BatTime {
                    Part0 = (byte)(_parseMessageData.MessageReader.ReadByteField()),
                    Part1 = (byte)(_parseMessageData.MessageReader.ReadByteField()),
                    Part2 = (byte)(_parseMessageData.MessageReader.ReadByteField())
                },
                0, 0);
            contractMTData.BidAskTime = batTime.ReplyBidAskTime();
            contractMTData.TradeTime = batTime.ReplyTradeTime();
        }

        /// <summary>
        /// Reads two 2-byte counts: up ticks first, then down ticks.
        /// </summary>
        private void fillUpDownTicks(ContractMTData contractMTData) {
            contractMTData.UpTicks = (uint)_parseMessageData.MessageReader.ReadWordField();
            contractMTData.DownTicks = (uint)_parseMessageData.MessageReader.ReadWordField();
        }

        /// <summary>
        /// Swaps High and Low only when both are set and High is below Low. For example, High 10
        /// and Low 12 becomes High 12 and Low 10, with a warning. The log reads the current
        /// instrument and packet header, so the shared message state must already be set.
        /// </summary>
        private void swapSessionHighAndLow(SessionMTData session) {
            if (session.High != MTUpdateBase.PriceNotSet && session.Low != MTUpdateBase.PriceNotSet && session.High < session.Low) {
                _logger.Warn( string.Format("QPAdapter: High is less than Low in session update, swapping. " +
                    "HIGH/LOW {0} / {1}; InstrumentId = {2}; PacketHeader={3}; DayOffset={4}; ", 
                    session.High, session.Low, _priceConverter.InstrumentParseData.InstrumentId,
                    _parseMessageData.PacketHeader, session.DayOffset));
                var tmp = session.High;
                session.High = session.Low;
                session.Low = tmp;
            }
        }
    }
}
