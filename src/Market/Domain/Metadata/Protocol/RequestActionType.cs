using System;

namespace QUAREVIA.Market.Domain.Metadata.Protocol
{
  /// <summary>
  /// Action to perform with some metadata.
 /// </summary>
  [Flags]
  public enum RequestActionType
  {
    /// <summary>
    ///  
    /// </summary>
    Unknown = 0x00,

    /// <summary>
    /// Retrieve specified metadata.
    /// </summary>
    GetMetadata = 0x01,

    /// <summary>
    /// Subscribe to metadata updates.
    /// </summary>
    SubscribeToMetadataUpdate = 0x02,

    /// <summary>
    /// Unsubscribe from metadata updates.
    /// </summary>
    UnSubscribeFromMetadataUpdate = 0x04,

    /// <summary>
    /// Unsubscribe from all metadata updates, client is closing. Overrides all other actions within this request.
    /// </summary>
    UnSubscribeAll = 0x08

  }
}
