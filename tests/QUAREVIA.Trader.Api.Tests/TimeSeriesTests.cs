/*
 * Checks TimeSeriesSpecification two ways: binary serialization through BitWriter and BitReader,
 * and conversion to and from the integer and string codes of IcTimeSeriesDataConverter. A full
 * specification must survive both paths unchanged; the other tests go over each code table in both
 * directions, the exceptions for codes out of range, interval formatting under each continuation,
 * the parsing of session restriction words, and the reading of a version 0 archive next to the
 * refusal of an unknown version.
 */
using System;
using QUAREVIA.Framework.Core.Utility;
using QUAREVIA.Framework.Domain.Data;
using QUAREVIA.Framework.Domain.Data.TimeSeries;
using QUAREVIA.Framework.Domain.DataContract;
using Xunit;

namespace QUAREVIA.Trader.Api.Tests
{
    public class TimeSeriesTests
    {
        /// <summary>
        /// Type id of the custom session group; it only has to come back unchanged through both
        /// round trips.
        /// </summary>
        private const string GROUP_TYPE_ID = "0f8fad5b-d9cb-469f-a165-70867728950e";

        [Fact]
        public void SpecificationSerializesReadsBackAndConvertsToCodesAndBack()
        {
            // Every field is set away from its default, so a round trip that drops any one field
            // breaks the equality.
            var specification = new TimeSeriesSpecification
            {
                TimeInterval = TimeInterval.Minutely(15),
                RecalculationMode = RecalculationMode.EndOfBarAndPeriod(10),
                TickFilters = TickFilters.Bid | TickFilters.Trade,
                SalesCondition = SalesCondition.Hit,
                PriceScale = PriceScale.Display,
                SessionSpecification = new SessionSpecification
                {
                    SessionGroup = SessionGroup.Custom("Evening", GROUP_TYPE_ID),
                    SessionFilter = SessionFilter.Custom(5),
                    SessionFlags = SessionFlags.IncludeHolidays | SessionFlags.AlignToClock,
                },
                Continuation = Continuation.Adjusted(ContinuationMode.Contract, true, 3),
            };

            var archive = new BitWriter();
            specification.Serialize(archive);
            // The reader takes the writer's bytes as they are; Equal relies on the specification's
            // equality comparing every field.
            var readBack = new TimeSeriesSpecification(new BitReader(archive.Bytes));
            Assert.Equal(specification, readBack);

            int interval = IcTimeSeriesDataConverter.FromTimeInterval(readBack.TimeInterval);
            IcTimeSeriesDataConverter.FromContinuation(readBack.Continuation, out int continuationType, out int equalize, out int days);
            IcTimeSeriesDataConverter.FromRecalculationMode(readBack.RecalculationMode, out int mode, out uint period);
            IcTimeSeriesDataConverter.FromSessionSpecification(readBack.SessionSpecification, out string sessionName, out string sessionTypeId, out string restriction);
            // Worked codes: Minutely(15) becomes 15; Adjusted(Contract, true, 3) becomes type 4,
            // equalize 1 and days 3; EndOfBarAndPeriod(10) becomes mode 4 and period 10u; the
            // session gives the name "Evening" and a restriction made of the filter number
            // followed by the flag words.
            Assert.Equal(new object[] { 15, 4, 1, 3, 4, 10u, "Evening", "5 includeHolidays alignToClock" },
                new object[] { interval, continuationType, equalize, days, mode, period, sessionName, restriction });

            // The copy constructor brings over tick filters, sales condition and price scale; only
            // the four converted fields are replaced from the codes.
            var fromCodes = new TimeSeriesSpecification(readBack)
            {
                TimeInterval = IcTimeSeriesDataConverter.ToTimeInterval(interval),
                Continuation = IcTimeSeriesDataConverter.ToContinuation(continuationType, equalize, days),
                RecalculationMode = IcTimeSeriesDataConverter.ToRecalculationMode(mode, (int)period),
                SessionSpecification = IcTimeSeriesDataConverter.ToSessionSpecification(sessionName, sessionTypeId, restriction),
            };
            Assert.Equal(specification, fromCodes);
        }

        [Fact]
        public void IntervalCodesMapBothWaysAndUnknownOnesAreRefused()
        {
            // Codes -5 to 1 map to these intervals at index code + 5, so code -2 gives index 3,
            // Monthly, and code 1 gives one minute; as the first test shows, a positive code is a
            // count of minutes.
            var expected = new[] { TimeInterval.Yearly(), TimeInterval.Semiannual(), TimeInterval.Quarterly(), TimeInterval.Monthly(), TimeInterval.Weekly(), TimeInterval.Daily(), TimeInterval.Minutely(1) };
            for (int code = -5; code <= 1; code++)
            {
                TimeInterval interval = IcTimeSeriesDataConverter.ToTimeInterval(code);
                Assert.Equal(expected[code + 5], interval);
                Assert.Equal(code, IcTimeSeriesDataConverter.FromTimeInterval(interval));
            }
            // Below the table the refusal is InvalidOperationException, while 1440 minutes is
            // refused with ArgumentException.
            Assert.Throws<InvalidOperationException>(() => IcTimeSeriesDataConverter.ToTimeInterval(-6));
            Assert.Throws<ArgumentException>(() => IcTimeSeriesDataConverter.ToTimeInterval(1440));
        }

