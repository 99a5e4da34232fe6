/*
 * Tracks outstanding requests by message key and, when one is not answered in time, posts its
 * callback with stored timeout arguments to the SynchronizationContext given at registration. Add
 * stores a PendingCall with a local-time deadline and starts a one-shot 500 ms timer when the
 * table was empty. Remove takes the entry out and returns its callback to the caller.
 * processTimerElapsed polls a snapshot of the table, removes expired entries under the lock, posts
 * their callbacks and re-arms the timer. Every access to the table goes through _syncRoot, and a
 * ComponentManager stop clears the table so nothing further fires.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Threading;
using System.Timers;
using QUAREVIA.Trader.Core.ComponentFramework;

using log4net;

namespace QUAREVIA.Trader.Core.Utility
{
    public static class PendingCalls
    {
        private static readonly object _syncRoot = new object();
        /// <summary>
        /// Polling period in milliseconds; AutoReset is turned off in the static constructor, so
        /// each tick re-arms the timer in processTimerElapsed's finally block and ticks never
        /// overlap.
        /// </summary>
        private static readonly System.Timers.Timer _pendingCallsTimer = new System.Timers.Timer(500);
        /// <summary>
        /// Maps each message key to its PendingCall; keys match by their Equals and GetHashCode.
        /// </summary>
        private static readonly Hashtable _pendingCalls;

        /// <summary>
        /// Sets up the timer handler, the table and the stop handler once, before any member is
        /// used.
        /// </summary>
        static PendingCalls()
        {
            lock (_syncRoot)
            {
                _pendingCallsTimer.Elapsed += processTimerElapsed;
                _pendingCallsTimer.AutoReset = false; 
                _pendingCalls = new Hashtable();
                ComponentManager.Stopped += processComponentManagerStopped;
            }
        }

        /// <summary>
        /// Immutable record of one outstanding call; AnswerBy is a DateTime.Now-based deadline,
        /// compared against DateTime.Now on each tick.
        /// </summary>
        private sealed class PendingCall
        {
            public readonly Delegate Callback;
            public readonly SynchronizationContext SynContext;
            public readonly object[] TimeoutArgs;
            public readonly DateTime AnswerBy;

            public PendingCall(Delegate callback, SynchronizationContext context, object[] timeoutArgs, DateTime answerBy)
            {
                Callback = callback;
                SynContext = context;
                TimeoutArgs = timeoutArgs;
                AnswerBy = answerBy;
            }
        }


        /// <summary>
        /// Throws for a non-positive timeout and silently registers nothing while the framework is
        /// not working; adding an existing key replaces its entry and deadline, so the earlier
        /// callback never fires. Example: timeoutInSeconds 5 at 10:00:00 gives AnswerBy 10:00:05,
        /// and the timeout fires on the first tick after that, up to about 500 ms later.
        /// </summary>
        public static void Add(object messageKey, Delegate callback,
            SynchronizationContext synContext, object[] timeoutArgs, int timeoutInSeconds)
        {
            if (timeoutInSeconds <= 0)
            {
                throw new ArgumentException("timeoutInSeconds must be positive");
            }

            if (!ComponentHome<IFrameworkLifecycle>.GetComponent().IsWorking)
            {
                return;
            }

            lock (_syncRoot)
            {
                // The count before insertion decides whether the timer must be started: only a
                // table that was empty has no timer running.
                var startCount = _pendingCalls.Count;

                _pendingCalls[messageKey] =
                    new PendingCall(callback, synContext, timeoutArgs, DateTime.Now.AddSeconds(timeoutInSeconds));

                if (startCount == 0)
                {
                    _pendingCallsTimer.Start();
                }
            }
        }

        /// <summary>
        /// Returns the callback so the caller can deliver the answer itself, or null when the key
        /// is unknown, for example after it has already timed out; Contains takes the same lock
        /// again, which Monitor allows.
        /// </summary>
        public static Delegate Remove(object messageKey)
        {
            lock (_syncRoot)
            {
                if (!Contains(messageKey))
                {
                    return null;
                }
                var pendingCall = (PendingCall)_pendingCalls[messageKey];
                _pendingCalls.Remove(messageKey);

                // A tick that is already running still restarts the timer in its finally block.
                if (_pendingCalls.Count == 0)
                {
                    _pendingCallsTimer.Stop();
                }

                return pendingCall.Callback;
            }
        }

        public static bool Contains(object messageKey)
        {
            lock (_syncRoot)
            {
                return _pendingCalls.Contains(messageKey);
            }
        }

        /// <summary>
        /// Runs when ComponentManager raises Stopped; dropping all entries means no timeout
        /// callbacks are posted after shutdown.
        /// </summary>
        private static void processComponentManagerStopped()
        {
            lock (_syncRoot)
            {
                _pendingCallsTimer.Stop();
                _pendingCalls.Clear();
            }
        }

        /// <summary>
        /// Checks that args fit the delegate's parameters in count and type; calls to it are
        /// compiled only in DEBUG builds.
        /// </summary>
        [Conditional("DEBUG")]
        private static void CheckArgumentsMatch(Delegate del, object[] args)
        {
			var parms = del.Method.GetParameters();
            if (parms.Length != args.Length)
            {
                throw new ArgumentException(
                        string.Format("del expects {0} arguments, but the object[] args has {1}", parms.Length, args.Length));
            }

            for (var i = 0; i < parms.Length; i++)
            {
                var paramInfo = parms[i];
                var arg = args[i];
                // An argument passes if its type is the exact parameter type, a subclass of it, or
                // assignable to it (covering interfaces); e.g. a string passes for an object
                // parameter.
                if (arg.GetType() != paramInfo.ParameterType && !arg.GetType().IsSubclassOf(paramInfo.ParameterType) &&
                    !paramInfo.ParameterType.IsInstanceOfType(arg))
                {
                    throw new ArgumentException(
                        string.Format("del expects an object of type {0} at index {1}, but args provides an object of type {2}",
                            paramInfo.ParameterType, i, arg.GetType()));
                }
            }
        }

        /// <summary>
        /// Timer handler, run on a thread-pool thread.
        /// </summary>
        private static void processTimerElapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                Hashtable tempPendingCalls;
                lock (_syncRoot)
                {
                    // Works on a shallow copy so the loop does not hold the lock while posting and
                    // is not disturbed by concurrent Add or Remove; the copy holds the same
                    // PendingCall instances.
                    tempPendingCalls = (Hashtable)_pendingCalls.Clone();
                }

                foreach (DictionaryEntry entry in tempPendingCalls)
                {
                    var pendingCall = (PendingCall)entry.Value;
                    // A deadline equal to now still counts as not yet due.
                    if (pendingCall.AnswerBy >= DateTime.Now)
                    {
                        continue;
                    }

                    lock (_syncRoot)
                    {
                        // Since the snapshot, the entry may have been answered via Remove or
                        // replaced by a new Add under the same key; only the exact instance that
                        // expired is removed.
                        if (!ReferenceEquals(_pendingCalls[entry.Key], pendingCall))
                        {
                            continue;
                        }
                        _pendingCalls.Remove(entry.Key);
                    }
                    // An expired entry is still removed while the framework is not working, but
                    // its callback is not posted.
                    if (!ComponentHome<IFrameworkLifecycle>.GetComponent().IsWorking)
                    {
                        continue;
                    }

                    // DynamicInvoke spreads TimeoutArgs over the delegate's parameters on the
                    // context's thread, so argument mismatches and callback exceptions surface
                    // there, not here.
                    pendingCall.SynContext.Post(obj =>pendingCall.Callback.DynamicInvoke(pendingCall.TimeoutArgs), null);
                }
            }
            finally
            {
                // Re-armed in finally so that an exception in the loop does not end polling.
                _pendingCallsTimer.Start();
            }
        }
    }
}
