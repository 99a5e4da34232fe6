/*
 * Converts between the integer and string encodings named IC in the comments and the domain
 * objects for time series settings: time interval, tick filter, sales condition, continuation,
 * session specification and recalculation mode. Each To method decodes primitive values into an
 * object, and the matching From method encodes it back. The From methods use the private helpers
 * below so that the two directions stay inverses of each other. The class is stateless and shares
 * only its constants. Unsupported values either throw InvalidOperationException or are logged and
 * reported through the QUAREVIAUtils verification calls.
 */
using System;
using System.Text;
using QUAREVIA.Framework.Core.Utility;

namespace QUAREVIA.Framework.Domain.Data.TimeSeries
{
    public static class IcTimeSeriesDataConverter
    {
        #region constants

        /// <summary>
        /// Tokens of the session restriction text. The first two are the only non-numeric first
        /// tokens accepted, and the other three are flag words recognised after the first token.
        /// getFilterCode and getSessionFlags write these same strings, so changing one changes both
        /// directions.
        /// </summary>
        private const string PRIMARY_ONLY_SESSION_FILTER = "primaryOnly";
        private const string ALL_SESSION_FILTER = "all";
        private const string INCLUDE_HOLIDAYS_SESSION_FLAG = "includeHolidays";
        private const string DAILY_FROM_INTRADAY_SESSION_FLAG = "dailyFromIntraday";
        private const string ALIGN_TO_CLOCK_SESSION_FLAG = "alignToClock";
        /// <summary>
        /// Integer codes for recalculation modes, shared by ToRecalculationMode and
        /// FromRecalculationMode; only code 4 carries a period.
        /// </summary>
        private const int NO_UPDATES_RECALCULATION_MODE = 1;
        private const int ON_EVERY_TICK_RECALCULATION_MODE = 2;
        private const int AT_END_OF_BAR_RECALCULATION_MODE = 3;
        private const int EVERY_N_SECONDS_RECALCULATION_MODE = 4;
        /// <summary>
        /// Period in seconds that FromRecalculationMode reports when the mode has no period of its
        /// own.
        /// </summary>
        private const uint DEFAULT_END_OF_BAR_AND_PERIOD_INTERVAL = 60;

        #endregion


        /// <summary>
        /// Converts from integer value of Time Interval to TimeInterval interpretation.
        /// </summary>
        /// <param name="interval">The integer value of time interval.</param>
        /// <returns>Time interval object.</returns>
        public static TimeInterval ToTimeInterval(int interval)
        {
            // Positive values are minute counts, so 15 gives a 15-minute interval. Minutely
            // accepts only 1 to 1439, so 1440 or more fails its argument check instead of reaching
            // the switch.
            if (interval >= 1)
            {
                return TimeInterval.Minutely((uint) interval);
            }
            // Zero and the negatives down to -5 name the fixed periods from daily to yearly.
            // FromTimeInterval uses the same table, so the two methods are inverses.
            switch (interval)
            {
                case 0:
                {
                    return TimeInterval.Daily();
                }
                case -1:
                {
                    return TimeInterval.Weekly();
                }
                case -2:
                {
                    return TimeInterval.Monthly();
                }
                case -3:
                {
                    return TimeInterval.Quarterly();
                }
                case -4:
                {
                    return TimeInterval.Semiannual();
                }
                case -5:
                {
                    return TimeInterval.Yearly();
                }
                default:
                {
                    // Any value below -5 ends here.
                    throw new InvalidOperationException(
                        String.Format("Unsupported time interval value to convert from: {0}.", interval));
                }
            }
        }

