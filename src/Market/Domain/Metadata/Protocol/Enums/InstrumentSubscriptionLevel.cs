namespace QUAREVIA.Market.Domain.Metadata.Protocol.Enums
{

  /// <summary>
  /// The subscription level.
  /// </summary>
  public enum InstrumentSubscriptionLevel : byte
  {

    /// <summary>
    /// 
    /// </summary>
    Unknown = 0x00,

    /// <summary>
    /// Unsubscribe.
    /// </summary>
    Unsubscribe = 0x01,

    /// <summary>
    /// DOM subscription.
    /// </summary>
    RealTimeDOM = 0x03,

    /// <summary>
    /// REALTIME subscription without DOM.
    /// </summary>
    RealTimeTradesBestBidAsk = 0x04,

    /// <summary>
    /// SubscriptionLevelMetadataUpdates subscription.
    /// </summary>
    MetadataUpdates = 0x05,
  }
}
