using System;
using System.Threading;
using QUAREVIA.StandInServers;
using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.Core.Exceptions;
using QUAREVIA.Trader.DataAccess.SCWebService;
using QUAREVIA.Trader.DataAccess.SessionManager;
using QUAREVIA.Trader.DataAccess.SessionManager.LoginServices.SmartClientwebService;
using Xunit;

namespace QUAREVIA.Trader.Api.Tests
{
    /// <summary>
    /// The SmartClient calls besides logon (demo login request, batch order parsing, error report) through the
    /// "SCWebService" component, against the stand-in SmartClient web service.
    /// </summary>
    public sealed class SmartClientTests : IDisposable
    {
        private static readonly TimeSpan Wait = TimeSpan.FromSeconds(10);
        /// <summary>
        /// The tests expect no answer from this address, so a request sent here fails and the
        /// client has to move on or give up.
        /// </summary>
        private const string DownUrl = "http://127.0.0.1:1/SmartClient.asmx";

        private readonly SoapStandIn _standIn = new SoapStandIn(0, ListedTrader.Load(), new StandInSettings());

        public SmartClientTests()
        {
            // The base SynchronizationContext posts work to the thread pool, so the components'
            // callbacks run without any message loop.
            Synchronizer.Context = new SynchronizationContext();
            ComponentManager.LoadDefault();
            _standIn.Start();
            useSmartClient(_standIn.SmartClientUrl);
        }

        public void Dispose()
        {
            ComponentManager.Stop();
            ComponentManager.Shutdown();
            _standIn.Dispose();
        }

        private static ISCWebService smartClient
        {
            get { return SCWebServiceHome.GetComponent(); }
        }

        private static void useSmartClient(params string[] urls)
        {
            // The same address list is passed as both arguments, so every call made through the
            // session manager goes to the given addresses.
            SessionManagerHome.GetComponent().SetSCWebService(urls, urls);
        }

        [Fact]
        public void DemoLoginRequestReachesTheService()
        {
            var result = requestDemoLogin("Ann", "Lee", "ann@example.com");

            Assert.Null(result.Item2);
            // A reply number of 0 comes with no exception, unlike the refused request below, which
            // carries the service's error number.
            Assert.Equal(0, result.Item1.Number);
            Assert.Equal(new[] { "ann@example.com" }, _standIn.SmartClient.DemoLoginRequests);
        }

        [Fact]
        public void DemoLoginRequestRefusedByTheServiceEndsInItsError()
        {
            var result = requestDemoLogin("Ann", "Lee", "no address");

            Assert.Equal(SmartClientStandIn.InvalidDemoRequestError, result.Item1.Number);
            var error = Assert.IsAssignableFrom<QUAREVIALocalizableException>(result.Item2);
            // The exception carries the service's own message, not a separate client-side text.
            Assert.Equal(result.Item1.Message, error.Message);
            Assert.Empty(_standIn.SmartClient.DemoLoginRequests);
        }

        [Fact]
        public void RequestsMoveToTheNextAddressWhenOneIsDown()
        {
            useSmartClient(DownUrl, _standIn.SmartClientUrl);

            var result = requestDemoLogin("Ann", "Lee", "ann@example.com");

            Assert.Null(result.Item2);
            Assert.Single(_standIn.SmartClient.DemoLoginRequests);
        }

        [Fact]
        public void RequestsEndInServiceUnavailableWhenNoAddressAnswers()
        {
            useSmartClient(DownUrl);

            var result = requestDemoLogin("Ann", "Lee", "ann@example.com");

            // Assert.Same requires the shared WebServiceUnavailableError instance, not a new
            // exception carrying the same text.
            Assert.Same(QUAREVIAWebServiceException.WebServiceUnavailableError, result.Item2);
        }

        [Fact]
        public void BatchOrdersOfNoSessionEndInTheServiceError()
        {
            // An empty session id and token mean no session. The refusal comes back as a
            // localizable exception with the service's message.
            var result = parseBatchOrders("", "", "BUY 2 EP MKT");

            var error = Assert.IsAssignableFrom<QUAREVIALocalizableException>(result.Item2);
            Assert.Equal("The session is not logged on.", error.Message);
        }

        [Fact]
        public void ErrorReportReachesTheService()
        {
            smartClient.SendErrorReport("error report");

            Assert.True(SpinWait.SpinUntil(() => _standIn.SmartClient.ErrorReports.Length > 0, Wait));
            Assert.Equal(new[] { "error report" }, _standIn.SmartClient.ErrorReports);
        }

        /// <summary>
        /// Blocks until the callback runs, then returns the reply and exception as a tuple, because
        /// either one can carry the outcome.
        /// </summary>
        private static Tuple<SmartClientWebServiceError, Exception> requestDemoLogin(string firstName, string lastName, string email)
        {
            var done = new ManualResetEventSlim();
            Tuple<SmartClientWebServiceError, Exception> result = null;
            smartClient.RequestDemoLogin(firstName, lastName, email, (r, ex) => { result = Tuple.Create(r, ex); done.Set(); });
            Assert.True(done.Wait(Wait));
            return result;
        }

        private static Tuple<ParsedOrdersExtDS, Exception> parseBatchOrders(string sessionId, string sessionToken, params string[] orders)
        {
            var done = new ManualResetEventSlim();
            Tuple<ParsedOrdersExtDS, Exception> result = null;
            // Same pattern as requestDemoLogin: the callback stores the parsed orders and any
            // exception, then releases the wait.
            smartClient.ParseBatchOrders(sessionId, sessionToken, 7, orders, (r, ex) => { result = Tuple.Create(r, ex); done.Set(); });
            Assert.True(done.Wait(Wait));
            return result;
        }
    }
}
