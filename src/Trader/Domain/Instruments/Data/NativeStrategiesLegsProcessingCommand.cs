using System;
using System.Collections.Generic;
using System.Linq;
using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.Core.Logger;
using QUAREVIA.Trader.DataAccess.Gateway;

namespace QUAREVIA.Trader.Domain.Instruments.Data
{
    /// <summary>
    /// Asks the gateway for the legs of a native strategy (<see cref="NativeStrategiesQuery"/>) and hands them to the
    /// callback when they arrive; an error is logged and leaves the legs unknown.
    /// </summary>
    internal sealed class NativeStrategiesLegsProcessingCommand
    {
        private readonly string _fullGatewayName;
        private readonly Action<List<IStrategyLegInfo>> _completed;

        public NativeStrategiesLegsProcessingCommand(string fullGatewayName, Action<List<IStrategyLegInfo>> completed)
        {
            _fullGatewayName = fullGatewayName;
            _completed = completed;
        }

        public void Execute()
        {
            // This only sends the query, and both callbacks run when the gateway answers. On error
            // only a warning is logged and _completed is never called. ToList hands the callback a
            // list of its own.
            ComponentHome<IGatewaySession>.GetComponent().ExecuteCommand(new NativeStrategiesQuery(_fullGatewayName,
                legs => _completed(legs.ToList()),
                error => ComponentHome<ILogger>.GetComponent().Warn(string.Format("Legs of {0} not received: {1}", _fullGatewayName, error))));
        }
    }
}
