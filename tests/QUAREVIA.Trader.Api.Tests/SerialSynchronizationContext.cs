using System;
using System.Collections.Concurrent;
using System.Reflection;
using System.Threading;

namespace QUAREVIA.Trader.Api.Tests
{
    /// <summary>
    /// A synchronization context that runs what is posted to it one at a time on its own thread, in order, as a UI
    /// thread does: the order-routing components expect their posted work (gateway messages, timeouts) not to overlap.
    /// </summary>
    internal sealed class SerialSynchronizationContext : SynchronizationContext, IDisposable
    {
        private readonly BlockingCollection<Action> _work = new BlockingCollection<Action>();
        private readonly Thread _thread;

        public SerialSynchronizationContext()
        {
            _thread = new Thread(() =>
            {
                // Work run here that captures the current context posts back to this same queue.
                SetSynchronizationContext(this);
                foreach (Action action in _work.GetConsumingEnumerable())
                {
                    try
                    {
                        action();
                    }
                    catch (Exception e)
                    {
                        // as a UI thread's loop reports an error of its work and goes on
                        Console.Error.WriteLine("Posted work failed: " + e);
                    }
                }
            }) { IsBackground = true, Name = "Serial synchronization context" };
            _thread.Start();
        }

        public override void Post(SendOrPostCallback d, object state)
        {
            _work.Add(() => d(state));
        }

        public override void Send(SendOrPostCallback d, object state)
        {
            // From its own thread, Send runs the work at once, because queuing and waiting would
            // block the thread on itself.
            if (Thread.CurrentThread == _thread)
            {
                d(state);
                return;
            }
            Exception error = null;
            using (var done = new ManualResetEventSlim())
            {
                // done is set in finally, so the caller is released even when the work fails. The
                // error is rethrown on the caller's thread.
                _work.Add(() => { try { d(state); } catch (Exception e) { error = e; } finally { done.Set(); } });
                done.Wait();
            }
            if (error != null)
            {
                // The original exception is kept as the inner exception, with its stack trace.
                throw new TargetInvocationException(error);
            }
        }

        public override SynchronizationContext CreateCopy()
        {
            // Copies share the one queue and thread, so posted work keeps its order.
            return this;
        }

        public void Dispose()
        {
            // The loop ends once the queued work has run. Post or Send after this throws from Add.
            _work.CompleteAdding();
        }
    }
}
