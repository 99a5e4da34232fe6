/*
 * Byte flags for whether an instrument's source is cached. DataTruncated (3) sets both of the
 * lower two bits.
 */
using System;
namespace QUAREVIA.Market.Domain.Metadata.Instrument.Enums
{
  [Flags]
  public enum SourceInstrumentInCache : byte
  {
    None = byte.MinValue,
    NoSourceOrSourceInCache = 1,
    SourceNotInCache = 2,
    DataTruncated = 3
  }
}
