/*
 * Declares the application's Windows performance counters and hands out writers for them that do
 * nothing when counters are disabled in configuration. While the static constructor builds the
 * descriptors, each one adds itself to a shared creation list. When counters are enabled, the
 * constructor then makes sure the category exists and holds every listed counter. Callers get a
 * CounterWrapper from a descriptor and update it without checking whether counters are on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using QUAREVIA.Trader.Core.Config;

namespace QUAREVIA.Trader.Core.Performance
{
    /// <summary>Counters descriptors. Describes performance counters names, types and help descriptions.</summary>
    public static class Counters
    {
        #region Nested type: CounterDescriptor

        /// <summary>Counter description object. Created for encapsulate creation of performance counters </summary>
        public sealed class CounterDescriptor
        {
            public readonly string Name;
            public readonly string Help;
            public readonly PerformanceCounterType Type;

            /// <summary>
            /// Registration happens at construction, so only descriptors built before
            /// initializeCategory runs are created in the category.
            /// </summary>
            internal CounterDescriptor(string name, PerformanceCounterType counterType, string help)
            {
                Name = name;
                Help = help;
                Type = counterType;

                _allCounters.Add(new CounterCreationData(Name, Help, Type));
            }

            /// <summary>
            /// When enabled, returns a new writable counter on each call (readOnly false). When
            /// disabled, every call returns the same shared no-op wrapper.
            /// </summary>
            public CounterWrapper Get()
            {
                return Configuration.EnablePerformanceCounters
                    ? new CounterWrapper(new PerformanceCounter(CATEGORY_NAME, Name, false))
                    : _empty;
            }
        }

        #endregion

        public static readonly CounterDescriptor TotalInstruments;
        public static readonly CounterDescriptor GWInboundPerSec;
        public static readonly CounterDescriptor GWOutboundPerSec;
        public static readonly CounterDescriptor DataBridgeUpdatesPerSec;
        public static readonly CounterDescriptor MillisecondsFromPlaceToFillForMarket;
        public static readonly CounterDescriptor MillisecondsFromPlaceToInOrderBook;
        public static readonly CounterDescriptor ApiCurrentNumberOfRequests;
        public static readonly CounterDescriptor ApiCurrentResponseRate;
        public static readonly CounterDescriptor ApiCurrentResponseLoad;
        public static readonly CounterDescriptor ServerTimeDelay;
        public static readonly CounterDescriptor ServerTimeDelayBase;

        private const string CATEGORY_NAME = "QUAREVIA.Trader";

        private static readonly CounterCreationDataCollection _allCounters;

        /// <summary>
        /// _allCounters must exist before any descriptor is built, since each descriptor adds to
        /// it. Static field initializers such as _empty run before this body.
        /// </summary>
        static Counters()
        {
            _allCounters = new CounterCreationDataCollection();

            TotalInstruments =
                new CounterDescriptor("Total Instruments", PerformanceCounterType.NumberOfItems32,
                                      "The number of instruments that the Instrument Manager is tracking.");

            GWInboundPerSec =
                new CounterDescriptor("Gateway Inbound Per Sec", PerformanceCounterType.RateOfCountsPerSecond32,
                                      "The number of messages received from Gateway per second.");
            GWOutboundPerSec =
                new CounterDescriptor("Gateway Outbound Per Sec", PerformanceCounterType.RateOfCountsPerSecond32,
                                      "The number of messages sent to Gateway per second.");
            DataBridgeUpdatesPerSec = new CounterDescriptor("DataBridge Updates Per Sec",
                                                            PerformanceCounterType.RateOfCountsPerSecond32,
                                                            "The number of DataBridge Updates events that occurred in the last second.");
            MillisecondsFromPlaceToFillForMarket =
                new CounterDescriptor("Time from place to fill", PerformanceCounterType.NumberOfItems32,
                                      "The time in milliseconds from placing a market order until Gateway confirms the fill.  Not an average, just the time for the the last filled order.");
            MillisecondsFromPlaceToInOrderBook =
                new CounterDescriptor("Time from place to InBook", PerformanceCounterType.NumberOfItems32,
                                      "The time in milliseconds from placing an order until Gateway responds it is in the book.  Not an average, just the time for the the order that was accepted into the Order Book.");

            ApiCurrentNumberOfRequests =
                new CounterDescriptor("API.Current # of requests", PerformanceCounterType.NumberOfItems32,
                                      "Amount of 'current' requests in processing.");

            ApiCurrentResponseRate =
                new CounterDescriptor("API.Current Response/sec", PerformanceCounterType.RateOfCountsPerSecond32,
                                      "The number of current response sent by second.");

            ApiCurrentResponseLoad =
                new CounterDescriptor("API.Current Response Load", PerformanceCounterType.RateOfCountsPerSecond32,
                                      "The amount of changed properties and quotes sent as response for second.");

            // An AverageCount64 counter needs its AverageBase counter directly after it in the
            // creation list, so these two must stay adjacent and in this order.
            ServerTimeDelay =
                new CounterDescriptor("Quotes delay - server, ms", PerformanceCounterType.AverageCount64,
                                      "For Trade quotes measure average delay in ms (difference between server time stamp and local time, at the moment quote is applied to InstrumentState)");
            ServerTimeDelayBase =
                new CounterDescriptor("Server Time Delay Base", PerformanceCounterType.AverageBase,
                                      "Base measure for previous counter.");

            // The machine's counter registry is touched only when counters are enabled.
            if (Configuration.EnablePerformanceCounters)
                initializeCategory();
        }

        #region Private

        #region Static functions

        private static void initializeCategory()
        {
            // create category
            if (PerformanceCounterCategory.Exists(CATEGORY_NAME))
            {
                PerformanceCounterCategory category = new PerformanceCounterCategory(CATEGORY_NAME);
                List<string> existingCounters =
                    category.GetCounters().Select(counter => counter.CounterName).ToList();

                // The existing category is kept only when every declared name is already in it.
                // Example: 11 names declared and 10 found, so 10 ≠ 11 and the category is deleted
                // and recreated with all 11. Extra counters in the category do not force
                // recreation.
                if (_allCounters.OfType<CounterCreationData>().Select(counter => counter.CounterName).Intersect(existingCounters).Count() ==
                    _allCounters.Count)
                {
                    return;
                }
                else
                {
                    // remove and recreate
                    PerformanceCounterCategory.Delete(CATEGORY_NAME);
                }
            }
            // Reached when the category was missing or has just been deleted.
            PerformanceCounterCategory.Create(CATEGORY_NAME,
                                                "Custom performance timers for QUAREVIATrader application",
                                                PerformanceCounterCategoryType.Unknown,
                                                _allCounters);
        }

        #endregion

        /// <summary>Null object for allow unconditional use of <see cref="CounterWrapper"/>, when <see cref="Configuration.EnablePerformanceCounters"/> is false.</summary>
        private static readonly CounterWrapper _empty = new CounterWrapper(null);

        #endregion
    }
    /// <summary>Null object wrapper. Allow use performance counters functions without enabled performance counters. </summary>
    public sealed class CounterWrapper
    {
        /// <summary>
        /// Null means counters are disabled, and every member then does nothing.
        /// </summary>
        private readonly PerformanceCounter _innerCounter;

        internal CounterWrapper(PerformanceCounter counter)
        {
            _innerCounter = counter;
        }

        public long RawValue
        {
            set 
            {
                if (_innerCounter != null)
                {
                    _innerCounter.RawValue = value;
                }
            }
        }

        /// <summary>
        /// Returns 0 when disabled; otherwise returns the counter's new value.
        /// </summary>
        public long Increment()
        {
            return _innerCounter == null ? 0 : _innerCounter.Increment();
        }

        public void IncrementBy(int value)
        {
            if (_innerCounter != null)
            {
                _innerCounter.IncrementBy(value);
            }
        }

        /// <summary>
        /// Lets callers skip work that only feeds a counter when counters are off.
        /// </summary>
        public bool Enabled { get { return _innerCounter != null; } }
    }
}
