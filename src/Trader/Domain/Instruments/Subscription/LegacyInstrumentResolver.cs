/*
 * A value key that pairs a proposed symbol string with a flag saying whether the symbol is in
 * gateway format, with matching equality and hashing so it can act as a dictionary or set key. Two
 * keys are equal only when both flags match and the strings match ordinally, so case matters.
 */
using System;

namespace QUAREVIA.Trader.Domain.Instruments.Subscription
{
    internal struct InstrumentResolutionRequestItemKey : IEquatable<InstrumentResolutionRequestItemKey>
    {
        private readonly string _proposedString;
        private readonly bool _symbolIsInGatewayFormat;

        public InstrumentResolutionRequestItemKey(string proposedString, bool symbolIsInGatewayFormat)
        {
            _proposedString = proposedString;
            _symbolIsInGatewayFormat = symbolIsInGatewayFormat;
        }

        /// <summary>
        /// Only the Legacy symbol type sets the gateway-format flag to true; every other symbol
        /// type gives false.
        /// </summary>
        public InstrumentResolutionRequestItemKey(string proposedString, QUAREVIA.Market.Domain.Metadata.Protocol.Enums.SymbolType symbolType)
            : this(proposedString, symbolType == Market.Domain.Metadata.Protocol.Enums.SymbolType.Legacy)
        {
        }

        public bool Equals(InstrumentResolutionRequestItemKey other)
        {
            return _symbolIsInGatewayFormat == other._symbolIsInGatewayFormat
                    && string.Equals(_proposedString, other._proposedString, StringComparison.Ordinal); // we need case sensitive comparison here
        }

        public override bool Equals(object obj)
        {
            if (!(obj is InstrumentResolutionRequestItemKey))
                return false;
            return Equals((InstrumentResolutionRequestItemKey)obj);
        }

        public override int GetHashCode()
        {
            // A null string hashes like an empty string, so null keys hash without throwing; equal
            // keys always get equal hashes because both parts come from the fields compared in
            // Equals.
            return (_proposedString ?? string.Empty).GetHashCode() ^ _symbolIsInGatewayFormat.GetHashCode();
        }
    }
}
