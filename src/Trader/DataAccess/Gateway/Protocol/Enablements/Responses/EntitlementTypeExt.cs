/*
 * Adds a bitwise test for EntitlementType values that are combined as flags.
 */
namespace QUAREVIA.Trader.DataAccess.Gateway.Protocol.Enablements.Responses
{
    public static class EntitlementTypeExt
    {
        public static bool HasFlag(this EntitlementType flags, EntitlementType flagToCheck)
        {
            // True only when every bit of flagToCheck is set in flags, so a zero flagToCheck
            // always gives true.
            return (flags & flagToCheck) == flagToCheck;
        }
    }
}