        /// <summary>
        /// Converts from TimeInterval to integer value of Time Interval interpretation.
        /// </summary>
        /// <param name="timeInterval">Time interval object.</param>
        /// <returns>Integer value of time interval.</returns>
        public static int FromTimeInterval(TimeInterval timeInterval)
        {
            timeInterval.VerifyArgumentNotNull("timeInterval");

            TimeIntervalCode code = timeInterval.Code;
            // Minutely intervals map back to their minute count, so a 15-minute interval gives 15;
            // every other code gets one of the fixed values 0 to -5.
            switch (code)
            {
                case TimeIntervalCode.Minutely:
                    {
                        return (int) timeInterval.NumberOfIntervals;
                    }
                case TimeIntervalCode.Daily:
                {
                    return 0;
                }
                case TimeIntervalCode.Weekly:
                {
                    return -1;
                }
                case TimeIntervalCode.Monthly:
                {
                    return -2;
                }
                case TimeIntervalCode.Quarterly:
                {
                    return -3;
                }
                case TimeIntervalCode.Semiannual:
                {
                    return -4;
                }
                case TimeIntervalCode.Yearly:
                {
                    return -5;
                }
                default:
                {
                    throw new InvalidOperationException(
                        String.Format("Unsupported time interval type: {0}.", code));
                }
            }
        }


        /// <summary>
        /// Converts from integer value of Tick Filter to TickFilters interpretation.
        /// </summary>
        /// <param name="tickFilter">The integer value of Tick Filter.</param>
        public static TickFilters ToTickFilter(int tickFilter)
        {
            // A plain cast with no range check, so any integer yields a TickFilters value,
            // including combinations or values with no named member.
            return (TickFilters) tickFilter;
        }

        /// <summary>
        /// Converts from TickFilters value to Tick Filter integer value.
        /// </summary>
        /// <param name="tickFilter">TickFilters value to convert from.</param>
        /// <returns> Tick Filter integer value.</returns>
        public static int FromTickFilter(TickFilters tickFilter)
        {
            return (int) tickFilter;
        }


        /// <summary>
        /// Converts from integer value of Sales Condition Filter to used in GMv4 format.
        /// </summary>
        /// <param name="salesCondition">Integer value of Sales Condition Filter.</param>
        /// <returns>Sales Condition Filter.</returns>
        public static SalesCondition ToSalesCondition(int salesCondition)
        {
            // A plain cast with no range check, as in ToTickFilter.
            return (SalesCondition)salesCondition;
        }

        /// <summary>
        /// Converts from used in GMv4 format SalesCondition to its integer value to be sent to IC.
        /// </summary>
        /// <param name="salesCondition">Sales Condition Filter.</param>
        /// <returns>Integer value of Sales Condition.</returns>
        public static int FromSalesCondition(SalesCondition salesCondition)
        {
            // Casting through byte keeps the result within 0 to 255 before it widens to int.
            return (byte)salesCondition;
        }

        /// <summary>
        /// Converts from Continuation Type and Mode to used in GMv4 format Continuation.
        /// </summary>
        /// <param name="continuationType">Continuation integer value.</param>
        /// <param name="equalize">Equalize value: 0 - no equalizing, 1 - equalize closes.</param>
        /// <param name="days">Rollover days.</param>
        /// <returns>Continuation object based on the facilities from GMv4.</returns>
        public static Continuation ToContinuation(int continuationType, int equalize, int days)
        {
            // Convert.ToBoolean maps any nonzero integer to true, so 2 equalizes just as 1 does.
            bool isEqualize = Convert.ToBoolean(equalize);
            // Codes run from 0 to 6, with 1, 3 and 5 in commodity mode and 2, 4 and 6 in contract
            // mode. equalize is read only by Adjusted and Active, and days only by Adjusted. For
            // example, (4, 1, 5) gives an adjusted contract continuation that equalizes closes
            // with 5 roll-over days.
            switch (continuationType)
            {
                case 0:
                    return Continuation.NoContinuation();
                case 1:
                    return Continuation.Standard(ContinuationMode.Commodity);
                case 2:
                    return Continuation.Standard(ContinuationMode.Contract);
                case 3:
                    return Continuation.Adjusted(ContinuationMode.Commodity, isEqualize, (uint)days);
                case 4:
                    return Continuation.Adjusted(ContinuationMode.Contract, isEqualize, (uint)days);
                case 5:
                    return Continuation.Active(ContinuationMode.Commodity, isEqualize);
                case 6:
                    return Continuation.Active(ContinuationMode.Contract, isEqualize);
            }

            // Reached only for a type outside 0 to 6; null is returned if the verification call
            // returns.
            QUAREVIAUtils.VerifyArgument(false, "Unknown continuationType type.");
            return null;
        }

