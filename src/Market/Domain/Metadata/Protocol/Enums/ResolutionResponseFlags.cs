/*
 * Bit flags on a resolution response; None means neither flag is set.
 */
using System;

namespace QUAREVIA.Market.Domain.Metadata.Protocol.Enums
{
  [Flags]
  public enum ResolutionResponseFlags
  {
    None = 0x00,

    IsResolutionApproximate = 1 << 0,

    IsRelative = 1 << 1
  }
}
