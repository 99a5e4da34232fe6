/*
 * Formats DateTime values for display with invariant or current-culture patterns. Two 24-hour
 * patterns built from the current culture's time separator are cached at type initialization, so
 * RefreshCachedDateTimeFormat must be called after the culture changes. Month-day patterns are
 * derived from the order of 'M' and 'd' in the short date pattern, and millisecond variants insert
 * ".fff" after the last 's' of the long time pattern.
 */
using System;
using System.Globalization;

namespace QUAREVIA.Trader.Core.Utility
{
    public static class TimeUtilities
    {
        private static readonly string _milisecondsPattern = ".fff";
        private static readonly char _monthLetter = 'M';
        private static readonly char _dayLetter = 'd';
        private static readonly char _secondsLetter = 's';
        private static readonly string _defaultTimePattern = "HH:mm:ss";
        /// <summary>
        /// Built from whatever culture is current when the type initializes.
        /// </summary>
        private static string _defaultCQGTCaptionTimePattern = getCQGTCaptionTimeFormatPattern();
        private static string _localizedTimePatternShort = getLocalizedTimePatternShort();

        public static void RefreshCachedDateTimeFormat()
        {
            _defaultCQGTCaptionTimePattern = getCQGTCaptionTimeFormatPattern();
            _localizedTimePatternShort = getLocalizedTimePatternShort();
        }

        /// <summary>
        /// A value exactly at midnight is treated as a date only and left unconverted; any other
        /// time, seconds included, is converted to local time, which can change the date, e.g.
        /// 02:00 UTC at UTC-5 shows the previous day.
        /// </summary>
        public static string ShortDateStringFromUTCDateWithOptionalTime(DateTime date)
        {
            if (date.TimeOfDay.TotalMinutes != 0.0)
            {
                date = DisplayTimeFromUtc(date);
            }
            return date.ToString(DateTimeFormatInfo.CurrentInfo.ShortDatePattern);
        }

        /// <summary>
        /// ToLocalTime returns a Local-kind value unchanged and treats an Unspecified one as UTC.
        /// </summary>
        public static DateTime DisplayTimeFromUtc(DateTime utcTime)
        {
            return utcTime.ToLocalTime();
        }

        public static string GetLocalizedFormattedTime(DateTime time)
        {
            return time.ToString(_defaultCQGTCaptionTimePattern);
        }

        public static string GetLocalizedFormattedTimeShort(DateTime time)
        {
            return time.ToString(_localizedTimePatternShort);
        }

        public static string GetInvariantFormattedTransactionTime(DateTime transactionTime, bool showMilliseconds)
        {
            return getCustomFormattedTransactionTime(transactionTime, showMilliseconds,
                                                     DateTimeFormatInfo.InvariantInfo);
        }

        public static string GetLocalizedFormattedTransactionTime(DateTime transactionTime, bool showMilliseconds)
        {
            return getCustomFormattedTransactionTime(transactionTime, showMilliseconds, DateTimeFormatInfo.CurrentInfo);
        }

        public static string GetInvariantFormattedShortMonthDayTime(DateTime displayTime)
        {
            return getCustomShortMonthDayTime(displayTime, DateTimeFormatInfo.InvariantInfo);
        }

        public static string GetInvariantFormattedForGoodTillTime(DateTime displayTime)
        {
            return getInvariantFormattedForGttGtd(displayTime, true);
        }

        public static string GetInvariantFormattedForGoodTillDate(DateTime displayTime)
        {
            return getInvariantFormattedForGttGtd(displayTime, false);
        }

        public static string GetLocalizedFormattedShortMonthDayTime(DateTime displayTime)
        {
            return getCustomShortMonthDayTime(displayTime, DateTimeFormatInfo.CurrentInfo);
        }