        /// <summary>
        /// Converts from used in GMv4 format Continuation to its integer value and parameters to be sent to IC.
        /// </summary>
        public static void FromContinuation(Continuation continuation, out int continuationType, out int equalize, out int days)
        {
            continuation.VerifyArgumentNotNull("continuation");

            // The three helpers produce the inverse of ToContinuation: the type code from Code and
            // Mode, equalize as 0 or 1, and days for adjusted continuations only, 0 otherwise.
            continuationType = getContinuationType(continuation);
            equalize = getEqualize(continuation);
            days = getRollOverDays(continuation);
        }


        /// <summary>
        /// Converts from string values of Session Specification value to SessionSpecification interpretation.
        /// </summary>
        /// <param name="customSessionName">The name of custom Session.</param>
        /// <param name="customSessionTypeId">The type id of custom Session.</param>
        /// <param name="sessionRestriction">The session restriction in form: "all" | "primaryOnly" | [byteValue] + {"includeHolidays"} + {"dailyFromIntraday"} + {"alignToClock"}, e.g.: "128 dailyFromIntraday".</param>
        /// <returns>SessionSpecification object.</returns>
        public static SessionSpecification ToSessionSpecification(string customSessionName, string customSessionTypeId, string sessionRestriction)
        {
            // Null and empty restrictions are rejected here. A restriction made only of spaces
            // still passes and is caught by the empty-parts check below.
            sessionRestriction.VerifyArgumentNotNullOrEmpty("sessionRestriction");
            var sessionSpecification = new SessionSpecification();

            // A null or empty name selects the standard group and ignores customSessionTypeId.
            // This matches FromSessionSpecification, which returns a null name for the standard
            // group.
            sessionSpecification.SessionGroup = String.IsNullOrEmpty(customSessionName)
                                                    ? SessionGroup.QuareviaStandard()
                                                    : SessionGroup.Custom(customSessionName, customSessionTypeId);

            // Tokens are split on spaces with empty entries dropped, so repeated spaces do no
            // harm: "128  dailyFromIntraday" gives "128" and "dailyFromIntraday".
            var parts = sessionRestriction.Split(new []{' '}, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0)
            {
                Log.Error("[IcTimeSeriesDataConverter] ToSessionSpecification: {0}", "Wrong Session Restriction.");
                QUAREVIAUtils.Verify(false, "Wrong Session Restriction.");
            }

            // The first token alone decides the filter. String.Compare is case-sensitive here, so
            // "All" doesn't match; it falls through to the byte parse and fails there.
            if (String.Compare(parts[0], PRIMARY_ONLY_SESSION_FILTER) == 0)
            {
                sessionSpecification.SessionFilter = SessionFilter.PrimaryOnly();
            }
            else if (String.Compare(parts[0], ALL_SESSION_FILTER) == 0)
            {
                sessionSpecification.SessionFilter = SessionFilter.All();
            }
            else
            {
                byte sessionBitmask;
                // Any other first token must parse as a byte from 0 to 255 and becomes a custom
                // session bitmask. "128" gives Custom(128), while "256" or "abc" is logged and
                // reported as a wrong filter.
                if (Byte.TryParse(parts[0], out sessionBitmask))
                {
                    sessionSpecification.SessionFilter = SessionFilter.Custom(sessionBitmask);
                }
                else
                {
                    string error = String.Format("Wrong Session Filter: {0}.", parts[0]);
                    Log.Error("[IcTimeSeriesDataConverter] ToSessionSpecification: {0}", error);
                    QUAREVIAUtils.Verify(false, error);
                }
            }

            // Flags are looked at only when a second token exists. With a single token,
            // SessionFlags keeps whatever the new SessionSpecification set.
            if (parts.Length > 1)
            {
                // try parse flags
                var sessionFlags = SessionFlags.None;

                // The flag words are searched for as substrings of the whole restriction, not
                // token by token, so their order and position after the first token don't matter.
                if (sessionRestriction.Contains(INCLUDE_HOLIDAYS_SESSION_FLAG))
                {
                    sessionFlags |= SessionFlags.IncludeHolidays;
                }
                if (sessionRestriction.Contains(DAILY_FROM_INTRADAY_SESSION_FLAG))
                {
                    sessionFlags |= SessionFlags.DailyFromIntraday;
                }
                if (sessionRestriction.Contains(ALIGN_TO_CLOCK_SESSION_FLAG))
                {
                    sessionFlags |= SessionFlags.AlignToClock;
                }

                // A second token that contains none of the three flag words leaves the flags at
                // None, which is logged and reported as unsupported.
                if (sessionFlags == SessionFlags.None)
                {
                    Log.Error("[IcTimeSeriesDataConverter] ToSessionSpecification: {0}", "Unsupported Session Flags.");
                    QUAREVIAUtils.Verify(false, "Unsupported Session Flags.");
                }

                sessionSpecification.SessionFlags = sessionFlags;
            }

            return sessionSpecification;
        }

