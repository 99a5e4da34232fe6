namespace QUAREVIA.Market.Domain.Metadata.Protocol.Enums
{
  /// <summary>
  /// Values 1 to 6 are implicit. Inserting a member among them makes NotSupportedType 7,
  /// duplicating NotAllDependenciesSatisfied.
  /// </summary>
  public enum SubscriptionErrorLevel : byte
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
    InvalidEntityId,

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
    NotSupportedType,

    /// <summary>
    /// 
    /// </summary>
    NotAllDependenciesSatisfied = 0x07,

    /// <summary>
    /// 
    /// </summary>
    DataTruncated = 0x08
  }
}
