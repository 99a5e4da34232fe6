using System;
using System.Linq;
using System.Threading;
using QUAREVIA.StandInServers;
using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.Core.Logger;
using QUAREVIA.Trader.DataAccess.AuthServiceWebReference;
using QUAREVIA.Trader.DataAccess.SCWebService;
using QUAREVIA.Trader.DataAccess.SessionManager.LoginServices.AuthService;
using QUAREVIA.Trader.DataAccess.SessionManager.LoginServices.SmartClientwebService;
using Unity;
using Xunit;

namespace QUAREVIA.Trader.Api.Tests
{
    /// <summary>
    /// The SmartClient and AuthService calls of a logon, through the library's login services, against the stand-in.
    /// </summary>
    public sealed class SoapServicesTests : IDisposable
    {
        private static readonly TimeSpan Wait = TimeSpan.FromSeconds(10);

        private readonly SoapStandIn _standIn;

        public SoapServicesTests()
        {
            // Callbacks posted to this context run on the thread pool, so none of them needs a
            // message loop to complete.
            Synchronizer.Context = new SynchronizationContext();
            ComponentManager.LoadDefault();
            // The commands reach the proxy as the "AuthServiceProxy" component.
            ComponentManager.Container.RegisterInstance<IAuthServiceProxy>("AuthServiceProxy", new AuthServiceProxyImpl());

            _standIn = new SoapStandIn(0, ListedTrader.Load(), new StandInSettings());
            _standIn.Start();
        }

        public void Dispose()
        {
            _standIn.Dispose();
            ComponentManager.Stop();
            ComponentManager.Shutdown();
        }

        [Fact]
        public void LoginInformationMovesToTheNextAddressWhenOneIsDown()
        {
            var result = getTraderLoginInformation("trader2", "http://127.0.0.1:1/SmartClient.asmx", _standIn.SmartClientUrl);

            Assert.Null(result.Item2);
            // Only the second address answers, so a location in the result shows the command moved
            // past the first address.
            Assert.Equal("LONDON", result.Item1.Location);
        }

        [Fact]
        public void AuthenticateRefusesATraderThatIsNotListed()
        {
            IAuthServiceWrapper authService = new AuthServiceWrapperImpl(new[] { _standIn.AuthServiceUrl });
            AuthenticationResult result = null;
            Exception error = null;

            // The assertions read result and error straight after this call without waiting, so
            // they rely on the callback having run before Authenticate returns.
            authService.Authenticate(999, "intruder", "CHICAGO", (r, ex) => { result = r; error = ex; });

            Assert.Equal(RequestStatus.AuthorizationFailed, result.RequestStatus);
            Assert.Null(result.Token);
            Assert.IsType<AuthServiceException>(error);
        }

        private Tuple<TraderLoginInfo2, Exception> getTraderLoginInformation(string userName, params string[] urls)
        {
            var done = new ManualResetEventSlim();
            Tuple<TraderLoginInfo2, Exception> result = null;
            var service = new SmartClientServices();
            // The command steps through this enumerator to reach the next address after a failure.
            var command = new GetTraderLoginInformationCommand(service, urls.AsEnumerable().GetEnumerator(),
                                                               userName, "7.2.303", "QUAREVIA", LoggerHome.GetComponent(),
                                                               (info, ex) => { result = Tuple.Create(info, ex); done.Set(); }, null);
            // The Completed handler passes the command's Result and Error to its Callback, which
            // builds the tuple and releases the wait.
            command.Completed += (sender, e) => command.Callback(command.Result, command.Error);

            command.Execute();

            Assert.True(done.Wait(Wait));
            // The command and service are disposed only after the callback has fired or the wait
            // has timed out.
            command.Dispose();
            service.Dispose();
            return result;
        }
    }
}