        /// <summary>
        /// Converts from SessionSpecification value to string interpretation.
        /// </summary>
        /// <param name="sessionSpecification">SessionSpecification object to convert from.</param>
        /// <param name="customSessionName">The name of custom Session.</param>
        /// <param name="customSessionTypeId">The type id of custom Session.</param>
        /// <param name="sessionRestriction">The session restriction in form: "all" | "primaryOnly" | [byteValue] + {"includeHolidays"} + {"dailyFromIntraday"} + {"alignToClock"}, e.g.: "128 dailyFromIntraday".</param>
        public static void FromSessionSpecification(SessionSpecification sessionSpecification, out string customSessionName, out string customSessionTypeId, out string sessionRestriction)
        {
            sessionSpecification.VerifyArgumentNotNull("sessionSpecification");

            // The restriction is the filter token followed by the flag text, and the flag text
            // already starts each flag with a space. For example, "128" and " dailyFromIntraday"
            // join into "128 dailyFromIntraday", the form that ToSessionSpecification parses.
            customSessionName = getCustomSessionName(sessionSpecification);
            string filter = getFilterCode(sessionSpecification);
            string flags = getSessionFlags(sessionSpecification);
            customSessionTypeId = getCustomSessionTypeId(sessionSpecification);
            sessionRestriction = String.Format("{0}{1}", filter, flags);
        }

        /// <summary>
        /// Converts from integer value of Recalculation Mode and Period to RecalculationMode interpretation.
        /// </summary>
        /// <param name="mode">The integer value of Recalculation Mode.</param>
        /// <param name="period">Integer value of End Of Bar and Period interval in seconds. <remarks>Used only with respective mode.</remarks></param>
        /// <returns>Recalculation Mode object.</returns>
        public static RecalculationMode ToRecalculationMode(int mode, int period)
        {
            // period matters only for code 4, where it is cast to uint and used as the seconds of
            // the end-of-bar-and-period mode; every other code ignores it.
            switch (mode)
            {
                case NO_UPDATES_RECALCULATION_MODE:
                    return RecalculationMode.NoUpdates();
                case ON_EVERY_TICK_RECALCULATION_MODE:
                    return RecalculationMode.EveryTick();
                case AT_END_OF_BAR_RECALCULATION_MODE:
                    return RecalculationMode.EndOfBar();
                case EVERY_N_SECONDS_RECALCULATION_MODE:
                    return RecalculationMode.EndOfBarAndPeriod((uint) period);
            }
            // Reached only for codes outside 1 to 4; null is returned if the verification call
            // returns.
            QUAREVIAUtils.Verify(false, "Unknown recalculation mode value to convert from: {0}", mode);
            return null;
        }

