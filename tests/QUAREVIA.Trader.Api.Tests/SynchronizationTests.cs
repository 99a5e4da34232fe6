/*
 * Runs SyncControl, SynchronizedDelegates and ApplicationDirector.WaitForAsyncChangeToTrue against
 * one shared WinForms thread. The nested UiThread starts an STA background thread that creates a
 * SyncControl and a Control on that thread, signals that they are ready, then enters
 * Application.Run. Every test instance reads the same thread and controls from the lazily built
 * singleton and compares the ManagedThreadId where each delegate ran with the UI thread's id.
 */
using System;
using System.Threading;
using System.Windows.Forms;
using QUAREVIA.Framework.Core.Utility;
using Xunit;

namespace QUAREVIA.Trader.Api.Tests
{
    /// <summary>
    /// The UI-thread helpers against a WinForms thread with its message loop (run under Xvfb).
    /// </summary>
    public sealed class SynchronizationTests
    {
        // One UI thread for the whole run, as in an application: Mono's WinForms synchronization
        // context marshals to the thread of the first one created.
        private static readonly Lazy<UiThread> _ui = new Lazy<UiThread>(() => new UiThread());

        /// <summary>
        /// The first read of _ui.Value starts the UI thread; later test instances reuse it.
        /// </summary>
        private readonly Thread _uiThread = _ui.Value.Thread;
        private readonly SyncControl _syncControl = _ui.Value.SyncControl;
        private readonly Control _control = _ui.Value.Control;

        [Fact]
        public void SyncControlRunsDelegatesOnTheUiThread()
        {
            var posted = new ManualResetEvent(false);
            int postedOn = 0;

            // Invoke runs the delegate on the UI thread with "quotes" as its argument and returns
            // its result to this thread.
            object invoked = _syncControl.Invoke(new Func<string, string>(name => name + " on " + Thread.CurrentThread.ManagedThreadId), "quotes");
            // BeginInvoke returns without waiting, so the test waits on the event before it checks
            // the thread.
            _syncControl.BeginInvoke(new MethodInvoker(() =>
            {
                postedOn = Thread.CurrentThread.ManagedThreadId;
                posted.Set();
            }));

            Assert.Equal("quotes on " + _uiThread.ManagedThreadId, invoked);
            Assert.True(posted.WaitOne(5000), "the posted delegate did not run");
            Assert.Equal(_uiThread.ManagedThreadId, postedOn);
        }

        [Fact]
        public void SynchronizedDelegatesCallEachSubscriberThroughItsSynchronizer()
        {
            var delegates = new SynchronizedDelegates();
            int uiCalls = 0, uiThreadId = 0, directCalls = 0, directThreadId = 0;
            Action<int> onUi = step => { uiCalls += step; uiThreadId = Thread.CurrentThread.ManagedThreadId; };
            Action<int> direct = step => { directCalls += step; directThreadId = Thread.CurrentThread.ManagedThreadId; };

            // A subscriber added with a control is called through it on the UI thread; one added
            // with null is called on the invoking thread.
            delegates.Add("Tick", _control, onUi);
            delegates.Add("Tick", null, direct);
            delegates.Invoke("Tick", 1);

            Assert.Equal(1, uiCalls);
            Assert.Equal(_uiThread.ManagedThreadId, uiThreadId);
            Assert.Equal(1, directCalls);
            Assert.Equal(Thread.CurrentThread.ManagedThreadId, directThreadId);

            // Remove takes the key and the delegate, so only the UI subscriber goes.
            delegates.Remove("Tick", onUi);
            delegates.Invoke("Tick", 1);
            // Invoking a key with no subscribers changes none of the counts.
            delegates.Invoke("Other", 1);

            Assert.Equal(1, uiCalls);
            Assert.Equal(2, directCalls);
            Assert.Equal(1, delegates.Count("Tick"));
        }

        [Fact]
        public void SubscribersOfAKeyRemovedInTurnCanBeAddedAgain()
        {
            var delegates = new SynchronizedDelegates();
            int firstCalls = 0, secondCalls = 0;
            Action<int> first = step => firstCalls += step;
            Action<int> second = step => secondCalls += step;

            delegates.Add("Tick", null, first);
            delegates.Add("Tick", null, second);
            // Both subscribers are removed, so the key is left with none before first is added
            // again.
            delegates.Remove("Tick", first);
            delegates.Remove("Tick", second);
            delegates.Add("Tick", null, first);
            delegates.Invoke("Tick", 1);

            Assert.Equal(new[] { 1, 0 }, new[] { firstCalls, secondCalls });
        }

        [Fact]
        public void WaitForAsyncChangeToTruePumpsTheMessagesOfTheUiThread()
        {
            // The body runs on the UI thread itself, so a delegate posted from it waits in that
            // thread's message queue.
            object changed = _syncControl.Invoke(new Func<bool>(() =>
            {
                bool flag = false;
                // Posted to this very thread: it runs only if the wait processes the message queue.
                _syncControl.BeginInvoke(new MethodInvoker(() => flag = true));
                ApplicationDirector.WaitForAsyncChangeToTrue(() => flag, 5);
                return flag;
            }));

            // Invoke returns the bool boxed as object, so it is compared with a boxed true.
            Assert.Equal(true, changed);
        }

        private sealed class UiThread
        {
            public readonly Thread Thread;
            public SyncControl SyncControl;
            public Control Control;

            public UiThread()
            {
                // The constructor waits on this event until the controls exist on the new thread.
                var ready = new ManualResetEvent(false);
                Thread = new Thread(() =>
                {
                    SyncControl = new SyncControl();
                    Control = new Control();
                    // CreateControl gives the control its handle, so calls through it have a
                    // window on this thread.
                    Control.CreateControl();
                    ready.Set();
                    // Application.Run without a form keeps the message loop running for the rest
                    // of the run.
                    Application.Run();
                });
                Thread.SetApartmentState(ApartmentState.STA);
                // A background thread does not keep the test process alive once the tests end.
                Thread.IsBackground = true;
                Thread.Start();
                // Construction fails if the UI thread is not ready within 10 seconds.
                Assert.True(ready.WaitOne(10000), "the UI thread did not start");
            }
        }
    }
}
