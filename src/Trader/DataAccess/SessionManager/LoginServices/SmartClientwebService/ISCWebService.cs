/*
 * Declares an asynchronous client for a web service. Each request takes its arguments plus a
 * callback that receives the typed result and an Exception. Endpoints are set through Configure
 * with separate regular and demo URL lists, and proxy authentication failures are raised as an
 * event carrying the IWebProxy.
 */
using System;
using System.Collections.Generic;
using QUAREVIA.Trader.DataAccess.SCWebService;
using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.DataAccess.SessionManager.FeatureEnablement;

namespace QUAREVIA.Trader.DataAccess.SessionManager.LoginServices.SmartClientwebService
{
    [ComponentName("SCWebService")]
    public interface ISCWebService
    {
        event Action<System.Net.IWebProxy> HttpProxyAuthenticationFailed;

        void GetTraderLoginInformation(string username, string version, Action<TraderLoginInfo2, Exception> processTraderLoginInfo);
        /// <summary>
        /// Session id, token and location id identify the caller, matching the arguments of the
        /// feature enablements manager's Initialize.
        /// </summary>
        void GetFeatureEnablementsAsync(string sessionId, string sessionToken, int locationId, Action<TraderFeatureEnablement[], Exception> processFeatureEnablement);
        void CancelCurrentOperation();
        void Configure(IEnumerable<string> url, IEnumerable<string> demoUrl);
        void SendErrorReport(string errorReport);
        void RequestDemoLogin(string firstName, string lastName, string email, Action<SmartClientWebServiceError, Exception> processRequestDemoLogin);
        void ParseBatchOrders(string sessionId, string sessionToken, int locationId, string[] strings, Action<ParsedOrdersExtDS, Exception> processParseBatchOrders);
    }
}