        /// <summary>
        /// Converts from RecalculationMode to its integer value and parameters to be used in IC.
        /// </summary>
        /// <param name="recalculationMode">Recalculation Mode value to convert from.</param>
        /// <param name="period">Integer value of End Of Bar and Period interval in seconds. Used only with respective mode.</param>
        /// <param name="mode">Integer value of Recalculation Mode.</param>
        public static void FromRecalculationMode(RecalculationMode recalculationMode, out int mode, out uint period)
        {
            // period is set before the switch so the out parameter always has a value. Only
            // EndOfBarAndPeriod overwrites it, so every other mode reports 60.
            period = DEFAULT_END_OF_BAR_AND_PERIOD_INTERVAL;
            switch (recalculationMode.Code)
            {
                case RecalculationModeCode.NoUpdates:
                {
                    mode = NO_UPDATES_RECALCULATION_MODE;
                    break;
                }
                case RecalculationModeCode.EveryTick:
                {
                    mode = ON_EVERY_TICK_RECALCULATION_MODE;
                    break;
                }
                case RecalculationModeCode.EndOfBar:
                {
                    mode = AT_END_OF_BAR_RECALCULATION_MODE;
                    break;
                }
                case RecalculationModeCode.EndOfBarAndPeriod:
                {
                    mode = EVERY_N_SECONDS_RECALCULATION_MODE;
                    // The EndOfBarAndPeriod code is taken to mean the object is an
                    // EndOfBarAndPeriodRecalculationMode, and the cast reads its seconds.
                    period = ((EndOfBarAndPeriodRecalculationMode)recalculationMode).Seconds;
                    break;
                }
                default:
                   // An unknown code is reported, and mode is set to -1 so the out parameter is
                   // assigned on this path too.
                   QUAREVIAUtils.Verify(false, "Unknown recalculation mode: {0}", recalculationMode.Code);
                   mode = -1;
                   break;
            }
        }

        /// <summary>
        /// Checks that Mode agrees with Code: NoContinuation needs Mode None, and every other code
        /// needs Commodity or Contract.
        /// </summary>
        private static void verifyContinuationType(Continuation continuation)
        {
            if (continuation.Code == ContinuationCode.NoContinuation)
            {
                QUAREVIAUtils.Verify(continuation.Mode == ContinuationMode.None, "Invalid Continuation Mode: {0}.", continuation.Mode);
            }
            else
            {
                QUAREVIAUtils.Verify(continuation.Mode == ContinuationMode.Commodity || continuation.Mode == ContinuationMode.Contract, "Invalid Continuation Mode: {0}.", continuation.Mode);
            }
        }

        /// <summary>
        /// Runs verifyContinuationType first, then maps Code and Mode onto the 0 to 6 table that
        /// ToContinuation reads; for example, Active with Contract gives 6.
        /// </summary>
        private static int getContinuationType(Continuation continuation)
        {
            verifyContinuationType(continuation);
            int retVal = 0;
            switch(continuation.Code)
            {
                case ContinuationCode.NoContinuation:
                    {
                        return 0;
                    }
                case ContinuationCode.Standard:
                    {
                        switch(continuation.Mode)
                        {
                            case ContinuationMode.Commodity:
                                {
                                    return 1;
                                }
                            case ContinuationMode.Contract:
                                {
                                    return 2;
                                }            
                        }
                                       
                        break;
                    }
                case ContinuationCode.Adjusted:
                    {
                        switch(continuation.Mode)
                        {
                            case ContinuationMode.Commodity:
                                {
                                    return 3;
                                }
                            case ContinuationMode.Contract:
                                {
                                    return 4;
                                }                           
                        }
                        break;
                    }
                case ContinuationCode.Active:
                    {
                        switch(continuation.Mode)
                        {
                            case ContinuationMode.Commodity:
                                {
                                    return 5;
                                }
                            case ContinuationMode.Contract:
                                {
                                    return 6;
                                } 
                        }                       
                                           
                        break;
                    }                
                default:
                    {
                        // Codes other than the four handled above throw here.
                        throw new InvalidOperationException(String.Format("Invalid continuation type or mode. Type: {0}, Mode: {1}.", continuation.Code, continuation.Mode));
                    }
            }
            // A Standard, Adjusted or Active code whose mode matches neither inner case leaves the
            // switch and returns retVal, which is 0.
            return retVal;
        }

