/*
 * Runs a console walk through the trading framework against a local servers program: Main starts
 * that program and kills it in a finally block once logonAndLogoff returns or throws.
 * logonAndLogoff installs SerialContext as the framework's synchronization context before loading
 * the components, then logs on and prints each account with its summaries. It then calls
 * placeOrders on the first account, prints the server time, calls streamQuotes and prints
 * positions before logging off and shutting the framework down. Each asynchronous step is awaited
 * through a callback event, an event handler or a polled state, each bounded by Wait; a timeout
 * stops the run only at logon, and elsewhere the next step goes ahead.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.IO;
using System.Threading;
using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.Core.Logger;
using QUAREVIA.Trader.DataAccess.Gateway.Protocol.Enablements;
using QUAREVIA.Trader.Domain.OrderRouting.Account;
using QUAREVIA.Trader.Domain.OrderRouting.AccountSummary;
using QUAREVIA.Trader.Domain.OrderRouting.Order;
using QUAREVIA.Trader.Domain.OrderRouting.Position;
using QUAREVIA.Trader.DataAccess.DataServer.Price;
using QUAREVIA.Trader.DataAccess.Gateway;
using QUAREVIA.Trader.DataAccess.Gateway.Protocol.OrderAction;
using System.Collections.Concurrent;
using QUAREVIA.Trader.DataAccess.SessionManager;
using QUAREVIA.Trader.DataAccess.SessionManager.ConnectionState;
using QUAREVIA.Trader.Domain.Instruments.Data;
using QUAREVIA.Trader.Domain.Instruments.Data.Communication;
using QUAREVIA.Trader.Domain.Instruments.Subscription;
using QUAREVIA.Trader.Domain.Instruments.TimeManager;

namespace QUAREVIA.Example
{
    internal static class Program
    {
        /// <summary>
        /// Upper bound for every wait in this class, whether on a callback event, a SpinUntil poll
        /// or the servers' startup output.
        /// </summary>
        private static readonly TimeSpan Wait = TimeSpan.FromSeconds(30);

        // Usage: Example [user [password]]; the users are those of the stand-in servers (stubs/QUAREVIA.StandInServers/traders.txt).
        private static int Main(string[] args)
        {
            // With no arguments the run uses trader1 and secret1; with one argument only the
            // password falls back to its default.
            string user = args.Length > 0 ? args[0] : "trader1";
            string password = args.Length > 1 ? args[1] : "secret1";

            // The broker's servers: the stand-in servers program, on the 127.0.0.1 ports of the shipped configuration.
            using (Process servers = startStandInServers())
            {
                try
                {
                    // The exit code is 0 only when the logon succeeded; a logon timeout or failure
                    // gives 1.
                    return logonAndLogoff(user, password);
                }
                finally
                {
                    // The finally block kills the servers program whether logonAndLogoff returns
                    // or throws, including when First finds no account.
                    servers.Kill();
                }
            }
        }

        private static int logonAndLogoff(string user, string password)
        {
            // A console host has no synchronization context of its own: the components' work runs one item at a time on this one.
            Synchronizer.Context = new SerialContext();

            ComponentManager.LoadDefault();
            ILogger logger = LoggerHome.GetComponent();
            logger.Info("The example has started the QUAREVIA framework.");
            Console.WriteLine("Framework started; log folder: " + logger.LogFilesFolder);

            // The handler is attached before Logon, so status changes raised during the logon are
            // printed too.
            ComponentHome<IConnectionStatusMonitor>.GetComponent().ConnectionStatusChanged += (sender, e) =>
                Console.WriteLine("Connection status: {0} at {1} is {2}", e.Info.ServiceName, e.Info.HostName, e.Info.Quality);

            ISessionManager sessionManager = SessionManagerHome.GetComponent();
            var loggedOn = new ManualResetEventSlim();
            SessionManagerResponseArgs logon = null;
            Console.WriteLine("Logging on as " + user + "...");
            // The callback stores the result before setting the event, so once Wait returns true
            // the result is visible to this thread.
            sessionManager.Logon(user, password, false, result => { logon = result; loggedOn.Set(); });

            int exitCode = 1;
            // On a timeout logon is still null, so the else-if chain must test the wait first or
            // logon.Exception would throw a NullReferenceException.
            if (!loggedOn.Wait(Wait))
            {
                Console.WriteLine("The logon did not end in time.");
            }
            else if (logon.Exception != null)
            {
                Console.WriteLine("The logon failed: " + logon.Exception.Message);
            }
            else
            {
                Console.WriteLine("Logged on as {0} (gateway trader {1}) at {2}.", sessionManager.UserName, sessionManager.GatewayTraderId,
                                  logon.TraderLoginInfo.Location);
                foreach (IAccount account in ComponentHome<IAccountManager>.GetComponent().GetAccountList())
                {
                    Console.WriteLine("Account {0}: {1}", account.AccountId, account.AccountDisplayName);
                    // Waits up to Wait for the account to initialize but ignores the result, so
                    // the lines below may print before initialization has finished.
                    SpinWait.SpinUntil(() => account.IsInitialized, Wait);
                    Console.WriteLine("  authorized: {0}, DOM trader enabled: {1}", account.IsAuthorized,
                                      account.CheckEnabledForTradingInterface(TradingInterfaceEnablements.DynamicDOMTrader));
                    foreach (IAccountSummary summary in account.GetAccountSummaryBizCollection())
                    {
                        Console.WriteLine("  {0}: balance {1}, cash excess {2}, collateral {3}", summary.CurrencySymbol,
                                          summary.Data.Balance, summary.Data.CashExcess, summary.Data.Collateral);
                    }
                }

                // First throws InvalidOperationException when the account list is empty; otherwise
                // the orders go to whichever account the manager lists first.
                placeOrders(OrderManagerHome.GetComponent(), ComponentHome<IAccountManager>.GetComponent().GetAccountList().First().AccountId);
                Console.WriteLine("Server time: {0:yyyy-MM-dd HH:mm:ss.fff} UTC", ComponentHome<ITimeManager>.GetComponent().GetUtcTime());
                streamQuotes("F.US.EPH27");
                foreach (IAccount account in ComponentHome<IAccountManager>.GetComponent().GetAccountList())
                {
                    // Positions are read for the symbol placeOrders traded. For example, if the
                    // account started flat and both market orders on it filled, buying 2 and
                    // selling 1 would leave a net of 1.
                    IRealtimeInstrumentPosition position = account.GetRealtimeInstrumentPosition("F.US.EPZ26");
                    // Accounts with no position for the symbol return null and are skipped.
                    if (position != null)
                    {
                        Console.WriteLine("Position {0} {1}: net {2}, matched trades {3}, realized P/L {4}, open trade equity {5}", account.AccountId,
                                          position.Position.FullSymbol, position.Position.NetPosition, position.Position.GetMatchedTrades().Count(),
                                          position.Position.ProfitLoss, position.LocalRealtimeInfo.OTE);
                    }
                }

                var loggedOff = new ManualResetEventSlim();
                sessionManager.Logoff(loggedOff.Set);
                // The exit code becomes 0 even when the logoff times out.
                Console.WriteLine(loggedOff.Wait(Wait) ? "Logged off." : "The logoff did not end in time.");
                exitCode = 0;
            }

            // Stop comes before Shutdown, and the shared log ends last. This teardown runs only
            // when the method returns normally, since no try/finally guards it.
            ComponentManager.Stop();
            ComponentManager.Shutdown();
            // the static log's writer thread, which the library's components write to, ends only here
            QUAREVIA.Framework.Core.Utility.Log.Shutdown();
            Console.WriteLine("Framework stopped.");
            return exitCode;
        }

        /// <summary>
        /// Places on the account a limit order, moves its price and cancels it, then buys two at market and sells one, and
        /// places a market order that the gateway rejects, printing each order state received; a rejected order stays as it is.
        /// </summary>
        private static void placeOrders(IOrderManager orders, int account)
        {
            // Handlers are added on every call and never removed. The fill text is appended only
            // when the transaction carries a fill size above zero.
            orders.TransactionReceived += t => Console.WriteLine("Order {0} {1}: {2} -> {3}{4}", t.Order.OriginalIdFromGateway, t.Symbol, t.Type,
                t.Order.State, t.FillSize > 0 ? string.Format(", filled {0} at {1}", t.FillSize, t.FillPrice.DecimalPrice) : "");
            orders.OrderRejected += r => Console.WriteLine("Rejected: " + r.Message);
            // One metrics object is shared by every message this method sends.
            var metrics = new OrderMetrics("example");
            var limit = new PlaceOrderMessage(account, "F.US.EPZ26", 1, OrderSide.Buy, false, false, metrics, DateTime.UtcNow);
            limit.NewLimitOrder(ScaledPrice.CreateScaledPriceSafe(6000m), OrderDuration.Day);
            orders.SendOrderAction(limit);
            // The order is looked up by the client Guid the place message carries, together with
            // the account.
            IOrder order = orders.GetOrderBiz(new OrderKey(limit.OrderGuid, account));
            // If the order neither reaches the book nor is rejected within Wait, the test below
            // fails and the modify and cancel are skipped.
            SpinWait.SpinUntil(() => order.State == OrderState.InOrderBook || order.State == OrderState.RejectedByGateway, Wait);
            if (order.State == OrderState.InOrderBook)
            {
                // Modify and cancel messages identify the order by both its gateway id and its
                // client Guid.
                var modify = new ModifyOrderMessage(order.OriginalIdFromGateway, order.GuidFromClient, account, DateTime.UtcNow, metrics);
                modify.ModifyLimitPrice(ScaledPrice.CreateScaledPriceSafe(5990.5m));
                orders.SendOrderAction(modify);
                // Polls the order's limit price rather than its state. The cancel is sent even if
                // the new price never arrived within Wait.
                SpinWait.SpinUntil(() => order.LimitPrice.DecimalPrice == 5990.5m, Wait);
                orders.SendOrderAction(new CancelOrderMessage(order.OriginalIdFromGateway, order.GuidFromClient, account, DateTime.UtcNow, metrics));
                SpinWait.SpinUntil(() => order.State == OrderState.Cancelled, Wait);
            }
            // Each tuple is (symbol, side, quantity). The orders are sent one after another, each
            // after the previous one filled, was rejected or timed out.
            foreach (var trade in new[] { Tuple.Create("F.US.EPZ26", OrderSide.Buy, 2), Tuple.Create("F.US.EPZ26", OrderSide.Sell, 1), Tuple.Create("F.US.CLZ26", OrderSide.Sell, 1) })
            {
                // The constructor takes the quantity before the side, hence Item3 before Item2, as
                // in the limit order above.
                var market = new PlaceOrderMessage(account, trade.Item1, trade.Item3, trade.Item2, false, false, metrics, DateTime.UtcNow);
                market.NewMarketOrder(OrderDuration.Day, default(DateTime));
                orders.SendOrderAction(market);
                IOrder placed = orders.GetOrderBiz(new OrderKey(market.OrderGuid, account));
                SpinWait.SpinUntil(() => placed.State == OrderState.Filled || placed.State == OrderState.RejectedByGateway, Wait);
            }
        }

        /// <summary>
        /// Resolves the symbol and adds handlers to its instrument's events, which subscribes it: prints the ticks, best bids
        /// and asks with volumes and DOM levels that arrive and the day's open, high and low; removing them unsubscribes it.
        /// </summary>
        private static void streamQuotes(string symbol)
        {
            var resolved = new ManualResetEventSlim();
            InstrumentResolutionResponseEventArgs resolution = null;
            ComponentHome<ISubscriptionManager>.GetComponent().ProcessInstrumentResolutionRequest(symbol, r => { resolution = r; resolved.Set(); }, SymbolNameFormat.Gateway);
            // The || short-circuits, so resolution, which is null after a timeout, is only read
            // once the wait succeeded.
            if (!resolved.Wait(Wait) || resolution.Exception != null)
            {
                Console.WriteLine("{0} did not resolve.", symbol);
                return;
            }
            IInstrument instrument = resolution.Instrument;
            var book = new ManualResetEventSlim();
            // The handlers are kept in locals so the same delegate instances can be removed at the
            // end; removing a newly written lambda would not detach them.
            Action<TickArrivedEventArgs> tick = e => Console.WriteLine("{0} trade {1} x {2}", symbol, e.Tick.Price, e.Tick.Volume);
            Action<BestBidAskArrivedEventArgs> bidAsk = e => Console.WriteLine("{0} bid {1} x {2}, ask {3} x {4}", symbol,
                e.BestBidAsk.BestBid.Price, e.BestBidAsk.BestBid.Volume, e.BestBidAsk.BestAsk.Price, e.BestBidAsk.BestAsk.Volume);
            Action<DoMArrivedEventArgs> dom = e =>
            {
                Console.WriteLine("{0} DOM bids {1}, asks {2}", symbol, string.Join(" ", e.DoM.Bids.List.Select(l => l.Price + "x" + l.Volume)),
                                  string.Join(" ", e.DoM.Asks.List.Select(l => l.Price + "x" + l.Volume)));
                // Only the first DOM update matters to the wait below; later Set calls leave the
                // event set.
                book.Set();
            };
            instrument.TickArrived += tick;
            instrument.BestBidAskWithVolumeArrived += bidAsk;
            instrument.DoMArrived += dom;
            // Waits up to Wait for a first DOM update, ignoring a timeout. The extra half second
            // lets further ticks and quotes print before the handlers are removed.
            book.Wait(Wait);
            Thread.Sleep(500);
            Console.WriteLine("{0} today: open {1}, high {2}, low {3}", symbol, ScaledPrice.GetDecimalPriceSafe(instrument.TodayBar.Open),
                              ScaledPrice.GetDecimalPriceSafe(instrument.TodayBar.High), ScaledPrice.GetDecimalPriceSafe(instrument.TodayBar.Low));
            // Removing the handlers after the day's bar is printed ends the printing for this
            // symbol.
            instrument.TickArrived -= tick;
            instrument.BestBidAskWithVolumeArrived -= bidAsk;
            instrument.DoMArrived -= dom;
        }

        /// <summary>
        /// Starts the stand-in servers program built beside the example and waits until it listens (its last line names the IMS).
        /// </summary>
        private static Process startStandInServers()
        {
            // The executable is expected beside this program's own output.
            string program = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "QUAREVIA.StandInServers.exe");
            // Under Mono the executable is started through the mono command with its quoted path
            // as the argument; elsewhere it is run directly with no arguments.
            bool mono = Type.GetType("Mono.Runtime") != null;
            // Redirecting standard output requires UseShellExecute to be false.
            var servers = Process.Start(new ProcessStartInfo(mono ? "mono" : program, mono ? "\"" + program + "\"" : "")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            });
            string line;
            // ReadLine returns null when the servers' output ends, for example when the process
            // exits. In that case the loop stops and the process is returned even though no IMS
            // line was seen.
            while ((line = servers.StandardOutput.ReadLine()) != null)
            {
                Console.WriteLine("Stand-in servers: " + line);
                if (line.StartsWith("IMS:", StringComparison.Ordinal))
                {
                    break;
                }
            }
            return servers;
        }

        /// <summary>
        /// Runs what is posted to it one at a time, in order, on its own thread, as a UI thread would.
        /// </summary>
        private sealed class SerialContext : SynchronizationContext
        {
            /// <summary>
            /// Unbounded queue shared by Post, Send and the worker thread; its consuming
            /// enumeration blocks while the queue is empty.
            /// </summary>
            private readonly BlockingCollection<Action> _work = new BlockingCollection<Action>();
            private readonly Thread _thread;

            public SerialContext()
            {
                // As a background thread the worker does not keep the process alive; its loop runs
                // for the life of the process.
                _thread = new Thread(() =>
                {
                    // The worker makes this context current on its own thread, so code running
                    // there that posts to SynchronizationContext.Current queues back onto the same
                    // thread.
                    SetSynchronizationContext(this);
                    foreach (Action action in _work.GetConsumingEnumerable())
                    {
                        action();
                    }
                }) { IsBackground = true };
                _thread.Start();
            }

            public override void Post(SendOrPostCallback callback, object state)
            {
                // Post returns at once; the callback runs later, after everything queued before
                // it.
                _work.Add(() => callback(state));
            }

            // runs after the work posted before it, as on a UI thread
            public override void Send(SendOrPostCallback callback, object state)
            {
                // A Send made from the worker itself must run inline. Queued, it would wait behind
                // the very item that is waiting for it and block forever.
                if (Thread.CurrentThread == _thread)
                {
                    callback(state);
                    return;
                }
                using (var done = new ManualResetEventSlim())
                {
                    // The finally block releases the caller even if the callback throws. The
                    // exception then surfaces on the worker thread, not in the caller of Send.
                    _work.Add(() => { try { callback(state); } finally { done.Set(); } });
                    done.Wait();
                }
            }

            public override SynchronizationContext CreateCopy()
            {
                // Returning the same instance makes every copy share the one queue and worker
                // thread.
                return this;
            }
        }
    }
}
