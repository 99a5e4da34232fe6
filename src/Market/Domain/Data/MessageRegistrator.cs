namespace QUAREVIA.Market.Domain.Data
{
    using QUAREVIA.Framework.Domain.Data;
    using QUAREVIA.Framework.Domain.DataContract;
    using QUAREVIA.Market.Domain.Data.Quote;

    /// <summary>
    /// MessageRegistrator that registers messages.
    /// </summary>
    public static class MessageRegistrator
    {
        /// <summary>
        /// Register messages that need to be persisted.
        /// </summary>
        public static void RegisterMessages()
        {
            // Maps MessageType.Trade to Trade so persisted trade messages can be created from
            // their type.
            SerializationFactory.RegisterMessage(MessageType.Trade, typeof(Trade));
        }
    }
}
