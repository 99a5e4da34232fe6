using System;
using System.Globalization;
using System.Threading;
using QUAREVIA.Framework.Domain.DataContract;

namespace QUAREVIA.Framework.Core.Utility
{
    /// <summary>
    /// Helpers for converting, creating and formatting times.
    /// </summary>
    public static class TimeUtilities
    {
        public const string MONTH_DAY_YEAR_DATE_NOTATION_STRING_FORMAT = "MM/dd/yyyy";

        /// <summary>
        /// Get short date string to be rendered in time-hover tips or other similar tooltips.
        /// </summary>
        /// <param name="date"></param>
        /// <returns>Short date string of the date. If the date has a time of day, it is first
        /// converted from UTC to the local display time, so the date returned may be the next or
        /// previous date of the UTC date.
        /// Date Created: 2/24/2007</returns>
        public static string ShortDateStringFromUTCDateWithOptionalTime(DateTime date)
        {
            // Exact midnight is taken as a date-only value and shown unchanged. Any other time is
            // a UTC moment shifted to local time first, so 23:30 UTC can show as the next local
            // date. TotalMinutes is fractional, so 00:00:30 is also shifted.
            if (date.TimeOfDay.TotalMinutes != 0)
            {
                date = DisplayTimeFromUtc(date);
            }

            return date.ToShortDateString();
        }

        /// <summary>
        /// Convert utcTime kind to local time kind.
        /// </summary>
        /// <param name="utcTime">utcTime kind must be UTC or Unspecified, it is an error otherwise.</param>
        /// <returns></returns>
        public static DateTime DisplayTimeFromUtc(DateTime utcTime)
        {
            // DateTime.ToLocalTime treats an Unspecified value as UTC, so both accepted kinds
            // convert the same way.
            QUAREVIAUtils.VerifyArgument(
                utcTime.Kind == DateTimeKind.Utc ||
                utcTime.Kind == DateTimeKind.Unspecified,
                "utcTime kind must be UTC or Unspecified.");

            //Use ToLocalTime() to convert an object of DateTimeKind.Utc to an object of DateTimeKind.Local.
            return utcTime.ToLocalTime();
        }

        /// <summary>
        /// Convert display time kind to UTC kind.
        /// </summary>
        /// <param name="displayTime">displayTime kind must be local, it is an error otherwise.</param>
        /// <returns></returns>
        public static DateTime UtcFromDisplayTime(DateTime displayTime)
        {
            // DateTime.ToUniversalTime would treat Unspecified as local, so only an explicit Local
            // kind is accepted.
            QUAREVIAUtils.VerifyArgument(
                displayTime.Kind == DateTimeKind.Local,
                "displayTime kind must be Local.");

            //Use ToUniversalTime() to convert an object of DateTimeKind.Local to an object of DateTimeKind.Utc.
            return displayTime.ToUniversalTime();
        }

        /// <summary>
        /// Get formatted transaction time using the short date and the mediumt time pattern.
        /// Date Created: 4/3/2007
        /// </summary>
        /// <param name="transactionTime">transactionTime kind must be local, it is an error otherwise.</param>
        /// <param name="showMilliseconds"></param>
        /// <returns></returns>
        public static string GetFormattedTransactionTime(DateTime transactionTime, bool showMilliseconds)
        {
            QUAREVIAUtils.VerifyArgument(
                transactionTime.Kind == DateTimeKind.Local,
                "transactionTime kind  must be Local.");
            return transactionTime.ToShortDateString() + " " + transactionTime.ToString(TimeFormatPattern(showMilliseconds));
        }

        /// <summary>
        /// Get formated short month day time using the local time.
        ///    * Months are pattern abbreviated which is language specific but consistent with current .NET framework Thread Culture.
        ///    * Time Formats are language specific and local.
        /// Date Created: 2/24/2007
        ///</summary>
        /// <param name="displayTime">displayTime kind must be Local, it is an error otherwise.</param>
        /// <param name="utcTime">utcTime can be any kind, and is only used in comarison with displayTime</param>
        /// <returns></returns>
        public static string GetFormattedShortMonthDayTime(DateTime displayTime, DateTime utcTime)
        {
            QUAREVIAUtils.VerifyArgument(
                displayTime.Kind == DateTimeKind.Local,
                "displayTime kind must be Local.");

            // Compares the date fields of both values as they stand; the Kind of utcTime plays no
            // part. There are three tiers: the same date shows the time only, the same year shows
            // month/day and time, and otherwise the full short date and time.
            if (displayTime.Date == utcTime.Date)
            {
                //Same date: only the time is shown, not the month or day.

                return displayTime.ToString(TimeFormatPattern(false));
            }
            if (displayTime.Year == utcTime.Year)
            {
                return displayTime.ToString(ShortMonthDayPattern() + " " + TimeFormatPattern(false));
            }
            return displayTime.ToShortDateString() + " " + displayTime.ToString(TimeFormatPattern(false));
        }

