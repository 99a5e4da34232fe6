/*
 * Holds one request to resolve an instrument from a string: the text, how to read it, and the
 * callback that gets the result. Objects are created only through the three static factories. Each
 * factory fixes the gateway-format and prefix flags. The private constructor then derives the key,
 * symbol type, resolution mode and price from those flags.
 */
using System;

using QUAREVIA.Market.Domain.Metadata.Instrument.Enums;
using QUAREVIA.Market.Domain.Metadata.Protocol.Enums;
using QUAREVIA.Trader.DataAccess.DataServer.Price;

namespace QUAREVIA.Trader.Domain.Instruments.Subscription
{
    internal sealed class InstrumentResolutionRequestItem
    {
        /// <summary>
        /// Gateway-format request: SymbolType becomes Legacy, resolution targets a single
        /// instrument, and no price is passed.
        /// </summary>
        public static InstrumentResolutionRequestItem CreateRequestForGatewayName(string proposedString, Action<InstrumentResolutionResponseEventArgs> callback)
        {
            return new InstrumentResolutionRequestItem(proposedString, true, false, callback, null);
        }

        /// <summary>
        /// The only factory that passes a price. The string is read in DataDistribution format and
        /// resolves to a single instrument.
        /// </summary>
        public static InstrumentResolutionRequestItem CreateRequestForCustomName(string proposedString, Action<InstrumentResolutionResponseEventArgs> callback, ScaledPrice currentPrice)
        {
            return new InstrumentResolutionRequestItem(proposedString, false, false, callback, currentPrice);
        }

        /// <summary>
        /// Prefix request: ResolutionMode becomes ResolvePrefixInstruments, while the string keeps
        /// DataDistribution format.
        /// </summary>
        public static InstrumentResolutionRequestItem CreateRequestForPrefixName(string proposedString, Action<InstrumentResolutionResponseEventArgs> callback)
        {
            return new InstrumentResolutionRequestItem(proposedString, false, true, callback, null);
        }

        private InstrumentResolutionRequestItem(string proposedString, bool symbolIsInGatewayFormat, bool isPrefixBasedResolution, Action<InstrumentResolutionResponseEventArgs> callback, ScaledPrice underlyingPrice)
        {
            // The key is built from both the string and the format flag, not from the string
            // alone.
            Key = new InstrumentResolutionRequestItemKey(proposedString, symbolIsInGatewayFormat);
            ProposedString = proposedString;
            SymbolIsInGatewayFormat = symbolIsInGatewayFormat;
            SymbolType = symbolIsInGatewayFormat ? SymbolType.Legacy: SymbolType.DataDistribution;
            ResolutionMode = isPrefixBasedResolution ? InstrumentResolutionMode.ResolvePrefixInstruments : InstrumentResolutionMode.ResolveInstrument;
            Callback = callback;
            // The price is stored as a double through GetDoublePriceSafe. The gateway and prefix
            // factories pass null here.
            UnderlyingPrice = ScaledPrice.GetDoublePriceSafe(underlyingPrice);
        }

        public InstrumentResolutionRequestItemKey Key { get; private set; }
        public string ProposedString { get; private set; }
        public bool SymbolIsInGatewayFormat { get; private set; }
        public SymbolType SymbolType { get; private set; }
        /// <summary>
        /// Callback is the only property with a public setter, so it can be replaced after
        /// construction. All other properties are fixed by the constructor.
        /// </summary>
        public Action<InstrumentResolutionResponseEventArgs> Callback { get; set; }
        public double UnderlyingPrice { get; private set; }
        public InstrumentResolutionMode ResolutionMode { get; private set; }
    }
}
