using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using QUAREVIA.Market.Domain.Data.Basic;
using QUAREVIA.Market.Domain.Data.Quote;
using QUAREVIA.StandInServers;
using QUAREVIA.Trader.DataAccess.DataServer.Price;
using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.Domain.Instruments.Data;
using QUAREVIA.Trader.Domain.Instruments.Data.Communication;
using QUAREVIA.Trader.Domain.Instruments.Subscription;
using QUAREVIA.Trader.Domain.OrderRouting.OrderEnablement;
using Xunit;

namespace QUAREVIA.Trader.Api.Tests
{
    /// <summary>
    /// Adding handlers to the events of a resolved instrument subscribes it at the stand-in data server (filter
    /// list, real-time filtering, DOM book); the ticks, best bids/asks with volumes, settlement, DOM levels and the day's
    /// open, high and low of the stand-in's tick file arrive through the QPAdapter parsers; a contract not enabled for
    /// DOM gets no DOM; removing the handlers ends them.
    /// </summary>
    public sealed class QuotesTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each fact, so each test gets its own logon and servers,
        /// released in Dispose.
        /// </summary>
        private readonly StandInLogon _logon = new StandInLogon();

        public QuotesTests()
        {
            // A non-null Exception means the logon failed, and nothing after it would have servers
            // or components to work against.
            Assert.Null(_logon.Logon("trader1", "secret1").Exception);
            // the instruments take their market data enablements from the gateway's
            Assert.True(SpinWait.SpinUntil(() => ComponentHome<IOrderEnablementProvider>.GetComponent().DataComplete, StandInLogon.Wait));
        }

        public void Dispose()
        {
            _logon.Dispose();
        }

        [Fact]
        public void AnInstrumentWithHandlersGetsTheQuotesOfTheTickFileUntilTheyAreRemoved()
        {
            var ep = new Listener(resolve("F.US.EPZ26"));
            var cl = new Listener(resolve("F.US.CLF27"));
            DataServerTicks.Contract epTicks = _logon.Servers.DataServer.Ticks.Get(1001);
            DataServerTicks.Contract clTicks = _logon.Servers.DataServer.Ticks.Get(1003);

            // Send blocks until the handlers are attached on the logon's context.
            onContext(ep.Add);
            onContext(cl.Add);

            // This waits for every trade and every bid/ask quote in the file, plus two DOM events.
            // Only the last DOM is checked below.
            waitFor(() => ep.Count(ep.Trades) == epTicks.Trades.Count() && ep.Count(ep.BidAsks) == epTicks.Quotes.Count(q => q.IsBidAsk)
                && ep.Count(ep.Doms) == 2);
            // Comparing the price-by-volume strings as sequences checks values and order together,
            // so a missing, extra or reordered trade fails.
            Assert.Equal(epTicks.Trades.Select(t => t.Price + "x" + t.Volume), ep.Items(ep.Trades).Select(t => t.Price + "x" + t.Volume));
            Assert.Equal(epTicks.Quotes.Where(q => q.IsBidAsk).Select(q => q.Price + "x" + q.Volume + "/" + q.Ask + "x" + q.AskVolume),
                ep.Items(ep.BidAsks).Select(b => b.BestBid.Price + "x" + b.BestBid.Volume + "/" + b.BestAsk.Price + "x" + b.BestAsk.Volume));
            DoM book = ep.Items(ep.Doms).Last();
            // Book levels flagged IsBidAsk are the ask side and the rest are bids. Bids are
            // expected best first, by descending price, and asks by ascending price.
            Assert.Equal(epTicks.Book.Where(l => !l.IsBidAsk).OrderByDescending(l => l.Price).Select(l => l.Price + "x" + l.Volume),
                book.Bids.List.Select(l => l.Price + "x" + l.Volume));
            Assert.Equal(epTicks.Book.Where(l => l.IsBidAsk).OrderBy(l => l.Price).Select(l => l.Price + "x" + l.Volume),
                book.Asks.List.Select(l => l.Price + "x" + l.Volume));
            // The today bar holds scaled prices. GetDecimalPriceSafe turns them into decimals to
            // match the file's values cast to decimal.
            Assert.Equal((decimal)epTicks.Open, ScaledPrice.GetDecimalPriceSafe(ep.Instrument.TodayBar.Open));
            Assert.Equal((decimal)epTicks.High, ScaledPrice.GetDecimalPriceSafe(ep.Instrument.TodayBar.High));
            Assert.Equal((decimal)epTicks.Low, ScaledPrice.GetDecimalPriceSafe(ep.Instrument.TodayBar.Low));

            // CL is not enabled for DOM: its ticks come, no DOM
            waitFor(() => cl.Count(cl.Trades) == clTicks.Trades.Count());
            // This is checked only after all of CL's trades are in, so a DOM sent along with them
            // would already have been counted.
            Assert.Equal(0, cl.Count(cl.Doms));

            // the settlement comes at the end of the first quotes, which can be before the last handler is added: it comes again
            _logon.Servers.DataServer.Replay();
            // Twice CL's trade count shows the second pass of the file is complete. EP must also
            // have received at least one special by then.
            waitFor(() => ep.Count(ep.Specials) > 0 && cl.Count(cl.Trades) == 2 * clTicks.Trades.Count());
            Assert.Contains(ep.Items(ep.Specials), special => special.Settlement == epTicks.Settlement);

            onContext(ep.Remove);
            // Waiting for Unsubscribe keeps the replay below from racing the removal of EP's
            // handlers.
            waitFor(() => ep.Instrument.SubscriptionLevel == InstrumentSubscriptionLevel.Unsubscribe);
            int epTrades = ep.Count(ep.Trades);
            _logon.Servers.DataServer.Replay();
            // CL's third full set of trades marks the end of this replay. EP's trade count must
            // not have moved since its handlers were removed.
            waitFor(() => cl.Count(cl.Trades) == 3 * clTicks.Trades.Count());
            Assert.Equal(epTrades, ep.Count(ep.Trades));
        }