        /// <summary>
        /// Get formatted time using the a short time-format pattern.
        /// Date Created: 2/24/2007
        /// </summary>
        public static string GetFormattedTime(DateTime displayTime)
        {
            QUAREVIAUtils.VerifyArgument(displayTime.Kind == DateTimeKind.Local,
                "displayTime kind must be Local.");

            return displayTime.ToString(TimeFormatPattern(false));
        }

        /// <summary>
        /// Get formatted local time using a short time-format pattern.
        /// If TimeOfDay of displayTime is zero, return string empty.
        ///</summary>
        /// <param name="displayTime">displayTime kind must be either UTC or Unspecified, it is an error otherwise.</param>      
        public static string GetFormattedLocalTime(DateTime displayTime)
        {
            QUAREVIAUtils.VerifyArgument(
                displayTime.Kind == DateTimeKind.Utc ||
                displayTime.Kind == DateTimeKind.Unspecified,
                "displayTime kind must be UTC or Unspecified.");

            // Midnight counts as no time of day and yields an empty string rather than a formatted
            // midnight. The conversion uses ToLocalTime, so an Unspecified value is treated as
            // UTC.
            if (0 != displayTime.TimeOfDay.TotalMinutes)
            {
                return displayTime.ToLocalTime().ToString(TimeFormatPattern(false));
            }
            return string.Empty;
        }

        /// <summary>
        /// Get formatted short month day without time using the local time.
        ///  * Months are pattern abbreviated which is language specific but consistent with current .NET framework Thread Culture.
        /// Date Created: 2/24/2007
        /// </summary>
        /// <param name="displayTime"></param>
        /// <param name="utcTime"></param>
        /// <returns></returns>
        public static string GetFormattedShortMonthDayWithoutTime(DateTime displayTime, DateTime utcTime)
        {
            // Only the Year fields are compared, and neither value's Kind is checked here.
            if (displayTime.Year == utcTime.Year)
            {
                //OK to drop the year for the current year.
                return displayTime.ToString(ShortMonthDayPattern());
            }
            return displayTime.ToShortDateString();
        }

        /// <summary>
        /// Get month day pattern from current info short date pattern and date separator,
        /// Example: pattern from en-GB is \"dd/MM/yyyy\" and separator is \"/\" so that this function 
        /// returns \"d/M\".
        /// </summary>
        /// <returns></returns>
        public static string ShortMonthDayPattern()
        {
            // The order comes from the current culture's ShortDatePattern. For en-US "M/d/yyyy",
            // month index 0 < day index 2, giving "M/d". For en-GB "dd/MM/yyyy", 3 > 0, giving
            // "d/M". Single letters drop leading zeros. A missing 'M' gives index -1 and the
            // month-first order.
            string pattern = DateTimeFormatInfo.CurrentInfo.ShortDatePattern;
            int monthIndex = pattern.IndexOf(_monthLetter);
            int dayIndex = pattern.IndexOf(_dayLetter);
            return string.Format(monthIndex > dayIndex ? "{0}{2}{1}" : "{1}{2}{0}",
                _dayLetter, _monthLetter, DateTimeFormatInfo.CurrentInfo.DateSeparator);
        }

        /// <summary>
        /// Get time format pattern depended on showMilliseconds value:        
        /// LongTimePattern + _millisecondsPattern
        /// or
        /// ShortTimePattern
        /// </summary>
        /// <returns></returns>
        public static string TimeFormatPattern(bool showMilliseconds)
        {
            // ".fff" is appended to the culture's long pattern. For example, "HH:mm:ss" becomes
            // "HH:mm:ss.fff".
            return showMilliseconds ? DateTimeFormatInfo.CurrentInfo.LongTimePattern + _millisecondsPattern
                : DateTimeFormatInfo.CurrentInfo.ShortTimePattern;
        }

