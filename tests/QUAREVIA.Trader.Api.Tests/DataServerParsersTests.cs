/*
 * Tests of the data server decoding, with no server or socket involved. The constructor builds one
 * QPAdapter with the quote, DOM, session update, correction and answer parsers, all resolving
 * contracts through an instrument parser that knows the single instrument of ParseData. Each test
 * encodes messages with DataServerMessages and wraps them in one packet stamped with Time. The
 * adapter deserializes that packet into decoded objects, which the asserts index in message order.
 * Prices in the asserts are the encoded integers at that instrument's display scale: 500025 gives
 * 5000.25, and 1 gives 0.01.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using QUAREVIA.Market.Domain.Data;
using QUAREVIA.Market.Domain.Data.Basic;
using QUAREVIA.Market.Domain.Data.Quote;
using QUAREVIA.StandInServers;
using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.Core.Logger;
using QUAREVIA.Trader.Core.Utility;
using QUAREVIA.Trader.DataAccess.DataServer;
using QUAREVIA.Trader.DataAccess.DataServer.Enums;
using QUAREVIA.Trader.DataAccess.DataServer.Protocol;
using QUAREVIA.Trader.DataAccess.DataServer.QPAdapter;
using QUAREVIA.Trader.DataAccess.DataServer.QPAdapter.Data;
using QUAREVIA.Trader.DataAccess.DataServer.QPAdapter.Parsers;
using QUAREVIA.Trader.Domain.Instruments.InstrumentManager;
using Xunit;

namespace QUAREVIA.Trader.Api.Tests
{
    /// <summary>
    /// The layouts the QPAdapter and its parsers read: packets encoded as the stand-in data server sends them decode
    /// to the values encoded (trades, best bid/ask with volumes, session updates, 2013 order books, answers to requests).
    /// </summary>
    public sealed class DataServerParsersTests : IDisposable
    {
        /// <summary>
        /// The only contract the parse data answers to; a quote for another contract decodes to
        /// nothing.
        /// </summary>
        private const uint CONTRACT = 1001;
        /// <summary>
        /// Stamps every packet; decoded trades and line-time answers carry it back.
        /// </summary>
        private static readonly DateTime Time = new DateTime(2026, 12, 10, 15, 0, 0, DateTimeKind.Utc);

        private readonly QPAdapter _adapter;
        private readonly List<IRunnableComponent> _parsers = new List<IRunnableComponent>();

        public DataServerParsersTests()
        {
            Synchronizer.Context = new SynchronizationContext();
            ComponentManager.LoadDefault();
            ILogger logger = ComponentHome<ILogger>.GetComponent();
            // The instrument parser is given the single instrument that all the parsers resolve
            // contracts against.
            var instruments = new InstrumentParserImpl(logger);
            instruments.AddInstrumentData(new ParseData());
            _adapter = new QPAdapter(new QPAdapterInstanceConfiguration("test"), logger);
            _parsers.Add(new QUAREVIA2005QuoteParser(instruments, _adapter, logger));
            _parsers.Add(new QUAREVIA2005MTUpdateParser(instruments, _adapter, logger));
            _parsers.Add(new QUAREVIA2013DomQuoteParser(instruments, _adapter));
            _parsers.Add(new QUAREVIA2005DomQuoteParser(instruments, _adapter, logger));
            _parsers.Add(new QUAREVIA2013MTUpdateParser(instruments, _adapter));
            _parsers.Add(new QUAREVIA2005CorrectionParser(instruments, _adapter, logger));
            _parsers.Add(new DataServerParser(_adapter));
            // Every parser is started before any test deserializes, and each is stopped again in
            // Dispose before the component manager shuts down.
            _parsers.ForEach(parser => parser.Start());
        }

        public void Dispose()
        {
            _parsers.ForEach(parser => parser.Stop());
            ComponentManager.Stop();
            ComponentManager.Shutdown();
        }

        [Fact]
        public void TradesAndBestBidAsksDecodeToTheirPricesAndVolumes()
        {
            // The third quote encodes price 1, the smallest step, to check the scale on a price
            // below one.
            List<object> parsed = parse(DataServerMessages.FullQuote(CONTRACT, 500025, 3, 1234567),
                DataServerMessages.FullBidAsk(CONTRACT, 499975, 7, 500025, 70000), DataServerMessages.FullQuote(CONTRACT, 1, 1, 1));

            var trade = Assert.IsType<Trade>(parsed[0]);
            // FullQuote is given no time, so the trade's UtcDateTime is the packet's Time.
            Assert.Equal(new object[] { 5000.25, 3UL, 1234567UL, Time, 1001 }, new object[] { trade.Price, trade.Volume, trade.CumulativeVolumeOfDay, trade.UtcDateTime, trade.InstrumentId });
            var bidAsk = Assert.IsType<BestBidAsk>(parsed[1]);
            Assert.Equal("4999.75x7/5000.25x70000", bidAsk.BestBid.Price + "x" + bidAsk.BestBid.Volume + "/" + bidAsk.BestAsk.Price + "x" + bidAsk.BestAsk.Volume);
            Assert.Equal(0.01, Assert.IsType<Trade>(parsed[2]).Price);
        }

        [Fact]
        public void SessionUpdatesDecodeToTheDayBar()
        {
            // The session update's prices, trading date and volume are read back as high, low,
            // open, close, date and volume, matching the order of its arguments.
            List<object> parsed = parse(DataServerMessages.SessionUpdate(CONTRACT, 500100, 499975, 500025, 500000, new DateTime(2026, 12, 10), 10),
                DataServerMessages.RealTimeSessionUpdate(CONTRACT, new Dictionary<byte, int> { { 0x46, 500050 }, { 0x32, 70000 }, { 0x40, 500025 }, { 0x41, 500100 }, { 0x42, 499975 } }));

            var session = Assert.IsType<SessionMTData>(parsed[0]);
            Assert.Equal(new object[] { 5001.0, 4999.75, 5000.25, 5000.0, 10UL, new DateTime(2026, 12, 10) },
                new object[] { session.High, session.Low, session.Open, session.Close, session.DailyVolume, session.TradingDate });
            var realTime = Assert.IsType<SessionMTData>(parsed[1]);
            // No entry of the real-time update gives a close, so Close stays
            // MTUpdateBase.PriceNotSet.
            Assert.Equal(new object[] { 5000.25, 5001.0, 4999.75, 5000.5, 70000UL, MTUpdateBase.PriceNotSet },
                new object[] { realTime.Open, realTime.High, realTime.Low, realTime.Settlement, realTime.DailyVolume, realTime.Close });
        }

        [Fact]
        public void DomMessagesDecodeToTheirLevels()
        {
            // Each row's bool picks its side: false rows come back as bids, true rows as asks.
            List<object> parsed = parse(DataServerMessages.OrderBook(1001, 1, true, new[] { Tuple.Create(false, 499950, 20UL), Tuple.Create(false, 499975, 7UL), Tuple.Create(true, 500025, 4UL) }),
                DataServerMessages.DomLevel(1001, false, true, 500050, 15), DataServerMessages.DomLevel(1001, true, false, 499975, 0));

            var book = Assert.IsType<DomQuote>(parsed[0]);
            Assert.True(book.IsSnapshot);
            // Bids come back best first, 4999.75 before 4999.5, though they were sent the other
            // way round.
            Assert.Equal(new[] { "4999.75x7", "4999.5x20" }, book.Bids.List.Select(l => l.Price + "x" + l.Volume));
            Assert.Equal(new[] { "5000.25x4" }, book.Asks.List.Select(l => l.Price + "x" + l.Volume));
            var ask = Assert.IsType<DomQuote>(parsed[1]);
            Assert.False(ask.IsSnapshot);
            Assert.Equal("5000.5x15", ask.Asks.List.Single().Price + "x" + ask.Asks.List.Single().Volume);
            // The level sent with volume 0 comes back as a bid marked ClearPrice.
            PriceVolumePair removed = Assert.IsType<DomQuote>(parsed[2]).Bids.List.Single();
            Assert.True(removed.ClearPrice);
            // Unlike the ask level before it, sent with its two flags swapped, this level decodes
            // as a snapshot.
            Assert.True(((DomQuote)parsed[2]).IsSnapshot);
        }

        [Fact]
        public void AnOrderBookRowWithItsNumberOfEntriesDoesNotShiftTheFollowingRows()
        {
            // Starts from a valid two-row book and patches its bytes by hand so that the first row
            // carries the optional entry count.
            var message = new List<byte>(DataServerMessages.OrderBook(1001, 1, true, new[] { Tuple.Create(false, 499975, 7UL), Tuple.Create(true, 500025, 4UL) }));
            message[10] |= 0x08;        // the first row's flags: it has a number of entries,
            message.Insert(15, 0x83);   // after its price (3 bytes) and volume (1 byte): 3 entries
            message[1]++;               // the message's body length
            message[3]++;               // the order book's length

            // The extra byte must be consumed with its row: both rows must decode exactly as they
            // would without it.
            var book = Assert.IsType<DomQuote>(parse(message.ToArray()).Single());
            Assert.Equal(new[] { "4999.75x7" }, book.Bids.List.Select(l => l.Price + "x" + l.Volume));
            Assert.Equal(new[] { "5000.25x4" }, book.Asks.List.Select(l => l.Price + "x" + l.Volume));
        }

        [Fact]
        public void ACorrectionDecodesToTheCorrectedTradeAndItsLineTime()
        {
            var lineTime = new DateTime(2026, 12, 10, 9, 30, 5);
            // The correction carries its own line time, apart from the packet's Time.
            var correction = Assert.IsType<QPCorrection>(parse(DataServerMessages.FullCorrection(CONTRACT, (int)CorrectionOperationType.InsertAtEnd, lineTime, 500025, 3, 40)).Single());

            Assert.Equal(CorrectionOperationType.InsertAtEnd, correction.CorrectionOperationType);
            // The line time comes back as a UTC time six hours later, as this assert expects.
            Assert.Equal(new DateTime(2026, 12, 10, 15, 30, 5, DateTimeKind.Utc), correction.CorrectedQuoteTime);
            var trade = Assert.IsType<Trade>(correction.CorrectionData);
            Assert.Equal(new object[] { 5000.25, 3UL, 40UL }, new object[] { trade.Price, trade.Volume, trade.CumulativeVolumeOfDay });
        }

        [Fact]
        public void AnswersDecodeWithTheirTokensAndAMessageOfAnUnknownContractOrTypeGivesNothing()
        {
            // Four messages go in: two answers, a quote for contract 999 that the parse data does
            // not know, and a message of a type the adapter does not know.
            List<object> parsed = parse(DataServerMessages.Answer(7, ClientDataRequestType.LineTimeUpdateResponse, w => w.Write(DataServerMessages.Milliseconds(Time))),
                DataServerMessages.FullQuote(999, 100, 1, 1), DataServerMessages.Message(0x99, new byte[] { 1, 2 }),
                DataServerMessages.Answer(8, ClientDataRequestType.MasterTableComplete, w => { }));

            // Only the two answers decode; the other two messages yield no object and throw
            // nothing.
            Assert.Equal(2, parsed.Count);
            var time = Assert.IsType<LineTimeUpdateResponse>(parsed[0]);
            Assert.Equal(7u, time.Token);
            Assert.Equal(Time, time.TimeStamp);
            // A MasterTableComplete answer with an empty body still decodes and carries its token
            // 8.
            Assert.Equal(8u, Assert.IsType<DataAccess.DataServer.MasterTable.MasterTableDataCompleteResponse>(parsed[1]).Token);
        }

        private List<object> parse(params byte[][] messages)
        {
            // All messages go into one packet stamped with Time; Deserialize's result is cast to
            // LinkedList and copied to a list so the tests can index it.
            return ((LinkedList<object>)_adapter.Deserialize(DataServerMessages.Packet(Time, messages))).ToList();
        }

        private sealed class ParseData : IInstrumentParseData
        {
            /// <summary>
            /// Instrument id, contract number and invariant id all answer 1001, and the setters
            /// drop writes, so no parser can change them.
            /// </summary>
            public int InstrumentId { get { return 1001; } }
            public uint ContractNumber { get { return CONTRACT; } set { } }
            public int InvariantId { get { return 1001; } set { } }
            public DisplayScale DisplayScale { get { return (DisplayScale)2; } }
            public bool PriceCanBeNegative { get { return false; } }
            public bool ContractVolumeForToday { get { return false; } }
            public bool AreQuotesExpected { get { return true; } }
            public string FullName { get { return "F.US.EPZ26"; } }
        }
    }
}
