/*
 * Builds the message the gateway sends when it forces the session off, keeping the text as
 * received and a localized form for display. The constructor is private, so the nested factory is
 * the only way to create one.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;

using QUAREVIA.Trader.DataAccess.Resources;

namespace QUAREVIA.Trader.DataAccess.Gateway.Protocol
{
    [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "Waiting for refactoring.")]
    public sealed class ForcedLogoffMessage : GatewayResponseMessage
    {
        /// <summary>
        /// Resource key used for both strings when the payload has no text.
        /// </summary>
        private const string DEFAULT_MESSAGE_ID = "ForcedLogoff.DefaultMessage.Text";

        private readonly string _messageText;
        private readonly string _localizedMessage;

        internal static void RegisterFactory(IDictionary<Type, IGatewayResponseMessageFactory> factories)
        {
            (new MessageFactory()).Register(factories);
        }

        private ForcedLogoffMessage(GatewayForcedLogOff data)
        {
            // Null or empty server text falls back to the resource. Message takes the
            // invariant-culture string, while LocalizedMessage uses the resource manager's current
            // UI culture, so the two can differ.
            if (!string.IsNullOrEmpty(data.Message))
            {
                _messageText = data.Message;
                // Received text is kept verbatim in Message and only passed through the lookup to
                // get the localized form.
                _localizedMessage = GatewayMessagesResourceUtility.GetLocalizedMessageForForcedLogoffMessage( data.Message );
            }
            else
            {
                _messageText = ResourceUtility.ResourceManager.GetString( DEFAULT_MESSAGE_ID, CultureInfo.InvariantCulture);
                _localizedMessage = ResourceUtility.ResourceManager.GetString(DEFAULT_MESSAGE_ID);
            }
        }

        public string Message
        {
            get { return _messageText; }
        }
        public string LocalizedMessage
        {
            get { return _localizedMessage; }
        }

        [SuppressMessage("Microsoft.Performance", "CA1812:AvoidUninstantiatedInternalClasses", Justification = "Class instantiated dinamically.")]
        private class MessageFactory : GatewayResponseMessageFactoryBase<GatewayForcedLogOff>
        {
            protected override GatewayResponseMessage GetMessage(GatewayForcedLogOff data)
            {
                return new ForcedLogoffMessage(data);
            }
        }
    }
}
