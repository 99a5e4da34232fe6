using System;
using System.Linq;
using System.Threading;
using QUAREVIA.StandInServers;
using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.Core.Logger;
using QUAREVIA.Trader.DataAccess.AuthServiceWebReference;
using QUAREVIA.Trader.DataAccess.Properties;
using QUAREVIA.Trader.DataAccess.SCWebService;
using QUAREVIA.Trader.DataAccess.SessionManager.FeatureEnablement;
using QUAREVIA.Trader.DataAccess.SessionManager.LoginServices.AuthService;
using QUAREVIA.Trader.DataAccess.SessionManager.LoginServices.SmartClientwebService;
using Unity;
using Xunit;

namespace QUAREVIA.Trader.Api.Tests
{
    /// <summary>
    /// J10: the SmartClient and AuthService calls of a logon, through the library's login services, against the stand-in.
    /// </summary>
    public sealed class SoapServicesTests : IDisposable
    {
        private static readonly TimeSpan Wait = TimeSpan.FromSeconds(10);

        private readonly StandInSettings _settings = new StandInSettings { GatewayPort = 18181, ImsPort = 18182, DataServerPort = 18183 };
        private readonly SoapStandIn _standIn;

        public SoapServicesTests()
        {
            Synchronizer.Context = new SynchronizationContext();
            ComponentManager.LoadDefault();
            // The commands reach the proxy as the "AuthServiceProxy" component.
            ComponentManager.Container.RegisterInstance<IAuthServiceProxy>("AuthServiceProxy", new AuthServiceProxyImpl());

            _standIn = new SoapStandIn(0, ListedTrader.Load(), _settings);
            _standIn.Start();
        }

        public void Dispose()
        {
            _standIn.Dispose();
            ComponentManager.Stop();
            ComponentManager.Shutdown();
        }

        [Fact]
        public void LoginInformationGivesTheGatewayAndTheAuthServiceOfTheStandIn()
        {
            var result = getTraderLoginInformation("trader1", _standIn.SmartClientUrl);

            Assert.Null(result.Item2);
            TraderLoginInfo2 info = result.Item1;
            Assert.Equal("CHICAGO", info.Location);
            Assert.NotEqual(UpdateStatus.Required, info.Update.Status);
            Assert.Equal(new[] { _standIn.AuthServiceUrl }, info.LoginServers);
            ServiceInfo gateway = Assert.Single(info.GatewayServers);
            Assert.Equal("127.0.0.1", gateway.Address);
            Assert.Equal(_settings.GatewayPort, gateway.Port);
            Assert.Equal("21", gateway.TargetSubsystem);
        }

        [Fact]
        public void LoginInformationOfAnUnknownUserEndsInAUserNameOrPasswordError()
        {
            var result = getTraderLoginInformation("nobody", _standIn.SmartClientUrl);

            Assert.Null(result.Item1);
            var error = Assert.IsType<SmartClientServiceException>(result.Item2);
            Assert.True(error.IsUsernameOrPasswordRelated);
            Assert.Equal("The user name or password is incorrect.", error.LocalizedMessage);
        }

        [Fact]
        public void LoginInformationMovesToTheNextAddressWhenOneIsDown()
        {
            var result = getTraderLoginInformation("trader2", "http://127.0.0.1:1/SmartClient.asmx", _standIn.SmartClientUrl);

            Assert.Null(result.Item2);
            Assert.Equal("LONDON", result.Item1.Location);
        }

        [Fact]
        public void FeatureEnablementsOfTheGatewaySessionReachTheCaller()
        {
            // The address that the host's configuration gives the SmartClient web service (as login information leaves it).
            Settings.Default["QUAREVIA_Trader_DataAccess_SCWebService_SmartClientServices"] = _standIn.SmartClientUrl;
            var service = new SCWebServiceImpl(new[] { _standIn.SmartClientUrl }, new[] { _standIn.SmartClientUrl });
            service.Start();
            var done = new ManualResetEventSlim();
            TraderFeatureEnablement[] enablements = null;
            Exception error = null;

            service.GetFeatureEnablementsAsync("42", "token", 7, (e, ex) => { enablements = e; error = ex; done.Set(); });

            Assert.True(done.Wait(Wait));
            service.Stop();
            Assert.Null(error);
            Assert.Contains(enablements, e => e.Id == 2 && e.GroupId == 1 && e.Name == "OCO orders");
        }

