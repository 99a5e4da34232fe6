namespace QUAREVIA.Market.Domain.Metadata.Protocol.Enums
{
  /// <summary>
  /// The subscription level.
  /// </summary>
  public enum SubscriptionLevel : byte
  {
    /// <summary>
    /// 
    /// </summary>
    None = 0x00,

    /// <summary>
    /// Unsubscribe.
    /// </summary>
    Unsubscribe = 0x01,

    /// <summary>
    /// MetadataUpdates.
    /// </summary>
    MetadataUpdates = 0x05,
  }
}