        /// <summary>
        /// Converts the number of years between @ref time and the beginning of
        /// the CQGAPI epoch.
        /// </summary>
        /// <param name="time">Time to convert.</param>
        /// <returns>Number of years.</returns>
        /// <exception cref="ArgumentException">If the time is too far in the past or future to be represented in the CQGAPI.</exception>
        public static long ToYears(DateTime time)
        {
            // Only the calendar years are subtracted, so the last day of one year and the first
            // day of the next differ by 1 year. The day and time of day are ignored.
            if (time < QUAREVIAEpoch.EARLIEST_TIME || time > QUAREVIAEpoch.LATEST_TIME)
            {
                throw new ArgumentException("DateTime is out of range: " + time);
            }
            return time.Year - QUAREVIAEpoch.EPOCH.Year;
        }

        /// <summary>
        /// Converts the number of months between @ref time and the beginning of
        /// the CQGAPI epoch.
        /// </summary>
        /// <param name="time">Time to convert.</param>
        /// <returns>Number of months.</returns>
        /// <exception cref="ArgumentException">If the time is too far in the past or future to be represented in the CQGAPI.</exception>
        public static long ToMonths(DateTime time)
        {
            if (time < QUAREVIAEpoch.EARLIEST_TIME || time > QUAREVIAEpoch.LATEST_TIME)
            {
                throw new ArgumentException("DateTime is out of range: " + time);
            }
            // Months are counted from January of the epoch's year, not from the epoch's month. For
            // example, March two years after the epoch year gives 2*12 + 3 - 1 = 26.
            return ToYears(time) * 12 + time.Month - 1;
        }

        /// <summary>
        /// Converts the number of days between @ref time and the beginning of
        /// the CQGAPI epoch.
        /// </summary>
        /// <param name="time">Time to convert.</param>
        /// <returns>Number of days.</returns>
        /// <exception cref="ArgumentException">If the time is too far in the past or future to be represented in the CQGAPI.</exception>
        public static long ToDays(this DateTime time)
        {
            if (time < QUAREVIAEpoch.EARLIEST_TIME || time > QUAREVIAEpoch.LATEST_TIME)
            {
                throw new ArgumentException("DateTime is out of range: " + time);
            }
            // DateTime subtraction uses raw ticks and ignores Kind. The cast truncates toward
            // zero, so 2.9 days gives 2 and -1.5 days gives -1.
            return (long)(time - QUAREVIAEpoch.EPOCH).TotalDays;
        }

        /// <summary>
        /// Converts the number of seconds between @ref time and the beginning of
        /// the CQGAPI epoch.
        /// </summary>
        /// <param name="time">Time to convert.</param>
        /// <returns>Number of seconds.</returns>
        /// <exception cref="ArgumentException">If the time is too far in the past or future to be represented in the CQGAPI.</exception>
        public static long ToSeconds(DateTime time)
        {
            if (time < QUAREVIAEpoch.EARLIEST_TIME || time > QUAREVIAEpoch.LATEST_TIME)
            {
                throw new ArgumentException("DateTime is out of range: " + time);
            }
            return (long)(time - QUAREVIAEpoch.EPOCH).TotalSeconds;
        }
        
        /// <summary>
        /// Converts the number of time atoms between @p time and the beginning of
        /// the QUAREVIA API epoch.
        /// Time atoms are in milliseconds.
        /// </summary>
        /// <param name="time">Time to convert.</param>
        /// <returns>Number of time atoms (milliseconds).</returns>
        /// <exception cref="ArgumentException">If the time is too far in the past or future to be represented in the QUAREVIA API.</exception>
        public static long ToQUAREVIATimeAtoms(DateTime time)
        {
            // Time atoms are milliseconds, so this is ToMilliseconds, including its range check.
            return ToMilliseconds(time);
        }

