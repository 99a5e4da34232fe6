/*
 * Moves log file writes off the calling thread. Append filters each event, fixes its thread name
 * and exception, and queues it under a lock, then signals an auto-reset event. A writer thread
 * started in ActivateOptions wakes on that signal, moves the queued events into a second queue and
 * writes them through the base rolling file appender. OnClose sets the shutdown flag and wakes the
 * writer for one last pass, then waits up to CloseWaitTimeSec for it to finish. If the writer has
 * not finished, OnClose stops it, waits again and writes an error event with the count of
 * unwritten events. ActivateOptions must run before Append, because the queues are created there.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using log4net.Appender;
using log4net.Core;
using log4net.Util;

namespace QUAREVIA.Framework.Core.Utility
{
    internal class AsyncRollingFileAppender : CustomRollingFileAppender
    {
        private readonly object _syncObject = new object();

        /// <summary>
        /// Filled by callers of Append under _syncObject; the writer thread moves its events into
        /// _eventOutputQueue under the same lock.
        /// </summary>
        private Queue<LoggingEvent> _eventInputQueue;
        /// <summary>
        /// Dequeued by the writer thread outside the lock, so Append never waits on disk writes;
        /// OnClose reads only its Count.
        /// </summary>
        private Queue<LoggingEvent> _eventOutputQueue;

        /// <summary>
        /// Set once by the writer thread as it exits; OnClose waits on it to learn that the queues
        /// were drained.
        /// </summary>
        private readonly ManualResetEvent _manualResetEvent;
        /// <summary>
        /// Auto-reset, so several Set calls made before the writer wakes collapse into one wake-up;
        /// this loses no events because each pass drains the whole input queue.
        /// </summary>
        private readonly AutoResetEvent _logAvailableEvent;

        private bool _shuttingDown;
        private bool _hasFinished;
        /// <summary>
        /// Volatile because the writer thread reads it in its loops without the lock while OnClose
        /// sets it.
        /// </summary>
        private volatile bool _forceStop;

        private bool _logOutputQueueSize;

        /// <summary>
        /// Used only when ActivateOptions creates the queues, so a value set after activation
        /// changes nothing but the debug message.
        /// </summary>
        private int _initialQueueSize = 500;
        /// <summary>
        /// Used for two separate waits in OnClose, so a stuck writer can delay close by about twice
        /// this many seconds.
        /// </summary>
        private int _closeWaitTimeSec = 5;

        private Thread _logWriterThread;

        public AsyncRollingFileAppender()
        {
            _manualResetEvent = new ManualResetEvent(false);
            _logAvailableEvent = new AutoResetEvent(false);
        }

        public override void ActivateOptions()
        {
            // Both queues exist before the writer thread starts, so the writer never sees a null
            // queue.
            _eventInputQueue = new Queue<LoggingEvent>(_initialQueueSize);
            _eventOutputQueue = new Queue<LoggingEvent>(_initialQueueSize);

            startAppendTask();

            base.ActivateOptions();
        }

        internal int InitialQueueSize
        {
            get { return _initialQueueSize; }
            set { _initialQueueSize = value; }
        }

        internal bool LogOutputOutputQueueSize
        {
            get { return _logOutputQueueSize; }
            set { _logOutputQueueSize = value; }
        }

        internal int CloseWaitTimeSec
        {
            get { return _closeWaitTimeSec; }
            set { _closeWaitTimeSec = value; }
        }

        protected override void Append(LoggingEvent loggingEvent)
        {
            if (FilterEvent(loggingEvent))
            {
                lock (_syncObject)
                {
                    // The event is rendered later on the writer thread, so its thread name and
                    // exception must be captured now, on the caller's thread.
                    loggingEvent.Fix = FixFlags.ThreadName | FixFlags.Exception;
                    _eventInputQueue.Enqueue(loggingEvent);
                    // Set is inside the lock, so when the writer wakes, the event it was woken for
                    // is already queued.
                    _logAvailableEvent.Set();
                }
            }
        }

        protected override void OnClose()
        {
            // The writer reads this at the top of its next pass and makes that pass its last.
            _shuttingDown = true;

            _logAvailableEvent.Set();

            // Returns as soon as the writer signals completion, or after the timeout if the drain
            // takes too long.
            _manualResetEvent.WaitOne(TimeSpan.FromSeconds(_closeWaitTimeSec));
            if (!_hasFinished)
            {
                _forceStop = true;
                if (_logWriterThread != null)
                    _logWriterThread.Join(TimeSpan.FromSeconds(_closeWaitTimeSec));
                try
                {
                    // Written directly through base.Append on the closing thread. Once forced, the
                    // writer leaves the rest of the output queue unwritten, so Count is the number
                    // of events lost.
                    appendLog(string.Format("Unable to clear out the AsyncRollingFileAppender buffer in the allotted time, forcing a shutdown. The queue have {0} not processed log events.", _eventOutputQueue.Count), Level.Error, 1188);
                }
                catch (Exception ex)
                {
                    ErrorHandler.Error("Failed to append log event in OnClose function.", ex);
                }
            }

            base.OnClose();
        }

        private void startAppendTask()
        {
            // Prevents a new writer thread from starting once close has begun.
            if (_shuttingDown)
                return;

            _logWriterThread = new Thread(appendLoggingEvents);
            _logWriterThread.Start();
        }

        private void appendLoggingEvents()
        {
            bool lastPass = false;
            // Blocks until Append or OnClose signals. The pass that sees _shuttingDown still
            // writes everything queued up to then, and the loop then ends.
            while (!lastPass && _logAvailableEvent.WaitOne())
            {
                // on shutdown, one more pass writes the events logged before it
                lastPass = _shuttingDown;
                lock (_syncObject)
                {
                    // Only moves events while holding the lock, so callers of Append are blocked
                    // just for this transfer.
                    while (_eventInputQueue.Count > 0 && !_forceStop)
                        _eventOutputQueue.Enqueue(_eventInputQueue.Dequeue());
                }

                if (_forceStop)
                    break;

                if (_logOutputQueueSize)
                {
                    appendLog(string.Format("Output queue size {0}. Initial queue size {1}.", _eventOutputQueue.Count,
                                            _initialQueueSize), Level.Debug, 1236);
                }

                // A force stop from OnClose ends the write loop between events, leaving the rest
                // queued.
                while (_eventOutputQueue.Count > 0 && !_forceStop)
                {
                    try
                    {
                        base.Append(_eventOutputQueue.Dequeue());
                    }
                    catch (Exception ex)
                    {
                        // A failing event is reported to log4net's error handler and skipped, so
                        // one bad event does not stop the writer.
                        ErrorHandler.Error("Failed to append log event in log processing thread.", ex);
                    }
                }
            }

            // Lets OnClose see that the drain finished before its timeout, so it skips the forced
            // stop.
            _hasFinished = true;
            _manualResetEvent.Set();
        }

        /// <summary>
        /// Builds an event by hand and writes it synchronously through base.Append, bypassing both
        /// queues. The given number goes into the location info as the line, and the method name is
        /// always recorded as OnClose.
        /// </summary>
        private void appendLog(string message, Level level, int lineNumber)
        {
            base.Append(new LoggingEvent(new LoggingEventData
            {
                Level = level,
                Message = message,
                TimeStamp = DateTime.UtcNow,
                Identity = string.Empty,
                ExceptionString = string.Empty,
                UserName =
                    System.Security.Principal.WindowsIdentity.GetCurrent() != null
                        ? System.Security.Principal.WindowsIdentity.GetCurrent().Name
                        : string.Empty,
                Domain = AppDomain.CurrentDomain.FriendlyName,
                ThreadName = Thread.CurrentThread.ManagedThreadId.ToString(),
                LocationInfo = new LocationInfo(GetType().Name, "OnClose", "Log.cs", lineNumber.ToString()),
                LoggerName = GetType().FullName,
                Properties = new PropertiesDictionary()
            }));
        }
    }
}
