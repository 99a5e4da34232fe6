/*
 * Checks ThrottleTimer: the first TryStart runs the action at once on the calling thread, while a
 * second TryStart within the 200 ms interval runs nothing then and defers the call until the
 * interval has passed, which a TimeCounter started between the two measures.
 */
using System;
using System.Threading;
using QUAREVIA.Framework.Core.Utility;
using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.Core.Utility;
using Xunit;

namespace QUAREVIA.Trader.Api.Tests
{
    public class TimeCounterTests
    {
        [Fact]
        public void ThrottleTimerCallsAtOnceThenWaitsOutTheInterval()
        {
            // A plain context is installed so the library's Synchronizer has one without a UI
            // message loop.
            Synchronizer.Context = new SynchronizationContext();
            int calls = 0;
            var second = new ManualResetEventSlim();
            using (var timer = new ThrottleTimer(() => { if (Interlocked.Increment(ref calls) == 2) second.Set(); }, 200))
            {
                timer.TryStart();
                Assert.Equal(1, calls);

                var counter = new TimeCounter(true);
                timer.TryStart();
                Assert.Equal(1, calls);
                Assert.True(second.Wait(5000));
                // The lower bound of 150 leaves slack below the 200 ms interval for timer
                // resolution.
                Assert.InRange(counter.Interval.TotalMilliseconds, 150, 5000);
            }
        }

    }
}