        /// <summary>
        /// Converts the number of milliseconds between @ref time and the beginning of
        /// the CQGAPI epoch.
        /// </summary>
        /// <param name="time">Time to convert.</param>
        /// <returns>Number of milliseconds.</returns>
        /// <exception cref="ArgumentException">If the time is too far in the past or future to be represented in the CQGAPI.</exception>
        public static long ToMilliseconds(DateTime time)
        {
            if (time < QUAREVIAEpoch.EARLIEST_TIME || time > QUAREVIAEpoch.LATEST_TIME)
            {
                throw new ArgumentException("DateTime is out of range: " + time);
            }
            return (long)(time - QUAREVIAEpoch.EPOCH).TotalMilliseconds;
        }

        /// <summary>
        /// Converts to years after the CQGAPI epoch.
        /// </summary>
        /// <param name="years">Number of years.</param>
        /// <returns>Date and time as a DateTime object.</returns>
        public static DateTime FromYears(long years)
        {
            // There is no EARLIEST_TIME/LATEST_TIME check on this path. The (int) cast keeps only
            // the low 32 bits of larger values, and a result outside DateTime's range throws from
            // AddYears.
            return QUAREVIAEpoch.EPOCH.AddYears((int)years);
        }

        /// <summary>
        /// Converts to months after the CQGAPI epoch.
        /// </summary>
        /// <param name="months">Number of months.</param>
        /// <returns>Date and time as a DateTime object.</returns>
        public static DateTime FromMonths(long months)
        {
            // AddMonths clamps the day to the target month's length, so day 31 plus one month
            // lands on the 30th or on the last day of February.
            return QUAREVIAEpoch.EPOCH.AddMonths((int)months);
        }

        /// <summary>
        /// Converts to days after the CQGAPI epoch.
        /// </summary>
        /// <param name="days">Number of days.</param>
        /// <returns>Date and time as a DateTime object.</returns>
        public static DateTime FromDays(long days)
        {
            return QUAREVIAEpoch.EPOCH.AddDays(days);
        }

        /// <summary>
        /// Converts to seconds after the CQGAPI epoch.
        /// </summary>
        /// <param name="seconds">Number of seconds.</param>
        /// <returns>Date and time as a DateTime object.</returns>
        public static DateTime FromSeconds(long seconds)
        {
            return QUAREVIAEpoch.EPOCH.AddSeconds(seconds);
        }

        /// <summary>
        /// Converts QUAREVIA time atoms to DateTime structure.
        /// </summary>
        /// <param name="timeAtoms">Number of time atoms (milliseconds) after QUAREVIA epoch.</param>
        /// <returns>Date and time as a DateTime object.</returns>
        public static DateTime FromQUAREVIATimeAtoms(long timeAtoms)
        {
            // Time atoms are milliseconds, so this is FromMilliseconds.
            return FromMilliseconds(timeAtoms);
        }

        /// <summary>
        /// Converts to milliseconds after the CQGAPI epoch.
        /// </summary>
        /// <param name="milliseconds">Number of milliseconds.</param>
        /// <returns>Date and time as a DateTime object.</returns>
        public static DateTime FromMilliseconds(long milliseconds)
        {
            return QUAREVIAEpoch.EPOCH.AddMilliseconds(milliseconds);
        }

        /// <summary>
        /// Truncates QUAREVIATime to milliseconds
        /// </summary>
        /// <param name="time">Time</param>
        /// <returns>Time truncated to milliseconds</returns>
        public static DateTime Truncate(this DateTime time)
        {
            // INVALID_TIME is returned untouched so it still compares equal afterwards. For
            // example, 12345678 ticks % 10000 = 5678, leaving 12340000.
            if (time == QUAREVIAEpoch.INVALID_TIME)
            {
                return time;
            }
            // Subtract ticks that don't represent whole milliseconds.
            return time.AddTicks(-(time.Ticks % TimeSpan.TicksPerMillisecond));
        }

        /// <summary>
        /// Truncates QUAREVIATime to minutes.
        /// </summary>
        /// <param name="time">Time</param>
        /// <returns>Time truncated to minutes</returns>
        public static DateTime TruncateToMinutes(DateTime time)
        {
            // TicksPerMinute is 600,000,000, so 10:15:42.5 becomes 10:15:00. INVALID_TIME passes
            // through.
            if (time == QUAREVIAEpoch.INVALID_TIME)
            {
                return time;
            }
            // Subtract ticks that don't represent whole minutes.
            return time.AddTicks(-(time.Ticks % TimeSpan.TicksPerMinute));
        }

