namespace QUAREVIA.Market.Domain.Metadata.Protocol.Enums
{
  /// <summary>
  /// After None, members take implicit values 1 to 6, aligning with SubscriptionErrorLevel except
  /// that InvalidInstrumentId sits where that has InvalidEntityId.
  /// </summary>
  public enum InstrumentSubscriptionErrorLevel : byte
  {
    /// <summary>
    /// No error
    /// </summary>
    None = 0x00,

    /// <summary>
    /// Requested SubscriptionLevel value isn't enabled in sender permissions
    /// </summary>
    NotEnabledForSubscriptionLevel,

    /// <summary>
    /// 
    /// </summary>
    InvalidInstrumentId,

    /// <summary>
    /// 
    /// </summary>
    InstrumentExpired,

    /// <summary>
    /// 
    /// </summary>
    NotTransmitted,

    /// <summary>
    /// Internal Server Exception
    /// </summary>
    SystemError,

    /// <summary>
    /// Instrument type isn't supported.
    /// </summary>
    NotSupportedType
  }
}
