/*
 * Wraps System.TimeZoneInfo so that a Windows zone id also works where the system knows zones only
 * by IANA ids. If the id as given fails, a small table maps three Windows ids to IANA ids and the
 * lookup is retried. The conversion methods pass through to System.TimeZoneInfo with the wrapped
 * zone.
 */
using System;
using System.Collections.Generic;

namespace QUAREVIA.Framework.Domain.Data
{
    /// <summary>
    /// A time zone found by its Windows id also where the system knows the zones by their IANA ids (Mono on Linux).
    /// </summary>
    public sealed class TimeZoneInfo
    {
        /// <summary>
        /// Only these three Windows ids have a fallback; any other unknown id keeps its original
        /// exception.
        /// </summary>
        private static readonly Dictionary<string, string> _ianaIdByWindowsId = new Dictionary<string, string>
        {
            { "Central Standard Time", "America/Chicago" },
            { "Eastern Standard Time", "America/New_York" },
            { "GMT Standard Time", "Europe/London" },
        };

        private readonly System.TimeZoneInfo _timeZone;

        private TimeZoneInfo(System.TimeZoneInfo timeZone)
        {
            _timeZone = timeZone;
        }

        /// <exception cref="TimeZoneNotFoundException">The system knows the zone under neither id.</exception>
        public static TimeZoneInfo FindSystemTimeZoneById(string id)
        {
            try
            {
                // The id is tried as given first, so Windows ids on Windows and IANA ids on
                // systems that know them never use the table.
                return new TimeZoneInfo(System.TimeZoneInfo.FindSystemTimeZoneById(id));
            }
            catch (TimeZoneNotFoundException)
            {
                string ianaId;
                if (!_ianaIdByWindowsId.TryGetValue(id, out ianaId))
                {
                    // A bare throw rethrows the original exception with its stack trace.
                    throw;
                }
                // The IANA lookup can itself throw TimeZoneNotFoundException if the system does
                // not know that id either.
                return new TimeZoneInfo(System.TimeZoneInfo.FindSystemTimeZoneById(ianaId));
            }
        }

        public static DateTime ConvertTimeFromUtc(DateTime time, TimeZoneInfo destinationTimeZone)
        {
            // System.TimeZoneInfo.ConvertTimeFromUtc throws ArgumentException when time.Kind is
            // Local.
            return System.TimeZoneInfo.ConvertTimeFromUtc(time, destinationTimeZone._timeZone);
        }

        public static DateTime ConvertTimeToUtc(DateTime time, TimeZoneInfo sourceTimeZone)
        {
            return System.TimeZoneInfo.ConvertTimeToUtc(time, sourceTimeZone._timeZone);
        }
    }
}
