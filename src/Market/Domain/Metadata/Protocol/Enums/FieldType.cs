/*
 * Codes for a field's value type, from Bool (0) to DateTime (6).
 */
using System;

namespace QUAREVIA.Market.Domain.Metadata.Protocol.Enums
{
  public enum FieldType
  {
    Bool = 0x00,
    Byte = 0x01,
    Int = 0x02,
    Long = 0x03,
    Double = 0x04,
    String = 0x05,
    DateTime = 0x06
  }
}
