namespace QUAREVIA.Framework.Domain.Data.TimeSeries
{
	/// <summary>
	/// Default (0) and Decimal (1) are distinct values even though Default implies decimal, so a
	/// test against Decimal alone misses Default. Under Decimal, with a denominator of 10 and a
	/// power of 2, one point is 10^-2 = 0.01.
	/// </summary>
	public enum PriceScale : byte
	{
		/// <summary>
		/// Implies decimal
		/// </summary>
		Default = 0,

		/// <summary>
		/// Each point is one decimal place as used in m_denominator ^ (-m_powerOfDenominator).
		/// </summary>
		Decimal = 1,

		/// <summary>
		/// Each point is one unit in the denominator as used in m_denominator.
		/// </summary>
		Normalized = 2,

		/// <summary>
		/// Prices are expressed in the quote currency of the market. 
		/// </summary>
		Currency = 3,

		/// <summary>
		/// Prices are expressed in their true price value. 
		/// </summary>
		True = 4,

		/// <summary>
		/// Prices are rounded and displayed based on the symbol's display properties.
		/// </summary>
		Display = 5,

		/// <summary>
		/// The string price can be interpreted using the formatting code in 
		/// the static CalculateFormatterArray method on class QUAREVIA.PriceConversion.PriceConverter.
		/// </summary>
		FormattedString = 6, // price string 

		/// <summary>
		/// Each historical bar will display with adaptive price scaling. This 
		/// is to accommodate crossing between one decimal place for intraday 
		/// and a different denominator for daily, weekly, monthly, quarterly, 
		/// semiannual or annually. 
		/// </summary>
		Adaptive = 7,
	}
}
