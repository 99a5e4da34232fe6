using QUAREVIA.Market.Domain.Data;

namespace QUAREVIA.Trader.DataAccess.DataServer.Protocol.Price
{
	/// <summary>
	/// The data server's raw (integer-encoded) prices to decimal prices; the conversion is the one of
	/// <see cref="PriceScaleConversion"/>.
	/// </summary>
	internal static class RawToDecimalPriceScaleConversion
	{
		/// <summary>
		/// Only forwards, so the rounding and scale rules live in PriceScaleConversion alone.
		/// </summary>
		public static double ConvertRawToDecimal(long rawPrice, DisplayScale scale)
		{
			return PriceScaleConversion.ConvertRawToDecimal(rawPrice, scale);
		}
	}
}
