using System;
using System.Threading;
using QUAREVIA.StandInServers;
using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.DataAccess.SessionManager;
using Xunit;

namespace QUAREVIA.Trader.Api.Tests
{
    /// <summary>
    /// The stand-in servers hosted in-process and the library loaded with its shipped configuration, its SmartClient
    /// pointed at them: the tests log on and off through the session manager as a caller does.
    /// </summary>
    internal sealed class StandInLogon : IDisposable
    {
        /// <summary>
        /// Upper bound for each blocking helper here and in the resolution tests' Waiter, so that a
        /// missing callback fails the test instead of hanging it.
        /// </summary>
        public static readonly TimeSpan Wait = TimeSpan.FromSeconds(20);

        public readonly StandInHost Servers = new StandInHost();
        public readonly ISessionManager SessionManager;
        public readonly SerialSynchronizationContext Context = new SerialSynchronizationContext();

        public StandInLogon()
        {
            // The serial context is installed before the servers start and the components load.
            Synchronizer.Context = Context;
            Servers.Start();
            ComponentManager.LoadDefault();
            SessionManager = SessionManagerHome.GetComponent();
            // The same single-URL array is passed for both web service arguments.
            SessionManager.SetSCWebService(new[] { Servers.Soap.SmartClientUrl }, new[] { Servers.Soap.SmartClientUrl });
        }

        public void Dispose()
        {
            ComponentManager.Stop();
            ComponentManager.Shutdown();
            Servers.Dispose();
            Context.Dispose();
        }

        public SessionManagerResponseArgs Logon(string user, string password)
        {
            var done = new ManualResetEventSlim();
            // Written by the callback and read only after Wait has returned true.
            SessionManagerResponseArgs result = null;
            SessionManager.Logon(user, password, false, args => { result = args; done.Set(); });
            Assert.True(done.Wait(Wait), "the logon did not end");
            return result;
        }

        public void Logoff()
        {
            var done = new ManualResetEventSlim();
            SessionManager.Logoff(done.Set);
            Assert.True(done.Wait(Wait), "the logoff did not end");
        }
    }
}
