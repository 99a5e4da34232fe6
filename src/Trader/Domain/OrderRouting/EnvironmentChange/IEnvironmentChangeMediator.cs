using QUAREVIA.Trader.Core.ComponentFramework;

namespace QUAREVIA.Trader.Domain.OrderRouting.EnvironmentChange
{
    /// <summary>
    /// Receives the gateway's environment change events, aggregates them and dispatches them to every
    /// registered <see cref="IEnvironmentChangeProcessor"/>.
    /// </summary>
    [ComponentName("EnvironmentChangeMediator")]
    public interface IEnvironmentChangeMediator
    {
        /// <summary>
        /// Time, in milliseconds, during which balance, position and statement events are gathered before dispatch.
        /// </summary>
        int AggregateTimeout { get; set; }
    }
}
