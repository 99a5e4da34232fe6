/*
 * Pins the price conversions with fixed numbers. One group checks PriceStringConversion's
 * normalized, tick, currency and decimal strings, the unaliased PriceScaleConversion's rounding
 * and tick-fit checks, and ScaledPrice offsets. The other, through the ServerPrices alias, checks
 * the servers' display strings and integer price scales. Each conversion that has an inverse is
 * checked in both directions.
 */
using QUAREVIA.Market.Domain.Data;
using QUAREVIA.Trader.DataAccess.DataServer.Price;
using Xunit;
using ServerPrices = QUAREVIA.Trader.DataAccess.Utility.PriceScaleConversion;

namespace QUAREVIA.Trader.Api.Tests
{
    public class PriceConversionTests
    {
        [Theory]
        [InlineData(101.25, DisplayScale.TenMinusTwo, "10125")]
        [InlineData(3.375, DisplayScale.TwoMinusThree, "33")]
        [InlineData(5.25, DisplayScale.TwoMinusTwo, "52")]
        [InlineData(101.546875, DisplayScale.HalfThirtySeconds, "101175")]
        public void NormalizedPricesRoundTripAcrossScales(double price, DisplayScale scale, string normalized)
        {
            // Each case is formatted and then parsed back, and the double must come back exactly.
            Assert.Equal(normalized, PriceStringConversion.FormatNormalized(price, scale));

            double parsed;
            Assert.True(PriceStringConversion.TryParseNormalized(normalized, scale, out parsed));
            Assert.Equal(price, parsed);
        }

        [Fact]
        public void TickAndCurrencyUnitsRoundTripAndBadInputFails()
        {
            // 101.5 at a tick of 0.25 is 406 ticks.
            Assert.Equal("406", PriceStringConversion.FormatTickUnits(101.5, 0.25));
            // 406 ticks at 12.5 per tick give 5075.0.
            Assert.Equal("5075.0", PriceStringConversion.FormatCurrencyUnits(101.5, 0.25, 12.5));
            // The tick size 0.25 gives the decimal string two places.
            Assert.Equal("101.50", PriceStringConversion.FormatDecimal(101.5, 0.25));

            double parsed;
            Assert.True(PriceStringConversion.TryParseCurrencyUnits("5075.0", 0.25, 12.5, out parsed));
            Assert.Equal(101.5, parsed);
            Assert.False(PriceStringConversion.TryParseTickUnits("4x6", 0.25, out parsed));
            // A failed parse also sets the output to NaN.
            Assert.True(double.IsNaN(parsed));
        }

        /// <summary>
        /// With a tick of 0.5, 1.25 lies exactly between 1.0 and 1.5 and goes to 1.0, and -1.25
        /// goes to -1.0, toward zero.
        /// </summary>
        [Theory]
        [InlineData(1.25, PriceRoundingRule.ToNearest, 1.0)]
        [InlineData(1.26, PriceRoundingRule.ToNearest, 1.5)]
        [InlineData(-1.25, PriceRoundingRule.ToNearest, -1.0)]
        [InlineData(1.1, PriceRoundingRule.ToGreater, 1.5)]
        [InlineData(-1.1, PriceRoundingRule.ToLesser, -1.5)]
        public void RoundingSendsExactHalvesTowardZero(double price, PriceRoundingRule rule, double rounded)
        {
            Assert.Equal(rounded, PriceScaleConversion.RoundPrice(price, 0.5, rule));
        }

        /// <summary>
        /// 0.7 and 1.15 have no exact binary form, so the fit check and the rounding must allow for
        /// floating-point error.
        /// </summary>
        [Theory]
        [InlineData(0.7, 0.1, PriceRoundingRule.ToLesser)]
        [InlineData(0.7, 0.1, PriceRoundingRule.ToGreater)]
        [InlineData(1.15, 0.01, PriceRoundingRule.ToLesser)]
        public void PricesOnAFractionalTickFitItAndStayWhenRounded(double price, double tickSize, PriceRoundingRule rule)
        {
            Assert.True(PriceScaleConversion.CheckDecimalPriceTickSizeFit(price, tickSize));
            // Compared to 10 decimal places, not exactly.
            Assert.Equal(price, PriceScaleConversion.RoundPrice(price, tickSize, rule), 10);
        }

        [Fact]
        public void ASignedOffsetMovesThePriceToItsSideOfTheAnchor()
        {
            // A raw value of 10000 at this scale is 100.00, the anchor for both offsets.
            var anchor = new ScaledPrice(DecimalPriceScale.TenMinusTwo, 10000);

            // The offset counts units of the anchor's scale: +25 gives 100.25, and -25 gives
            // 99.75.
            Assert.Equal(100.25m, new ScaledPrice(anchor, 25L).DecimalPrice);
            Assert.Equal(99.75m, new ScaledPrice(anchor, -25L).DecimalPrice);
        }

        /// <summary>
        /// In the scale 21 cases 101.53125 is 101 and 17/32, and the negative case mirrors it.
        /// </summary>
        [Theory]
        [InlineData("10125", 2, 101.25)]
        [InlineData("10117", 21, 101.53125)]
        [InlineData("-10117", 21, -101.53125)]
        public void ServerDisplayPricesRoundTripThroughScaledPrice(string display, int priceScale, double price)
        {
            ScaledPrice scaled = ServerPrices.ToScaledPrice(display, priceScale);

            Assert.Equal((decimal)price, scaled.DecimalPrice);
            // The display string is rebuilt from the scaled price with a tick of 0.00001.
            Assert.Equal(display, ServerPrices.ToDisplayPrice(scaled, priceScale, 0.00001m, true));
        }

        [Fact]
        public void ServerPricesKeepEighthsOfThirtySecondsAndRoundHalvesIntoTheNextWhole()
        {
            // 101.546875 is 101 and 17.5/32, and scale 29 keeps it exactly.
            Assert.Equal(101.546875m, ServerPrices.ConvDoublePriceToDecimalByScale(101.546875, 29));
            // 1.96 at scale 17 with a tick of 0.5 displays as "20".
            Assert.Equal("20", ServerPrices.ToDisplayPrice(ScaledPrice.CreateScaledPriceSafe(1.96m), 17, 0.5m, true));
        }

        [Fact]
        public void ADecimalServerPriceScaleOverTenGivesItsBase()
        {
            uint fraction;
            ulong scaleBase;
            ServerPrices.ScaleToFractional(12, out fraction, out scaleBase);

            // Scale 12 gives a fraction of 1 and a base of 10^12.
            Assert.Equal(new object[] { 1u, 1000000000000ul }, new object[] { fraction, scaleBase });
        }

        [Fact]
        public void ServerPriceOffTheTickIsRefused()
        {
            // 10126 at scale 2 is 101.26, which is not a multiple of the 0.25 tick, so it throws.
            Assert.Throws<QUAREVIA.Trader.DataAccess.Utility.InvalidPriceInputException>(
                () => ServerPrices.ToScaledPrice("10126", 2, 0.25m));
        }
    }
}
