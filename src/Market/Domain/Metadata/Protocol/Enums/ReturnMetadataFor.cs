/*
 * Bit flags that choose which related metadata a request returns.
 */
using System;

namespace QUAREVIA.Market.Domain.Metadata.Protocol.Enums
{
  [Flags]
  public enum ReturnMetadataFor: uint
  {
    None = 0x00,

    Instrument = 0x01,

    Commodity = 0x02,

    Prefix = 0x04,

    Exchange = 0x08,

    Currency = 0x10,

    MarketIdentifier = 0x20,

    UnderlyingInstrument = 0x40,

    OptionSeries = 0x80,

    DoubleQuoteSourceInstrument = 0x100,

    DoubleQuoteSourceInstrumentRelatedData = 0x200,

    /// <summary>
    /// Default works out to 0xF3, which is every bit except Prefix, Exchange and the two
    /// double-quote source bits.
    /// </summary>
    Default = Instrument | Commodity | Currency | MarketIdentifier | UnderlyingInstrument | OptionSeries,

    /// <summary>
    /// Adding 0x100 and 0x200 to Default gives 0x3F3.
    /// </summary>
    DefaultWithDoubleQuoteSource = Default | DoubleQuoteSourceInstrument | DoubleQuoteSourceInstrumentRelatedData
  }
}
