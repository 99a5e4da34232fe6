using System;
using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.Domain.Instruments.TimeManager;
using Xunit;

namespace QUAREVIA.Trader.Api.Tests
{
    /// <summary>
    /// The time manager has no server time until the data server's logon gives it (the line time update answer
    /// of the stand-in data server, read through the QPAdapter and the data server parser).
    /// </summary>
    public sealed class TimeManagerTests : IDisposable
    {
        private readonly StandInLogon _logon = new StandInLogon();

        public void Dispose()
        {
            _logon.Dispose();
        }

        [Fact]
        public void TheServerTimeIsAvailableOnceTheDataServerLogonGivesIt()
        {
            var serverTime = new DateTime(2026, 12, 10, 14, 30, 15, 250, DateTimeKind.Utc);
            _logon.Servers.DataServer.UtcNow = () => serverTime;
            ITimeManager timeManager = ComponentHome<ITimeManager>.GetComponent();

            // Until the data server's logon, asking for the time throws instead of returning a
            // default.
            Assert.Throws<TimeNotAvailableException>(() => timeManager.GetUtcTime());

            Assert.Null(_logon.Logon("trader1", "secret1").Exception);
            // The value matches exactly, down to the 250 ms.
            Assert.Equal(serverTime, timeManager.GetUtcTime());
        }
    }
}