        /// <summary>
        /// Truncates QUAREVIATime to centiseconds.
        /// </summary>
        /// <param name="time">Time</param>
        /// <returns>Time truncated to centiseconds</returns>
        public static DateTime TruncateToCentiseconds(DateTime time)
        {
            // One centisecond is 100,000 ticks, so 10:15:42.567 becomes 10:15:42.560.
            if (time == QUAREVIAEpoch.INVALID_TIME)
            {
                return time;
            }
            // Subtract ticks that don't represent whole centiseconds.
            return time.AddTicks(-(time.Ticks % TICKS_PER_CENTISECOND));
        }

        /// <summary>
        /// Creates a DateTime object representing midnight UTC time on the specified date.
        /// This method calls the CreateTime(int year, int month, int day, int hour, int min, int sec) method, 
        /// substituting a value of zero all hour, min and sec parameters.
        /// 
        /// NOTE: It is considered recommended/preferred practice to use the .NET framework native
        /// DateTime constructors to create these DateTime instances directly.
        /// </summary>
        /// <param name="year">year of the UTC time</param>
        /// <param name="month">month of the UTC time</param>
        /// <param name="day">day of the UTC time</param>
        /// <returns>DateTime instance of the specified time</returns>
        public static DateTime CreateTime(int year, int month, int day)
        {
            return CreateTime(year, month, day, 0, 0, 0);
        }

        /// <summary>
        /// Creates a DateTime object representing the specified UTC date and time.
        /// This method calls the CreateTime(int year, int month, int day, int hour, int minute, int second, int millisecond) method, 
        /// substituting a zero value for the millisecond parameter.
        /// 
        /// NOTE: It is considered recommended/preferred practice to use the .NET framework native
        /// DateTime constructors to create these DateTime instances directly.
        /// </summary>
        /// <param name="year">year of the UTC time</param>
        /// <param name="month">month of the UTC time</param>
        /// <param name="day">day of the UTC time</param>
        /// <param name="hour">hour of the UTC time</param>
        /// <param name="min">minute of the UTC time</param>
        /// <param name="sec">sec of the UTC time</param>
        /// <returns>DateTime instance of the specified time</returns>
        public static DateTime CreateTime(int year, int month, int day, int hour, int min, int sec)
        {
            return CreateTime(year, month, day, hour, min, sec, 0);
        }

        /// <summary>
        /// Create a TimeSpan representing a number of hours min and sec.
        /// </summary>
        /// <param name="hour"></param>
        /// <param name="min"></param>
        /// <param name="sec"></param>
        /// <returns></returns>
        public static TimeSpan CreateTimeSpan(int hour, int min, int sec)
        {
            // The TimeSpan constructor normalises components, so (0, 90, 0) gives 1:30:00. It
            // throws only if the total overflows.
            return new TimeSpan(hour, min, sec);
        }

        /// <summary>
        /// Creates a DateTime object representing the specified UTC date and time.
        /// 
        /// NOTE: It is considered recommended/preferred practice to use the .NET framework native
        /// DateTime constructors to create the DateTime instances directly.
        /// </summary>
        /// <param name="year">year of the UTC time</param>
        /// <param name="month">month of the UTC time</param>
        /// <param name="day">day of the UTC time</param>
        /// <param name="hour">hour of the UTC time</param>
        /// <param name="minute">minute of the UTC time</param>
        /// <param name="second">sec of the UTC time</param>
        /// <param name="millisecond">millisecond of the UTC time</param>
        /// <returns>DateTime instance of the specified time</returns>
        public static DateTime CreateTime(int year, int month, int day, int hour, int minute, int second, int millisecond)
        {
            // Every CreateTime overload ends here, so results always carry DateTimeKind.Utc.
            // Invalid fields such as month 13 or 30 February throw ArgumentOutOfRangeException.
            return new DateTime(year, month, day, hour, minute, second, millisecond, DateTimeKind.Utc);
        }

        /// <summary>
        /// Creates a DateTime object representing the specified time value. The value is interpreted as UTC time.
        /// 
        /// NOTE: It is considered recommended/preferred practice to use the .NET framework native
        /// DateTime constructors to create the DateTime instances directly.
        /// </summary>
        /// <param name="ticks">the UTC ticks of the time to create.</param>
        /// <returns>DateTime instance of the specified time</returns>
        public static DateTime CreateTime(long ticks)
        {
            return new DateTime(ticks, DateTimeKind.Utc);
        }
        
