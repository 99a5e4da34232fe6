/*
 * Wraps the gateway's reply to a logoff request in read-only fields: whether it succeeded, the new
 * fully qualified domain name it carries, and any failure text. Only its nested factory builds it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace QUAREVIA.Trader.DataAccess.Gateway.Protocol
{
    [SuppressMessage("Microsoft.Design", "CA1001:TypesThatOwnDisposableFieldsShouldBeDisposable", Justification = "There is nothing to dispose.")]
    public sealed class LogoffAckMessage : GatewayResponseMessage
    {
        public readonly bool Success;
        public readonly string NewFqdn;
        public readonly string FailureMessage;

        internal static void RegisterFactory(IDictionary<Type, IGatewayResponseMessageFactory> factories)
        {
            (new MessageFactory()).Register(factories);
        }

        private LogoffAckMessage(GatewayLogOffAck data)
        {
            Success = data.Success.ToBoolean();
            NewFqdn = data.NewFullyQualifiedDomainName;
            // A null message becomes an empty string, so callers need no null check; NewFqdn is
            // copied as is and may be null.
            FailureMessage = data.Message ?? string.Empty;
        }

        [SuppressMessage("Microsoft.Performance", "CA1812:AvoidUninstantiatedInternalClasses", Justification = "Class instantiated dinamically.")]
        private class MessageFactory : GatewayResponseMessageFactoryBase<GatewayLogOffAck>
        {
            protected override GatewayResponseMessage GetMessage(GatewayLogOffAck data)
            {
                return new LogoffAckMessage(data);
            }
        }
    }
}
