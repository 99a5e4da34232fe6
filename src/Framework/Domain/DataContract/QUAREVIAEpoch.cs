using System;

namespace QUAREVIA.Framework.Domain.DataContract
{
    /// <summary>
    /// Converts between <see cref="DateTime"/> and QUAREVIA protocol time representation.
    /// </summary>
    public static class QUAREVIAEpoch // must be "static" since generics protobuf-net requires such classes
    {
        /// <summary>
        /// The minimum supported year. Corresponds <see cref="EARLIEST_TIME"/>.
        /// </summary>
        private static readonly int MINIMUM_YEAR = 1800;

        /// <summary>
        /// The minimum supported year for definition of instrument value.
        /// </summary>
        public static readonly int MINIMUM_INSTRUMENT_YEAR = 1940;

        /// <summary>
        /// The maximum supported year. Corresponds <see cref="LATEST_TIME"/>.
        /// </summary>
        private static readonly int MAXIMUM_YEAR = 9000;

        /// <summary>
        /// The number of used bits in the "Days" part of the protocol time representation.
        /// </summary>
        public static readonly int DAYS_WIDTH = 17;

        /// <summary>
        /// The number of used bits in the "Months" part of the protocol time representation.
        /// </summary>
        public static readonly int MONTHS_WIDTH = 16;

        /// <summary>
        /// The number of used bits in the "TimeOfDayMilliseconds" part of the protocol time representation.
        /// </summary>
        public static readonly int TIMEOFDAY_MILLISECONDS_WIDTH = 27;

        /// <summary>
        /// The number of "Ticks" (see <see cref="DateTime.Ticks"/>) per each "TimeAtom" (see 
        /// ...\Specification\TickHistory and Protocol\API Protocol and Interactions\QUAREVIA APIs and Data Types.doc#DateTime).
        /// </summary>
        public static readonly long TICKS_PER_TIMEATOM = 10000L;

        /// <summary>
        /// The number of all bits used for QUAREVIA protocol time representation.
        /// </summary>
        public static readonly int QUAREVIA_DATETIME_BITS = 48; // must be "readonly" since generics protobuf-net requires such classes

        /// <summary>
        /// The minimum time supported in the QUAREVIA API (and the beginning of the epoch).
        /// </summary>
        public static readonly DateTime EPOCH = new DateTime(MINIMUM_YEAR, 1, 1, 0, 0, 0, 0, DateTimeKind.Utc); // must be "readonly" since generics protobuf-net requires such classes

        /// <summary>
        /// The minimal time supported in the QUAREVIA API.
        /// </summary>
        public static readonly DateTime EARLIEST_TIME = EPOCH; // must be "readonly" since generics protobuf-net requires such classes

        /// <summary>
        /// The maximum time supported in the QUAREVIA API.
        /// </summary>
        public static readonly DateTime LATEST_TIME = new DateTime(MAXIMUM_YEAR, 12, 31, 23, 59, 59, 0, DateTimeKind.Utc); // must be "readonly" since generics protobuf-net requires such classes

        /// <summary>
        /// An invalid time.
        /// </summary>
        public static readonly DateTime INVALID_TIME = DateTime.SpecifyKind(DateTime.MinValue, DateTimeKind.Utc); // must be "readonly" since generics protobuf-net requires such classes

        /// <summary>
        /// The resolution of the QUAREVIA time representation.
        /// </summary>
        public static readonly TimeSpan RESOLUTION = TimeSpan.FromMilliseconds(1); // must be "readonly" since generics protobuf-net requires such classes
    }
}