        [Fact]
        public void ContinuationCodesCoverEveryKindAndModeAndKeepTheRollOverDays()
        {
            // Types 0 to 6 all round-trip; only types 3 and 4 keep the seven roll-over days, the
            // others report 0, and each continuation also survives serialization.
            for (int type = 0; type <= 6; type++)
            {
                Continuation continuation = IcTimeSeriesDataConverter.ToContinuation(type, 1, 7);
                IcTimeSeriesDataConverter.FromContinuation(continuation, out int typeBack, out int equalize, out int days);
                Assert.Equal(type, typeBack);
                Assert.Equal(type == 3 || type == 4 ? 7 : 0, days);

                var archive = new BitWriter();
                new TimeSeriesSpecification { Continuation = continuation }.Serialize(archive);
                Assert.Equal(continuation, new TimeSeriesSpecification(new BitReader(archive.Bytes)).Continuation);
            }
            Assert.IsType<ActiveContinuation>(IcTimeSeriesDataConverter.ToContinuation(6, 0, 0));
            // The roll-over days take part in equality, so 2 and 3 days differ.
            Assert.NotEqual(Continuation.Adjusted(ContinuationMode.Commodity, false, 2), Continuation.Adjusted(ContinuationMode.Commodity, false, 3));
            Assert.Throws<ArgumentException>(() => IcTimeSeriesDataConverter.ToContinuation(7, 0, 0));
        }

        [Fact]
        public void IntervalsFormatWithTheTermsOfTheContinuationMode()
        {
            // The suffix follows the continuation: "15C" under a commodity standard continuation,
            // "DDC" for a daily interval under an active contract continuation, while without
            // continuation a week shows as "WW" and minutes as bare digits.
            Assert.Equal("15C", TimeInterval.Minutely(15).ToString(Continuation.Standard(ContinuationMode.Commodity)));
            Assert.Equal("DDC", TimeInterval.Daily().ToString(Continuation.Active(ContinuationMode.Contract, false)));
            Assert.Equal("WW", TimeInterval.Weekly().ToString(Continuation.NoContinuation()));
            Assert.Equal("15", TimeInterval.Minutely(15).ToString(Continuation.NoContinuation()));
        }

        [Fact]
        public void SessionRestrictionsParseFiltersAndFlagsAndRefuseUnknownWords()
        {
            // With a null name and type id the group is the standard one, and the words are split
            // into one filter and one set of flags.
            SessionSpecification primary = IcTimeSeriesDataConverter.ToSessionSpecification(null, null, "primaryOnly dailyFromIntraday");
            Assert.Equal(SessionFilter.PrimaryOnly(), primary.SessionFilter);
            Assert.Equal(SessionFlags.DailyFromIntraday, primary.SessionFlags);
            Assert.True(primary.SessionGroup.IsQuareviaStandard);

            IcTimeSeriesDataConverter.FromSessionSpecification(new SessionSpecification(), out string name, out string typeId, out string restriction);
            // A default specification converts to a null name, an empty type id and the
            // restriction "all".
            Assert.Equal(new[] { null, "", "all" }, new[] { name, typeId, restriction });

            // An unknown filter word, or an unknown word after a known filter, gives
            // InvalidOperationException; the number 32 gives ArgumentException, although 5 was
            // accepted in the first test.
            Assert.Throws<InvalidOperationException>(() => IcTimeSeriesDataConverter.ToSessionSpecification(null, null, "evening"));
            Assert.Throws<InvalidOperationException>(() => IcTimeSeriesDataConverter.ToSessionSpecification(null, null, "all weekends"));
            Assert.Throws<ArgumentException>(() => IcTimeSeriesDataConverter.ToSessionSpecification(null, null, "32"));
        }

        [Fact]
        public void RecalculationModesMapBothWaysAndUnknownOnesAreRefused()
        {
            // For modes 1 to 3 the period passed in, 30, does not come back: each returns 60.
            for (int mode = 1; mode <= 3; mode++)
            {
                IcTimeSeriesDataConverter.FromRecalculationMode(IcTimeSeriesDataConverter.ToRecalculationMode(mode, 30), out int modeBack, out uint period);
                Assert.Equal(new object[] { mode, 60u }, new object[] { modeBack, period });
            }
            // Mode 4 carried its period in the first test; mode 5 is refused.
            Assert.Throws<InvalidOperationException>(() => IcTimeSeriesDataConverter.ToRecalculationMode(5, 0));
        }

        [Fact]
        public void OlderSerializationVersionIsReadAndUnknownVersionIsRefused()
        {
            // Version 0: no sales condition, the interval inline and in its own version 0 (minutes only when minutely).
            var archive = new BitWriter();
            archive.WriteByte(0);
            ArchiveUtils.WriteUInt32(archive, (uint)TickFilters.Ask);
            archive.WriteByte((byte)PriceScale.Decimal);
            // The interval's own version byte comes first, then its code.
            archive.WriteByte(0);
            archive.WriteByte((byte)TimeIntervalCode.Weekly);
            archive.WriteByte(0);
            archive.WriteByte((byte)RecalculationModeCode.EveryTick);
            new SessionSpecification().Serialize(archive);
            // Continuation version, then code, mode and the bool, in that order.
            archive.WriteByte(0);
            archive.WriteByte((byte)ContinuationCode.NoContinuation);
            archive.WriteByte((byte)ContinuationMode.None);
            archive.WriteBool(false);

            var readBack = new TimeSeriesSpecification(new BitReader(archive.Bytes));
            Assert.Equal(TimeInterval.Weekly(), readBack.TimeInterval);
            Assert.Equal(TickFilters.Ask, readBack.TickFilters);
            Assert.Equal(PriceScale.Decimal, readBack.PriceScale);
            Assert.Equal(RecalculationMode.EveryTick(), readBack.RecalculationMode);
            Assert.Equal(Continuation.NoContinuation(), readBack.Continuation);

            // A leading version byte of 3 is refused before any other field is read.
            Assert.Throws<InvalidOperationException>(() => new TimeSeriesSpecification(new BitReader(new byte[] { 3 })));
        }
    }
}