        [Fact]
        public void AuthenticateAcceptsAListedTraderAfterGetVersion()
        {
            IAuthServiceWrapper authService = new AuthServiceWrapperImpl(new[] { _standIn.AuthServiceUrl });
            Version version = null;
            AuthenticationResult result = null;
            Exception error = new Exception("no callback");

            authService.GetVersion((v, ex) => version = v);
            authService.Authenticate(1001, "trader1", "CHICAGO", (r, ex) => { result = r; error = ex; });

            Assert.Equal(new Version(AuthServiceStandIn.Version), version);
            Assert.Null(error);
            Assert.Equal(RequestStatus.Success, result.RequestStatus);
            Assert.Contains(result.Token.ClientRomNumber, _standIn.AuthService.Sessions);
            Assert.NotEmpty(result.Token.SessionInfo);
        }

        [Fact]
        public void AuthenticateRefusesATraderThatIsNotListed()
        {
            IAuthServiceWrapper authService = new AuthServiceWrapperImpl(new[] { _standIn.AuthServiceUrl });
            AuthenticationResult result = null;
            Exception error = null;

            authService.Authenticate(999, "intruder", "CHICAGO", (r, ex) => { result = r; error = ex; });

            Assert.Equal(RequestStatus.AuthorizationFailed, result.RequestStatus);
            Assert.Null(result.Token);
            Assert.IsType<AuthServiceException>(error);
            Assert.Empty(_standIn.AuthService.Sessions);
        }

        [Fact]
        public void BalanceClientGivesTheImsAndTheDataServerOfTheStandIn()
        {
            IAuthServiceWrapper authService = new AuthServiceWrapperImpl(new[] { _standIn.AuthServiceUrl });
            AuthenticationResult auth = null;
            authService.Authenticate(1001, "trader1", "CHICAGO", (r, ex) => auth = r);
            BalancingResult result = null;
            Exception error = new Exception("no callback");

            authService.BalanceClient(auth.Token.ClientRomNumber, auth.Token.SessionInfo, ServiceTypes.MetadataServer | ServiceTypes.DataServer,
                                      false, false, (r, ex) => { result = r; error = ex; });

            Assert.Null(error);
            Assert.Equal(RequestStatus.Success, result.RequestStatus);
            Assert.Equal(new[] { "MetadataServer 127.0.0.1:18182", "DataServer 127.0.0.1:18183" },
                         result.Servers.Select(s => s.ServiceType + " " + s.ExternalAddress));
        }

        [Fact]
        public void LogoutEndsTheSessionAtTheAuthService()
        {
            IAuthServiceWrapper authService = new AuthServiceWrapperImpl(new[] { _standIn.AuthServiceUrl });
            AuthenticationResult auth = null;
            authService.Authenticate(1001, "trader1", "CHICAGO", (r, ex) => auth = r);

            authService.LogoutAsync(auth.Token.ClientRomNumber, auth.Token.SessionInfo);

            Assert.Empty(_standIn.AuthService.Sessions);
        }

        private Tuple<TraderLoginInfo2, Exception> getTraderLoginInformation(string userName, params string[] urls)
        {
            var done = new ManualResetEventSlim();
            Tuple<TraderLoginInfo2, Exception> result = null;
            var service = new SmartClientServices();
            var command = new GetTraderLoginInformationCommand(service, urls.AsEnumerable().GetEnumerator(),
                                                               userName, "7.2.303", "QUAREVIA", LoggerHome.GetComponent(),
                                                               (info, ex) => { result = Tuple.Create(info, ex); done.Set(); }, null);
            command.Completed += (sender, e) => command.Callback(command.Result, command.Error);

            command.Execute();

            Assert.True(done.Wait(Wait));
            command.Dispose();
            service.Dispose();
            return result;
        }
    }
}