        /// <summary>
        /// Resolves a gateway-format symbol and blocks until the callback fires. It fails on a
        /// timeout or on an exception in the response.
        /// </summary>
        private IInstrument resolve(string symbol)
        {
            var done = new ManualResetEventSlim();
            InstrumentResolutionResponseEventArgs result = null;
            ComponentHome<ISubscriptionManager>.GetComponent().ProcessInstrumentResolutionRequest(symbol, r => { result = r; done.Set(); }, SymbolNameFormat.Gateway);
            Assert.True(done.Wait(StandInLogon.Wait), "the resolution did not call back");
            Assert.Null(result.Exception);
            return result.Instrument;
        }

        private void onContext(Action action)
        {
            // Send runs the action on the logon's context and returns only when it has finished.
            _logon.Context.Send(_ => action(), null);
        }

        private static void waitFor(Func<bool> condition)
        {
            // Polling one condition lets a single helper wait for any mix of counts.
            Assert.True(SpinWait.SpinUntil(condition, StandInLogon.Wait), "the quotes did not arrive");
        }

        /// <summary>
        /// Each list is written by its handler and read through Items, both under that list's lock,
        /// so a reader never sees a list in the middle of an Add.
        /// </summary>
        private sealed class Listener
        {
            public readonly IInstrument Instrument;
            public readonly List<Trade> Trades = new List<Trade>();
            public readonly List<BestBidAsk> BidAsks = new List<BestBidAsk>();
            public readonly List<DoM> Doms = new List<DoM>();
            public readonly List<Special> Specials = new List<Special>();

            public Listener(IInstrument instrument)
            {
                Instrument = instrument;
            }

            public void Add()
            {
                Instrument.TickArrived += onTick;
                Instrument.BestBidAskWithVolumeArrived += onBidAsk;
                Instrument.DoMArrived += onDom;
                Instrument.SpecialArrived += onSpecial;
            }

            public void Remove()
            {
                Instrument.TickArrived -= onTick;
                Instrument.BestBidAskWithVolumeArrived -= onBidAsk;
                Instrument.DoMArrived -= onDom;
                Instrument.SpecialArrived -= onSpecial;
            }

            /// <summary>
            /// Counts a locked snapshot rather than reading list.Count directly, so it takes the
            /// same lock as the handlers.
            /// </summary>
            public int Count<T>(List<T> list)
            {
                return Items(list).Length;
            }

            /// <summary>
            /// Returns a copy that callers can enumerate while handlers keep adding to the list.
            /// </summary>
            public T[] Items<T>(List<T> list)
            {
                lock (list)
                {
                    return list.ToArray();
                }
            }

            private void onTick(TickArrivedEventArgs e)
            {
                lock (Trades) { Trades.Add(e.Tick); }
            }

            private void onBidAsk(BestBidAskArrivedEventArgs e)
            {
                lock (BidAsks) { BidAsks.Add(e.BestBidAsk); }
            }

            private void onDom(DoMArrivedEventArgs e)
            {
                lock (Doms) { Doms.Add(e.DoM); }
            }

            private void onSpecial(Special special)
            {
                lock (Specials) { Specials.Add(special); }
            }
        }
    }
}
