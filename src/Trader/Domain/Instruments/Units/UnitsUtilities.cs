/*
 * Converts sizes by an integer rate: LotsToUnits divides it and keeps two decimals (5 by 3 gives
 * 1.67), and UnitsToLots multiplies and rounds to whole numbers.
 */
using System;
using System.Diagnostics;

namespace QUAREVIA.Trader.Domain.Instruments.Units
{
	public static class UnitsUtilities
	{
		[DebuggerStepThrough]
		public static double LotsToUnits( double sizeInLots, int conversionRate )
		{
			// A zero rate gives 0 instead of dividing.
			return Math.Round( conversionRate != 0 ? sizeInLots / conversionRate : 0, 2, MidpointRounding.AwayFromZero );
		}

		[DebuggerStepThrough]
		public static double UnitsToLots( double sizeInUnits, int conversionRate )
		{
			return Math.Round( sizeInUnits * conversionRate, MidpointRounding.AwayFromZero );
		}
	}
}
