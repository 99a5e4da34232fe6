/*
 * Declares the contracts around an authentication service. Callback delegates carry either a
 * result or an exception. A proxy interface mirrors the remote calls synchronously and returns
 * their results directly. A wrapper reports through those delegates and raises NotAuthenticated. A
 * holder interface processes authentication results and request statuses, and a failover strategy
 * tracks the current URL among a list of URLs.
 */
using System;
using QUAREVIA.Trader.DataAccess.AuthServiceWebReference;
using QUAREVIA.Trader.Core.ComponentFramework;

namespace QUAREVIA.Trader.DataAccess.SessionManager.LoginServices.AuthService
{
    /// <summary>
    /// Each callback pairs a result with an Exception, so one delegate carries both outcomes of a
    /// call.
    /// </summary>
    internal delegate void VersionCallback(Version result,Exception exception);
    internal delegate void AuthenticateCallback(AuthenticationResult result, Exception exception);
    internal delegate void BalancingCallback(BalancingResult result, Exception exception);

    interface IAuthServiceProxyHolder
    {
        IProxyExecutionStrategy ProxyExecutionStrategy { get; }

        void ProcessNewAuthenticationResult(AuthenticationResult authResult);
        /// <summary>
        /// Takes a nullable status, so callers can pass one even when a call produced no status.
        /// </summary>
        bool CheckNotAuthenticatedState(RequestStatus? requestStatus);
        void ProcessReportingRequestStatus(RequestStatus requestStatus);
    }

    [ComponentName("AuthServiceProxy")]
    public interface IAuthServiceProxy
    {
        string Url { get; set; }

        AuthenticationResult Authenticate(int gwTraderId, string gwTraderName, string gwLocationCode, string clientInfo);
        AuthenticationResult ReauthenticateCqgt(int gwTraderId, string gwTraderName, string gwLocationCode, uint previousRomNumber, string clientInfo);

        /// <summary>
        /// The client ROM number and sessionInfo bytes together identify the client session for
        /// balancing, logout and activity reporting.
        /// </summary>
        BalancingResult BalanceClient(uint clientRomNumber, byte[] sessionInfo, ServiceTypes type, bool changeLocation);
        string GetVersion();
        RequestStatus LogOut(uint clientRomNumber, byte[] sessionInfo);
        RequestStatus ReportClientActivity(uint clientRomNumber, byte[] sessionInfo);

        void Discover();
    }

    [ComponentName("AuthServiceWrapper")]
    internal interface IAuthServiceWrapper
    {
        event EventHandler NotAuthenticated;

        void GetVersion(VersionCallback callback);
        void SetAuthServiceUrls(System.Collections.Generic.ICollection<string> urls);
        void Authenticate(int gwTraderId,string gwTraderName, string gwLocationName, AuthenticateCallback callback);
        void Reauthenticate(int gwTraderId, string gwTraderName, string gwLocationName, uint previousROMNumber, bool suppressException, AuthenticateCallback callback);
        void ReauthenticateAsync(int gwTraderId, string gwTraderName, string gwLocationName, uint previousROMNumber, bool suppressException, AuthenticateCallback callback);
        void BalanceClientAsync(uint clientROMNumber, byte[] sessionInfo, ServiceTypes serviceTypeFlags, bool changeLocation, bool suppressException, BalancingCallback callback);
        void BalanceClient(uint clientROMNumber, byte[] sessionInfo, ServiceTypes serviceTypeFlags, bool changeLocation, bool suppressException, BalancingCallback callback);
        void LogoutAsync(uint clientROMNumber, byte[] sessionInfo);
    }

    public interface IProxyExecutionStrategy
    {
        string CurrentUrl { get; set; }
        FailoverUrlList Urls { get; }
        bool UseInfinitFailoverLoop { get; }

        void RenewConnection();
        void ReportSucessfulCall();
        /// <summary>
        /// The caller supplies the Random instance, so the interval can vary between calls without
        /// the strategy owning a generator.
        /// </summary>
        int GetFailoverInterval(Random random);
    }
}
