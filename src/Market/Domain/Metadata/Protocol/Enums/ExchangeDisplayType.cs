/*
 * Byte codes for exchange display types, numbered 1 to 3.
 */
namespace QUAREVIA.Market.Domain.Metadata.Protocol.Enums
{
  public enum ExchangeDisplayType : byte
  {
    DA = 0x01,

    DS = 0x02,

    DD = 0x03,
  }
}