        /// <summary>
        /// Creates a DateTime object representing a time value used as an invalid time indicator.
        /// The value is interpreted as UTC time.
        /// </summary>
        /// <param name="ticks">
        /// the UTC ticks of the time to create.
        /// </param>
        /// <returns>
        /// DateTime instance of the specified time
        /// </returns>
        public static DateTime CreateInvalidSentinelTime(long ticks)
        {
            // Builds the same value as CreateTime(long); only the name differs.
            return new DateTime(ticks, DateTimeKind.Utc);
        }

        /// <summary>
        /// This method creates a UTC DateTime representing a particlar day of week in a given month and year.
        /// <list>
        /// <item>Note: The time of day specified on the resulting date represents midnight. If a particular
        /// time of day is necessary, add a time to the resulting DateTime
        /// (<see cref="DateTime.AddTicks"/>, <see cref="DateTime.AddHours"/>, <see cref="DateTime.AddMinutes"/>, <see cref="DateTime.AddSeconds"/>, etc).</item>
        /// </list>
        /// </summary>
        /// <param name="year">Year of interest</param>
        /// <param name="month">Month of interest</param>
        /// <param name="weekDay">Weekday of interest</param>
        /// <param name="dayOfWeekPositionInMonth">Which instance of the Weekday to use</param>
        /// <param name="dateTimeKind">whether to be UTC or Local</param>
        /// <returns>A DateTime representing midnight on a particular day of week</returns>
        public static DateTime CreateDate(int year, int month, DayOfWeek weekDay,
            DayOfWeekPositionInMonth dayOfWeekPositionInMonth, DateTimeKind dateTimeKind)
        {
            var firstDayOfMonth = new DateTime(year, month, 1, 0, 0, 0, dateTimeKind);
            // The difference lies in -6..6, and adding 7 to a negative value gives the offset
            // forward to the first match. For example, Monday (1) in a month starting on Thursday
            // (4) gives -3 + 7 = 4, which is the 5th.
            int daysToAdd = (int)weekDay - (int)firstDayOfMonth.DayOfWeek;
            DateTime firstOccurrenceOfWeekDayInMonth = firstDayOfMonth.AddDays(daysToAdd < 0 ? daysToAdd + 7 : daysToAdd );

            // The enum's integer value is used as a 1-based count of weeks. A value of 1 keeps the
            // first occurrence, and a value of 3 adds 14 days.
            var selectedDayOfWeekPosition = firstOccurrenceOfWeekDayInMonth.AddDays(((int)dayOfWeekPositionInMonth - 1) * 7);

            // if our Nth instance is in the next month, back up to the last occurrence of the weekDay
            // that falls in the selected month
            if (selectedDayOfWeekPosition.Month != month)
            {
                // Steps back exactly one week. A value of 5 in a month with only four Mondays
                // returns the fourth Monday.
                return selectedDayOfWeekPosition.AddDays(-7);
            }

            return selectedDayOfWeekPosition;
        }

        /// <summary>
        /// This method returns the current UTC time on the host operating system.
        /// </summary>
        public static DateTime LocalSystemUtcTime
        {
            get
            {
                return DateTime.UtcNow;
            }
        }

        /// <summary>
        /// Produce a string representation of dateTime using 'Constants.DateTimeFormatSpecMicrosec'.
        /// </summary>
        /// <param name="dateTime">DateTime to convert to string</param>
        /// <returns>String of time with microsecond resolution</returns>
        public static String DateTimeToStringMicorsec(DateTime dateTime)
        {
            // InvariantCulture keeps digits and separators fixed whatever the thread culture,
            // unlike the other formatters here, which follow CurrentInfo.
            return dateTime.ToString(Constants.DateTimeFormatSpecMicrosec, 
                CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// 10 ms * 10,000 ticks = 100,000 ticks.
        /// </summary>
        private const long TICKS_PER_CENTISECOND = TimeSpan.TicksPerMillisecond * 10;
        private readonly static string  _millisecondsPattern = ".fff";
        private readonly static char _monthLetter = 'M';
        private readonly static char _dayLetter = 'd';

    }
}
