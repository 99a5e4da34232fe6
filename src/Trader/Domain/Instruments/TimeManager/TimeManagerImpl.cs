/*
 * Keeps the most recent UTC server time seen on the data server session and hands it to callers,
 * raising UtcServerTimeChanged when the second of that time changes. Start subscribes two handlers
 * to the session: one for the first timestamp and one for buffered messages. Stop removes those
 * same handlers. Both handlers pass their time to setUtcTime, which stores it and decides whether
 * to notify. Until a valid time arrives, the stored value is the invalid-time marker and
 * GetUtcTime throws.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

using QUAREVIA.Framework.Domain.DataContract;
using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.Core.Events;
using QUAREVIA.Trader.Core.Logger;
using QUAREVIA.Trader.Core.Utility;
using QUAREVIA.Trader.DataAccess.DataServer;
using QUAREVIA.Trader.DataAccess.SessionManager.Session;

namespace QUAREVIA.Trader.Domain.Instruments.TimeManager
{
    /// <summary>
    /// The time manager provides time-related API.
    /// </summary>
    internal sealed class TimeManagerImpl : ITimeManager, IRunnableComponent
    {
        #region Constants

        /// <summary>
        /// Used only to format times in log and error text, with milliseconds after the seconds.
        /// </summary>
        private const string TIME_TEMPLATE = "yyyy-MM-dd HH:mm:ss.fff";

        #endregion // Constants

        #region Constructor/Destructor

        /// <summary>
        /// Initializes a new instance of the <see cref="TimeManagerImpl"/> class.
        /// </summary>
        public TimeManagerImpl()
        {
            // The invalid-time marker stands for "no server time received yet", and GetUtcTime
            // checks for it.
            _recentUtcTime = QUAREVIAEpoch.INVALID_TIME;
        }

        #endregion

        #region Public Events

        /// <summary>
        /// Occurs when UTC server time changed.
        /// </summary>
        public event Action<DateTime> UtcServerTimeChanged;

        #endregion Events

        #region Public Methods

        /// <summary>
        /// Returns the current time in UTC format (see <see cref="DateTime"/>).
        /// Minimum resolution is one second.
        /// </summary>
        public DateTime GetUtcTime()
        {
            if (_recentUtcTime == QUAREVIAEpoch.INVALID_TIME) 
            {
                throw new TimeNotAvailableException("Time is not available yet.");
            }

            return _recentUtcTime;
        }

        #endregion // Public Methods

        #region Component Methods & Events handlers

        /// <summary>
        /// Create any data structures or data contents at start
        /// </summary>
        public void Reset()
        {
            // Do nothing. Not applicable.
        }

        /// <summary>
        /// Runs the time manager.
        /// </summary>
        public void Start()
        {
            var dataServerSession = ComponentHome<IDataServerSession>.GetComponent();
            // The handlers are method groups, so the matching -= calls in Stop remove exactly
            // these subscriptions.
            dataServerSession.SecBufMessage += dataServerSessionSecBufMessageRecevied;
            dataServerSession.FirstTimeStampReceived += processDataServerFirstTimeStamp;
        }

        /// <summary>
        /// Stops the time manager.
        /// </summary>
        public void Stop()
        {
            var dataServerSession = ComponentHome<IDataServerSession>.GetComponent();
            dataServerSession.SecBufMessage -= dataServerSessionSecBufMessageRecevied;
            dataServerSession.FirstTimeStampReceived -= processDataServerFirstTimeStamp;
        }

        private void processDataServerFirstTimeStamp(object sender, QUAREVIAEventArgs<DateTime> args)
        {
            var firstUtcTime = args.Data;
            if (ComponentHome<ILogger>.GetComponent().IsInfoEnabled)
            {
                ComponentHome<ILogger>.GetComponent().Info(string.Format(
                    CultureInfo.InvariantCulture,
                    "First time quote received. Time Manager initialized with time {0}",
                    firstUtcTime.ToString(TIME_TEMPLATE, CultureInfo.InvariantCulture)));
            }

            setUtcTime(firstUtcTime);
        }

        private void dataServerSessionSecBufMessageRecevied(object sender, 
            ClientResponseEventArgs<LinkedList<object>> e)
        {
            // A missing event or payload leaves the stored time unchanged.
            if (e == null || e.Data == null)
            {
                return;
            }

            // Walks the batch from its last element backward, so the newest time-series item with
            // a valid time wins and the loop stops there. For items A, B, C where C has an invalid
            // time, C is logged as an error, B's time is stored and A is never checked. Items that
            // are not time series are skipped.
            for (var it = e.Data.Last; it != null; it = it.Previous)
            {
                var timeSeries = it.Value as ITimeSeriesData;
                if (timeSeries != null)
                {
                    if (timeSeries.UtcDateTime != QUAREVIAEpoch.INVALID_TIME)
                    {
                        setUtcTime(timeSeries.UtcDateTime);
                        break;
                    }

                    if (ComponentHome<ILogger>.GetComponent().IsErrorEnabled)
                    {
                        ComponentHome<ILogger>.GetComponent().Error(string.Format(
                                "TimeManagerImpl: received ITimeSeriesData quote: {0} with invalid UtcDateTime.",
                                timeSeries));
                    }
                }
            }
        }

        #endregion // Component Methods & Events handlers

        #region Private Methods

        private void setUtcTime(DateTime utcServerTime)
        {
            // A non-UTC time is reported through VerifyArgument with a false condition, and the
            // message includes the formatted time.
            if (utcServerTime.Kind != DateTimeKind.Utc)
            {
                QUAREVIAUtils.VerifyArgument(false,
                                "TimeManagerImpl.setUtcTime: utcServerTime '{0}' must be of UTC kind.",
                                utcServerTime.ToString(TIME_TEMPLATE, CultureInfo.InvariantCulture));
            }

            // NOTES: According to the protocol, we need an accurate time only with
            // 1-second precision (in terms of UTC).
            // See 2.7.6	Time_Of_Day_Msecs Precision in ...\Specification\TickHistory and Protocol\
            //      API Protocol and Interactions\QUAREVIA APIs and Data Types.docx
            bool hasSecondChanged = _recentUtcTime.Second != utcServerTime.Second;

            // The check above compares only the Second property. So 10:00:05 followed by 10:01:05
            // stores the new time but raises no event. Because the invalid marker's second is 0, a
            // first valid time whose second is also 0 raises no event either.
            _recentUtcTime = utcServerTime;
                        
            if (hasSecondChanged)
            {
                onUtcServerTimeChanged();
            }
        }
        
        private void onUtcServerTimeChanged()
        {
            // Copies the delegate to a local so that a handler removed between the null check and
            // the call cannot cause a null invocation.
            var utcServerTimeChanged = UtcServerTimeChanged;
            if (utcServerTimeChanged != null)
            {
                utcServerTimeChanged(_recentUtcTime);
            }
        }

        #endregion // Private Methods

        #region Private Properties

        /// <summary>
        /// The last time stored by setUtcTime. GetUtcTime returns it, and it is the value passed to
        /// UtcServerTimeChanged subscribers.
        /// </summary>
        private DateTime _recentUtcTime;

        #endregion // Private Properties
    }//TimeManagerImpl
}
