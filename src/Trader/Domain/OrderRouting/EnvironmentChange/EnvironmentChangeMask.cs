/*
 * Flags for the data an environment change affects; Statement's value 3 sets both the Position and
 * Balance bits.
 */
using System;

namespace QUAREVIA.Trader.Domain.OrderRouting.EnvironmentChange
{
    [Flags]
    public enum EnvironmentChangeMask
    {
        None = 0,
        Position = 1,
        Balance = 2,
        Statement = 3,
    }
}
