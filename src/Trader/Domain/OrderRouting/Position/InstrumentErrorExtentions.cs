/*
 * Bitwise checks on InstrumentError flag values, including one combined test for missing metadata
 * or missing price.
 */
namespace QUAREVIA.Trader.Domain.OrderRouting.Position
{
    public static class InstrumentErrorExtentions
    {
        public static bool IsFlagSet(this InstrumentError instrumentError, InstrumentError flag)
        {
            // Only true when every bit of flag is present; a zero flag always yields true.
            return (instrumentError & flag) == flag;
        }

        public static bool IsFlagForNoMetadataOrNoPriceSet(this InstrumentError instrumentError)
        {
            return (instrumentError.IsFlagSet(InstrumentError.MetadataIsNotAvailable) ||
                    instrumentError.IsFlagSet(InstrumentError.PriceIsNotAvailable));
        }
    }
}