        /// <summary>
        /// Only an AdjustedContinuation carries roll-over days. Every other continuation reports 0,
        /// which ToContinuation ignores for those types.
        /// </summary>
        private static int getRollOverDays(Continuation continuation)
        {
            int days = 0;
            var adjContinuation = continuation as AdjustedContinuation;
            if (adjContinuation != null)
            {
                days = (int)adjContinuation.RollOverDays;
            }
            return days;
        }

        /// <summary>
        /// EqualizeCloses becomes 1 for true and 0 for false, which ToContinuation reads back
        /// through Convert.ToBoolean.
        /// </summary>
        private static int getEqualize(Continuation continuation)
        {
            return Convert.ToInt32(continuation.EqualizeCloses);
        }

        /// <summary>
        /// Returns null for the standard group, which ToSessionSpecification reads back as the
        /// standard group.
        /// </summary>
        private static string getCustomSessionName(SessionSpecification sessionSpecification)
        {
            string name = null;
            if (!sessionSpecification.SessionGroup.IsQuareviaStandard)
            {
                name = sessionSpecification.SessionGroup.GroupName;
            }
            return name;
        }

        /// <summary>
        /// Returns an empty string, not null, for the standard group; a custom group gives its
        /// GroupTypeId as text.
        /// </summary>
        private static string getCustomSessionTypeId(SessionSpecification sessionSpecification)
        {
            var group = sessionSpecification.SessionGroup;
            if (!group.IsQuareviaStandard)
            {
                return group.GroupTypeId.ToString();
            }
            return String.Empty;
        }

        /// <summary>
        /// Produces the first token of the restriction: one of the two keywords, or the custom
        /// bitmask in decimal, which ToSessionSpecification reads back with Byte.TryParse.
        /// </summary>
        private static string getFilterCode(SessionSpecification sessionSpecification)
        {
            var filterCode = sessionSpecification.SessionFilter.Code;
            switch (filterCode)
            {
                case SessionFilterCode.PrimaryOnly:
                {
                    return PRIMARY_ONLY_SESSION_FILTER;
                }
                case SessionFilterCode.All:
                {
                    return ALL_SESSION_FILTER;
                }
                case SessionFilterCode.Custom:
                {
                    // The Custom code is taken to mean the filter is a CustomSessionFilter, and
                    // the cast reads its bitmask.
                    var sessionBitmask = ((CustomSessionFilter) sessionSpecification.SessionFilter).SessionBitMask;
                    return sessionBitmask.ToString();
                }
                // Unknown filter codes are logged and thrown here, while the parsing side reports
                // its errors through verification.
                default:
                {
                    string error = String.Format("Unsupported Session Filter: {0}.", filterCode);
                    Log.Error("[IcTimeSeriesDataConverter] getFilterCode: {0}", error);
                    throw new InvalidOperationException(error);
                }
            }
        }

        /// <summary>
        /// Each set flag adds a space and its word, in a fixed order. IncludeHolidays with
        /// AlignToClock gives " includeHolidays alignToClock". With no flags the result is empty,
        /// so the restriction is only the filter token.
        /// </summary>
        private static string getSessionFlags(SessionSpecification sessionSpecification)
        {
            SessionFlags sessionFlags = sessionSpecification.SessionFlags;
            var sessionFlagRestriction = new StringBuilder();
            if ((sessionFlags & SessionFlags.IncludeHolidays) == SessionFlags.IncludeHolidays)
            {
                sessionFlagRestriction.AppendFormat(" {0}", INCLUDE_HOLIDAYS_SESSION_FLAG);
            }
            if ((sessionFlags & SessionFlags.DailyFromIntraday) == SessionFlags.DailyFromIntraday)
            {
                sessionFlagRestriction.AppendFormat(" {0}", DAILY_FROM_INTRADAY_SESSION_FLAG);
            }
            if ((sessionFlags & SessionFlags.AlignToClock) == SessionFlags.AlignToClock)
            {
                sessionFlagRestriction.AppendFormat(" {0}", ALIGN_TO_CLOCK_SESSION_FLAG);
            }
            return sessionFlagRestriction.ToString();
        }
    }
}