        /// <summary>
        /// Same-year dates show month and day only, other years the invariant short date
        /// MM/dd/yyyy; with showTime the invariant short time HH:mm is appended. Example: 7 March
        /// of this year at 14:05 gives "3/7 14:05".
        /// </summary>
        private static string getInvariantFormattedForGttGtd(DateTime displayTime, bool showTime)
        {
            var dateTimeFormatInfo = DateTimeFormatInfo.InvariantInfo;
            var datePart = displayTime.ToString(displayTime.Year == DateTime.Today.Year
                                                    ? getShortMonthDayPattern(dateTimeFormatInfo)
                                                    : dateTimeFormatInfo.ShortDatePattern,
                                                CultureInfo.InvariantCulture);
            if (showTime)
            {
                var timePart = displayTime.ToString(getCustomTimeFormatPattern(false, dateTimeFormatInfo),
                                                    CultureInfo.InvariantCulture);
                return string.Format("{0} {1}", datePart, timePart);
            }
            return datePart;
        }

        private static string getCustomFormattedTransactionTime(DateTime transactionTime, bool showMilliseconds,
                                                                DateTimeFormatInfo dateTimeFormatInfo)
        {
            return string.Format("{0} {1}", transactionTime.ToString(dateTimeFormatInfo.ShortDatePattern),
                                 transactionTime.ToString(getCustomTimeFormatPattern(showMilliseconds, dateTimeFormatInfo)));
        }

        /// <summary>
        /// Today's values show only the time, other days of this year month-day and time, other
        /// years the full short date and time.
        /// </summary>
        private static string getCustomShortMonthDayTime(DateTime displayTime, DateTimeFormatInfo dateTimeFormatInfo)
        {
            var today = DateTime.Today;
            if (displayTime.Date == today)
            {
                return displayTime.ToString(getCustomTimeFormatPattern(false, dateTimeFormatInfo));
            }
            if (displayTime.Year == today.Year)
            {
                return string.Format("{0} {1}", displayTime.ToString(getShortMonthDayPattern(dateTimeFormatInfo)),
                                     displayTime.ToString(getCustomTimeFormatPattern(false, dateTimeFormatInfo)));
            }
            return string.Format("{0} {1}", displayTime.ToString(dateTimeFormatInfo.ShortDatePattern),
                                 displayTime.ToString(getCustomTimeFormatPattern(false, dateTimeFormatInfo)));
        }

        /// <summary>
        /// Picks day-first or month-first by which letter appears first in the short date pattern;
        /// invariant "MM/dd/yyyy" gives "M/d", while "dd.MM.yyyy" gives "d.M". The separator always
        /// comes from the current culture.
        /// </summary>
        private static string getShortMonthDayPattern(DateTimeFormatInfo dateTimeFormatInfo)
        {
            string rawPattern = dateTimeFormatInfo.ShortDatePattern;
            int monthIndex = rawPattern.IndexOf(_monthLetter);
            int dayIndex = rawPattern.IndexOf(_dayLetter);
            return string.Format(monthIndex > dayIndex ? "{0}{2}{1}" : "{1}{2}{0}", _dayLetter, _monthLetter,
                                 DateTimeFormatInfo.CurrentInfo.DateSeparator);
        }

        /// <summary>
        /// Example: "HH:mm:ss" has its last 's' at index 7, so ".fff" goes in at 8, giving
        /// "HH:mm:ss.fff"; "h:mm:ss tt" becomes "h:mm:ss.fff tt". A pattern without 's' falls back
        /// to "HH:mm:ss.fff".
        /// </summary>
        private static string getCustomTimeFormatPattern(bool showMilliseconds, DateTimeFormatInfo dateTimeFormatInfo)
        {
            if (!showMilliseconds)
            {
                return dateTimeFormatInfo.ShortTimePattern;
            }
            var rawPattern = dateTimeFormatInfo.LongTimePattern;
            var insertIndex = rawPattern.LastIndexOf(_secondsLetter);
            if (insertIndex == -1)
            {
                return _defaultTimePattern + _milisecondsPattern;
            }
            return rawPattern.Insert(insertIndex + 1, _milisecondsPattern);
        }

        private static string getCQGTCaptionTimeFormatPattern()
        {
            return string.Format("HH{0}mm{0}ss", DateTimeFormatInfo.CurrentInfo.TimeSeparator);
        }

        private static string getLocalizedTimePatternShort()
        {
            return string.Format("HH{0}mm", DateTimeFormatInfo.CurrentInfo.TimeSeparator);
        }
    }
}
