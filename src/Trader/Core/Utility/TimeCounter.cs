/*
 * Measures elapsed time with the Windows high-resolution performance counter. Start records the
 * current count; Interval reads the count again, subtracts the start and divides by the
 * counts-per-second frequency read once in the static constructor. Without Start, the start count
 * stays 0 and Interval measures from the counter's origin.
 */
using System;
using System.Runtime.InteropServices;

namespace QUAREVIA.Trader.Core.Utility
{
    public sealed class TimeCounter
    {
        [DllImport("kernel32.dll")]
        private static extern bool QueryPerformanceCounter(ref long performanceCount);

        [DllImport("kernel32.dll")]
        private static extern bool QueryPerformanceFrequency(ref long frequency);

        /// <summary>
        /// Counts per second, held as double so the division yields fractional seconds.
        /// </summary>
        private static readonly double _freq;
        private long _start;
        #region Static Constructor

        static TimeCounter()
        {
            long temp = 0;
            QueryPerformanceFrequency(ref temp);
            _freq = temp;
        }

        #endregion Static Constructor

        #region Constructors

        public TimeCounter()
            : this(false)
        {
        }

        public TimeCounter(bool startNow)
        {
            if (startNow)
            {
                Start();
            }
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Current performance counter reading on each access.
        /// </summary>
        private static long finish
        {
            get
            {
                long num = 0;
                QueryPerformanceCounter(ref num);
                return num;
            }
        }

        /// <summary>
        /// Gets the interval.
        /// </summary>
        public TimeSpan Interval
        {
            get { return TimeSpan.FromSeconds(getIntervalCore()); }
        }

        #endregion Properties

        #region Public Methods

        /// <summary>
        /// Starts this instance.
        /// </summary>
        public void Start()
        {
            _start = 0;
            QueryPerformanceCounter(ref _start);
        }

        #endregion Public Methods

        #region Private Methods

        /// <summary>
        /// Example: a frequency of 10,000,000 and a difference of 2,500,000 counts give 0.25
        /// seconds.
        /// </summary>
        private double getIntervalCore()
        {
            return (finish - _start)/_freq;
        }

        #endregion Private Methods
    }
}
