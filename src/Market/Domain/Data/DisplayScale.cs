namespace QUAREVIA.Market.Domain.Data
{
	/// <summary>
	/// A decimal member n stands for 10^-n, so TenMinusThree (3) is 0.001. A fraction member 100 +
	/// n stands for 2^-n, so TwoMinusFive (105) is 1/32. Members from 201 upward are special cases.
	/// </summary>
	public enum DisplayScale
	{
		// decimal versions- corresponds to 10^-# in c++ code
		TenMinusZero = 0,
		TenMinusOne = 1,
		TenMinusTwo = 2,
		TenMinusThree = 3,
		TenMinusFour = 4,
		TenMinusFive = 5,
		TenMinusSix = 6,
		TenMinusSeven = 7,
		TenMinusEight = 8,
		TenMinusNine = 9,
		TenMinusTen = 10,		
		TenMinusEleven = 11,
		TenMinusTwelve = 12,
		TenMinusThirteen = 13,
		TenMinusFourteen = 14,
		TenMinusFifteen = 15,

		// fraction versions - corresponds to 1/#x versions in c++ code, where "x" is a number...thus "TwoMinusOne" refers to (1/2)
		TwoMinusOne = 101,
		TwoMinusTwo = 102,
		TwoMinusThree = 103,
		TwoMinusFour = 104,
		TwoMinusFive = 105,
		TwoMinusSix = 106,
		TwoMinusSeven = 107,
		TwoMinusEight = 108,
		TwoMinusNine = 109,
		TwoMinusTen = 110,

		// completely Unique formats, special case fractions for pricing
		HalfThirtySeconds = 201,
		QuarterThirtySeconds = 202,
		EighthThirtySeconds = 203,
		HalfSixtyFourths = 204,
		QuarterSixtyFourths = 205,
		SixteenthThirtySeconds = 206,
	};
}
