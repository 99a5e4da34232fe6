/*
 * Component home for IPositionManager; the private constructor prevents creating instances.
 */
using QUAREVIA.Trader.Core.ComponentFramework;

namespace QUAREVIA.Trader.Domain.OrderRouting.Position.Interfaces
{
    public sealed class PositionManagerHome : ComponentHome<IPositionManager>
    {
        private PositionManagerHome() { }
    }
}
