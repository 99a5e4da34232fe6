/*
 * Builds a logoff request: CreateDoc wraps an empty logoff element, and the base class adds the
 * current session id before the root is returned.
 */
using System.Diagnostics.CodeAnalysis;

namespace QUAREVIA.Trader.DataAccess.Gateway.Protocol
{
    [SuppressMessage("Microsoft.Performance", "CA1812:AvoidUninstantiatedInternalClasses", Justification = "Class instantiated dinamically.")]
    internal sealed class LogoffMessage : GatewayRequestMessage
    {
        protected override GatewayXmlRoot CreateDoc()
        {
            var logoffObj = new GatewayLogOff { };
            ClientToServerItem = logoffObj;

            return base.CreateDoc();
        }
    }
}
