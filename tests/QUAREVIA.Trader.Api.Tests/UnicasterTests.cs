/*
 * Integration tests that run the unicaster component over loopback TCP. Most tests load the
 * component manager, start a server channel on a free port, and configure an outbound channel
 * through UnicasterHome. Event handlers on both ends push accepted channels, payloads, failover
 * events and quality estimates into blocking queues, and the test thread takes them in arrival
 * order with a ten-second bound. Dispose tears down the server and the component manager after
 * each test. The last test checks the address order of each failover strategy without any network.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using QUAREVIA.DotNets;
using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.DataAccess.Network;
using QUAREVIA.Trader.DataAccess.Network.Unicaster;
using QUAREVIA.Trader.DataAccess.Network.Unicaster.Configuration;
using QUAREVIA.Trader.DataAccess.Network.Unicaster.FailoverStrategy;
using QUAREVIA.Trader.DataAccess.SessionManager.ConnectionState;
using Xunit;

namespace QUAREVIA.Trader.Api.Tests
{
    public class UnicasterTests : IDisposable
    {
        /// <summary>
        /// The same subsystem number is used by the server and by every client target built in
        /// these tests.
        /// </summary>
        private const int SERVER_SUBSYSTEM = 7;
        /// <summary>
        /// Bounds every queue take and the close wait, so a missing event fails the test instead of
        /// hanging it.
        /// </summary>
        private static readonly TimeSpan TIMEOUT = TimeSpan.FromSeconds(10);

        /// <summary>
        /// The queues are filled by channel event handlers and read by the test thread, which
        /// blocks in take until an item arrives.
        /// </summary>
        private readonly BlockingCollection<IInboundChannel> _accepted = new BlockingCollection<IInboundChannel>();
        private readonly BlockingCollection<byte[]> _atServer = new BlockingCollection<byte[]>();
        private readonly BlockingCollection<byte[]> _atClient = new BlockingCollection<byte[]>();
        private readonly BlockingCollection<ChannelFailoverEventArgs> _failovers = new BlockingCollection<ChannelFailoverEventArgs>();
        private readonly BlockingCollection<ConnectionQuality> _qualities = new BlockingCollection<ConnectionQuality>();
        /// <summary>
        /// Holds only the most recently started server, which is the one Dispose releases.
        /// </summary>
        private IServerChannel _server;

        public UnicasterTests()
        {
            // xUnit builds a new instance per test, so each test starts with a fresh context here.
            Synchronizer.Context = new SynchronizationContext();
        }

        public void Dispose()
        {
            if (_server != null)
            {
                _server.Dispose();
            }
            // The guard lets tests that never load the component manager skip Stop and Shutdown.
            if (ComponentManager.IsStarted)
            {
                ComponentManager.Stop();
                ComponentManager.Shutdown();
            }
        }

        [Fact]
        public void PayloadsCrossBetweenAServerChannelAndAClientChannelAndClosingTheClientIsReported()
        {
            ComponentManager.LoadDefault();
            int port = startServer();
            var closed = new ManualResetEventSlim();
            IOutboundChannel client = connect(UnicasterChannels.Gateway, new LoginFailoverStrategyFactory(), port);

            Assert.True(client.Send(PayloadDataType.Gateway, new byte[] { 1, 2, 3 }));
            // The accepted channel is taken only after the first send; its ChannelClosed handler
            // is attached here, before the client is disposed.
            IInboundChannel inbound = take(_accepted);
            inbound.ChannelClosed += channel => closed.Set();
            Assert.Equal(new byte[] { 1, 2, 3 }, take(_atServer));
            Assert.True(inbound.Send(PayloadDataType.Gateway, new byte[] { 4, 5 }));
            Assert.Equal(new byte[] { 4, 5 }, take(_atClient));
            // With one listening address, the first failover event is already Connected.
            Assert.Equal(ConnectionStatus.Connected, take(_failovers).Status);
            Assert.True(client.IsConnectedAndHasValidSession);

            client.Dispose();

            // Closing is signalled through an event, so a reset event with the same timeout
            // replaces a queue.
            Assert.True(closed.Wait(TIMEOUT), "the server did not see the client go");
        }

        [Fact]
        public void AChannelWhoseFirstAddressDoesNotListenConnectsToTheSecond()
        {
            ComponentManager.LoadDefault();
            int port = startServer();

            // freePort releases its port, so nothing listens on the first address and the channel
            // must fail over to the server port.
            connect(UnicasterChannels.InstrumentMetadataServer, new LoginFailoverStrategyFactory(), freePort(), port);

            Assert.Equal(ConnectionStatus.Disconnected, take(_failovers).Status);
            ChannelFailoverEventArgs connected = take(_failovers);
            Assert.Equal(ConnectionStatus.Connected, connected.Status);
            Assert.Equal(port, connected.Port);
            Assert.NotNull(take(_accepted));
        }

        [Fact]
        public void AChannelConfiguredWithoutASecurityTokenConnects()
        {
            ComponentManager.LoadDefault();
            int port = startServer();

            // Passes a null group array through the overload that takes an explicit group.
            connect(UnicasterChannels.Gateway, new LoginFailoverStrategyFactory(), (byte[])null, port);

            Assert.Equal(ConnectionStatus.Connected, take(_failovers).Status);
        }

        [Fact]
        public void ClosingTheInboundChannelIsReportedToTheClientAndReloginReconnects()
        {
            ComponentManager.LoadDefault();
            int port = startServer();
            connect(UnicasterChannels.DataServer, new ReloginFailoverStrategyFactory(), port);
            Assert.Equal(ConnectionStatus.Connected, take(_failovers).Status);
            // Any Unavailable estimates queued before the link settles are skipped before
            // expecting Normal.
            Assert.Equal(ConnectionQuality.Normal, takeFirst(_qualities, q => q != ConnectionQuality.Unavailable));

            // The server side closes the link; with the relogin strategy the client reports
            // Disconnected, then Unavailable, then reconnects, which yields a second accepted
            // channel.
            take(_accepted).Close(NetsDisconnectCode.Exit);

            Assert.Equal(ConnectionStatus.Disconnected, take(_failovers).Status);
            Assert.Equal(ConnectionQuality.Unavailable, take(_qualities));
            Assert.Equal(ConnectionStatus.Connected, take(_failovers).Status);
            Assert.NotNull(take(_accepted));
        }

        [Fact]
        public void ALoginChannelGivesUpAfterItsLastAddress()
        {
            ComponentManager.LoadDefault();

            IOutboundChannel client = connect(UnicasterChannels.LoginServer, new LoginFailoverStrategyFactory(), freePort(), freePort());

            // Both addresses are dead; Disconnected events are skipped, and the login strategy
            // ends in ForcedClosed.
            Assert.Equal(ConnectionStatus.ForcedClosed, takeFirst(_failovers, e => e.Status != ConnectionStatus.Disconnected).Status);
            Assert.False(client.IsConnectedAndHasValidSession);
        }

        [Fact]
        public void ABalancingChannelAsksForAddressesAndConnectsToThoseItIsGiven()
        {
            ComponentManager.LoadDefault();
            connect(UnicasterChannels.InstrumentMetadataServer, new LoginFailoverStrategyWithBalancingFactory(), freePort(), freePort());
            // Unlike the plain login strategy, the balancing strategy ends its dead addresses with
            // RequiresReconfiguration.
            Assert.Equal(ConnectionStatus.RequiresReconfiguration, takeFirst(_failovers, e => e.Status != ConnectionStatus.Disconnected).Status);
            // The server starts only now, so the only listening address is the one supplied by the
            // reconfiguration below.
            int port = startServer();

            UnicasterHome.GetComponent().ConfigureChannel(UnicasterChannels.InstrumentMetadataServer,
                new[] { new TargetConfiguration("127.0.0.1", port, SERVER_SUBSYSTEM, false, false) }, 0, Guid.NewGuid().ToByteArray());

            ChannelFailoverEventArgs connected = take(_failovers);
            Assert.Equal(ConnectionStatus.Connected, connected.Status);
            Assert.Equal(port, connected.Port);
        }

        [Fact]
        public void ChannelsOfOneGroupShareASubsystemThatOutlivesEachOfThem()
        {
            ComponentManager.LoadDefault();
            int port = startServer();
            // Both channels get the same group bytes, unlike the random group of the short connect
            // overload.
            byte[] group = Guid.NewGuid().ToByteArray();
            IOutboundChannel gateway = connect(UnicasterChannels.Gateway, new LoginFailoverStrategyFactory(), group, port);
            take(_accepted);
            IOutboundChannel ims = connect(UnicasterChannels.InstrumentMetadataServer, new LoginFailoverStrategyFactory(), group, port);
            IInboundChannel imsAtServer = take(_accepted);

            // After the gateway channel is disposed, the other channel of the group must still
            // carry data.
            gateway.Dispose();

            Assert.True(imsAtServer.Send(PayloadDataType.Gateway, new byte[] { 6 }));
            Assert.Equal(new byte[] { 6 }, take(_atClient));
            Assert.True(ims.IsConnectedAndHasValidSession);
        }

        [Fact]
        public void PayloadsArriveWholeAndOnlyAtTheSubscribersOfTheirType()
        {
            ComponentManager.LoadDefault();
            int port = startServer();
            // 3 << 20 is 3,145,728 bytes; the fixed seed makes the content repeatable.
            var large = new byte[3 << 20];
            new Random(4).NextBytes(large);
            IOutboundChannel client = connect(UnicasterChannels.Gateway, new LoginFailoverStrategyFactory(), port);

            // The server subscribes only to Gateway payloads, so the Dialogue payload never
            // reaches _atServer and the first item there must be the empty one.
            client.Send(PayloadDataType.Dialogue, new byte[] { 9 });
            client.Send(PayloadDataType.Gateway, new byte[0]);
            client.Send(PayloadDataType.Gateway, large);

            Assert.Empty(take(_atServer));
            Assert.Equal(large, take(_atServer));
        }

        [Fact]
        public void ChannelsOfTheUnicasterSectionConnectWithoutBeingConfigured()
        {
            int port = freePort();
            // Reads the shipped XML configuration next to the assembly so the temp copy differs
            // only in the unicaster section.
            string shipped = File.ReadAllText(Path.Combine(Core.Config.Configuration.GetAssemblyPath(), Core.Config.Configuration.XmlConfigurationFileName));
            string file = Path.GetTempFileName();
            // The empty unicaster element is replaced by a SecBuf channel: {0} is a dead primary
            // port, {1} the subsystem, {2} the failover port where the server will listen.
            File.WriteAllText(file, shipped.Replace("<unicaster />", string.Format(
                "<unicaster><parameters><parameter name=\"UseSOKeepAliveMode\" value=\"1\" /></parameters>" +
                "<channel name=\"SecBuf\" remotehost=\"127.0.0.1\" port=\"{0}\" targetsubsystem=\"{1}\">" +
                "<failover remotehost=\"127.0.0.1\" port=\"{2}\" targetsubsystem=\"{1}\" /></channel></unicaster>",
                freePort(), SERVER_SUBSYSTEM, port)));
            ComponentManager.LoadConfiguration(file);
            // The server starts on the port written into the file.
            startServer(port);

            // No ConfigureChannel call: the channel takes its addresses from the loaded file.
            IOutboundChannel client = UnicasterHome.GetComponent().GetChannel(UnicasterChannels.SecBuf);
            client.ChannelFailover += _failovers.Add;
            client.SetFailoverStrategy(new LoginFailoverStrategyFactory());

            Assert.Equal(ConnectionStatus.Disconnected, take(_failovers).Status);
            ChannelFailoverEventArgs connected = take(_failovers);
            Assert.Equal(ConnectionStatus.Connected, connected.Status);
            Assert.Equal(port, connected.Port);
        }

        [Fact]
        public void FailoverStrategiesGiveTheAddressesInTheirOrder()
        {
            // Each entry is the returned index plus whether reconnection is still allowed. With 3
            // addresses, login gives 1, 2, then 2 with reconnection refused. With 2 addresses,
            // balancing refuses after 1, 0, 1. Relogin keeps alternating 1, 0 and always allows
            // reconnection.
            Assert.Equal(new[] { "1+", "2+", "2-" }, nextAddresses(new LoginFailoverStrategyFactory(), 3, 3));
            Assert.Equal(new[] { "1+", "0+", "1-" }, nextAddresses(new LoginFailoverStrategyWithBalancingFactory(), 2, 3));
            Assert.Equal(new[] { "1+", "0+", "1+", "0+" }, nextAddresses(new ReloginFailoverStrategyFactory(), 2, 4));
        }

        private static string[] nextAddresses(IFailoverStrategyFactory factory, int addresses, int count)
        {
            // The event callback is ignored, and the strategy is disposed once the array is built.
            using (IFailoverStrategy strategy = factory.CreateFailoverStrategy(addresses, "test", args => { }))
            {
                // ToArray runs inside the using block. Concatenation evaluates left to right, so
                // AllowReconnection is read after GetNextAddressIndex has advanced.
                return Enumerable.Range(0, count)
                    .Select(i => strategy.GetNextAddressIndex() + (strategy.AllowReconnection ? "+" : "-"))
                    .ToArray();
            }
        }

        private int startServer(int port = 0)
        {
            // Zero means pick a free port; the configuration test passes a chosen one instead.
            port = port == 0 ? freePort() : port;
            _server = UnicasterHome.GetComponent().CreateServerChannel();
            // Each accepted channel is subscribed inside the handler, so payloads from every
            // accepted channel land in _atServer.
            _server.NewChannelAccepted += channel =>
            {
                channel.Subscribe(PayloadDataType.Gateway, payload => _atServer.Add(payload.Data));
                _accepted.Add(channel);
            };
            _server.Start(new ServerChannelConfiguration(SERVER_SUBSYSTEM, port, false, false));
            return port;
        }

        private IOutboundChannel connect(UnicasterChannels channel, IFailoverStrategyFactory strategy, params int[] ports)
        {
            // A new random group per call keeps channels from separate connect calls out of the
            // same group.
            return connect(channel, strategy, Guid.NewGuid().ToByteArray(), ports);
        }

        private IOutboundChannel connect(UnicasterChannels channel, IFailoverStrategyFactory strategy, byte[] group, params int[] ports)
        {
            IUnicasterFramework unicaster = UnicasterHome.GetComponent();
            // Each port becomes a loopback target in the given order, which is the order the
            // failover strategies index.
            unicaster.ConfigureChannel(channel, ports.Select(p => new TargetConfiguration("127.0.0.1", p, SERVER_SUBSYSTEM, false, false)).ToArray(),
                0, group);
            IOutboundChannel client = unicaster.GetChannel(channel);
            client.Subscribe(PayloadDataType.Gateway, payload => _atClient.Add(payload.Data));
            client.ChannelFailover += _failovers.Add;
            client.ConnectionQualityEstimated += e => _qualities.Add(e.Quality);
            // Handlers are attached before SetFailoverStrategy, so events it raises reach the
            // queues.
            client.SetFailoverStrategy(strategy);
            return client;
        }

        private static T take<T>(BlockingCollection<T> items)
        {
            T item;
            // TryTake returns false when nothing arrives within the timeout, which fails the
            // assertion with this message.
            Assert.True(items.TryTake(out item, TIMEOUT), "nothing came in time");
            return item;
        }

        private static T takeFirst<T>(BlockingCollection<T> items, Func<T, bool> match)
        {
            T item;
            // Discards items until one matches. Each take is still time-bounded, so a missing
            // match ends in a failed assertion.
            while (!match(item = take(items)))
            {
            }
            return item;
        }

        private static int freePort()
        {
            // Port 0 lets the OS choose. Stopping the listener frees the port, so it can serve as
            // a server port or as an address where nothing listens.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }
}
